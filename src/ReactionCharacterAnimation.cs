/*
 * Plays a reaction animation chosen by numeric id. It waits until the reaction sound is loaded,
 * spawns that reaction's props and sets the Animator's reaction state. PreloadAudioData clears the
 * loaded flag and starts loading, and the ReactionSounds load event sets the flag again. When the
 * reaction finishes, OnReactionAnimationFinished is raised, and the next camera arrival decides
 * cleanup: unless that arrival is at the Reaction location, the spawned props are destroyed and
 * the clip unloaded.
 */
using Elroro.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ReactionCharacterAnimation : MonoBehaviour
{
    public EventHandler OnReactionAnimationFinished;

    Animator animator;
    ReactionSounds sounds;
    bool bSoundsLoaded;
    /// <summary>
    /// Parallel to propPrefabs: the props for an id sit at the index that id has in animationIds.
    /// </summary>
    public ReactionAnimationId[] animationIds;

    [Serializable]
    public class PropPrefabList
    {
        public ReactionAnimationProp[] propAnimations;
        public GameObject staticProps;
    }
    public PropPrefabList[] propPrefabs;

    int reactionStateId = Animator.StringToHash("Reaction");
    int reactionAnim = Animator.StringToHash("ReactionAnim");

    private void Awake()
    {
        animator = GetComponent<Animator>();
        sounds = GetComponent<ReactionSounds>();
        sounds.OnSoundLoaded += SoundLoaded;
    }

    int animIdToPlay = -1;

    public void PlayAnimationByIdAfterTime(float delay, int id)
    {
        animIdToPlay = id;
        // Only one pending id is kept, and PlayCurrentAnimId reads it when it fires. A second call
        // before then changes which id the first callback plays.
        Delay.FireNoArgumentsAfterTime(delay, PlayCurrentAnimId);
    }

    void PlayCurrentAnimId()
    {
        PlayAnimationById(animIdToPlay);
        animIdToPlay = -1;
    }

    List<GameObject> instantiatedPrefabs = new List<GameObject>();

    public void PlayAnimationById(int id)
    {
        if(Enum.IsDefined(typeof(ReactionAnimationId), id))
        {
            ReactionAnimationId i = (ReactionAnimationId)id;
            StartCoroutine(PlayAnimationByEnum(i));
        }
        else
        {
            Debug.LogErrorFormat("Animation id: {0} doesn't exist", id);
            // An unknown id still raises the finished event and sets up prop cleanup.
            ReactionAnimationFinished();
        }
    }

    private void SoundLoaded(object sender, EventArgs e)
    {
        bSoundsLoaded = true;
    }

    IEnumerator PlayAnimationByEnum(ReactionAnimationId anim)
    {
        // Playback is requested before the wait. Props and animation start only once bSoundsLoaded
        // is true, which may already be the case.
        sounds.PlayCurrentlyLoadedClip();
        while(!bSoundsLoaded)
        {
            yield return null;
        }
        PlayPrefabList(anim);
        animator.SetInteger(reactionAnim, (int)anim);
        animator.SetTrigger(reactionStateId);
    }

    void PlayPrefabList(ReactionAnimationId id)
    {
        // IndexOf returns −1 for an id missing from animationIds, so the indexing below throws and
        // the catch leaves that reaction without props. Props spawned before any exception stay
        // listed and are still cleaned up.
        int i = Array.IndexOf(animationIds, id);

        try
        {
            PropPrefabList pl = propPrefabs[i];
            foreach (ReactionAnimationProp propPrefab in pl.propAnimations)
            {
                // Spawned as siblings of this character, under the same parent.
                ReactionAnimationProp propInstance = Instantiate(propPrefab, transform.parent);
                instantiatedPrefabs.Add(propInstance.gameObject);
                propInstance.PlayAnimation();
            }
            if (pl.staticProps != null)
            {
                GameObject staticInstance = Instantiate(pl.staticProps, transform.parent);
                instantiatedPrefabs.Add(staticInstance);
            }
        }
        catch{
            //no props for certain animation
        }
    }

    private void ReactionAnimationFinished()
    {
        // Subscribes before raising the event, so a camera move started by its handlers is caught
        // when the camera arrives.
        CameraParent.OnReachedNewPosition += DestroyPropsAfterCameraMove;
        OnReactionAnimationFinished(this, new EventArgs());
    }
    
    private void DestroyPropsAfterCameraMove(object sender, ReachedNewPositionArgs args)
    {
        if(args.CurrentLocationName != LocationName.Reaction)
        {
            DestroyProps();
        }
        // Unsubscribes after the first arrival, whatever its location.
        CameraParent.OnReachedNewPosition -= DestroyPropsAfterCameraMove;
    }

    void DestroyProps()
    {
        sounds.UnloadCurrentClip();
        foreach (GameObject go in instantiatedPrefabs)
        {
            // Deactivating hides the prop at once, since Destroy completes later in the frame.
            go.SetActive(false);
            Destroy(go);
        }
        instantiatedPrefabs.Clear();
    }

    private void IdleAnimationFinished()
    {

    }

    private void SoundEvent(string name)
    {
        sounds.PlaySound(name);
    }

    public void PreloadAudioData(int currentReactionAnimationId)
    {
        // Cleared before loading starts, so PlayAnimationByEnum waits for this load rather than an
        // earlier one.
        bSoundsLoaded = false;
        sounds.PreloadAudioData(currentReactionAnimationId);
    }
}
