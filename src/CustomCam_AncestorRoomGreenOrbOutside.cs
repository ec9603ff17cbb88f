using Gameplay;
using UnityEngine;

public class CustomCam_AncestorRoomGreenOrbOutside : MonoBehaviour
{
    public AnimationCurve insideFracCurve;

    public Transform roomCenter;

    public CameraBlendBoxTranslateFromPivot cameraBlendBoxPivot;

    public Transform pullPuzzleCameraPivot;

    private float camAngleOffsetOutside;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    private void Start()
    {
        externalCameraBlendBoxModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        cameraBlendBoxPivot.AddExternalModifier(externalCameraBlendBoxModifier);
    }

    private void Update()
    {
        // Offset from the player to the room centre; every term below is driven by it, so its sign
        // picks which side the camera leans to.
        Vector3 vector = roomCenter.position - Globals.player.transform.position;
        // Inside fraction: 0 at 17 units or more from the centre, 1 at 4 units or less, so 10.5
        // units gives 0.5 before the curve reshapes it.
        float num = Mathf.InverseLerp(17f, 4f, vector.magnitude);
        num = insideFracCurve.Evaluate(num);
        // Capped at plus or minus 10 per axis so the inside term stays bounded far from the room.
        float num2 = Mathf.Min(Mathf.Abs(vector.x), 10f) * Mathf.Sign(vector.x);
        float num3 = Mathf.Min(Mathf.Abs(vector.z), 10f) * Mathf.Sign(vector.z);
        float num4 = vector.x * 0.05f;
        if (vector.x < 0f)
        {
            // When the player is on the positive-x side, the base shift becomes positive and three
            // times steeper than on the other side.
            num4 = (0f - vector.x) * 0.15f;
        }
        float x = num4 + num2 * num * 0.35f;
        float num5 = vector.z * 0.15f + num3 * num * 0.15f + 0.6f * num;
        if (vector.z < 0f)
        {
            num5 = vector.z * 0.15f + num3 * num * 0.35f + 0.6f * num;
        }
        // Fully outside and below the centre, the whole z shift is replaced by a small capped
        // term.
        if (num5 < 0f && num <= 0f)
        {
            num5 = num3 * 0.1f;
        }
        num5 += 1f * (1f - num);
        externalCameraBlendBoxModifier.externalAngle = camAngleOffsetOutside - 5f * num;
        Vector3 vector2 = pullPuzzleCameraPivot.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
        float num6 = Mathf.InverseLerp(0f, 8f, vector2.x);
        Vector3 vector3 = -Vector3.right * num6 * 2f;
        Vector3 vector4 = new Vector3(x, 0f, num5);
        vector4 += vector3;
        externalCameraBlendBoxModifier.externalOffset.x = vector4.x;
        externalCameraBlendBoxModifier.externalOffset.z = vector4.z;
        // Zoom runs from 0.85 fully outside to -0.1 fully inside.
        externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(0.85f, -0.1f, num);
        // Follow speed scales from 1x outside up to 4.45x fully inside.
        Globals.cameraScript.SetLerpSpeedScale(1f + 3.45f * num);
    }
}
