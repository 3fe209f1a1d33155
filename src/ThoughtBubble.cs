/*
 * Drives a thought bubble's particles and zoom animation from camera moves and game events, and
 * declares shared enums, including the location names those camera events carry. When the camera
 * starts moving toward ChoiceIntro, the bubble clears and emits unzoomed. Toward ChoiceCarousel it
 * emits zoomed, and toward anywhere else it stops and unzooms. Reaching ChoiceIntro subscribes it
 * to interaction completion, which stops and unzooms it and then unsubscribes. Choosing a
 * character raises it by that character's height offset.
 */
using Assets.SimpleAndroidNotifications;
using System;
using UnityEngine;
using UnityEngine.UI;

using CameraLocation = CameraParent.TransformAnalogue;

public enum GameType { Fast, LegalSignoff, RealTime, TwoMinuteCycle };

public enum EventType { Tick, Choice, Input };

public enum Ease
{
Linear,
Smoothstep,
SmootherStep,
Cubic,
Quart,
Quint,
Curve
}

public enum StepResult { Empty, Pending, Continue, UpToDate };

public enum LocationName
{
StartingPosition,
CharacterSelection,
Default,
Reaction,
ChoiceIntro,
ChoiceCarousel,
Unknown
}

public class ThoughtBubble : MonoBehaviour
{
[SerializeField] GameController m_GameController;
Animator m_Animator;
ParticleSystem m_Particles;
int ZoomKey;

/// <summary>
/// Stopping halts emission and doubles simulation speed, so particles already alive finish sooner.
/// Starting restores normal speed.
/// </summary>
private void SetEmission( bool enabled )
{
var main = m_Particles.main;

if ( enabled )
{
m_Particles.Play();
main.simulationSpeed = 1;
}                
else
{
m_Particles.Stop();
main.simulationSpeed = 2;
}
}

// Start is called before the first frame update
void Start()
{
m_Animator = GetComponent<Animator>();
m_Particles = GetComponent<ParticleSystem>();
SetEmission(false);
ZoomKey = Animator.StringToHash("Zoomed");
// Subscribed only after the components are fetched, because every handler uses them.
CameraParent.OnReachedNewPosition += CameraMoved;
CameraParent.OnBeganMoveTo += CameraWillMove;
m_GameController.OnCharacterChosen += CharacterChosen;
}

// The static camera events outlive this object, so its handlers go with it.
private void OnDestroy()
{
CameraParent.OnReachedNewPosition -= CameraMoved;
CameraParent.OnBeganMoveTo -= CameraWillMove;
m_GameController.OnCharacterChosen -= CharacterChosen;
m_GameController.OnInteractionComplete -= InteractionComplete;
}

private void CharacterChosen(object sender, Elroro.Data.CharacterChoiceArgs e)
{
Debug.Log("character chosen, adjusting thought bubble");
// Moves up in world space by the offset indexed by CharacterId. z is zero.
transform.Translate(new Vector3(0, Elroro.Data.CharacterHeight.Offsets[e.CharacterId]), Space.World );
}

// Update is called once per frame
void Update()
{

}

private void CameraMoved(object sender, ReachedNewPositionArgs e )
{
if ( e.CurrentLocationName == LocationName.ChoiceIntro )
{
// Subscribed here rather than in Start, so a completion only takes effect after the camera reaches
// ChoiceIntro.
m_GameController.OnInteractionComplete += InteractionComplete;
}
else if (e.CurrentLocationName == LocationName.ChoiceCarousel )
{
}
else
{
SetEmission(false);
}
}

private void CameraWillMove(object sender, ReachedNewPositionArgs e)
{
if ( e.CurrentLocationName == LocationName.ChoiceIntro ) 
{
// Drops leftover particles so the intro starts from an empty bubble.
m_Particles.Clear();
SetEmission(true);
m_Animator.SetBool(ZoomKey, false);
}
else if ( e.CurrentLocationName == LocationName.ChoiceCarousel )
{
SetEmission(true);
m_Animator.SetBool(ZoomKey, true);
}
else
{
SetEmission(false);
m_Animator.SetBool(ZoomKey, false);
}
}

private void InteractionComplete(object sender, EventArgs e) 
{
m_GameController.OnInteractionComplete -= InteractionComplete;
SetEmission(false);
m_Animator.SetBool(ZoomKey, false);
}
}
