/*
 * When an orb enters the pipe, retargets the main camera to a helper transform and slides it from
 * the player toward the orb, optionally registering a look-at on that orb. Control winds down when
 * the player carries that same orb, and the target is handed back once the active fraction fades
 * out or the player walks blendOutDist along a pivot's X axis. Either path clears the camera
 * target and removes the look-at, and OnDestroy removes the look-at as well.
 */
using UnityEngine;

public class CustomCam_Ch1PipePuzzle : MonoBehaviour
{
    public PipeEntrance pipeEntrance;

    public Transform customCamTarget;

    public float maxCamTranslate = 3f;

    public Transform blendOutPivot_useXAxis;

    public float blendOutDist = 12f;

    public LookAt lookAt;

    private bool orbCamActive;

    private float activeFrac;

    private Orb orb;

    private Vector3 orbLerpPos;

    private void OnDestroy()
    {
        if ((bool)lookAt)
        {
            lookAt.RemoveLookAtFromPlayerList();
        }
    }

    private void Update()
    {
        if (!orbCamActive && (bool)pipeEntrance.GetOrbInsidePipe())
        {
            orb = pipeEntrance.GetOrbInsidePipe();
            orbCamActive = true;
            // Starting the helper at the player keeps the camera from jumping when its target
            // switches.
            customCamTarget.position = Globals.player.transform.position;
            if ((bool)lookAt)
            {
                lookAt.AddLookAtToPlayerList();
                lookAt.SetTransformToLookAt(orb.transform);
            }
            Globals.cameraScript.SetCameraTarget(customCamTarget);
            orbLerpPos = orb.transform.position;
        }
        else if (orbCamActive && Globals.player.GetCarriedOrb() == orb)
        {
            if ((bool)lookAt)
            {
                lookAt.RemoveLookAtFromPlayerList();
            }
            orbCamActive = false;
        }
        if (orbCamActive)
        {
            // Fades in over 2 seconds and out over 1 second.
            activeFrac = Mathf.MoveTowards(activeFrac, 1f, Time.deltaTime * 0.5f);
        }
        else
        {
            activeFrac = Mathf.MoveTowards(activeFrac, 0f, Time.deltaTime * 1f);
        }
        float blendOutFrac = 1f;
        if (orbCamActive && blendOutPivot_useXAxis != null)
        {
            Vector3 playerInBlendOutPivot = blendOutPivot_useXAxis.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
            // Player local X of 0 gives 1 and blendOutDist gives 0; once the orb camera is
            // inactive this stays 1.
            blendOutFrac = 1f - Mathf.InverseLerp(0f, blendOutDist, playerInBlendOutPivot.x);
        }
        if (activeFrac > 0f)
        {
            // Smooths the tracked orb position at a rate of 5 per second, so the helper follows a
            // damped position.
            orbLerpPos = Vector3.Lerp(orbLerpPos, orb.transform.position, 5f * Time.deltaTime);
            Vector3 toOrb = orbLerpPos - Globals.player.transform.position;
            float orbDistance = toOrb.magnitude;
            toOrb.Normalize();
            // The offset reaches maxCamTranslate only when the orb is 12 or more units away; at 6
            // units with both fractions full, it is 1.5.
            customCamTarget.position = Globals.player.transform.position + toOrb * maxCamTranslate * Mathf.InverseLerp(0f, 12f, orbDistance) * activeFrac * blendOutFrac;
            // Hands the camera back once fully blended out, but only while this helper is still
            // the camera's target.
            if (blendOutFrac <= 0f && Globals.cameraScript.target == customCamTarget)
            {
                Globals.cameraScript.SetCameraTarget(null);
                if ((bool)lookAt)
                {
                    lookAt.RemoveLookAtFromPlayerList();
                }
            }
        }
        else if (Globals.cameraScript.target == customCamTarget)
        {
            // Reached once activeFrac has faded to zero after the player took the orb.
            Globals.cameraScript.SetCameraTarget(null);
            if ((bool)lookAt)
            {
                lookAt.RemoveLookAtFromPlayerList();
            }
        }
    }
}
