/*
 * Leans the camera toward a portal center based on the player's horizontal offset from it, through
 * an external modifier on a blend pivot. DisableCustomCamera and EnableCustomCamera only set a
 * flag. Update fades an enabled fraction toward 0 or 1, and a curve maps that fraction to a scale
 * on the offset.
 */
using UnityEngine;

public class CustomCam_Ch1MainHubRoom : MonoBehaviour
{
    public Transform portalCenterTransform;

    public CameraBlendBoxTranslateFromPivot camBlendPivot;

    public AnimationCurve cameraDisableCurve;

    private float enabledFrac = 1f;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    private bool isDisabled;

    private void Start()
    {
        externalCameraBlendBoxModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camBlendPivot.AddExternalModifier(externalCameraBlendBoxModifier);
    }

    public void DisableCustomCamera()
    {
        isDisabled = true;
    }

    public void EnableCustomCamera()
    {
        isDisabled = false;
    }

    private void Update()
    {
        if (isDisabled)
        {
            float t = 0.05f;
            // Fading out runs at 0.05 per second when the player stands still and up to 0.3 per
            // second at speed 6 or more (squared speed 36).
            t += 0.25f * Mathf.InverseLerp(0f, 36f, Globals.player.GetVelocity().sqrMagnitude);
            enabledFrac = Mathf.MoveTowards(enabledFrac, 0f, Time.deltaTime * t);
        }
        else
        {
            enabledFrac = Mathf.MoveTowards(enabledFrac, 1f, Time.deltaTime * 0.28f);
        }
        Vector3 vector = portalCenterTransform.position - Globals.player.transform.position;
        // Clamps each axis to ±20, where the later 6..20 ramp is already full.
        if (Mathf.Abs(vector.x) > 20f)
        {
            vector.x = Mathf.Sign(vector.x) * 20f;
        }
        if (Mathf.Abs(vector.z) > 20f)
        {
            vector.z = Mathf.Sign(vector.z) * 20f;
        }
        // Within 6 units on an axis there is no lean; at 13 units the ramp is 0.5, giving a lean
        // of 1.375.
        float t2 = Mathf.InverseLerp(6f, 20f, Mathf.Abs(vector.x));
        float t3 = Mathf.InverseLerp(6f, 20f, Mathf.Abs(vector.z));
        Vector3 zero = Vector3.zero;
        zero.x = Mathf.Sign(vector.x) * t2 * 2.75f;
        zero.z = Mathf.Sign(vector.z) * t3 * 2.75f;
        // A constant 0.5 pull toward -Z, which the curve also scales.
        zero.z -= 0.5f;
        externalCameraBlendBoxModifier.externalOffset = zero * cameraDisableCurve.Evaluate(enabledFrac);
    }
}
