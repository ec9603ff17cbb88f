/*
 * Records a camera path and replays it from the Inspector. LateUpdate samples the game camera's
 * position and rotation into two parallel lists while isRecording is on. OnValidate saves the
 * camera pose when isPreviewing turns on, jumps to the sample picked by previewFracttion, and
 * restores the saved pose when previewing turns off.
 */
using System.Collections.Generic;
using UnityEngine;

[RemoveForBuild(DestroyGameObject = true)]
public class CameraRecorder : MonoBehaviour
{
    public bool isPreviewing = false;
    [Range(0, 1)]
    public float previewFracttion = 0;

    [Space]
    public bool isRecording = false;
    [Space]
    public List<Vector3> positions;
    public List<Quaternion> rotations;
    /// <summary>
    /// A sample is taken every recordInterval + 1 frames: 3 gives timer 3, 2, 1, 0, then record.
    /// </summary>
    public int recordInterval = 3;
    private int recordTimer;

    bool currentlyRecording;
    private Transform cameraTransform;

    void LateUpdate()
    {
        if (isRecording != currentlyRecording)
        {
            currentlyRecording = isRecording;
            if (currentlyRecording)
            {
                positions.Clear();
                rotations.Clear();
            }
        }

        if (!currentlyRecording)
            return;

        // The timer is not reset when recording restarts, so the first sample of a new take may
        // wait up to recordInterval frames.
        if (recordTimer > 0)
        {
            recordTimer--;
            return;
        }

        var cam = Globals.cameraScript.transform;

        positions.Add(cam.position);
        rotations.Add(cam.rotation);

        recordTimer = recordInterval;
    }

    bool currentlyPreviewing;
    Vector3 previousCameraPos;
    Quaternion previousCameraRot;

    void OnValidate()
    {
        if (!this.enabled || !this.gameObject.activeInHierarchy)
            return;

        if (isPreviewing != currentlyPreviewing)
        {
            currentlyPreviewing = isPreviewing;

            if (!cameraTransform)
                cameraTransform = FindObjectOfType<CameraScript>().transform;

            if (currentlyPreviewing)
            {
                previousCameraPos = cameraTransform.position;
                previousCameraRot = cameraTransform.rotation;
            }
            else
            {
                cameraTransform.SetPositionAndRotation(previousCameraPos, previousCameraRot);
            }
        }

        if (isPreviewing)
        {
            if (!cameraTransform)
                cameraTransform = FindObjectOfType<CameraScript>().transform;

            if (cameraTransform && positions.Count > 0)
            {
                // With 10 samples, 0.5 gives index 5 and 1.0 rounds to 10, which is clamped to 9;
                // rotations uses the same index because both lists are filled together.
                var index = Mathf.Min(Mathf.RoundToInt(positions.Count * previewFracttion), positions.Count - 1);
                cameraTransform.SetPositionAndRotation(positions[index], rotations[index]);
            }
        }
    }
}
