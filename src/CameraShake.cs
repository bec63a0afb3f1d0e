/*
 * Shakes a camera by overriding its world-to-camera matrix, leaving its transform untouched. Shake
 * queues timed requests and turns the effect on. On each OnPreCull, expired requests are dropped
 * first. Then, per axis, the strongest damped request is chosen, and a sine offset from it is
 * applied in the camera's local space. When no requests remain, or Cancel is called, Stop resets
 * the camera so it again derives its view from its transform.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class CameraShake : MonoBehaviour
{
    public class ShakeRequest
    {
        public float StartTime;
        public float Duration;
        public Vector3 Frequency;
        public Vector3 Power;
    }

    /// <summary>
    /// Must be assigned before the component is enabled, or OnEnable switches the component off.
    /// SetTargetCamera can assign it at runtime.
    /// </summary>
    [SerializeField] private Camera targetCamera;

    private Matrix4x4 applyMatrix;
    /// <summary>
    /// Gates the per-frame work in OnPreCull. Only Shake sets it true, and only Stop clears it.
    /// </summary>
    private bool shakeEnabled = false;
    private List<ShakeRequest> shakeRequests = new List<ShakeRequest>();

    [UnityHandler]
    private void OnEnable()
    {
        if (!targetCamera)
        {
            enabled = false;
        }
    }

    [UnityHandler]
    private void OnDisable()
    {
        Cancel();
    }

    [UnityHandler]
    private void OnPreCull()
    {
        // The flag is checked first, so an idle shaker never touches the camera's matrix.
        if (!shakeEnabled)
        {
            return;
        }

        // Expired requests are dropped before mixing. When none are left, the matrix is reset once
        // and shaking stops.
        ValidateShakeRequests();
        if (shakeRequests.Count == 0)
        {
            Stop();
            return;
        }

        Vector3 power;
        Vector3 frequency;
        GetShake(out power, out frequency);

        var vector3 = Vector3.zero;
        // Multiplying by 2π makes each frequency component a rate in cycles per second of unscaled
        // time. With frequency.x = 2 and power.x = 0.1, x swings between -0.1 and +0.1 twice a
        // second.
        var timeValue = Time.unscaledTime * Mathf.PI * 2.0f;

        vector3.x = Mathf.Sin(timeValue * frequency.x) * power.x;
        vector3.y = Mathf.Sin(timeValue * frequency.y) * power.y;
        vector3.z = Mathf.Sin(timeValue * frequency.z) * power.z;

        // Rotating the offset by the camera's rotation makes the shake move along the camera's own
        // axes, whatever way it faces.
        this.applyMatrix = GetWorldToCameraMatrix(
            targetCamera.transform.position + targetCamera.transform.rotation * vector3,
            targetCamera.transform.rotation
        );
        targetCamera.worldToCameraMatrix = applyMatrix;
    }


    public void Shake(Vector3 frequncy, Vector3 power, float duration)
    {
        shakeRequests.Add(
            new ShakeRequest
            {
                StartTime = Time.unscaledTime,
                Duration = duration,
                Frequency = frequncy,
                Power = power
            }
        );
        shakeEnabled = true;
    }

    public void Cancel()
    {
        shakeRequests.Clear();
        Stop();
    }

    public void SetTargetCamera(Camera camera)
    {
        // The old camera's matrix is reset before the reference is replaced. Otherwise the old
        // camera could stay frozen at a shaken view.
        Cancel();
        this.targetCamera = camera;

        // Re-enabling runs OnEnable, which switches the component off again if the new camera is
        // null.
        if (!this.enabled)
            this.enabled = true;
    }

    private void Stop()
    {
        if (targetCamera)
        {
            targetCamera.ResetWorldToCameraMatrix();
        }
        shakeEnabled = false;
    }

    private Matrix4x4 GetWorldToCameraMatrix(Vector3 position, Quaternion rotation)
    {
        // The inverse of the camera's TRS gives world-to-local. Negating the third row flips Z to
        // match Unity's view-space convention, where the camera looks down negative Z.
        var matrix = Matrix4x4.TRS(position, rotation, Vector3.one).inverse;
        matrix.m20 = -matrix.m20;
        matrix.m21 = -matrix.m21;
        matrix.m22 = -matrix.m22;
        matrix.m23 = -matrix.m23;

        return matrix;
    }


    /// <summary>
    /// For each axis, the request with the largest damped power wins, and that request's frequency
    /// is used for the axis. Components start at zero and need a strictly greater value to win. An
    /// axis where every request has zero or negative power therefore ends with zero power and zero
    /// frequency.
    /// </summary>
    private void GetShake(out Vector3 power, out Vector3 frequency)
    {
        power = Vector3.zero;
        frequency = Vector3.zero;

        for (int i = 0; i < shakeRequests.Count; i++)
        {
            ShakeRequest request = shakeRequests[i];

            // Progress runs from 0 at StartTime to 1 at StartTime + Duration, clamped. The damper
            // 1 - CubicOut(progress) starts at 1, so a fresh request shakes at full power.
            float amount = Mathf.Clamp01((Time.unscaledTime - request.StartTime) / request.Duration);
            float damper = 1 - Easing.CubicOut(amount);

            var convertedValue = request.Power * damper;
            if (convertedValue.x > power.x)
            {
                power.x = convertedValue.x;
                frequency.x = request.Frequency.x;
            }
            if (convertedValue.y > power.y)
            {
                power.y = convertedValue.y;
                frequency.y = request.Frequency.y;
            }
            if (convertedValue.z > power.z)
            {
                power.z = convertedValue.z;
                frequency.z = request.Frequency.z;
            }
        }
    }

    private void ValidateShakeRequests()
    {
        for (int i = 0; i < shakeRequests.Count; i++)
        {
            var request = shakeRequests[i];
            if (request.StartTime + request.Duration < Time.unscaledTime)
            {
                // Decrementing i re-checks the element that shifted into this index after the
                // removal.
                shakeRequests.RemoveAt(i);
                i--;
            }
        }
    }
}
