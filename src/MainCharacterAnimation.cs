/*
 * Drives the main character's Animator through triggers set by the public Play methods. It handles
 * animation events that call its private methods by name: some raise OnIntroFinished,
 * OnPopOutFinished or the static OnPopHead, and others stop the AudioSource and play the clip for
 * the animation that began. The waiting state picks one of three variations at random, both when
 * PlayWaiting starts it and each time a waiting animation finishes, and plays that variation's
 * clip.
 */
using Elroro.Data;
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AudioSource))]
public class MainCharacterAnimation : MonoBehaviour
{
	public EventHandler OnIntroFinished = delegate
	{ };

	public EventHandler OnPopOutFinished = delegate
	{ };

	Animator animator;
	AudioSource audio;

	[SerializeField]
	private AudioClip popInClip;
	[SerializeField]
	private AudioClip popOutClip;
	[SerializeField]
	private AudioClip headPopClip;
	[SerializeField]
	private AudioClip introClip;
	[SerializeField]
	private AudioClip selectedClip;
	[SerializeField]
	private AudioClip waitingAClip;
	[SerializeField]
	private AudioClip waitingBClip;
	[SerializeField]
	private AudioClip waitingCClip;
	[SerializeField]
	private AudioClip sadBClip;
	[SerializeField]
	private AudioClip waveAClip;
	[SerializeField]
	private AudioClip danceBClip;


	int idleAnimationCount = 1;
	/// <summary>
	/// Number of waiting variations; the clip choice in UpdateWaitingBlendValue covers indices 0 to
	/// 2.
	/// </summary>
	int waitingAnimationCount = 3;

	int introStateId = Animator.StringToHash("Intro");
	int popOutId = Animator.StringToHash("PopOut");
	int popInId = Animator.StringToHash("PopIn");
	int selectedId = Animator.StringToHash("Selected");
	int popHeadId = Animator.StringToHash("PopHead");

	int waitingBlendId = Animator.StringToHash("WaitingBlend");
	int waitingId = Animator.StringToHash("Waiting");
	int idleId = Animator.StringToHash("Idle");
	int newWaitingBlendTreeId = Animator.StringToHash("NewWaitingBlendTree");

	int outcomeId = Animator.StringToHash("Outcome");
	int moodId = Animator.StringToHash("Mood");

	public static EventHandler OnPopHead = delegate
	{ };

	public void Awake()
	{
		animator = GetComponent<Animator>();
		audio = GetComponent<AudioSource>();
	}

	private void IntroAnimationFinished()
	{
		OnIntroFinished(this, new EventArgs());
	}

	private void PopOutFinished()
	{
		OnPopOutFinished(this, new EventArgs());
	}

	private void IdleAnimationFinished()
	{
	}

	private void WaitingAnimationFinished()
	{
		UpdateWaitingBlendValue();
	}

	private void UpdateWaitingBlendValue()
	{
		// Stops the previous sound so the new variation's clip does not overlap it.
		audio.Stop();
		float waitingBlendValue;
		SetNewBlendTreeValue(waitingBlendId, waitingAnimationCount, out waitingBlendValue);
		// Turns the normalised blend back into an index: 0.5 × 2 = 1 selects waitingBClip.
		waitingBlendValue = (int)(waitingBlendValue * (waitingAnimationCount - 1));
		if(waitingBlendValue == 0)
		{
			audio.PlayOneShot(waitingAClip);
		}
		else if(waitingBlendValue == 1)
		{
			audio.PlayOneShot(waitingBClip);
		}
		else if(waitingBlendValue == 2)
		{
			audio.PlayOneShot(waitingCClip);
		}
	}

	private void HeadPop()
	{
		OnPopHead(this, new EventArgs());
	}

	/// <summary>
	/// Picks an integer in [0, maxValue) and normalises it to [0, 1], so with 3 it yields 0, 0.5 or
	/// 1. With maxValue 1 the division is 0/0, which is NaN, and the NaN check turns it into 0.
	/// </summary>
	private void SetNewBlendTreeValue(int blendId, int maxValue, out float newValue)
	{
		int newValueAsInt = UnityEngine.Random.Range(0, maxValue);
		float newValueAsFloat = (float) newValueAsInt / (maxValue - 1);
		if(float.IsNaN(newValueAsFloat))
		{
			newValueAsFloat = 0f;
		}
		newValue = newValueAsFloat;
		animator.SetFloat(blendId, newValueAsFloat);
	}

	public void PlayWaiting()
	{
		UpdateWaitingBlendValue();
		// Clears any pending Idle trigger so the animator does not act on it after entering the
		// waiting state.
		animator.ResetTrigger(idleId);
		animator.SetTrigger(waitingId);
	}

	public void PlayIntro()
	{
		animator.SetTrigger(introStateId);
	}

	public void PlayPopOut()
	{
		animator.SetTrigger(popOutId);
	}

	public void PlayPopIn()
	{
		animator.SetTrigger(popInId);
	}

	public void PlayPopHead()
	{
		animator.SetTrigger(popHeadId);
	}

	public void PlaySelected()
	{
		animator.SetTrigger(selectedId);
	}

	public void PlayIdle()
	{
		animator.SetTrigger(idleId);
	}

	public void PlayOutcome(OutcomeArgs args)
	{
		// Mood is set before the trigger so the outcome transition already sees it.
		animator.SetInteger(moodId, args.Mood);
		animator.SetTrigger(outcomeId);
	}

	//------------------------------------------------------
	// AUDIO EVENTS
	//------------------------------------------------------

	private void ReactionAnimationFinished()
	{
	}

	private void PopInStarted()
	{
		audio.Stop();
		audio.PlayOneShot(popInClip);
	}

	private void PopOutStarted()
	{
		audio.Stop();
		audio.PlayOneShot(popOutClip);
	}

	private void HeadPopStarted()
	{
		audio.Stop();
		audio.PlayOneShot(headPopClip);
	}

	private void IntroAnimationStarted()
	{
		audio.Stop();
		audio.PlayOneShot(introClip);
	}

	private void SelectedAnimationStarted()
	{
		audio.Stop();
		audio.PlayOneShot(selectedClip);
	}

	/// <summary>
	/// The mood comes from the animation event's int parameter. Values other than 0 to 2 leave the
	/// current sound playing.
	/// </summary>
	private void OutcomeAnimationStarted(int mood)
	{
		if(mood == 0)
		{
			audio.Stop();
			audio.PlayOneShot(sadBClip);
		}
		else if(mood == 1)
		{
			audio.Stop();
			audio.PlayOneShot(waveAClip);
		}
		else if(mood == 2)
		{
			audio.Stop();
			audio.PlayOneShot(danceBClip);
		}
	}
}
