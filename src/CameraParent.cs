/*
 * Moves the camera rig to a preset location, a Transform's pose or a raw position and rotation by
 * easing over time in a coroutine. The one instance registered in Awake runs every move, and
 * MoveToPositionAndRotation does nothing while none exists. Each move raises OnBeganMoveTo at once
 * and OnReachedNewPosition once, when eased progress reaches the trigger point or when the loop
 * ends. Both events carry the static currentTargetLocation: preset moves set it, transform moves
 * set it to Unknown, and raw and offset moves leave it as it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Payload for both movement events: a position and the location name current when the event is
/// raised.
/// </summary>
public class ReachedNewPositionArgs : EventArgs
{
    public Vector3 Position;
    public LocationName CurrentLocationName;
    public ReachedNewPositionArgs(Vector3 position, LocationName currentCameraLocation)
    {
        Position = position;
        CurrentLocationName = currentCameraLocation;
    }
}

public class CameraParent : MonoBehaviour
{
    public static EventHandler<ReachedNewPositionArgs> OnReachedNewPosition = delegate
    { };

    public static EventHandler<ReachedNewPositionArgs> OnBeganMoveTo = delegate
    { };

    public struct TransformAnalogue
    {
        public Vector3 position;
        public Quaternion rotation;
    }

	/// <summary>
	/// Preset poses keyed by location, with Euler angles in degrees. GetTransform throws for names
	/// not listed here, such as Unknown, while the move methods simply skip such names.
	/// </summary>
	static Dictionary<LocationName, TransformAnalogue> transformEnumMap = new Dictionary<LocationName, TransformAnalogue>()
	{
        { LocationName.StartingPosition, new TransformAnalogue(){ position = new Vector3(0, 1.979f, 0), rotation = Quaternion.Euler(-18.696f, -2.597f, 2.789f) } },
        { LocationName.CharacterSelection, new TransformAnalogue(){ position = new Vector3 (0, 0.76f, -1.48f), rotation = Quaternion.Euler(0, 0, 0) } },
        { LocationName.Default, new TransformAnalogue(){ position = new Vector3(0, 0.9f, -2f), rotation = Quaternion.Euler(0f, 0f, 0f) } },
        { LocationName.Reaction, new TransformAnalogue(){ position = new Vector3(0, 1.05f, 0), rotation = Quaternion.Euler(4, 180, 0) } },
        { LocationName.ChoiceIntro, new TransformAnalogue(){ position = new Vector3(0, 0.71f, 0.35f), rotation = Quaternion.Euler(-25.617f, 0, 0) } },
        { LocationName.ChoiceCarousel, new TransformAnalogue(){ position = new Vector3(0, 1.2f, 0.6f), rotation = Quaternion.Euler(-12.24f, 0, 0) } },
    };

    /// <summary>
    /// Added to the y of the ChoiceIntro and ChoiceCarousel presets only.
    /// </summary>
    public static float HeightOffset = 0f;
    /// <summary>
    /// Static, so the cycle position is shared across all calls and instances.
    /// </summary>
    static float[] offsets = { -1f, 0f, 1f };
    static int offsetCounter = 0;

    [SerializeField]
    public AnimationCurve CameraEase;

    [SerializeField]
    public Ease DefaultEase;
    
    [SerializeField]
    public float CurveTriggerTime;

    public static TransformAnalogue GetTransform(LocationName n)
    {
        return transformEnumMap[n];
    }

    private static CameraParent instance;
    private static LocationName currentTargetLocation;
    // The move under way; a new move stops it, so only the newest move reports arrival.
    private Coroutine currentMove;

	void Awake()
	{
        // Runs on every Awake, a duplicate's included. Handlers that these static fields still
        // hold from earlier objects are dropped.
        ClearListeners();
        if (instance != null)
        {
            Debug.LogWarning("CameraParent has already been initialized");
            return;
        }
        instance = this;
    }

    public static void ClearListeners()
    {
        CameraParent.OnReachedNewPosition = delegate
        { };

        CameraParent.OnBeganMoveTo = delegate
        { };
    }

    /// <summary>
    /// Reads instance.DefaultEase, so an instance must already be registered.
    /// </summary>
    public static void MoveToPresetLocation(LocationName presetPosition, float time = 1f)
    {
        MoveToPresetLocation(presetPosition, time, instance.DefaultEase);
    }

    public static void MoveToPresetLocation(LocationName presetPosition, float time, Ease ease)
    {
        TransformAnalogue t;
        if (transformEnumMap.TryGetValue(presetPosition, out t))
        {
            // Set before the move starts so that OnBeganMoveTo already reports the new location.
            currentTargetLocation = presetPosition;
            Vector3 pos = t.position;
            if(presetPosition == LocationName.ChoiceIntro || presetPosition == LocationName.ChoiceCarousel)
            {
                pos.y += HeightOffset;
            }
            MoveToPositionAndRotation(pos, t.rotation, time, ease);
        }
    }

    public static void MoveToRandomDefaultOffset()
    {
        TransformAnalogue t;
        if (transformEnumMap.TryGetValue(LocationName.Default, out t))
        {
            float xShift = 0.3f;
            // Successive calls shift x by -0.3, 0, 0.3, then -0.3 again.
            float currentX = offsets[offsetCounter] * xShift;
            offsetCounter = (offsetCounter + 1) % offsets.Length;
            // A zero duration makes the first step's delta infinite, which ExecuteMove clamps to
            // 1, so the camera snaps in one frame.
            MoveToPositionAndRotation(t.position + new Vector3(currentX, 0, 0), t.rotation, 0f, Ease.SmootherStep);
        }
    }

    public static void MoveToTransform(Transform transform, float time, Ease ease = Ease.SmootherStep)
    {
        currentTargetLocation = LocationName.Unknown;
        MoveToPositionAndRotation(transform.position, transform.rotation, time, ease);
    }

    public static void MoveToPositionAndRotation(Vector3 position, Quaternion rotation, float time, Ease ease = Ease.SmootherStep)
    {
        if (instance != null)
        {
            // Raised before any previous move is stopped, so listeners hear of every requested
            // move, even one that later gets interrupted.
            OnBeganMoveTo(instance, new ReachedNewPositionArgs(position, currentTargetLocation));
            if (instance.currentMove != null)
            {
                instance.StopCoroutine(instance.currentMove);
            }
            instance.currentMove = instance.StartCoroutine(instance.ExecuteMove(position, rotation, time, ease));
        }
    }

    IEnumerator ExecuteMove(Vector3 position, Quaternion rotation, float time, Ease ease)
    {
        // Starts from the current pose, so a move started during another stops it and begins
        // wherever the camera is.
        Vector3 startingPosition = transform.position;
        Quaternion startingRotation = transform.rotation;

        bool triggered = false;
        // Only Curve can report arrival early; every other ease reports on the frame that progress
        // reaches 1.
        float triggerTime = TriggerTime(ease);

        float delta = 0;
        while(delta < 1)
        {
            // Progress is the fraction of time elapsed. A 1 second move at 60 FPS takes about 60
            // frames, and the last step may overshoot, e.g. to 1.01.
            delta += Time.deltaTime / time;
            if(delta == Mathf.Infinity)
            {
                delta = 1;
            }
            float transformedDelta = TransformEase(delta, ease);
            // Vector3.Lerp and Quaternion.Slerp clamp t to [0, 1], so an overshooting eased value
            // still lands exactly on the target.
            transform.position = Vector3.Lerp(startingPosition, position, transformedDelta);
            transform.rotation = Quaternion.Slerp(startingRotation, rotation, transformedDelta);
            if(!triggered && delta >= triggerTime)
            {
                triggered = true;
                OnReachedNewPosition(this, new ReachedNewPositionArgs(position, currentTargetLocation));
            }
            yield return null;
        }
        // Reached only if the trigger point was never passed, e.g. CurveTriggerTime 1.5 while
        // progress ends near 1.01. This event reports the camera's actual final position.
        if (!triggered)
        {
            OnReachedNewPosition(this, new ReachedNewPositionArgs(transform.position, currentTargetLocation));
        }
    }

    float TriggerTime(Ease ease)
    {
        if(ease == Ease.Curve)
        {
            return CurveTriggerTime;
        }
        return 1f;
    }

    /// <summary>
    /// Maps progress to eased progress, with 0 going to 0 and 1 to 1. Smoothstep at 0.5 gives
    /// 3·0.25 − 2·0.125 = 0.5.
    /// </summary>
    float TransformEase(float value, Ease ease)
    {
        float t = value;
        switch (ease)
        {
            case Ease.Linear:
                return value;
            case Ease.Smoothstep:
                return 3 * value * value - 2 * value * value * value;
            case Ease.SmootherStep:
                float x3 = value * value * value;
                float x4 = x3 * value;
                float x5 = x4 * value;
                return 6 * x5 - 15 * x4 + 10 * x3;
            case Ease.Cubic:
                // At 0.25 the ease-in half gives 4·0.015625 = 0.0625.
                return t < 0.5 ? 4 * t * t * t : (t - 1) * (2 * t - 2) * (2 * t - 2) + 1;
            case Ease.Quart:
                // The branch is chosen on the original t before --t lowers it by 1: at 0.75, t
                // becomes −0.25 and the result is 1 − 8·0.00390625 = 0.96875.
                return t < 0.5 ? 8 * t * t * t * t : 1 - 8 * (--t) * t * t * t;
            case Ease.Quint:
                // At 0.75 this gives 1 + 16·(−0.25)^5 = 0.984375.
                return t < 0.5 ? 16 * t * t * t * t * t : 1 + 16 * (--t) * t * t * t * t;
            case Ease.Curve:
                return CameraEase.Evaluate(t);
            default:
                // Any other ease returns 0, which holds the starting pose for the whole move.
                return 0;
        }
    }
}
