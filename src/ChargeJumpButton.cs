/*
 * Runs a jump pad that the player charges by holding the warp button inside its trigger, then
 * launches by setting the player's rigidbody velocity. Update dispatches on myState. idleAndCharge
 * fills chargeFrac and calls ActivateJump when it reaches 1. jump waits for ground contact after a
 * second. landed fades the rings and camera zoom, then SetIdleAndChargeState re-arms the pad
 * unless neverReset is set. A linked BulletSwitch takes the place of charging, since its
 * activation launches a player already inside. Ring colours go to per-instance materials made in
 * Start and destroyed in OnDestroy.
 */
using System.Collections.Generic;
using DG.Tweening;
using Gameplay;
using UnityEngine;

public class ChargeJumpButton : MonoBehaviour, iStompable
{
    /// <summary>
    /// The pad moves from idleAndCharge to jump to landed, and SetIdleAndChargeState returns it to
    /// idleAndCharge.
    /// </summary>
    public enum MyState
    {
        idleAndCharge = 0,
        floatUp = 1,
        jump = 2,
        landed = 3
    }

    /// <summary>
    /// These ids are hashed once, so the per-frame animator and material calls pass ints instead of
    /// strings.
    /// </summary>
    private static readonly int _chargeAmount = Animator.StringToHash("_chargeAmount");
    private static readonly int _chargeAnim = Animator.StringToHash("Charge");
    private static readonly int _idleAnim = Animator.StringToHash("Idle");
    private static readonly int _jump = Animator.StringToHash("_jump");
    private static readonly int _reset = Animator.StringToHash("_reset");
    private static readonly int emissionColorId = Shader.PropertyToID("_EmissionColor");
    private static readonly int baseColorId = Shader.PropertyToID("_BaseColor");

    /// <summary>
    /// When this is set, holding warp never starts a charge, so chargeFrac stays at 0 and the
    /// launch comes from BulletSwitchActivated.
    /// </summary>
    public BulletSwitch bulletSwitch;

    /// <summary>
    /// Enter events come from trigger and exit events from triggerExit, so the volumes that start
    /// and end "player inside" can differ.
    /// </summary>
    public CollisionEvents trigger;
    public CollisionEvents triggerExit;
    /// <summary>
    /// Index 0 is the base ring, tinted by hover. Indices 1 to 3 fill in turn as the charge rises.
    /// Start reads the base colour from index 0, so the list must not be empty.
    /// </summary>
    public List<Renderer> chargeRings;

    public Color ringChargedColor = Color.white;
    public Color ringColor = Color.black;

    /// <summary>
    /// Both pivots share one runtime modifier, whose externalZoom is written during charge, jump
    /// and landing.
    /// </summary>
    public CameraBlendBoxTranslateFromPivot cameraZonePivot;
    public CameraBlendBoxTranslateFromPivot extra_cameraZonePivot;

    public Animator jumpPadAnimator;

    /// <summary>
    /// Scales the charge zoom, which reaches -0.2 times this value at full charge.
    /// </summary>
    public float extraExterZoomScale = 1f;
    /// <summary>
    /// Maps chargeFrac to the animator's _chargeAmount float, which Update writes every frame in
    /// every state.
    /// </summary>
    public AnimationCurve chargeAnimatorCurve;

    [Space]
    public RumbleSettings rumbleCharge;

    public RumbleSettings rumbleJump;
    /// <summary>
    /// Copies of each ring's material, created in Start so recolouring leaves the shared asset
    /// alone.
    /// </summary>
    private Material[] chargeRingMaterialInstances;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    [Header("Charge Audio")]
    public AudioSourceController audioCharge;

    public AudioSourceController newAudioCharge;
    private AudioParameter newChargeParam;
    /// <summary>
    /// Stays null when AudioGlobals.instance is missing, and UpdateLandAudioMaterial returns early
    /// in that same case.
    /// </summary>
    private AudioMaterialSelector.MaterialParameter[] materialParameters;
    public AudioSourceController cancelChargeAud;
    private AudioParameter cancelChargeFracParam;
    private bool cancelChargeAudHasPlayed;

    [Header("Land Audio")]
    public AudioSourceController landAud;

    /// <summary>
    /// Set from landMaterial at launch, so the landing sound plays with the material chosen at
    /// takeoff.
    /// </summary>
    private AudioParameter landMaterialParam;
    private bool landAudHasPlayed;
    public AudioMaterial.Material landMaterial;

    [Header("Universe Events")]
    public UniverseEvent evtPlayerIsOn;

    public UniverseEvent evtPlayerIsOff;
    public UniverseEvent evtPlayerWalkOff;

    public UniverseEvent evtPlayerLaunch;

    /// <summary>
    /// Raises the horizontal launch speed by up to 10% the further the player stands along the
    /// pad's local +z.
    /// </summary>
    [Space] public bool scaleJumpIfPlayerIsAtBack;

    /// <summary>
    /// Lowers the horizontal launch speed by up to 10% for a player toward local -z, but only if
    /// the back scaling left the factor at exactly 1.
    /// </summary>
    public bool scaleJumpIfPlayerIsAtForward;

    /// <summary>
    /// Horizontal length of jumpVector, used as the speed along the pad's backward direction when
    /// useForwardVector is on.
    /// </summary>
    private float jumpForwardForce;

    /// <summary>
    /// Replaces jumpVector's horizontal direction with the pad's flattened -forward and keeps
    /// jumpVector.y.
    /// </summary>
    public bool useForwardVector;

    public ParticleSystem playerLandParticleSystem;
    public bool keepLandingParticlesYPos;

    /// <summary>
    /// Once the player starts falling, customGravity is applied every frame until landing resets
    /// it.
    /// </summary>
    public bool assignCustomGravityAtJumpTop;

    /// <summary>
    /// Starts at idleAndCharge because that is the enum's zero value.
    /// </summary>
    private MyState myState;

    public float customGravity = -8f;

    [Space] private AudioParameter paramCharge;

    /// <summary>
    /// startBaseColor is read from ring 0 in Start, and targetBaseColor is white scaled to 0.85.
    /// Each ring blends between them by its own fraction.
    /// </summary>
    private Color startBaseColor;
    private Color targetBaseColor;

    /// <summary>
    /// Set only by the player's collider entering trigger and cleared by it leaving triggerExit.
    /// </summary>
    private bool playerInsideTrigger;

    private bool playerIsCharging;
    /// <summary>
    /// Seconds since the current charge began, reset to 0 when a charge starts.
    /// </summary>
    private float timeCharging;
    /// <summary>
    /// Charge level from 0 to 1. It rises while charging, drains at one unit per second otherwise,
    /// and a value of 1 launches the jump.
    /// </summary>
    private float chargeFrac;
    /// <summary>
    /// Tint of base ring 0 from 0 to 1, changing at six units per second toward 1 while the player
    /// is inside or charge remains.
    /// </summary>
    private float hoverColorFrac;

    /// <summary>
    /// Charge gained per second after the 0.2 s delay. At 0.7, a full charge takes 1 / 0.7 ≈ 1.43
    /// s, so the jump fires about 1.63 s after pressing.
    /// </summary>
    public float chargeSpeed = 0.7f;

    public AnimationCurve chargeAnimCurve;
    public AnimationCurve chargeRingsChargeCurve;
    /// <summary>
    /// Set on landing so UpdateLanded unfreezes the player once, 0.35 s later.
    /// </summary>
    private bool freezeInputLandActive;

    private float landedTimer;
    /// <summary>
    /// A value of -1 can never equal a real fraction, so the first idle frame, and the first one
    /// after a reset, always rewrites the ring materials.
    /// </summary>
    private float previousChargeFrac = -1f;
    private float previousHoverColorFrac = -1f;


    /// <summary>
    /// With this set, the pad stays in landed after its first jump and swaps colliders instead of
    /// replaying its reset animation.
    /// </summary>
    public bool neverReset;

    public Vector3 jumpVector;
    private float jumpTimer;
    private bool jumpPadAnimationReset;
    /// <summary>
    /// Guards the one-time collider swap and makes ShowHover return false afterwards.
    /// </summary>
    private bool neverResetButHasJumped;

    /// <summary>
    /// Activated once, 0.9 s into the first jump, on neverReset pads.
    /// </summary>
    public GameObject neverResetColliderFolderToActivate;

    public Collider colliderToDeactivateForNeverReset;

    public delegate void JumpButtonEvent();

    /// <summary>
    /// Raised at the end of ActivateJump, after velocity, animation, audio and rumble are set.
    /// </summary>
    public event JumpButtonEvent jumpedEvent;

    /// <summary>
    /// Start wires the trigger events and the optional bullet switch. It also builds the material
    /// copies, camera modifier and audio parameters that the update methods rely on.
    /// </summary>
    private void Start()
    {
        // Example: jumpVector (3, 10, 4) gives a horizontal force of 5.
        Vector2 v = new Vector2(jumpVector.x, jumpVector.z);
        jumpForwardForce = v.magnitude;

        trigger.OnTriggerEnterEvent += OnTriggerEnter;
        triggerExit.OnTriggerExitEvent += OnTriggerExit;

        chargeRingMaterialInstances = new Material[chargeRings.Count];
        for (int i = 0; i < chargeRings.Count; i++)
        {
            // Each renderer gets its own material copy, so recolouring one pad's rings leaves
            // other renderers sharing the asset unchanged.
            chargeRingMaterialInstances[i] = new Material(chargeRings[i].sharedMaterial);
            // Turns on the emission keyword so that shaders gating emission on it use the
            // _EmissionColor written later.
            chargeRingMaterialInstances[i].EnableKeyword("_EMISSION");
            chargeRings[i].sharedMaterial = chargeRingMaterialInstances[i];
        }

        // Throws if chargeRings is empty, because index 0 is read unconditionally.
        startBaseColor = chargeRingMaterialInstances[0].GetColor(baseColorId);
        targetBaseColor = Color.white * 0.85f;

        if (cameraZonePivot != null)
        {
            // Added only when a camera pivot exists, so every later zoom write first checks that
            // the modifier is present.
            externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();

            cameraZonePivot.AddExternalModifier(externalCameraBlendBoxModifier);

            if (extra_cameraZonePivot)
                extra_cameraZonePivot.AddExternalModifier(externalCameraBlendBoxModifier);
        }

        // The charge sounds, the cancel sound and the landing sound each get a parameter handle.
        // The first three are driven by chargeFrac, and the landing one by material label.
        paramCharge = new AudioParameter(audioCharge, "state", this);
        newChargeParam = new AudioParameter(newAudioCharge, "state", this);
        cancelChargeFracParam = new AudioParameter(cancelChargeAud, "state", this);
        landMaterialParam = new AudioParameter(landAud, "material_type", this);


        if (AudioGlobals.instance != null) materialParameters = AudioGlobals.instance.GetMaterialParameters();

        // A linked switch launches through BulletSwitchActivated, which only acts while the player
        // is inside the trigger.
        if (bulletSwitch) bulletSwitch.switchActivated += BulletSwitchActivated;

        // Keeps the pad's animator pose when the object is disabled and re-enabled, instead of
        // rebuilding it from the default state.
        jumpPadAnimator.keepAnimatorStateOnDisable = true;
    }


    /// <summary>
    /// Destroys the material copies made in Start. The null check covers an object destroyed before
    /// Start ran.
    /// </summary>
    private void OnDestroy()
    {
        if (chargeRingMaterialInstances != null)
            for (int i = chargeRingMaterialInstances.Length - 1; i >= 0; i--)
            {
                Material mat = chargeRingMaterialInstances[i];
                if (mat) Destroy(mat);
            }
    }

    public MyState GetJumpButtonState()
    {
        return myState;
    }

    /// <summary>
    /// Reacts only to the player's collider. It registers the pad as a stompable the player is
    /// inside, marks the player inside and raises evtPlayerIsOn.
    /// </summary>
    private void OnTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            Globals.player.AddInsideStompable(this);

            playerInsideTrigger = true;

            UniverseEvent.Trigger(evtPlayerIsOn, this, "evtPlayerIsOn");
        }
    }

    /// <summary>
    /// Reverses the enter step and raises both evtPlayerIsOff and evtPlayerWalkOff.
    /// </summary>
    private void OnTriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            Globals.player.RemoveStompable(this);

            playerInsideTrigger = false;

            UniverseEvent.Trigger(evtPlayerIsOff, this, "evtPlayerIsOff");

            UniverseEvent.Trigger(evtPlayerWalkOff, this, "evtPlayerWalkOff");
        }
    }

    /// <summary>
    /// Runs every frame while playerIsCharging is true, called from UpdateIdleAndCharge. It
    /// advances the charge, drives the player's charge animation and decides whether a release of
    /// warp cancels the charge.
    /// </summary>
    private void UpdateCharging()
    {
        timeCharging += Time.deltaTime;

        // before we start incrementing the charge meter wait briefly to show the empty meter or minimal amount of charge
        if (timeCharging > 0.2f)
            chargeFrac = Mathf.MoveTowards(chargeFrac, 1f, Time.deltaTime * chargeSpeed);

        float animFrac = chargeAnimCurve.Evaluate(chargeFrac);
        // The curve output is remapped so values up to 0.3 show no charge. For example, 0.65
        // becomes 0.5.
        Globals.player.playerAnimation.SetChargeFrac(Mathf.InverseLerp(0.3f, 1f, animFrac));

        // A 0.1 s stun is renewed every frame, so the player stays stunned only while charging
        // continues.
        Globals.player.Stun(0.1f);

        // A release cancels only below 0.85 charge, and only after 0.35 s or 0.35 charge. At speed
        // 0.7, 0.35 s gives just 0.105 charge, so an early release is acted on at the first frame
        // past 0.35 s. A release at 0.85 or more leaves charging on until the launch.
        if (!PlayerInput.GetWarpButton() && chargeFrac < 0.85f)
            if (timeCharging > 0.35f || chargeFrac > 0.35f)
            {
                // After cancelling, the not-charging branch of UpdateIdleAndCharge drains
                // chargeFrac and plays the cancel sound.
                playerIsCharging = false;
                Globals.player.playerAnimation.SetStopWarpCharge();
                Globals.player.UnFreeze();
                jumpPadAnimator.CrossFadeInFixedTime(_idleAnim, 0.2f);
                Audio.Stop(audioCharge, this);

                Audio.Stop(newAudioCharge, this);

                RumbleManager.StopRumble(rumbleCharge, gameObject);
            }
    }

    /// <summary>
    /// Used by UpdateLanded after the fade-out. It zeroes the charge and hover tint and forces a
    /// ring repaint, so the pad can be charged again.
    /// </summary>
    public void SetIdleAndChargeState()
    {
        chargeFrac = 0f;
        hoverColorFrac = 0f;

        previousHoverColorFrac = -1f;
        previousChargeFrac = -1f;

        playerIsCharging = false;

        myState = MyState.idleAndCharge;
    }

    /// <summary>
    /// Each idle frame updates the hover tint, starts or drains a charge, repaints rings only when
    /// chargeFrac changed, scales the camera zoom and launches at full charge.
    /// </summary>
    private void UpdateIdleAndCharge()
    {
        // Re-arms the landing sound for the next jump.
        landAudHasPlayed = false;

        if (playerInsideTrigger || chargeFrac > 0f)
            hoverColorFrac = Mathf.MoveTowards(hoverColorFrac, 1f, Time.deltaTime * 6f);
        else if (!playerInsideTrigger)
            hoverColorFrac = Mathf.MoveTowards(hoverColorFrac, 0f, Time.deltaTime * 6f);

        // The material is written only when the tint actually changed, so idle frames at a steady
        // value cost no material updates.
        if (Mathf.Abs(hoverColorFrac - previousHoverColorFrac) > Mathf.Epsilon)
        {
            Material material = chargeRingMaterialInstances[0];
            material.SetColor(emissionColorId, Color.Lerp(ringColor, ringChargedColor, hoverColorFrac));
            material.SetColor(baseColorId, Color.Lerp(startBaseColor, targetBaseColor, hoverColorFrac));

            previousHoverColorFrac = hoverColorFrac;
        }


        // don't start charging BulletSwitch is attacked to ChargeJumpButton
        if (!playerIsCharging && playerInsideTrigger && PlayerInput.GetWarpButton() && !Globals.player.IsFrozen() &&
            bulletSwitch == null)
        {
            // Starting a charge requires no charge in progress, the player inside, warp held, the
            // player not frozen and no linked bullet switch.
            timeCharging = 0f;
            playerIsCharging = true;

            // If the player already faces within 60 degrees of the pad's backward direction (dot
            // above 0.5), their look target is aligned exactly to it.
            if (Vector3.Dot(Globals.player.GetLookDir(), -transform.forward) > 0.5f)
                Globals.player.SetDesiredLookAt(Globals.player.transform.position + -transform.forward);

            jumpPadAnimator.CrossFadeInFixedTime(_chargeAnim, 0.2f);

            Globals.player.playerAnimation.SetStartWarpCharge();
            // The charge is ended by UnFreeze in UpdateCharging when cancelled, or after a launch
            // by UpdateLanded 0.35 s after touchdown.
            Globals.player.Freeze();

            Audio.Play(audioCharge, this);

            Audio.Play(newAudioCharge, this);

            RumbleManager.Rumble(rumbleCharge, gameObject);

            // Cuts off a cancel sound still playing from an earlier aborted charge.
            if (cancelChargeAud.isPlaying())
                Audio.Stop(cancelChargeAud, this);

            // Lets the cancel sound play again when this charge ends.
            cancelChargeAudHasPlayed = false;
        }

        // manange cancel charge stops
        else if (!playerIsCharging)
        {
            // Drains at one unit per second, so a charge of 0.6 empties in 0.6 s while the cancel
            // sound follows the falling value.
            chargeFrac = Mathf.MoveTowards(chargeFrac, 0f, Time.deltaTime);

            cancelChargeFracParam.Set(chargeFrac);

            // Plays the cancel sound at most once between charge starts.
            if (!cancelChargeAudHasPlayed)
            {
                Audio.Play(cancelChargeAud, this);
                cancelChargeAudHasPlayed = true;
            }
        }


        // if we are charging do the charge logic
        if (playerIsCharging)
        {
            // This can end the charge this frame, but the parameters still receive the current
            // chargeFrac.
            UpdateCharging();

            paramCharge.Set(chargeFrac);

            newChargeParam.Set(chargeFrac);
        }


        // manage charging rings
        if (Mathf.Abs(chargeFrac - previousChargeFrac) > Mathf.Epsilon)
        {
            // Rings 1 to 3 split the curve output into the bands 0–0.2, 0.2–0.66 and 0.66–1. An
            // output of 0.43 lights ring 1 fully, ring 2 half and ring 3 not at all. Rings past
            // index 3 keep f at 0.
            for (int i = 0; i < chargeRingMaterialInstances.Length; i++)
            {
                float f = 0f;
                // Ring 0 is skipped because the hover tint above colours it.
                if (i == 0) // base
                    continue;
                else if (i == 1) // 1 
                    f = Mathf.InverseLerp(0f, 0.2f, chargeRingsChargeCurve.Evaluate(chargeFrac));
                else if (i == 2) // 2 
                    f = Mathf.InverseLerp(0.2f, 0.66f, chargeRingsChargeCurve.Evaluate(chargeFrac));
                else if (i == 3) // 3 
                    f = Mathf.InverseLerp(0.66f, 1f, chargeRingsChargeCurve.Evaluate(chargeFrac));

                Material material = chargeRingMaterialInstances[i];
                material.SetColor(emissionColorId, Color.Lerp(ringColor, ringChargedColor, f));
                material.SetColor(baseColorId, Color.Lerp(startBaseColor, targetBaseColor, f));
            }

            // Storing the value lets frames with an unchanged charge skip the material writes.
            previousChargeFrac = chargeFrac;
        }

        // Zoom runs from 0 to -0.2 times extraExterZoomScale, so a charge of 0.5 with scale 1
        // gives -0.1.
        if (externalCameraBlendBoxModifier)
            externalCameraBlendBoxModifier.externalZoom = (-0.2f * extraExterZoomScale) * chargeFrac;

        // Leaving the idle state here means this method stops running until the landing fade calls
        // SetIdleAndChargeState.
        if (chargeFrac >= 1f) ActivateJump();
    }

    /// <summary>
    /// A bullet switch launch needs no charge, only the player inside the trigger.
    /// </summary>
    private void BulletSwitchActivated()
    {
        if (playerInsideTrigger) ActivateJump();
    }

    /// <summary>
    /// Switches to jump and sets the player's velocity from jumpVector, adjusted by position
    /// scaling and useForwardVector. It then fires the pad animation, audio, rumble and events.
    /// </summary>
    private void ActivateJump()
    {
        myState = MyState.jump;

        // Holds a fixed zoom during flight, and UpdateLanded fades it to 0 after touchdown.
        if (externalCameraBlendBoxModifier)
            externalCameraBlendBoxModifier.externalZoom = 0.1f;

        jumpTimer = 0f;

        Globals.player.playerAnimation.PlayLiftJump(false);
        Globals.player.SetPlayerIsJumping(true);
        Globals.player.playerAnimation.SetStopWarpCharge();

        // Multiplies only the horizontal launch components, and stays 1 unless a scaling option
        // applies.
        float playerFacingFrac = 1f;

        if (scaleJumpIfPlayerIsAtBack)
        {
            // The player's position in the pad's local space, where z measures along the pad's
            // forward axis.
            Vector3 playerLocalPos = transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
            // Local z from 0 to 1.5 gives a factor from 1 to 1.1. For example, z = 0.75 gives
            // 1.05, and negative z leaves it at 1.
            playerFacingFrac = 1f + 0.1f * Mathf.InverseLerp(0f, 1.5f, playerLocalPos.z);
        }

        // Local z from 0 to -1.5 gives a factor from 1 down to 0.9. For example, z = -0.75 gives
        // 0.95.
        if (playerFacingFrac == 1f && scaleJumpIfPlayerIsAtForward)
        {
            Vector3 playerLocalPos = transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
            playerFacingFrac = 1f - 0.1f * Mathf.InverseLerp(0f, -1.5f, playerLocalPos.z);
        }

        // The vertical component is never scaled, so the jump height is the same whatever the
        // player's position.
        Vector3 jumpVectorLocal = jumpVector;
        jumpVectorLocal.x *= playerFacingFrac;
        jumpVectorLocal.z *= playerFacingFrac;

        // The pad's -forward is flattened and scaled by jumpForwardForce. An upright pad keeps the
        // same horizontal speed as jumpVector, just pointed backward.
        if (useForwardVector)
        {
            jumpVectorLocal = new Vector3(-transform.forward.x, 0f, -transform.forward.z);
            jumpVectorLocal *= jumpForwardForce;
            jumpVectorLocal.y = jumpVector.y;

            jumpVectorLocal.x *= playerFacingFrac;
            jumpVectorLocal.z *= playerFacingFrac;
        }

        // Replaces the player's velocity outright, so any motion before the launch is discarded.
        Globals.player.GetComponentNoAlloc<Rigidbody>().velocity = jumpVectorLocal;

        // Pads with a bullet switch play the Launch state directly, while others fire the _jump
        // trigger.
        if (!bulletSwitch)
            jumpPadAnimator.SetTrigger(_jump);
        else
            jumpPadAnimator.Play("Launch");

        // Lets UpdateJump fire the reset trigger again, 0.9 s into this jump.
        jumpPadAnimationReset = false;

        // Chooses the landing sound's material at takeoff, before UpdateLanded plays it.
        UpdateLandAudioMaterial();

        Audio.Stop(audioCharge, this);

        UniverseEvent.Trigger(evtPlayerLaunch, this, "evtPlayerLaunch");

        RumbleManager.StopRumble(rumbleCharge, gameObject);
        RumbleManager.Rumble(rumbleJump, gameObject);

        // Subscribers run last, after the player's velocity and state are already set.
        if (jumpedEvent != null) jumpedEvent();
    }

    /// <summary>
    /// Plays the landing sound once and unfreezes the player after 0.35 s. Unless neverReset is
    /// set, it fades the zoom and rings back and returns to idle after 1.25 s.
    /// </summary>
    private void UpdateLanded()
    {
        // play land audio
        if (!landAudHasPlayed)
        {
            Audio.PlayAtTransform(landAud, Globals.player.transform, this);
            landAudHasPlayed = true;
        }

        // landedTimer is zeroed by UpdateJump at touchdown.
        landedTimer += Time.deltaTime;

        if (freezeInputLandActive && landedTimer > 0.35f)
        {
            freezeInputLandActive = false;
            Globals.player.UnFreeze();
        }

        // neverReset pads stay in landed with their rings and zoom left as they were at touchdown.
        if (!neverReset)
        {
            // Stays at 0 for the first 0.25 s and reaches 1 at 1.25 s. For example, 0.75 s gives
            // 0.5.
            float fracLanded = Mathf.InverseLerp(0.25f, 1.25f, landedTimer);

            // manage external ext cosed blend zoom
            if (externalCameraBlendBoxModifier)
                externalCameraBlendBoxModifier.externalZoom = 0.1f * (1f - fracLanded);


            // manage charging rings
            for (int i = 0; i < chargeRingMaterialInstances.Length; i++)
            {
                // The rings drain in quarters of the curve evaluated at 1 - fracLanded, base ring
                // included. If the curve returns 0.5, rings 0 and 1 stay lit and rings 2 and 3 go
                // dark.
                float f = 0f;
                if (i == 0) // base
                    f = Mathf.InverseLerp(0f, 0.25f, chargeRingsChargeCurve.Evaluate(1f - fracLanded));
                else if (i == 1) // 1 
                    f = Mathf.InverseLerp(0.25f, 0.5f, chargeRingsChargeCurve.Evaluate(1f - fracLanded));
                else if (i == 2) // 2 
                    f = Mathf.InverseLerp(0.5f, 0.75f, chargeRingsChargeCurve.Evaluate(1f - fracLanded));
                else if (i == 3) // 3 
                    f = Mathf.InverseLerp(0.75f, 1f, chargeRingsChargeCurve.Evaluate(1f - fracLanded));

                Material material = chargeRingMaterialInstances[i];
                material.SetColor(emissionColorId, Color.Lerp(ringColor, ringChargedColor, f));
                material.SetColor(baseColorId, Color.Lerp(startBaseColor, targetBaseColor, f));
            }


            // After 1.25 s the pad re-arms, with the -1 sentinels forcing a repaint on the next
            // idle frame.
            if (fracLanded >= 1f)
            {
                SetIdleAndChargeState();
                return;
            }
        }
    }

    /// <summary>
    /// Tracks flight time, resets the pad animation or swaps colliders at 0.9 s, and applies custom
    /// gravity while falling. After 1 s, it moves to landed on the first frame the player has
    /// ground under them.
    /// </summary>
    private void UpdateJump()
    {
        jumpTimer += Time.deltaTime;

        // Each branch acts at most once per jump. Normal pads are guarded by
        // jumpPadAnimationReset, and neverReset pads by neverResetButHasJumped.
        if (jumpTimer > 0.9 && !jumpPadAnimationReset)
        {
            if (!neverReset)
            {
                jumpPadAnimator.SetTrigger(_reset);
                jumpPadAnimationReset = true;
            }
            else
            {
                // The collider swap happens only on a neverReset pad's first jump.
                if (!neverResetButHasJumped)
                {
                    neverResetButHasJumped = true;

                    neverResetColliderFolderToActivate.SetActive(true);
                    colliderToDeactivateForNeverReset.gameObject.SetActive(false);
                }
            }
        }

        // Applied every falling frame, and cleared by ResetCustomGravity on landing.
        if (assignCustomGravityAtJumpTop)
            if (Globals.player.GetVelocity().y < 0f)
                Globals.player.SetCustomGravityStregth(customGravity);

        // Ground contact counts only after one second, so touching the pad at takeoff does not end
        // the jump.
        if (jumpTimer > 1f)
            if (Globals.player.GetCurrentGroundCollider() != null)
            {
                Globals.player.playerAnimation.PlayLiftJumpLand(false);

                myState = MyState.landed;

                landedTimer = 0f;


                // The particles are moved to the player's landing spot before playing.
                if (playerLandParticleSystem)
                {
                    Vector3 pos = playerLandParticleSystem.transform.position;
                    Vector3 playerPos = Globals.player.transform.position;

                    // Keeps the particle system's own height and moves it only horizontally.
                    if (keepLandingParticlesYPos)
                        playerPos.y = pos.y;

                    playerLandParticleSystem.transform.position = playerPos;
                    playerLandParticleSystem.Play();
                }

                // UpdateLanded unfreezes the player 0.35 s after touchdown.
                freezeInputLandActive = true;

                Globals.player.SetPlayerIsJumping(false);

                Globals.player.ResetCustomGravity();
            }
    }

    /// <summary>
    /// Only idleAndCharge, jump and landed have update logic. The animator's charge float is
    /// written every frame whatever the state.
    /// </summary>
    private void Update()
    {
        switch (myState)
        {
            case MyState.idleAndCharge:
                UpdateIdleAndCharge();
                break;
            case MyState.jump:
                UpdateJump();
                break;
            case MyState.landed:
                UpdateLanded();
                break;
        }

        // Mirrors chargeFrac into the animator through chargeAnimatorCurve, including while it
        // drains after a cancel.
        jumpPadAnimator.SetFloat(_chargeAmount, chargeAnimatorCurve.Evaluate(chargeFrac));
    }

    /// <summary>
    /// Returns false once a neverReset pad has jumped and swapped its colliders.
    /// </summary>
    public bool ShowHover()
    {
        return !neverResetButHasJumped;
    }

    //  stomp interface

    public bool IsStompEnabled()
    {
        // The pad never accepts a stomp. Its stompable registration only tells the player it is
        // inside the trigger.
        return false;
    }

    public bool AlwaysAllowForwardJumpingStomp()
    {
        return false;
    }

    public PlayerAnimation.StompType GetStompType()
    {
        return PlayerAnimation.StompType.standard;
    }

    public void IStartedAStomp()
    {
    }

    /// <summary>
    /// Sets the landing sound's material label from the first global material parameter matching
    /// landMaterial. If nothing matches, the previous label stays.
    /// </summary>
    private void UpdateLandAudioMaterial()
    {
        if (AudioGlobals.instance == null)
            return;

        // Relies on materialParameters having been filled in Start, which happens under the same
        // AudioGlobals check as the early return above.
        for (int i = 0; i < materialParameters.Length; i++)
        {
            if (materialParameters[i].material == landMaterial)
            {
                landMaterialParam.SetByLabel(materialParameters[i].parameterName);
                return;
            }
        }
    }
}
