using UnityEngine;

public class RandomRotator : MonoBehaviour {
    private Vector3 RandomRotation;
    private float Range = 100.0f;

    // Use this for initialization
    void Start() {
        // A fixed spin about the y axis, from -100 to 100 degrees per second, picked once per
        // object.
        RandomRotation = new Vector3(0, Random.Range(-Range, Range), 0);
    }

    // Update is called once per frame
    void Update() {
        // Scaled by frame time so the speed does not depend on frame rate.
        transform.Rotate(RandomRotation * Time.deltaTime);
    }
}
