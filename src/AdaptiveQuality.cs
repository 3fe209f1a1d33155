/*
 * Averages the per-frame FPS over each timerInterval. If that average is below lowerFpsLimit, it
 * raises the static OnFpsTooLow event, then starts a fresh average.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdaptiveQuality : MonoBehaviour
{
	int sampleCount = 0;
	float currentFps = 0f;

	[SerializeField]
	private float lowerFpsLimit = 30f;

	[SerializeField]
	private float timerInterval = 10f;

	public static EventHandler OnFpsTooLow = delegate
	{ };

	void Start()
	{
		StartCoroutine(fpsCheck());
	}

	IEnumerator fpsCheck()
	{
		while(true)
		{
			yield return new WaitForSeconds(timerInterval);
			if(currentFps < lowerFpsLimit)
			{
				OnFpsTooLow(this, new EventArgs());
			}

			currentFps = 0f;
			sampleCount = 0;
		}
	}

	void Update()
	{
		sampleCount++;
		// This is a running mean. Frames at 60 and then 30 FPS give 60, then 60 + (30 - 60) / 2 =
		// 45.
		currentFps += ((1f / Time.deltaTime) - currentFps)/sampleCount;
	}
}
