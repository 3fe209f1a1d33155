/*
 * Keeps a running mean, minimum and maximum of added values; the mean is rebuilt from the stored
 * count, so no sum is kept.
 */
using System;
using UnityEngine;

[Serializable]
public class AverageMinMax {

    public float average = 0;
    int count = 0;
    public float min = Mathf.Infinity;
    public float max = Mathf.NegativeInfinity;

    public void Add(float value) {
        average *= count;
        average += value;
        count++;
        average /= count;

        if(value < min) {
            min = value;
        }
        if(value > max) {
            max = value;
        }
    }
}
