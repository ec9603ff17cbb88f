/*
 * As an egg moves along a pivot's X axis, adds a forward offset through an external modifier and
 * scales the pivot's own translateOffset2.z from zero up to its starting value.
 */
using UnityEngine;

public class CustomCam_Bul_RemoteEggAndLift : MonoBehaviour
{
    public CameraBlendBoxTranslateFromPivot camPivot;

    public Transform eggTransform;

    public Transform xPivot;

    public float blendDist = 15f;

    public float offsetZ = -3f;

    private float camPivotZTransStartValue;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    private void Start()
    {
        externalCameraBlendBoxModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camPivot.AddExternalModifier(externalCameraBlendBoxModifier);
        // Read once, so later frames scale the original value instead of compounding.
        camPivotZTransStartValue = camPivot.translateOffset2.z;
    }

    private void Update()
    {
        float x = xPivot.worldToLocalMatrix.MultiplyPoint(eggTransform.position).x;
        // Egg local X at 0 or below gives 0, and blendDist or beyond gives 1; with the defaults, X
        // of 7.5 gives an external Z offset of -1.5.
        float blendFrac = Mathf.InverseLerp(0f, blendDist, x);
        externalCameraBlendBoxModifier.externalOffset = Vector3.forward * offsetZ * blendFrac;
        camPivot.translateOffset2.z = camPivotZTransStartValue * blendFrac;
    }
}
