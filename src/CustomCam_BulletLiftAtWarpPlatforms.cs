/*
 * Once a pressure plate goes down, ramps an external modifier's offset and zoom linearly from zero
 * to the configured values over blendTime, then leaves them there.
 */
using UnityEngine;

public class CustomCam_BulletLiftAtWarpPlatforms : MonoBehaviour
{
    public CameraBlendBoxTranslateFromPivot camPivot;

    public PressurePlateInteractive plateInteractive;

    public float blendTime = 2f;

    public Vector3 offSetVector;

    public float offSetZoom;

    private ExternalCameraBlendBoxModifier externalModifier;

    private bool buttonPressed;

    private bool finished;

    private float stateTimer;

    private void Start()
    {
        externalModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camPivot.AddExternalModifier(externalModifier);
        plateInteractive.plateDown += PlateInteractive_plateDown;
    }

    private void PlateInteractive_plateDown()
    {
        // Latched: the plate coming back up does not reverse the blend.
        buttonPressed = true;
    }

    private void Update()
    {
        if (finished)
        {
            return;
        }
        if (buttonPressed)
        {
            stateTimer += Time.deltaTime;
            // With the default of 2 seconds, after 1 second the modifier holds half of
            // offSetVector and offSetZoom.
            float blend = Mathf.InverseLerp(0f, blendTime, stateTimer);
            externalModifier.externalOffset = offSetVector * blend;
            externalModifier.externalZoom = offSetZoom * blend;
            // Updating stops here with the full offset still applied; this class never resets it.
            if (blend >= 1f)
            {
                finished = true;
            }
        }
    }
}
