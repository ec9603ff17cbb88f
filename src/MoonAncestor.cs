/*
 * Runs a statue that is charged and then awakens. Awake swaps its renderers to a statue material,
 * holds the idle pose and sets every orb shader value to 1. While charging, outside code calls
 * UpdateCharge, PlayChargeAnim and CancelChargeAnim. ActivateAncestor enters the Awake state,
 * restores the materials and starts the effects. During Awake, Update fades the orb light, keeps
 * the trail particles on the root bone and fires a delayed second shake. Once the awake animation
 * completes, Update hides the model and orb and enters Finished. LoadFinished jumps straight to
 * Finished and deactivates the whole object.
 */
using System;
using Welbelor;
using UnityEngine;

using static Welbelor.Save.SaveSystem;

public class MoonAncestor : MonoBehaviour
{
    public LookAt lookAtTrigger;
    [Header("Moon Orb")]
    public MoonOrb moonOrb;

    [Header("Particle FX"), Space]
    public ParticleSystem[] particles;
    public ParticleSystem[] trailParticles;

    [Header("Prefab"), Space]
    public Animator animator;
    public Transform skeletonRoot;
    public Transform moonFollowPivot;
    public new Collider collider;
    public AnimationCurve fadeOutLightCurve;

    [Space]
    public Material statueMaterial;
    public Renderer[] moonAncestorRenderers;
    /// <summary>
    /// Original shared materials, index-matched to moonAncestorRenderers, kept so ActivateAncestor
    /// can restore them after the statue material.
    /// </summary>
    private Material[] _moonAncestorMaterials;

    [Header("Rumble")]
    public RumbleSettings activateRumble;

    [Header("Camera Shake"), Space]
    public CameraShake.CameraShakeSettingsBase launchCameraShake;
    [Space]
    public CameraShake.CameraShakeSettingsBase warpCameraShake;
    public float warpShakeDelay;

    [Space]
    public AnimationCurve transparentCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
    public AnimationCurve unlockCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    public float opaqueDuration = 4f;
    public AnimationCurve opaqueCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    [Space] 
    public float lightChargeIntensity = 35f;
    public float lightActiveIntensity = 70f;

    private static class Anims
    {
        public static readonly int Idle = Animator.StringToHash("Idle");
        public static readonly int Charge = Animator.StringToHash("Charge");
        public static readonly int ChargeCancel = Animator.StringToHash("ChargeCancel");
        public static readonly int Awake = Animator.StringToHash("Awake");
    }
    /// <summary>
    /// Property id used by UpdateCharge to color the volume light material.
    /// </summary>
    private static readonly int ColorProp = Shader.PropertyToID("_Color");

    private enum MyState
    { Idle, Awake, Finished }
    
    /// <summary>
    /// Starts as Idle, the default enum value. UpdateCharge acts only in Idle, Update acts only in
    /// Awake, and nothing in this class leaves Finished.
    /// </summary>
    private MyState myState;

    /// <summary>
    /// Reset to 0 by ActivateAncestor. It also grows while Idle, but it is only read in Awake.
    /// </summary>
    private float stateTimer;

    /// <summary>
    /// Record of position offset from root and orb trail particles. These effects are separated from the model to prevent
    /// bone scaling issues. Instead, we position and rotate them manually to match the root bone.
    /// </summary>
    private Vector3[] _trailParticlePositionOffsets;
    /// <summary>
    /// Each offset is stored as the particle rotation times the inverse root rotation, and is
    /// reapplied as offset times the root rotation.
    /// </summary>
    private Quaternion[] _trailParticleRotationOffsets;

    private Renderer _volumeLightRenderer;
    private Color _volumeLightStartColor;

    /// <summary>
    /// True from ActivateAncestor until Update sees the awake animation finish; MoonChargeDevice
    /// blends its awake camera modifier from this.
    /// </summary>
    public bool isAwakening => myState == MyState.Awake;

    public event Action OnWakeUp;
    public event Action OnLoadFinished;

    void Awake()
    {
        _moonAncestorMaterials = new Material[moonAncestorRenderers.Length];
        for (int i = 0; i < moonAncestorRenderers.Length; i++)
        {
            _moonAncestorMaterials[i] = moonAncestorRenderers[i].sharedMaterial;
            moonAncestorRenderers[i].sharedMaterial = statueMaterial;
        }
        
        //fix animator culling bounding box issue
        animator.keepAnimatorStateOnDisable = true;
        // Plays Idle on layer 0 from normalized time 1, its end.
        animator.Play(Anims.Idle, 0, 1f);

        //prepare moon orb shader animation
        if (moonOrb != null)
        {
            moonOrb.transform.position = moonFollowPivot.position;
            moonOrb.transform.rotation = moonFollowPivot.rotation;
            // All four orb values start at 1. UpdateCharge then drives unlock and transparent
            // through the curves, and ActivateAncestor zeroes them.
            moonOrb.opaque = 1f;     //opaque
            moonOrb.transparent = 1f; //transparent
            moonOrb.unlock = 1f; //unlock
            moonOrb.active = 1f; //active
        }

        //record inverse transforms for trail particles 
        _trailParticlePositionOffsets = new Vector3[trailParticles.Length];
        _trailParticleRotationOffsets = new Quaternion[trailParticles.Length];
        for (int i = 0; i < trailParticles.Length; i++)
        {
            // The position is stored in the root bone's local space, so TransformPoint later gives
            // the matching world point wherever the bone has moved.
            _trailParticlePositionOffsets[i] = skeletonRoot.InverseTransformPoint(trailParticles[i].transform.position);
            _trailParticleRotationOffsets[i] = trailParticles[i].transform.rotation * Quaternion.Inverse(skeletonRoot.rotation);
        }

        // Charge 0 sets the orb to the curves' start values with zero light, and the orb snaps to
        // its pivot before the first frame.
        UpdateCharge(0f);
        UpdateMoonOrbPosition();
    }

    public void LoadFinished()
    {
        // An inactive object also gets no further Update or LateUpdate calls.
        gameObject.SetActive(false);

        myState = MyState.Finished;
        if (lookAtTrigger)
            lookAtTrigger.DeactivateLookAt();

        // Listeners run after the state is Finished, so isAwakening already reads false.
        OnLoadFinished?.Invoke();
    }

    public void ActivateAncestor()
    {
        stateTimer = 0f;
        // Leaving Idle makes later UpdateCharge calls return early, so the charge curves no longer
        // overwrite the orb values.
        myState = MyState.Awake;
        
        //camera shake
        if (launchCameraShake != null)
            CameraShake.CameraShakeManager.Shake(launchCameraShake);

        //start model anim
        animator.Play(Anims.Awake);
        animator.keepAnimatorStateOnDisable = true;

        //position all trail particles to match root bone
        for (int i = 0; i < trailParticles.Length; i++)
        {
            // Trail particles are moved onto the root bone before they start playing, so they emit
            // from the bone's current place.
            trailParticles[i].transform.position = skeletonRoot.TransformPoint(_trailParticlePositionOffsets[i]);
            trailParticles[i].transform.rotation = _trailParticleRotationOffsets[i] * skeletonRoot.rotation;
        }

        //start fx/particle systems
        foreach (var particle in particles)
            particle.Play(true);
        foreach (var particle in trailParticles)
            particle.Play(true);

        //distrupt point light
        if (moonOrb != null)
        {
            moonOrb.pointLight.intensity = lightActiveIntensity;
            moonOrb.unlock = 0f;       //unlock
            moonOrb.transparent = 0f;   // transparent
        }

        //restore model materials
        for (int i = 0; i < moonAncestorRenderers.Length; i++)
            moonAncestorRenderers[i].sharedMaterial = _moonAncestorMaterials[i];
        
        //rumble
        if (activateRumble != null)
            RumbleManager.Rumble(activateRumble, gameObject);

        //run events
        OnWakeUp?.Invoke();
    }

    public void UpdateCharge(float chargeFrac)
    {
        if (myState != MyState.Idle)
            return;

        //update moon orb shader params
        if (moonOrb != null)
        {
            // With the default EaseInOut curves (1 at 0, 0 at 1), charge 0 gives unlock and
            // transparent 1. The light grows linearly, e.g. 35 × 0.5 = 17.5 at half charge.
            moonOrb.unlock = unlockCurve.Evaluate(chargeFrac);
            moonOrb.transparent = transparentCurve.Evaluate(chargeFrac);
            moonOrb.pointLight.intensity = lightChargeIntensity * chargeFrac;
        }

        if (_volumeLightRenderer != null)
        {
            // The volume light fades from black at charge 0 to its start color at charge 1.
            var col = Color.Lerp(Color.black, _volumeLightStartColor, chargeFrac);
            _volumeLightRenderer.material.SetColor(ColorProp, col);
        }
    }

    public void PlayChargeAnim(float chargeFrac)
    {
        // Blends over 0.1 s into Charge, starting at a normalized time equal to the current
        // charge, so a resumed charge picks up at the matching pose.
        animator.CrossFade(Anims.Charge, 0.10f, 0, chargeFrac);
    }

    public void CancelChargeAnim(float chargeFrac)
    {
        // Blend time is capped at 0.25 s and playback starts at 1 − charge. E.g. charge 0.3 blends
        // 0.25 s from 0.7; charge 0.1 blends 0.1 s from 0.9.
        animator.CrossFade(Anims.ChargeCancel, Mathf.Min(0.25f, chargeFrac), 0, 1f - chargeFrac);
    }

    void Update()
    {
        //start/end tmrs
        float oldTimer = stateTimer;
        stateTimer += Time.deltaTime;

        //when awake...
        if (myState == MyState.Awake)
        {
            if (moonOrb != null)
            {
                //moon orb shader params
                float transparentFrac = Mathf.InverseLerp(0.25f, 6f, stateTimer);
                transparentFrac = fadeOutLightCurve.Evaluate(transparentFrac);
                moonOrb.pointLight.intensity = lightActiveIntensity * (1f - transparentFrac);
                // Opaque follows opaqueCurve over opaqueDuration seconds; later times give inputs
                // above 1.
                moonOrb.opaque = opaqueCurve.Evaluate(stateTimer / opaqueDuration);
            }

            //update particle positions to match root bone
            for (int key = 0; key < trailParticles.Length; key++)
            {
                trailParticles[key].transform.position = skeletonRoot.TransformPoint(_trailParticlePositionOffsets[key]);
                trailParticles[key].transform.rotation = _trailParticleRotationOffsets[key] * skeletonRoot.rotation;
            }

            //after a notable amount of time, do a second camera shake
            if (oldTimer < warpShakeDelay && stateTimer >= warpShakeDelay && warpCameraShake != null)
                CameraShake.CameraShakeManager.Shake(warpCameraShake);

            //is the model animation finished?
            var curAnimState = animator.GetCurrentAnimatorStateInfo(0);
            // Ends only when the current state is Awake and its normalized time has reached at
            // least one full play.
            if (curAnimState.shortNameHash == Anims.Awake && curAnimState.normalizedTime >= 1f)
            {
                //disable models etc
                animator.gameObject.SetActive(false);
                if (moonOrb != null)
                    moonOrb.gameObject.SetActive(false);

                if (collider)
                    collider.enabled = false;
                if (lookAtTrigger)
                    lookAtTrigger.DeactivateLookAt();

                myState = MyState.Finished;
            }
        }
    }
    void LateUpdate()
    {
        // Runs in LateUpdate, after this frame's animation has moved the pivot.
        UpdateMoonOrbPosition();
    }

    private void UpdateMoonOrbPosition()
    {
        //late update, so it always has the right transform 
        if (moonOrb == null)
            return;

        moonOrb.transform.position = moonFollowPivot.position;
        moonOrb.transform.rotation = moonFollowPivot.rotation;
    }
    
}
