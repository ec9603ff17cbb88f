/*
 * LateUpdate finds the scene's CameraScript and then, while moveCamera is on, copies this object's
 * position and rotation onto it. M toggles following, P toggles pause, and N steps one frame while
 * paused.
 */
using UnityEngine;

/// <summary>
/// Helps with taking screenshots for previews by allowing framing through the editor's scene camera, and pausing of animations.
/// </summary>
[RemoveForBuild]
public class ScreenshotAssist : MonoBehaviour
{
    public bool pause;
    public bool nextFrame;

    public bool moveCamera;
    
    private Transform cameraTransform;
    private Camera previewCamera;
    private bool currentlyPaused;
    void Start()
    {
        previewCamera = GetComponent<Camera>();
        if (previewCamera)
        {
            // Disabled so it does not render; its transform still supplies the pose that is
            // copied.
            previewCamera.enabled = false;
        }
    }

    void LateUpdate()
    {
        if (cameraTransform)
        {
            if(Input.GetKeyDown(KeyCode.M))
            {
                moveCamera = !moveCamera;
            }

            if(moveCamera)
            {
                cameraTransform.SetPositionAndRotation(transform.position, transform.rotation);
            }
        }
        else
        {
            cameraTransform = FindObjectOfType<CameraScript>().transform;
        }

        if(Input.GetKeyDown(KeyCode.P))
        {
            pause = !pause;
        }
        if (pause)
        {
            if (Input.GetKeyDown(KeyCode.N))
            {
                nextFrame = true;
            }

            // A step sets timeScale to 1 for one frame, and the next LateUpdate sets it back to 0.
            if(nextFrame)
            {
                Time.timeScale = 1;
                nextFrame = false;
            }
            else
            {
                Time.timeScale = 0f;
            }
            currentlyPaused = true;
        }
        else if(currentlyPaused)
        {
            // Restores timeScale only once, on the frame pause is turned off.
            Time.timeScale = 1f;
            currentlyPaused = false;
        }
    }
}
