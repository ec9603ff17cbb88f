using System;
using UnityEngine;

/// <summary>
/// Test the audio system remote play. This class moves a "position" around a circle
/// and periodically marks it with a debug ray.
/// </summary>
public class TestAudioPlayPos : MonoBehaviour
{
    public AudioSourceController ascSound;
    public Transform center;
    [Range(1,10)]public float rotationRadius = 1;
    [Range(0.01f,10)]public float triggerFreq;
    [Range(0.01f, 1)] public float rotationSpeed;
    [ReadOnly] public float triggerPhase;
    [ReadOnly] public float rotationPhase;

    private Vector3 centerPos;

    void Start()
    {
        // The centre is read once, so moving the center transform later does not move the circle.
        centerPos = center.position;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        triggerPhase += triggerFreq * dt;
        rotationPhase += rotationSpeed * dt;
        // The phase is in whole turns, converted to radians. For example, 0.25 gives PI/2, so the
        // offset is (rotationRadius, 0, 0).
        float r = rotationPhase * Mathf.PI * 2.0f;
        Vector3 rotationOffset = new Vector3(Mathf.Sin(r), 0, Mathf.Cos(r)) * rotationRadius;
        Vector3 pos = centerPos + rotationOffset;
        // If a frame spans several trigger periods, one ray is drawn per period, all at the same
        // position.
        while(triggerPhase > 1.0f)
        {
            triggerPhase -= 1.0f;
            Debug.DrawRay(pos, Vector3.up);
        }
        while(rotationPhase > 1.0f)
        {
            rotationPhase -= 1.0f;
        }
    }
}
