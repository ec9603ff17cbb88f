/*
 * Each frame, steers the camera of a translate-from-pivot blend box by where the player stands
 * relative to a room center, and pushes it toward -X as the player moves along a second pivot's X
 * axis. Start adds an external modifier and registers it with the blend box. Update then
 * overwrites that modifier's angle, X and Z offset and zoom, and scales the camera's lerp speed.
 */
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
        Vector3 toRoomCenter = roomCenter.position - Globals.player.transform.position;
        // Maps distance to the room center onto 0..1: 17 or more gives 0 and 4 or less gives 1, so
        // a distance of 10.5 gives 0.5 before the curve reshapes it.
        float insideFrac = Mathf.InverseLerp(17f, 4f, toRoomCenter.magnitude);
        insideFrac = insideFracCurve.Evaluate(insideFrac);
        // Clamps each horizontal component to ±10 and keeps its sign, so far-away positions stop
        // growing the inside-weighted terms.
        float cappedOffsetX = Mathf.Min(Mathf.Abs(toRoomCenter.x), 10f) * Mathf.Sign(toRoomCenter.x);
        float cappedOffsetZ = Mathf.Min(Mathf.Abs(toRoomCenter.z), 10f) * Mathf.Sign(toRoomCenter.z);
        float baseShiftX = toRoomCenter.x * 0.05f;
        if (toRoomCenter.x < 0f)
        {
            baseShiftX = (0f - toRoomCenter.x) * 0.15f;
        }
        float x = baseShiftX + cappedOffsetX * insideFrac * 0.35f;
        float shiftZ = toRoomCenter.z * 0.15f + cappedOffsetZ * insideFrac * 0.15f + 0.6f * insideFrac;
        if (toRoomCenter.z < 0f)
        {
            shiftZ = toRoomCenter.z * 0.15f + cappedOffsetZ * insideFrac * 0.35f + 0.6f * insideFrac;
        }
        // This replacement happens only when the player is fully outside and the Z shift came out
        // negative; it swaps in a small capped term.
        if (shiftZ < 0f && insideFrac <= 0f)
        {
            shiftZ = cappedOffsetZ * 0.1f;
        }
        // Adds up to 1 unit of forward shift as insideFrac falls to 0.
        shiftZ += 1f * (1f - insideFrac);
        externalCameraBlendBoxModifier.externalAngle = camAngleOffsetOutside - 5f * insideFrac;
        Vector3 playerInPullPuzzlePivot = pullPuzzleCameraPivot.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
        // Player local X from 0 to 8 along the pull-puzzle pivot shifts the camera up to 2 units
        // toward -X.
        float pullPuzzleFrac = Mathf.InverseLerp(0f, 8f, playerInPullPuzzlePivot.x);
        Vector3 pullPuzzleShift = -Vector3.right * pullPuzzleFrac * 2f;
        Vector3 offset = new Vector3(x, 0f, shiftZ);
        offset += pullPuzzleShift;
        externalCameraBlendBoxModifier.externalOffset.x = offset.x;
        externalCameraBlendBoxModifier.externalOffset.z = offset.z;
        externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(0.85f, -0.1f, insideFrac);
        // Lerp speed scales from 1 outside to 4.45 fully inside.
        Globals.cameraScript.SetLerpSpeedScale(1f + 3.45f * insideFrac);
    }
}
