/*
 * Tilts this object slightly with the device gyroscope, measured against a reference attitude. The
 * reference drifts toward the current attitude, so a held tilt fades back to the base rotation.
 */
using UnityEngine;

public class GyroBehaviour : MonoBehaviour
{
    Quaternion baseRotation;
    // NaN until the first Update takes the device's attitude as the reference.
    Quaternion gyroBaseRotation = new Quaternion(float.NaN, float.NaN, float.NaN, float.NaN);

    float resetTime = 1.5f;
    float rotationWeight = 0.05f;

    void Start()
    {
        baseRotation = transform.localRotation;
        Input.gyro.enabled = true;
    }

    void Update()
    {
        if (float.IsNaN(gyroBaseRotation.x + gyroBaseRotation.y + gyroBaseRotation.z + gyroBaseRotation.w))
        {
            gyroBaseRotation = Input.gyro.attitude;
        }
        else
        {
            // Each frame the reference moves Time.deltaTime / 1.5 of the way toward the current
            // attitude, about 1.1% per frame at 60 FPS.
            gyroBaseRotation = Quaternion.Slerp(gyroBaseRotation, Input.gyro.attitude, Time.deltaTime / resetTime);
        }

        GyroModifyCamera();
    }

    void GyroModifyCamera()
    {
        // Applies 5% of the gyro offset. GyroToUnity keeps pitch and turns roll, negated, into
        // yaw.
        transform.localRotation = Quaternion.Slerp(baseRotation, baseRotation * GyroToUnity(Input.gyro.attitude * Quaternion.Inverse(gyroBaseRotation)), rotationWeight);
    }

    private static Quaternion GyroToUnity(Quaternion q)
    {
        Vector3 euler = q.eulerAngles;
        return Quaternion.Euler(euler.x, -euler.z, 0);
    }
}
