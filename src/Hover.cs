using UnityEngine;

public class Hover : MonoBehaviour
{
    private Vector3 StartingPosition;
    private float AnimationOffset;
    public float AnimationScale = 1f;
    // Start is called before the first frame update
    void Start()
    {
        StartingPosition = transform.position;
        // A random phase keeps several hovering objects from moving in step; the height swings by
        // plus or minus AnimationScale.
        AnimationOffset = Random.Range(0,Mathf.PI);
    }

    // Update is called once per frame
    void Update()
    {
        float y = Mathf.Sin(Time.time+AnimationOffset)*AnimationScale;
        transform.position = StartingPosition + new Vector3(0, y,0);
    }
}
