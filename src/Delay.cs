using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Calls back after a delay, on a coroutine of a behaviour it makes when first needed.
/// </summary>
public class Delay : MonoBehaviour
{
    static Delay instance;

    public static void FireNoArgumentsAfterTime(float seconds, Action callback)
    {
        if (instance == null)
        {
            instance = new GameObject("Delay").AddComponent<Delay>();
        }
        instance.StartCoroutine(FireAfter(seconds, callback));
    }

    static IEnumerator FireAfter(float seconds, Action callback)
    {
        yield return new WaitForSeconds(seconds);
        callback();
    }
}
