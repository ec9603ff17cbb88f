/*
 * Shakes the camera after StartShake zeroes a timer. In play mode, each LateUpdate samples four
 * Shake curves at the elapsed time to set the camera's local rotation and the compositor field of
 * view. The x and fov baselines are refreshed from Globals.cameraScript every frame.
 */
using System;
using CameraShake;
using UnityEngine;



[ExecuteInEditMode]
public class CameraShakeTest : MonoBehaviour
{
    private Camera cam;

    public float time;
    public bool autoStart;

    [Serializable]
    public struct Shake
    {
        public float height;
        public float offset;
        public float impulseWidth;
        public float oscillatorWidth;
        public float oscillatorOffset;

        /// <summary>
        /// The pulse sqrt(x)*impulseWidth*e^(1 - sqrt(x)*impulseWidth) is 0 at x = 0 and peaks at 1
        /// when sqrt(x)*impulseWidth = 1, for example x = 0.25 for width 2.
        /// </summary>
        public float Sample(float x)
        {
            var impulse = Mathf.Sqrt(x) * impulseWidth * Mathf.Exp(1 - Mathf.Sqrt(x) * impulseWidth);
            return Mathf.Sin((Mathf.Log(x + 1) * oscillatorWidth + oscillatorOffset) * Mathf.PI * 2) * impulse * height;
        }
    }

    public Shake fov;
    public Shake x;
    public Shake y;
    public Shake z;

    private void OnEnable()
    {
        if (autoStart)
        {
            StartShake();
        }
    }

    private float timer = 100;

    private void Start()
    {
        if (Application.isPlaying)
        {
            cam = Globals.cameraScript.GetComponent<Camera>();
        }
    }

    private float FovToHeight(float fov)
    {
        return 2f * Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
    }

    private float HeightToFov(float height)
    {
        return 2f * Mathf.Atan(height * 0.5f) * Mathf.Rad2Deg;
    }

    public void StartShake()
    {
        timer = 0;
    }

    private void LateUpdate()
    {
        if (cam == null)
        {
            return;
        }
        timer += Time.deltaTime;
        if (timer < time + 6.5f)
        {
            // 1 until timer reaches time, then falls to 0 at time + 6.5; with time 1 and timer
            // 4.25 it is 0.5.
            float amount = Mathf.InverseLerp(time + 6.5f, time, timer);
            x.offset = Globals.cameraScript.GetCurrentAngle();
            fov.offset = Globals.cameraScript.GetStartFOV();
            cam.transform.localRotation = Quaternion.Euler(new Vector3(
                    x.Sample(timer) * amount + x.offset,
                    y.Sample(timer) * amount + y.offset,
                    z.Sample(timer) * amount + z.offset));
            
            // A fov sample of 0 keeps fov.offset, since e^0 leaves the frustum height unchanged.
            cam.GetComponent<CompositorParams>().fieldOfView =
                Mathf.Lerp(HeightToFov(Mathf.Exp(fov.Sample(timer)) * FovToHeight(fov.offset)), fov.offset, 1f - amount);
        }
    }
}
