/*
 * Plays a scripted sequence at a warp pedestal that unlocks the ability of the orb found through
 * teleportOrbGlobalRef. A global unlock flag, a Hologram orb in the pedestal and a matching
 * universe, or a cheat key, call PreAbilityUnlock. That call turns the pedestal graphics off,
 * blocks use, and marks the sequence as prepared. OnWarpedOut then starts it, either at once or
 * when the warp manager reports a warp-out in this universe, and snapshots the lighting and zoom
 * values the later steps blend from. Update advances a state machine timed by the shared
 * stateTimer, which drives the claw, lights, sun, ambient colour, exposure and camera zoom and
 * calls Unlock partway through. UpdateCameraLock and LateUpdate steer the camera target and the
 * orb attach point alongside it.
 */
using UnityEngine;

public class UnlockTeleportAbility : MonoBehaviour
{
    public WarpPedestal warpPedestal;
    public WarpPedestalGfx warpPedestalGfx;
    public Animator clawAnimator;
    public Material ringsOffMaterial;
    public Material platesOffMaterial;
    public Light abilityPointLight;
    public CameraBlendBoxTranslateFromPivot camTransPivot;
    public Renderer[] renderersToDisableWhenPrepare;
    public Renderer[] renderersToEnableWhenPrepared;
    public GuidReference teleportOrbGlobalRef;
    public OrbContainer pedestalOrbContainer;
    public Animator buildingAnimator;
    public Transform cameraCustomTarget;
    public Transform newOrbAttachTransformAtClaw;
    public AnimationCurve zoomOutCurve;
    public UniverseEvent evtUnlock;
    private Orb teleportOrb;
    private OrbHologramAbility orbTeleportAbility;
    private WarpPedestalCharge warpPedestalCharge;
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
    private int _Activate = Animator.StringToHash("_Activate");
    /// <summary>
    /// Animator trigger hashes, computed once per instance so triggers can be set by id.
    /// </summary>
    private int _startClaw = Animator.StringToHash("_StartClaw");
    private int _removeClaw = Animator.StringToHash("_RemoveClaw");
    private int _removePedestal = Animator.StringToHash("_RemovePedestal");
    public float fadeOutDistance = 20f;
    public float orbLightChargedIntensity = 100f;
    public float abilityPointLightExlodeIntensity = 400f;
    public float abilityPointLightIntensity = 200f;
    private MyState myState;
    private Universe universe;
    private bool cheatUnlocked;
    /// <summary>
    /// Seconds spent in the current state; Update adds deltaTime before dispatching, and
    /// transitions reset or preset it.
    /// </summary>
    private float stateTimer;
    private bool cameraLockActive;
    /// <summary>
    /// Weight of the blend from the player's position toward a focus point for the custom camera
    /// target; it copies zoomInFrac while the lock is active and decays to zero afterwards.
    /// </summary>
    private float lockFrac;
    public AnimationCurve fadeOutLockCamOverDistanceCurve;
    private float zoomInFrac;
    public Transform fadeOutCameraLockPivot_LocX;
    /// <summary>
    /// Zoom reached at the end of clawUp; extraZoomTarget is the zoom eased toward after the flash.
    /// </summary>
    private const float initialZoomInTarget = -0.5f;
    private const float extraZoomTarget = 0.75f;
    private float lightVolumeStartExposure;
    private bool cameraShaked;
    public CameraShakeTest cameraShakeTest_unlock;
    public AnimationCurve lightFlashCurve;
    private bool buildingOpened;
    public AnimationCurve zoomInBeforeBAMCurve;
    private bool fadeOutMasterCloakParticles;
    private float fadeOutParticlesTimer;
    private Color sunColorWhenUnlockStart;
    private float timeSinceAbilityUnlocked;
    private bool clawMovedDown;
    public Transform fadeOutAbilityLightTransformXAxis;
    private float orbStartLightIntensity;
    private float startExternalZoom;
    private float orbStartLightIntensity_cookieLightDown;
    private float sunlightStartIntensity;
    private Color ambientLightStartColor;
    private bool abilityUnlockPrepared;
    public Transform moveOrbHereWhenUnlockedTransform;

    private enum MyState
    {
        idle,
        clawUp,
        unlockAbility,
        clawMovingDown,
        clawDown,
        orbPickedUp,
        finished
    }

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    private void Start()
    {
        // Keeps the claw and building poses if their objects are disabled and re-enabled
        // mid-sequence.
        clawAnimator.keepAnimatorStateOnDisable = true;
        buildingAnimator.keepAnimatorStateOnDisable = true;
        if (warpPedestalGfx == null)
        {
            warpPedestalGfx = warpPedestal.GetComponent<WarpPedestalGfx>();
        }
        teleportOrb = teleportOrbGlobalRef.gameObject.GetComponentNoAlloc<Orb>();
        orbTeleportAbility = teleportOrb.orbAbilityComponent.teleportOrbAbility;
        // The handler only acts after PreAbilityUnlock has set abilityUnlockPrepared; it is
        // unsubscribed in OnDestroy.
        Globals.warpManager.warpedOut += OnWarpedOut;
        universe = Universe.GetUniverseInParent(this);
        warpPedestalCharge = warpPedestal.GetComponent<WarpPedestalCharge>();
        myState = MyState.idle;
        if ((bool)camTransPivot)
        {
            // The state handlers animate this modifier's externalZoom to drive the blend box's
            // zoom.
            externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            camTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);
        }
    }

    private void OnDestroy()
    {
        // The bool cast guards against the warp manager already being destroyed during teardown.
        if ((bool)Globals.warpManager)
        {
            Globals.warpManager.warpedOut -= OnWarpedOut;
        }
    }

    private void UpdateCameraLock()
    {
        // Acts only while the camera follows cameraCustomTarget; after SetCameraTarget(null)
        // releases it, this method does nothing.
        if (Globals.cameraScript.target != cameraCustomTarget)
        {
            return;
        }
        if (cameraLockActive)
        {
            float pivotX = fadeOutCameraLockPivot_LocX.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
            // lockFade stays 1 until the ability is unlocked, then shrinks as the player moves
            // along the pivot's local x. For example, pivotX 10 after 1.5 s gives 1 - 0.5 * 0.5 =
            // 0.75. At 20 units and 3 s it reaches 0 and the camera is released.
            float lockFade = 1f - Mathf.InverseLerp(0f, 20f, pivotX) * Mathf.InverseLerp(0f, 3f, timeSinceAbilityUnlocked);
            lockFrac = zoomInFrac;
            // InverseLerp(46, 5, d) gives 0 at 46 units or more and 1 at 5 or less; after the
            // curve, the focus point lies up to 65% of the way toward the claw.
            float distanceFade = fadeOutLockCamOverDistanceCurve.Evaluate(Mathf.InverseLerp(46f, 5f, (Globals.player.transform.position - clawAnimator.transform.position).magnitude));
            Vector3 position = Vector3.Lerp(Globals.player.transform.position, clawAnimator.transform.position, 0.65f * distanceFade);
            cameraCustomTarget.position = Vector3.Lerp(Globals.player.transform.position, position, lockFrac * lockFade);
            if (lockFade <= 0f)
            {
                Globals.cameraScript.SetCameraTarget(null);
            }
            return;
        }
        // Once the lock is off, the weight falls at one unit per second from wherever it stood,
        // blending toward the point halfway to the claw.
        lockFrac = Mathf.MoveTowards(lockFrac, 0f, Time.deltaTime * 1f);
        Vector3 midPoint = Vector3.Lerp(Globals.player.transform.position, clawAnimator.transform.position, 0.5f);
        cameraCustomTarget.position = Vector3.Lerp(Globals.player.transform.position, midPoint, lockFrac);
        if (lockFrac <= 0f)
        {
            Globals.cameraScript.SetCameraTarget(null);
        }
    }

    private void UpdateIdle()
    {
    }

    private void UpdateClawUp()
    {
        // Timeline in stateTimer seconds: the orb volume light ramps over 0.5–2.4, the ambient
        // colour halves and the orb light rises over 0.5–2.6, and the zoom follows its curve over
        // 0–2.8.
        float time = Mathf.InverseLerp(0.5f, 2.4f, stateTimer);
        teleportOrb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(0.8f * time, Color.black);
        float t = Mathf.InverseLerp(0.5f, 2.6f, stateTimer);
        universe.sceneAmbientLightColor = Color.Lerp(ambientLightStartColor, ambientLightStartColor * 0.5f, t);
        teleportOrb.pointLight.intensity = Mathf.Lerp(orbStartLightIntensity, orbLightChargedIntensity, t);
        float zoomFrac = Mathf.InverseLerp(0f, 2.8f, stateTimer);
        zoomFrac = zoomOutCurve.Evaluate(zoomFrac);
        zoomInFrac = zoomFrac;
        externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(startExternalZoom, initialZoomInTarget, zoomFrac);
        if (!(stateTimer > 2.85f))
        {
            return;
        }
        myState = MyState.unlockAbility;
        // Presetting to 1.35 rather than 0 starts UpdateUnlock partway through its first zoom
        // window: InverseLerp(1.25, 1.65, 1.35) = 0.25.
        stateTimer = 1.35f;
        startExternalZoom = initialZoomInTarget;
        // Captured now because UpdateUnlock blends exposure and sun colour from these values.
        lightVolumeStartExposure = universe.lightVolume.postExposure;
        sunColorWhenUnlockStart = universe.sunLight.color;
        UniverseEvent.Trigger(evtUnlock, this, "evtUnlock");
    }

    private void UpdateUnlock()
    {
        // The flash rises from 0 to 1 over 2.0–2.15 s; the fade back runs over 4.5–6 s.
        float flashFrac = Mathf.InverseLerp(2f, 2.15f, stateTimer);
        float fadeFrac = Mathf.InverseLerp(4.5f, 6f, stateTimer);
        // The flag makes the shake start exactly once.
        if (stateTimer > 2.1f && !cameraShaked)
        {
            cameraShakeTest_unlock.StartShake();
            cameraShaked = true;
        }
        // Before 4.5 s is the flash phase. Under 2 s the orb lights fade out over 1.35–1.8 s. From
        // 2 s the sun tints toward the orb colour until the flash peaks at 2.15 s.
        if (stateTimer < 4.5f)
        {
            abilityPointLight.intensity = abilityPointLightExlodeIntensity * flashFrac;
            universe.lightVolume.postExposure = Mathf.Lerp(lightVolumeStartExposure, lightVolumeStartExposure * 2f, flashFrac);
            teleportOrb.pointLight.intensity = Mathf.Lerp(0f, orbLightChargedIntensity, flashFrac);
            if (stateTimer >= 2f)
            {
                float sunFrac = Mathf.InverseLerp(2f, 3.5f, stateTimer);
                if (flashFrac < 1f)
                {
                    universe.sunLight.color = Color.Lerp(sunColorWhenUnlockStart, teleportOrb.pointLight.color, sunFrac);
                }
                else
                {
                    // After the peak, the sun returns 60% of the way by 4 s; at 3.075 s
                    // sunReturnFrac is 0.5, so the lerp value is 0.3.
                    float sunReturnFrac = Mathf.InverseLerp(2.15f, 4f, stateTimer);
                    universe.sunLight.color = Color.Lerp(teleportOrb.pointLight.color, sunColorWhenUnlockStart, sunReturnFrac * 0.6f);
                }
                teleportOrb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(0f, Color.black);
                float t = Mathf.InverseLerp(2f, 3.5f, stateTimer);
                teleportOrb.GetOrbVisuals().cookieLightDown.intensity = Mathf.Lerp(0f, orbStartLightIntensity_cookieLightDown, t);
                universe.sceneAmbientLightColor = Color.Lerp(ambientLightStartColor * 0.5f, ambientLightStartColor, t);
                fadeOutMasterCloakParticles = true;
            }
            else
            {
                teleportOrb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(0.8f * Mathf.InverseLerp(1.8f, 1.35f, stateTimer), Color.black);
                teleportOrb.pointLight.intensity = Mathf.Lerp(orbLightChargedIntensity, 0f, Mathf.InverseLerp(1.35f, 1.8f, stateTimer));
                teleportOrb.GetOrbVisuals().cookieLightDown.intensity = Mathf.Lerp(orbStartLightIntensity_cookieLightDown, 0f, Mathf.InverseLerp(1.35f, 1.8f, stateTimer));
            }
        }
        else
        {
            // After 6.1 s these writes stop, so the settled light and exposure values hold.
            if (stateTimer <= 6.1f)
            {
                abilityPointLight.intensity = Mathf.Lerp(abilityPointLightExlodeIntensity, abilityPointLightIntensity, fadeFrac);
                universe.lightVolume.postExposure = Mathf.Lerp(lightVolumeStartExposure * 2f, lightVolumeStartExposure, fadeFrac);
            }
            float t2 = Mathf.InverseLerp(6f, 130f, stateTimer);
            // Starting at 0.6 continues where the flash branch stopped at 4 s; the sun is fully
            // back at 130 s.
            universe.sunLight.color = Color.Lerp(teleportOrb.pointLight.color, sunColorWhenUnlockStart, 0.6f + 0.4f * t2);
        }
        // The building trigger and Unlock fire together once after 2 s, so Unlock also depends on
        // buildingAnimator being assigned.
        if ((bool)buildingAnimator && !buildingOpened && stateTimer > 2f)
        {
            buildingAnimator.SetTrigger("_Activate");
            buildingOpened = true;
            Unlock();
        }
        if (stateTimer > 2f)
        {
            // Counts only after the unlock and feeds lockFade in UpdateCameraLock.
            timeSinceAbilityUnlocked += Time.deltaTime;
        }
        // At 2.7 s the claw is removed and putting an orb back on the pedestal is blocked.
        if (!clawMovedDown && stateTimer > 2.7f)
        {
            clawMovedDown = true;
            clawAnimator.SetTrigger(_removeClaw);
            warpPedestal.GetOrbContainer().disablePutDown = true;
        }
        // Zoom changes stop once externalZoom reaches 0.75.
        if (!(externalCameraBlendBoxModifier.externalZoom < extraZoomTarget))
        {
            return;
        }
        // From 1.25 to 1.65 s the zoom pushes in from -0.5 toward -0.7 along the curve. It then
        // holds until 2.1 s and is eased toward 0.75. Each frame covers 50·deltaTime of the
        // remaining gap, about 83% at 60 fps, and it snaps when deltaTime exceeds 0.02.
        if (stateTimer > 1.25f && stateTimer < 1.65f)
        {
            float t3 = zoomInBeforeBAMCurve.Evaluate(Mathf.InverseLerp(1.25f, 1.65f, stateTimer));
            externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(startExternalZoom, -0.7f, t3);
        }
        else if (!(stateTimer <= 2.1f))
        {
            externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(externalCameraBlendBoxModifier.externalZoom, extraZoomTarget, Time.deltaTime * 50f);
        }
    }

    private void UpdateClawnMovingDown()
    {
        // From 0.85 s pickup is allowed again while put-down stays blocked; after 1.25 s the claw
        // counts as down.
        if (stateTimer > 0.85f)
        {
            warpPedestal.GetOrbContainer().disablePickUp = false;
            warpPedestal.GetOrbContainer().disablePutDown = true;
        }
        if (stateTimer > 1.25f)
        {
            myState = MyState.clawDown;
        }
    }

    private void UpdateClawDown()
    {
        // On pickup the zoom offsets are reset and the camera lock is dropped, so UpdateCameraLock
        // begins decaying lockFrac; volume light control is handed back.
        if (Globals.player.GetCarriedOrb() == teleportOrb)
        {
            myState = MyState.orbPickedUp;
            stateTimer = 0f;
            camTransPivot.zoomOffset = -0.5f;
            camTransPivot.zoomOffset2 = -0.5f;
            cameraLockActive = false;
            Globals.orbRevealAbility.DisableVolumeLightControl(false);
        }
    }

    private void UpdateOrbPickedUp()
    {
        // The ability light dims as the player moves 0 to 65 units along the transform's local x;
        // at 32.5 it is at half intensity, and negative x keeps it at full.
        float fadeFrac = Mathf.InverseLerp(0f, 65f, fadeOutAbilityLightTransformXAxis.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x);
        abilityPointLight.intensity = abilityPointLightIntensity * (1f - fadeFrac);
        if (fadeFrac >= 1f)
        {
            myState = MyState.finished;
        }
    }

    private void Update()
    {
        stateTimer += Time.deltaTime;
        // Cheat path, at most once: with cheats on, U pressed and a Hologram orb in
        // pedestalOrbContainer, the sequence starts immediately.
        if (Cheat.cheatsEnabled && !cheatUnlocked && Input.GetKeyDown(KeyCode.U) && (bool)pedestalOrbContainer.GetOrb() && pedestalOrbContainer.GetOrb().orbAbility == OrbAbility.OrbAbilityTypes.Hologram)
        {
            cheatUnlocked = true;
            PreAbilityUnlock(skipWaitForWarp: true);
        }
        switch (myState)
        {
            case MyState.finished:
                break;
            case MyState.idle:
                UpdateIdle();
                break;
            case MyState.clawUp:
                UpdateClawUp();
                break;
            case MyState.unlockAbility:
                UpdateUnlock();
                break;
            case MyState.clawMovingDown:
                UpdateClawnMovingDown();
                break;
            case MyState.clawDown:
                UpdateClawDown();
                break;
            case MyState.orbPickedUp:
                UpdateOrbPickedUp();
                break;
        }
        UpdateCameraLock();
        // Normal start. The flag is cleared after use so preparation happens only once per
        // request, and the sequence then waits for warpedOut.
        if (Globals.abilityUnlockActive && Globals.warpManager.GetCurrentUniverse().GetOrb().GetParentUniverse() == universe && warpPedestal.GetOrbContainer().GetOrb() != null && warpPedestal.GetOrbContainer().GetOrb().orbAbility == OrbAbility.OrbAbilityTypes.Hologram)
        {
            PreAbilityUnlock(skipWaitForWarp: false);
            Globals.abilityUnlockActive = false;
        }
    }

    private void OnWarpedOut()
    {
        // The prepared flag is cleared here, so later warps do not restart the sequence.
        if (abilityUnlockPrepared && Globals.warpManager.GetCurrentUniverse() == universe)
        {
            myState = MyState.clawUp;
            clawAnimator.SetTrigger(_startClaw);
            abilityUnlockPrepared = false;
            stateTimer = 0f;
            Globals.orbRevealAbility.DisableVolumeLightControl(true);
            cameraLockActive = true;
            // Starting the target at the player avoids a camera jump when it takes over.
            cameraCustomTarget.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget(cameraCustomTarget);
            // These start values must be captured before clawUp and unlockAbility blend from them.
            startExternalZoom = externalCameraBlendBoxModifier.externalZoom;
            orbStartLightIntensity = teleportOrb.pointLight.intensity;
            orbStartLightIntensity_cookieLightDown = teleportOrb.GetOrbVisuals().cookieLightDown.intensity;
            sunlightStartIntensity = universe.sunLight.intensity;
            ambientLightStartColor = universe.sceneAmbientLightColor;
        }
    }

    public void PreAbilityUnlock(bool skipWaitForWarp)
    {
        abilityUnlockPrepared = true;
        warpPedestalGfx.PreAbilityUnlock();
        warpPedestalGfx.mirrorLight.gameObject.SetActive(value: false);
        // Without a mirrorParent, the pedestal graphics component is disabled, and its rings and
        // plates are flattened to 1% depth and given the off materials.
        if (!warpPedestalGfx.mirrorParent)
        {
            warpPedestalGfx.enabled = false;
            for (int i = 0; i < warpPedestalGfx.rings.Count; i++)
            {
                warpPedestalGfx.rings[i].sharedMaterial = ringsOffMaterial;
                warpPedestalGfx.rings[i].transform.localScale = new Vector3(1f, 1f, 0.01f);
            }
            for (int j = 0; j < warpPedestalGfx.plates.Count; j++)
            {
                warpPedestalGfx.plates[j].sharedMaterial = platesOffMaterial;
                warpPedestalGfx.plates[j].transform.localScale = new Vector3(1f, 1f, 0.01f);
            }
            for (int k = 0; k < warpPedestalCharge.chargeRings.Count; k++)
            {
                warpPedestalCharge.chargeRings[k].sharedMaterial = ringsOffMaterial;
            }
        }
        for (int l = 0; l < renderersToDisableWhenPrepare.Length; l++)
        {
            renderersToDisableWhenPrepare[l].enabled = false;
        }
        for (int m = 0; m < renderersToEnableWhenPrepared.Length; m++)
        {
            renderersToEnableWhenPrepared[m].enabled = true;
        }
        // Pickup stays blocked until UpdateClawnMovingDown allows it again.
        warpPedestal.GetOrbContainer().disablePickUp = true;
        warpPedestal.disableUse = true;
        camTransPivot.translateOffset = new Vector3(0f, 0f, 1f);
        // The cheat passes true to start at once instead of waiting for the warpedOut event.
        if (skipWaitForWarp)
        {
            OnWarpedOut();
        }
    }

    private void LateUpdate()
    {
        if (myState != MyState.idle)
        {
            // Runs after animation has updated the claw and moves the pedestal container's attach
            // point onto the claw transform every frame.
            warpPedestal.GetOrbContainer().orbAttachPos.position = newOrbAttachTransformAtClaw.position;
        }
    }

    private void Unlock()
    {
        // cheat: false is passed even when the cheat key started the sequence.
        teleportOrb.UnlockAbility(cheat: false);
        teleportOrb.SetTransformToFollow(moveOrbHereWhenUnlockedTransform);
    }
}
