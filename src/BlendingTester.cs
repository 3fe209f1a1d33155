/*
 * Alternates the blender between physics and animation forever, with two coroutines that each wait
 * `intervalTime` and then start the other. Only one of them is pending at any time.
 */
using UnityEngine;
using RootMotion.BlendablePhysics;
using System.Collections;

public class BlendingTester : MonoBehaviour
{
    public PhysicsAnimationBlender blender;

    private float blendTime;
    private float intervalTime;

    void Start()
    {
        blendTime = Random.Range(1f,1f);
        // Both durations are picked once in `Start` and reused on every cycle. The pause between
        // switches is a value between 4 and 6 seconds.
        intervalTime = Random.Range(4f,6f);
        StartCoroutine(BlendToPhysics());
    }

    IEnumerator BlendToAnimation()
    {
        yield return new WaitForSeconds(intervalTime);
        blender.BlendAllSubstitutionsToAnimation(blendTime);
        // This waits out the blend before scheduling the next switch, so the interval is counted
        // from the end of the blend.
        yield return new WaitForSeconds(blendTime);
        StartCoroutine(BlendToPhysics());
    }

    IEnumerator BlendToPhysics()
    {
        yield return new WaitForSeconds(intervalTime);

        blender.SetAllSubstitutionsToSimulatePhysics();
        StartCoroutine(BlendToAnimation());
    }
}
