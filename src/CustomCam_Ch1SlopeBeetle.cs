/*
 * Zooms two blend pivots, each through its own external modifier, once the player enters a trigger
 * or LoadFinished is called. The zoom weight mixes a timed ramp at 65% with the highest pull
 * amount seen so far at 35%.
 */
using UnityEngine;

public class CustomCam_Ch1SlopeBeetle : MonoBehaviour
{
    public CameraBlendBoxTranslateFromPivot cameraBlendBoxPivot1;

    public CameraBlendBoxTranslateFromPivot cameraBlendBoxPivot2;

    public PullRotater pullRotater;

    public float pivot1ZoomOffset;

    public float pivot2ZoomOffset;

    public float zoomTime;

    public CollisionEvents trigger;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier1;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier2;

    private bool cameraZoomStarted;

    private float timer;

    private float frac2;

    private void Start()
    {
        trigger.OnTriggerEnterEvent += OnOtherTriggerEnter;
        externalCameraBlendBoxModifier1 = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        cameraBlendBoxPivot1.AddExternalModifier(externalCameraBlendBoxModifier1);
        externalCameraBlendBoxModifier2 = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        cameraBlendBoxPivot2.AddExternalModifier(externalCameraBlendBoxModifier2);
    }

    public void LoadFinished()
    {
        cameraZoomStarted = true;
        // Starting the timer at 10 skips ahead, so the timed ramp is already full when zoomTime is
        // 10 or less.
        timer = 10f;
    }

    private void OnOtherTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            cameraZoomStarted = true;
        }
    }

    private void Update()
    {
        if (cameraZoomStarted)
        {
            timer += Time.deltaTime;
            float value = Mathf.InverseLerp(0f, zoomTime, timer);
            // Keeps the highest doubled pull value seen, so the pull part never shrinks; no clamp
            // is applied, so a pull fraction above 0.5 makes it exceed 1.
            frac2 = Mathf.Max(frac2, pullRotater.GetPullFracValue() * 2f);
            // With value 1 and frac2 1 the full offset applies; with value 0.5 and frac2 0, 32.5%
            // of it applies.
            externalCameraBlendBoxModifier1.externalZoom = pivot1ZoomOffset * (0.65f * value + 0.35f * frac2);
            externalCameraBlendBoxModifier2.externalZoom = pivot2ZoomOffset * (0.65f * value + 0.35f * frac2);
        }
    }
}
