/*
 * Runs character selection. Start triggers the assembly animation, and when that animation's
 * finish event arrives, the assembling object is swapped for the chooser and the current character
 * is announced. Each Next call then advances through characters 0 to 4, announces the choice,
 * updates the chooser animator and plays this object's sound.
 */
using Elroro.Data;
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CharacterChoice : MonoBehaviour
{
    [SerializeField]
    private Animator assembleAnimator;

    [SerializeField]
    private Animator chooseAnimator;

    private int currentCharacter;
    private AudioSource source;

    public EventHandler<CharacterChoiceArgs> CharacterChoiceReady = delegate
    { };

    private int assembleId = Animator.StringToHash("Assemble");
    private int currentCharacterId = Animator.StringToHash("CurrentCharacter");

    private int maxCharacters = 5;

    public void Awake()
    {
        chooseAnimator.gameObject.SetActive(false);
        // The relay is added at runtime to the assembling object so that its animation event can
        // reach AssembleAnimationFinished here.
        AssembleAnimationEvents animEvents = assembleAnimator.gameObject.AddComponent<AssembleAnimationEvents>();
        animEvents.OnAssembleAnimationFinished += AssembleAnimationFinished;
        source = GetComponent<AudioSource>();
    }

    private void Start()
    {
        Assemble();
    }

    public void Assemble()
    {
        assembleAnimator.SetTrigger(assembleId);
    }

    public void Next()
    {
        // Wraps around: 4 becomes 0.
        currentCharacter = (currentCharacter + 1) % maxCharacters;
        CharacterChoiceReady(this, new CharacterChoiceArgs(currentCharacter));
        chooseAnimator.SetInteger(currentCharacterId, currentCharacter);
        source.Play();
    }

    private void AssembleAnimationFinished(object sender, EventArgs e)
    {
        assembleAnimator.gameObject.SetActive(false);
        // Destroy completes later in the frame; deactivating first hides the object immediately.
        Destroy(assembleAnimator.gameObject);
        chooseAnimator.gameObject.SetActive(true);
        CharacterChoiceReady(this, new CharacterChoiceArgs(currentCharacter));
    }
}
