/*
 * Once the player enters a start trigger, fades a camera blend box's override weight from 0 to 1
 * over blendTime with smoothstep easing. When the player enters a reset trigger, it drops the
 * weight back to 0. Start subscribes both handlers, and the handlers set the flags and timer that
 * Update reads.
 */
using UnityEngine;

public class CustomCam_BlendInTeleportBossCamOverTime : MonoBehaviour
{
    public CameraBlendBox cameraBlendBox;

    public float blendTime = 2.5f;

    public CollisionEvents trigger_startBlend;

    public CollisionEvents trigger_reset;

    private bool blendActive;

    private float blendTimer;

    private bool blendFinished;

    private void Start()
    {
        trigger_reset.OnTriggerEnterEvent += Trigger_reset_OnTriggerEnterEvent;
        trigger_startBlend.OnTriggerEnterEvent += Trigger_startBlend_OnTriggerEnterEvent;
    }

    private void Trigger_startBlend_OnTriggerEnterEvent(Collider coll)
    {
        // Ignores re-entry while blendActive is set, so a running blend is not restarted. The flag
        // stays set after the blend finishes, so only the reset trigger allows a new blend.
        if (!blendActive && coll == Globals.player.collider)
        {
            blendActive = true;
            blendTimer = 0f;
            blendFinished = false;
        }
    }

    private void Trigger_reset_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            cameraBlendBox.SetOverrideBlendWeight(0f);
            blendActive = false;
            blendTimer = 0f;
            blendFinished = false;
        }
    }

    private void Update()
    {
        if (blendFinished)
        {
            return;
        }
        if (blendActive)
        {
            blendTimer += Time.deltaTime;
            float value = Mathf.InverseLerp(0f, blendTime, blendTimer);
            value = Mathf.SmoothStep(0f, 1f, value);
            cameraBlendBox.SetOverrideBlendWeight(value);
            // Once the weight reaches 1, Update does nothing until the reset trigger clears
            // blendFinished.
            if (value >= 1f)
            {
                blendFinished = true;
            }
        }
    }
}
