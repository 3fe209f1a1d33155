/*
 * Fires the Animator's "Play" trigger when asked, using a hash of the trigger name that is
 * computed once per instance.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ReactionAnimationProp : MonoBehaviour {
    private Animator animator;
    private int PlayId = Animator.StringToHash("Play");

    private void Awake() {
        animator = GetComponent<Animator>();
    }

    public void PlayAnimation() {
        animator.SetTrigger(PlayId);
    }
}
