/*
 * Shifts and zooms the game camera toward this object while the OrbBot's orb is in place.
 * LateUpdate first enables or disables the effect from the orb state. It then eases fadeInFrac
 * between 0 and 1 at 0.5 per second. That fraction scales the custom target's offset from the
 * player, an external zoom and an angle offset. Once the effect has fully faded out, the camera
 * target is handed back.
 */
using Gameplay;
using UnityEngine;

public class OrbBotCameraController : MonoBehaviour
{
    public OrbBot orbBot;

    public bool autoEnableDisable = true;

    private float _currentBlendBoxWeight;

    private bool _enabled;

    public CameraBlendBoxTranslateFromPivot camBlendBoxPivot;

    public Transform customCameraTarget;

    public float cameraAngle;

    public float offsetX;

    public float externalZoomMax = 1.35f;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    public float xzTranslationScaleMax = 0.25f;

    public float camMaxDistance = 25f;

    private float fadeInFrac;

    private bool fadeInFrozen;

    public bool useDistanceCurve;

    public AnimationCurve distanceCurve;

    private void Start()
    {
        if ((bool)this.camBlendBoxPivot)
        {
            // Created at runtime and registered with the blend box, so the externalZoom set below
            // reaches it.
            this.externalCameraBlendBoxModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            this.camBlendBoxPivot.AddExternalModifier(this.externalCameraBlendBoxModifier);
        }
    }

    public void Enable()
    {
        if (this._enabled)
        {
            return;
        }
        // The custom target starts at the player before it takes over the camera.
        if (Globals.cameraScript.target != this.customCameraTarget)
        {
            this.customCameraTarget.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget(this.customCameraTarget);
        }
        this._enabled = true;
    }

    public void Disable()
    {
        this._enabled = false;
    }

    private void UpdateIsEnabled()
    {
        if (!this.orbBot.orbContainer)
        {
            return;
        }
        if (!this._enabled)
        {
            // Enabled only while the orb sits fully in place and the bot is not attached to a
            // receiver; if either fails, it is disabled.
            if (this.orbBot.orbContainer.OrbFullyInPlace() && !this.orbBot.OrbBotIsAttachedToReceiver())
            {
                this.Enable();
            }
        }
        else if (!this.orbBot.orbContainer.OrbFullyInPlace() || this.orbBot.OrbBotIsAttachedToReceiver())
        {
            this.Disable();
        }
    }

    public void FreezeFadeIn()
    {
        this.fadeInFrozen = true;
    }

    public void UnFreezeFadeIn()
    {
        this.fadeInFrozen = false;
    }

    private void LateUpdate()
    {
        this.UpdateIsEnabled();
        if (!this._enabled && this.fadeInFrac <= 0f)
        {
            return;
        }
        Vector3 vector = base.transform.position - Globals.player.transform.position;
        vector.y = 0f;
        // The value is 0 at a flat distance of 5 units or less and 1 at camMaxDistance or more; 15
        // units with the default 25 gives 0.5.
        float value = Mathf.InverseLerp(5f, this.camMaxDistance, vector.magnitude);
        if (this.useDistanceCurve)
        {
            value = this.distanceCurve.Evaluate(value);
        }
        if (this._enabled)
        {
            // Freezing only pauses the rise; fading out still runs.
            if (!this.fadeInFrozen)
            {
                this.fadeInFrac = Mathf.MoveTowards(this.fadeInFrac, 1f, Time.deltaTime * 0.5f);
            }
        }
        else
        {
            this.fadeInFrac = Mathf.MoveTowards(this.fadeInFrac, 0f, Time.deltaTime * 0.5f);
            if (this.fadeInFrac <= 0f && Globals.cameraScript.target == this.customCameraTarget)
            {
                Globals.cameraScript.SetCameraTarget(null);
            }
        }
        // At full range the offset is capped at camMaxDistance along the same direction.
        if (value >= 1f)
        {
            vector = vector.normalized * this.camMaxDistance;
        }
        // At 15 units with the defaults and a full fade, the target moves 15 × 0.25 × 0.5 = 1.875
        // units toward this object, plus offsetX along world X.
        this.customCameraTarget.position = Globals.player.transform.position + vector * (this.xzTranslationScaleMax * value) * this.fadeInFrac + Vector3.right * this.offsetX;
        if ((bool)this.externalCameraBlendBoxModifier)
        {
            this.externalCameraBlendBoxModifier.externalZoom = value * this.externalZoomMax * this.fadeInFrac;
        }
        // A cameraAngle of -50 or lower leaves the camera angle untouched.
        if (this.cameraAngle > -50f)
        {
            Globals.cameraScript.SetTargetAngleOffset(this.cameraAngle * this.fadeInFrac, false);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawSphere(this.customCameraTarget.transform.position, 1f);
    }
}
