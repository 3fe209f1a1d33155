/*
 * Plays a status update as a two-part sequence. The main character pops out, then the camera moves
 * to the reaction spot and the reaction character plays the given animation id, optionally tinting
 * the mood color. `SetCharacter` must run first, since each play method uses the spawned
 * characters. A counter collects reaction-finished events (one, or two when `propId` is nonzero)
 * before raising `OnReactionFinished`, the event `GameController` uses to advance. While an update
 * is playing, a new one is dropped.
 */
using UnityEngine;

using Elroro.Data;

public class StatusUpdate : MonoBehaviour
{
    [SerializeField] private MainCharacterAnimation[] mainCharacterAnimationPrefabs;
    private MainCharacterAnimation mainCharacterAnimation;

    [SerializeField] private ReactionCharacterAnimation[] reactionCharacterAnimationPrefabs;
    private ReactionCharacterAnimation reactionCharacterAnimation;

    [SerializeField] private Transform MainCharacterSpawnParent;
    [SerializeField] private Transform ReactionCharacterSpawnParent;

    /// <summary>
    /// `updatesToPlay` is the number of reaction-finished events an update waits for;
    /// `updatesPlayed` counts the ones received so far.
    /// </summary>
    private int updatesToPlay;
    private int updatesPlayed;

    private bool bIsStatusUpdating = false;

    private int currentReactionAnimationId;
    private string currentReactionColorName;

    public System.EventHandler OnReactionFinished = delegate { };
	public System.EventHandler OnIntroAnimationFinished = delegate { };

    public void SetCharacter(int characterId)
    {
        SetMainCharacterAnimation(characterId);
        SetReactionCharacterAnimation(characterId);

    }

    private void SetMainCharacterAnimation(int characterId)
    {
        // Characters spawn only once. A later `SetCharacter` with another id keeps the first one.
        if (mainCharacterAnimation != null) return;
        // The id is clamped to the last prefab. For example, with 3 prefabs, id 5 picks index 2.
        int mainCharacter = Mathf.Min(mainCharacterAnimationPrefabs.Length - 1, characterId);
        // Instantiate character animation
        mainCharacterAnimation = Instantiate(mainCharacterAnimationPrefabs[mainCharacter], MainCharacterSpawnParent);
        mainCharacterAnimation.OnIntroFinished+=OnIntroFinished;

        
    }

    private void SetReactionCharacterAnimation(int characterId)
    {
        if (reactionCharacterAnimation != null) return;
        int reactionAnimation = Mathf.Min(reactionCharacterAnimationPrefabs.Length - 1, characterId);
        reactionCharacterAnimation = Instantiate(reactionCharacterAnimationPrefabs[reactionAnimation], ReactionCharacterSpawnParent);
        reactionCharacterAnimation.OnReactionAnimationFinished+=OnReactionAnimationFinished;
    }

    // exposed functions to play out all the actions
    public void PlaySelected(){mainCharacterAnimation.PlaySelected();}
    public void PlayPopIn(){mainCharacterAnimation.PlayPopIn();}
    public void PlayPopHead(){mainCharacterAnimation.PlayPopHead();}
    public void PlayWaiting(){mainCharacterAnimation.PlayWaiting();}
    public void PlayIdle(){mainCharacterAnimation.PlayIdle();}

    public void PlayStatusUpdate(StatusUpdateData data)
    {
        // There is no queue: a call made mid-update is discarded.
        if (bIsStatusUpdating) return;
        bIsStatusUpdating = true;
        updatesToPlay = 1;
        updatesPlayed = 0;
        // A nonzero `propId` makes the update wait for two reaction-finished events instead of
        // one.
        if (data.propId != 0)
        {
            updatesToPlay = 2;
        }
        currentReactionAnimationId = data.animationId;
        // Get the color if we have it
        if (data.color != null && data.color != string.Empty)
        {
            currentReactionColorName = data.color;
        }
        else
        {
            currentReactionColorName = null;
        }

        // The handler is attached before the pop-out starts and removes itself in
        // `OnPopOutFinished`, so it runs once per update.
        mainCharacterAnimation.OnPopOutFinished+=OnPopOutFinished;
        mainCharacterAnimation.PlayPopOut();
        // Audio for the reaction animation is loaded while the pop-out plays.
        reactionCharacterAnimation.PreloadAudioData(currentReactionAnimationId);
    }

    public void OnIntroFinished(object sender, System.EventArgs e)
    {
        // This relays the main character's intro end to `OnIntroAnimationFinished`.
        OnIntroAnimationFinished(this, new System.EventArgs());
    }

    public void OnPopOutFinished(object send, System.EventArgs e)
    {
        // Start statusUpdate after popout finishes
        mainCharacterAnimation.OnPopOutFinished-=OnPopOutFinished;
        CameraParent.MoveToPresetLocation(LocationName.Reaction, 0.8f);
        // The reaction animation starts 0.25 s after the pop-out, while the camera is moving.
        reactionCharacterAnimation.PlayAnimationByIdAfterTime(0.25f, currentReactionAnimationId);

        if (currentReactionColorName != null)
        {
            // The color name must be a key in `ElroroMoods.ColorsByName`.
            Color newReactionColor = ElroroMoods.ColorsByName[currentReactionColorName];
            ElroroMoods.GetInstance().SetColor(newReactionColor);
        }
    }

    public void OnReactionAnimationFinished(object sender, System.EventArgs args)
    {
        // Example with a nonzero `propId`: `updatesToPlay` is 2. The first finish makes
        // `updatesPlayed` 1 and nothing else happens; the second makes it 2 and ends the update.
        updatesPlayed++;
        if (updatesPlayed >= updatesToPlay)
        {
            // The flag is cleared before the event is raised because `GameController` may call
            // `PlayStatusUpdate` again from inside the handler, and that call would otherwise be
            // dropped.
            bIsStatusUpdating = false;
            // Don't like this all that much
            OnReactionFinished(this, new System.EventArgs());
        }
    }

    public void PlayIntroAnimation()
    {
        mainCharacterAnimation.PlayIntro();
    }

    public void PlayOutcome(OutcomeArgs args)
    {
        mainCharacterAnimation.PlayOutcome(args);
    }
}
