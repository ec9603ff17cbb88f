/*
 * Runs a staged ability-unlock sequence at a warp pedestal as a state machine that Update advances
 * each frame. PreAbilityUnlock, called from a cheat key or when the global unlock flag is set
 * while a Transversium orb sits on the pedestal, swaps renderers and locks the pedestal. The
 * sequence itself starts in OnWarpedOut on the next warp-out into this component's universe, or at
 * once with skipWaitForWarp. The states then raise the claw, zoom and fade, play the unlock burst
 * that calls Unlock, lower the claw and wait for pickup, driving lights, camera zoom, exposure,
 * reveal radius and Orbit.chaos from timers and curves. LateUpdate and UpdateCameraLock keep the
 * lights, particles and camera target tracking the orb.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class UnlockAbilityLogic : MonoBehaviour
{
    public WarpPedestal warpPedestal;
    public WarpPedestalGfx warpPointGfx;
    public Animator clawAnimator;
    /// <summary>
    /// Animator parameter hashes, computed once per instance so triggers are set without string
    /// lookups.
    /// </summary>
    readonly int _startClaw = Animator.StringToHash("_StartClaw");
    readonly int _removeClaw = Animator.StringToHash("_RemoveClaw");
    readonly int _removePedestal = Animator.StringToHash("_RemovePedestal");


    public Material ringsOffMaterial;
    public Material platesOffMaterial;

    public Light abilityPointLight;
    public float orbLightChargedIntensity = 100.0f;
    public float abilityPointLightExlodeIntensity = 80.0f;
    public float abilityPointLightIntensity = 45.0f;

    public GameObject lensCapObject;
    /// <summary>
    /// Created in Start and registered with camTransPivot; the sequence writes externalZoom and
    /// postExposure through it.
    /// </summary>
    ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    public CameraBlendBoxTranslateFromPivot camTransPivot;
    public Transform custom_revealSphereRaduisBackToNormalXAxis;

    Universe universe;

    public Animator buildingAnimator;

    public Renderer[] renderersToDisableWhenPrepare;
    public Renderer[] renderersToEnableWhenPrepared;

    public GuidReference[] invisibleBridgesToDisableDuringUnlockRef;
    /// <summary>
    /// Resolved from the GuidReferences in Start, in the same order; Unlock hides these bridges and
    /// UpdateClawDown shows them again once the player holds the orb.
    /// </summary>
    InvisibleBridge[] invisibleBridgesToDisableDuringUnlock;

    public CameraShakeTest cameraShakeTest_unlock;
    public Transform cameraCustomTarget;

    public Light lightFromBelow;
    /// <summary>
    /// Captured in Start before the light is set to 0, then faded back up to this value during the
    /// unlock burst.
    /// </summary>
    float lightFromBelowStartIntensity;

    public Transform newOrbAttachTransformAtClaw;
    public ParticleSystem vfx_chargeParticles;
    public ParticleSystem vfx_shockwaveParticles;

    MyState myState;
    /// <summary>
    /// The orb being unlocked; taken from the pedestal in OnWarpedOut, or from the player in Unlock
    /// if it is still null.
    /// </summary>
    Orb orb;

    [Space]
    public OrbContainer orbContainerToDisable;


    [Space]
    public UniverseEvent evtUnlock;
    [Space]
    public RumbleSettings rumbleUnlock;

    /// <summary>
    /// Camera zoom targets: the claw-up state zooms to -0.5. extraZoomTarget is also the fade
    /// length in seconds in UpdateZoomAndFadeBeforeBam, as well as the zoom the unlock burst eases
    /// toward.
    /// </summary>
    const float initialZoomInTarget = -0.5f;
    const float extraZoomTarget = 0.75f;

    public AnimationCurve unlockCurve;
    public AnimationCurve pickupCurve;
    public AnimationCurve leaveCurve;
    public AnimationCurve unlockChaosCurve;

    /// <summary>
    /// Stages in sequence order; idle's update is empty and finished has no case in the switch, so
    /// both leave the state unchanged.
    /// </summary>
    enum MyState
    {
        idle,
        clawUp,
        zoomAndFadeBeforeBam,
        unlockAbility,
        clawMovingDown,
        clawDown,
        orbPickedUp,
        finished
    }

    /// <summary>
    /// Light levels captured in OnWarpedOut so the states can fade from them and back to them.
    /// </summary>
    float sunlightStartIntensity;
    float orbStartLightIntensity;
    float orbStartLightIntensity_cookieLightDown;

    #region SETUP

    void Awake(){
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start()
    {
        // Resolve each GuidReference to its InvisibleBridge once, so Unlock and UpdateClawDown can
        // toggle the bridges without lookups.
        int invCount = invisibleBridgesToDisableDuringUnlockRef.Length;
        invisibleBridgesToDisableDuringUnlock = new InvisibleBridge[invCount]; 
        for(int i = 0; i < invCount; i++){
            invisibleBridgesToDisableDuringUnlock[i] = invisibleBridgesToDisableDuringUnlockRef[i].gameObject.GetComponentNoAlloc<InvisibleBridge>();
        }

        // The sequence starts from warp-out events; OnDestroy removes this handler, first checking
        // that the manager still exists.
        Globals.warpManager.warpedOut += OnWarpedOut;

        universe = Universe.GetUniverseInParent(this);
        myState = MyState.idle;

        lightFromBelowStartIntensity = lightFromBelow.intensity;
        // The light from below stays dark until the unlock burst.
        lightFromBelow.intensity = 0;

        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);

        // Claw and building keep their animator state if their objects are disabled and enabled
        // again.
        clawAnimator.keepAnimatorStateOnDisable = true;
        buildingAnimator.keepAnimatorStateOnDisable = true;
    }

    void OnDestroy(){
        if(Globals.warpManager){
            Globals.warpManager.warpedOut -= OnWarpedOut;
        }
    }

    /// <summary>
    /// Puts the scene straight into its post-unlock state without playing the sequence: prepared
    /// renderers, both animators at the end of their states (normalized time 1), and put-down and
    /// use disabled on the pedestal and the extra container.
    /// </summary>
    public void LoadCompleted(){
        for(int i = 0; i < renderersToDisableWhenPrepare.Length; i++){
            renderersToDisableWhenPrepare[i].enabled = false;
        }
        for(int i = 0; i < renderersToEnableWhenPrepared.Length; i++){
            renderersToEnableWhenPrepared[i].enabled = true;
        }

        warpPedestal.GetOrbContainer().disablePutDown = true;

        clawAnimator.Play("New State 2", 0, 1.0f); //HACK: exit anim state
        buildingAnimator.Play("hub_activatedIdle", 0, 1.0f); //HACK: exit anim state

        if(orbContainerToDisable){
            orbContainerToDisable.disablePutDown = true;
        }
        warpPedestal.disableUse = true;
    }

    /// <summary>
    /// Arms the sequence by setting abilityUnlockPrepared, swapping renderers and blocking pickup
    /// from and use of the pedestal. With skipWaitForWarp false it waits for OnWarpedOut; with true
    /// it calls OnWarpedOut at once, which still requires the current universe to be this one.
    /// </summary>
    public void PreAbilityUnlock(bool skipWaitForWarp)
    {
        abilityUnlockPrepared = true;
        warpPointGfx.PreAbilityUnlock();

        for(int i = 0; i < renderersToDisableWhenPrepare.Length; i++){
            renderersToDisableWhenPrepare[i].enabled = false;
        }
        for(int i = 0; i < renderersToEnableWhenPrepared.Length; i++){
            renderersToEnableWhenPrepared[i].enabled = true;
        }

        if(lensCapObject){
            lensCapObject.SetActive(true);
        }
        
        warpPedestal.GetOrbContainer().disablePickUp = true;
        warpPedestal.disableUse = true;

        if(skipWaitForWarp){
            OnWarpedOut();
        }
    }

    /// <summary>
    /// Called when the zoom-and-fade state ends. If no orb is stored, the player's carried orb is
    /// used; with no orb at all it returns after only blocking put-down and button-release pickup,
    /// so the light and bridges stay unchanged.
    /// </summary>
    public void Unlock()
    {
        if(orbContainerToDisable){
            orbContainerToDisable.disablePutDown = true;
        }
        warpPedestal.GetOrbContainer().pickUpOnButtonReleased = false;

        if(orb == null)
        {
            orb = Globals.player.GetCarriedOrb();
        }
        if(orb == null)
        {
            return;
        }

        orb.UnlockAbility(false);

        abilityPointLight.enabled = true;
        // Starts dark; UpdateUnlock ramps it to the explode intensity within 0.15 s.
        abilityPointLight.intensity = 0;

        for(int i = 0; i < invisibleBridgesToDisableDuringUnlock.Length; i++){
            invisibleBridgesToDisableDuringUnlock[i].gameObject.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// Set by PreAbilityUnlock and cleared by OnWarpedOut when the sequence starts, so one
    /// preparation starts the sequence once.
    /// </summary>
    bool abilityUnlockPrepared = false;

    void UpdateDynamicRadiusScale(float x){
        Globals.orbRevealAbility.SetDynamicRadiusScale(x);
    }

    #region STATE UPDATE FUNCTIONS
    /// <summary>
    /// Seconds in the current state. Update adds deltaTime every frame and most transitions reset
    /// it to 0. The move to clawDown does not reset it, but clawDown never reads it.
    /// </summary>
    float stateTimer = 0;
    float startExternalZoom;

    /// <summary>
    /// Ignored unless the sequence is prepared and the warp manager's current universe is this
    /// component's universe. It takes the orb from the pedestal; starts particles, claw, rumble and
    /// the unlock event; locks the camera onto cameraCustomTarget placed at the player; and records
    /// the starting zoom and light levels for the fades.
    /// </summary>
    void OnWarpedOut(){
        if(abilityUnlockPrepared && Globals.warpManager.GetCurrentUniverse() == universe)
        {
            // Expects the pedestal container to hold an orb here, since the following lines read
            // its transform and lights.
            orb = warpPedestal.GetOrbContainer().GetOrb();
            vfx_chargeParticles.transform.position = orb.transform.position;
            vfx_chargeParticles.Play();

            myState = MyState.clawUp;
            clawAnimator.SetTrigger(_startClaw);
            RumbleManager.Rumble(rumbleUnlock, gameObject, false);

            UniverseEvent.Trigger(evtUnlock, this, "evtUnlock");

            abilityUnlockPrepared = false;
            stateTimer = 0;

            Globals.orbRevealAbility.DisableVolumeLightControl(true);

            cameraLockActive = true;
            cameraCustomTarget.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget(cameraCustomTarget);

            startExternalZoom = externalCameraBlendBoxModifier.externalZoom;
            orbStartLightIntensity = orb.pointLight.intensity;
            orbStartLightIntensity_cookieLightDown = orb.GetOrbVisuals().cookieLightDown.intensity;
            sunlightStartIntensity = universe.sunLight.intensity;
        }
    }

    void UpdateIdle()
    {

    }

    /// <summary>
    /// Runs for about 2.85 s: the reveal radius holds at 0, the volume-light color blends from 0.5
    /// s to 2 s, sunlight fades out while the orb light rises to orbLightChargedIntensity from 0.5
    /// s to 2.6 s, and the zoom eases to -0.5 along zoomOutCurve over 2.8 s. For example, at 1.55 s
    /// lightTrans is 0.5, so sunlight is half its start value.
    /// </summary>
    void UpdateClawUp()
    {
        UpdateDynamicRadiusScale(0.0f);

        float valLVI = Mathf.InverseLerp(0.5f, 2.0f, stateTimer);
        orb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(valLVI, Color.black);

        float lightTrans = Mathf.InverseLerp(0.5f, 2.6f, stateTimer);
        universe.sunLight.intensity = Mathf.Lerp(sunlightStartIntensity, 0.0f, lightTrans);
        orb.pointLight.intensity = Mathf.Lerp(orbStartLightIntensity, orbLightChargedIntensity, lightTrans);

        float valZoom = Mathf.InverseLerp(0.0f, 2.8f, stateTimer);
        valZoom = zoomOutCurve.Evaluate(valZoom);
        externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(startExternalZoom, initialZoomInTarget, valZoom);
        if(stateTimer > 2.85f)
        {
            myState = MyState.zoomAndFadeBeforeBam;
            stateTimer = 0;
            // The next state zooms from -0.5, which is where this state left the camera.
            startExternalZoom = initialZoomInTarget;
        }
    }

    /// <summary>
    /// Over extraZoomTarget (0.75) seconds, drives the orb's unlocked volume-light fade-out scale
    /// from 0 to 1 and fades its point and down cookie lights to 0. Between 0.8 s and 1.1 s it
    /// zooms toward -0.7, and at 1.75 s it fires Unlock, the shake, the shockwave and the
    /// building's _Activate trigger.
    /// </summary>
    void UpdateZoomAndFadeBeforeBam()
    {
        orb.GetOrbVisuals().SetUNLOCKEDVolumeLightFadeOutScale(Mathf.InverseLerp(0.0f, extraZoomTarget, stateTimer));
        orb.pointLight.intensity = Mathf.Lerp(orbLightChargedIntensity, 0.0f, Mathf.InverseLerp(0.0f, extraZoomTarget, stateTimer));
        orb.GetOrbVisuals().cookieLightDown.intensity = Mathf.Lerp(orbStartLightIntensity_cookieLightDown, 0.0f, Mathf.InverseLerp(0.0f, extraZoomTarget, stateTimer));

        float valZoom = Mathf.InverseLerp(0.8f, 1.1f, stateTimer);
        valZoom = zoomInBeforeBAMCurve.Evaluate(valZoom);
        externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(startExternalZoom, -0.7f, valZoom);

        if(stateTimer >= 1.75f)
        {
            Unlock();
            cameraShakeTest_unlock.StartShake();
            vfx_shockwaveParticles.Play();

            buildingAnimator.SetTrigger("_Activate");

            orb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(0.25f, Color.black);
            stateTimer = 0;
            myState = MyState.unlockAbility;
        }
    }

    /// <summary>
    /// The unlock burst. In the first 0.15 s the ability light, post exposure and light from below
    /// ramp up. Until 2 s, cookie light and sunlight return toward their start levels between 0.65
    /// s and 2.15 s, reaching 0.9 of the way at the 2 s cut-off. From 2 s to 3.5 s the ability
    /// light settles to its normal intensity, the orb light returns to its start and exposure goes
    /// back to 0.
    /// </summary>
    void UpdateUnlock()
    {
        float diff = Mathf.InverseLerp(0.0f, 0.15f, stateTimer);

        float bsVal = Mathf.InverseLerp(2.0f, 3.5f, stateTimer);
        if(stateTimer < 2)
        {
            abilityPointLight.intensity = abilityPointLightExlodeIntensity * diff;
            externalCameraBlendBoxModifier.postExposure = Mathf.Lerp(0.0f, 1.0f, diff);
            lightFromBelow.intensity = 1.0f * diff * lightFromBelowStartIntensity;
            
            float lightTrans = Mathf.InverseLerp(0.65f, 2.15f, stateTimer);
            // Frame-rate-dependent easing: each frame closes 5 × deltaTime of the gap, about 8% at
            // 60 fps.
            orb.pointLight.intensity = Mathf.Lerp(orb.pointLight.intensity, orbLightChargedIntensity, Time.deltaTime * 5.0f);
            orb.GetOrbVisuals().cookieLightDown.intensity = Mathf.Lerp(0.0f, orbStartLightIntensity_cookieLightDown, lightTrans);
            universe.sunLight.intensity = Mathf.Lerp(0.0f, sunlightStartIntensity, lightTrans);
        }
        else
        {
            abilityPointLight.intensity = Mathf.Lerp(abilityPointLightExlodeIntensity, abilityPointLightIntensity, bsVal);
            orb.pointLight.intensity = Mathf.Lerp(orbLightChargedIntensity, orbStartLightIntensity, bsVal);
            externalCameraBlendBoxModifier.postExposure = Mathf.Lerp(1.0f, 0.0f, bsVal);
        }
        
        // Eases the zoom quickly toward 0.75: at 60 fps each frame closes over 0.8 of the gap, and
        // once deltaTime reaches 0.02 s Mathf.Lerp clamps and the zoom snaps.
        externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(externalCameraBlendBoxModifier.externalZoom, extraZoomTarget, Time.deltaTime * 50.0f);

        // The unlock and chaos curves are sampled from 1.85 s into their timelines, so this state
        // starts partway through them. The radius is also scaled by pickupCurve at 0 and, if the
        // x-axis transform is set, by leaveCurve at 0; later states advance both curves.
        float curveValue = unlockCurve.Evaluate(stateTimer + 1.85f);
        curveValue *= pickupCurve.Evaluate(0.0f);
        if(custom_revealSphereRaduisBackToNormalXAxis){ //HACK
            curveValue *= leaveCurve.Evaluate(0.0f);
        }
        UpdateDynamicRadiusScale(curveValue);
        Orbit.chaos = unlockChaosCurve.Evaluate(stateTimer + 1.85f);


        // Leaves only once the 3.5 s fade is done and stateTimer + 1.85 is past the last key time
        // of both unlockCurve and unlockChaosCurve. If both curves end at 4.0, for example, that
        // needs stateTimer above 2.15, so the 3.5 s condition decides.
        if(bsVal >= 1)
        {
            if(stateTimer + 1.85f > unlockCurve[unlockCurve.length - 1].time)
            {
                if(stateTimer + 1.85f > unlockChaosCurve[unlockChaosCurve.length -1].time)
                {
                    myState = MyState.clawMovingDown;
                    clawAnimator.SetTrigger(_removeClaw);
                    stateTimer = 0;
                }
            }
        }
    }

    /// <summary>
    /// While the claw retracts, the radius holds at its pickup-start value; pickup from the
    /// pedestal is allowed again after 0.85 s, and the state ends at 1.25 s.
    /// </summary>
    void UpdateClawnMovingDown()
    {
        float curveValue = pickupCurve.Evaluate(0.0f);
        if(custom_revealSphereRaduisBackToNormalXAxis){ //HACK
            curveValue *= leaveCurve.Evaluate(0.0f);
        }
        UpdateDynamicRadiusScale(curveValue);

        if(stateTimer > 0.85f)
        {
            warpPedestal.GetOrbContainer().disablePickUp = false;
        }
        if(stateTimer > 1.25f)
        {
            myState = MyState.clawDown;
        }

    }

    /// <summary>
    /// Waits until the player carries this exact orb, then releases volume-light control and the
    /// camera lock and re-enables the bridges hidden by Unlock.
    /// </summary>
    void UpdateClawDown()
    {
        float curveValue = pickupCurve.Evaluate(0.0f);
        if(custom_revealSphereRaduisBackToNormalXAxis){ //HACK
            curveValue *= leaveCurve.Evaluate(0.0f);
        }
        UpdateDynamicRadiusScale(curveValue);

        if(Globals.player.GetCarriedOrb() == orb)
        {
            myState = MyState.orbPickedUp;
            stateTimer = 0;

            Globals.orbRevealAbility.DisableVolumeLightControl(false);
            cameraLockActive = false;

            for(int i = 0; i < invisibleBridgesToDisableDuringUnlock.Length; i++){
                invisibleBridgesToDisableDuringUnlock[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Advances pickupCurve with stateTimer. If the x-axis transform is set, the radius is also
    /// scaled by leaveCurve at the player's local x, and the ability light fades to 0 as x goes
    /// from 0 to 65 (x = 32.5 gives half). In that case finishing also needs x to be past
    /// leaveCurve's last key time. Otherwise finishing needs only pickupCurve to run out.
    /// </summary>
    void UpdateOrbPickedUp()
    {
        float curveValue = pickupCurve.Evaluate(stateTimer);
        if(custom_revealSphereRaduisBackToNormalXAxis){ //HACK
            float playerLocalX = custom_revealSphereRaduisBackToNormalXAxis.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
            curveValue *= leaveCurve.Evaluate(playerLocalX);
            abilityPointLight.intensity = abilityPointLightIntensity * (1.0f - Mathf.InverseLerp(0.0f, 65.0f, playerLocalX));
            if(stateTimer > pickupCurve[pickupCurve.length - 1].time   &&  playerLocalX > leaveCurve[leaveCurve.length - 1].time)
            {               
                myState = MyState.finished;
                stateTimer = 0;
            }
        }
        else if(stateTimer > pickupCurve[pickupCurve.length - 1].time)
        {
            myState = MyState.finished;
            stateTimer = 0;
        }
        UpdateDynamicRadiusScale(curveValue);
    }

        /// <summary>
        /// Runs after all Update calls, so the ability light and charge particles follow the orb
        /// while a sequence is running. In every non-idle state, including finished, the pedestal's
        /// orb attach point follows the claw transform.
        /// </summary>
        void LateUpdate()
    {
        if(myState != MyState.idle && myState != MyState.finished && orb != null)
        {
            abilityPointLight.transform.position = orb.transform.position;
            vfx_chargeParticles.transform.position = orb.transform.position;
        }
        if(myState != MyState.idle)
        {
            warpPedestal.GetOrbContainer().orbAttachPos.position = newOrbAttachTransformAtClaw.position;
        }
    }

    public AnimationCurve zoomOutCurve;
    public AnimationCurve lightFlashCurve;
    public AnimationCurve zoomInBeforeBAMCurve;

    /// <summary>
    /// Set in OnWarpedOut and cleared at pickup; lockFrac blends the custom camera target between
    /// the player (0) and a point toward the orb (1).
    /// </summary>
    bool cameraLockActive = false;
    float lockFrac = 0.0f;
    public AnimationCurve fadeOutLockCamOverDistanceCurve;
    /// <summary>
    /// Does nothing unless the camera follows cameraCustomTarget. While locked, lockFrac rises by
    /// 0.4 per second (2.5 s to full), and the target moves up to 65% of the way toward the orb,
    /// scaled by closeness. When unlocked, lockFrac falls by 1 per second toward a midpoint target,
    /// and at 0 the camera target is cleared, which stops later calls at the first check.
    /// </summary>
    void UpdateCameraLock()
    {
        if(Globals.cameraScript.target != cameraCustomTarget){
            return;
        }

        if(cameraLockActive)
        {
            lockFrac = Mathf.MoveTowards(lockFrac, 1.0f, Time.deltaTime * 0.4f);

            float distance = (Globals.player.transform.position - orb.transform.position).magnitude;
            // The bounds are reversed, so closeness is 1 at 5 units and 0 at 46; a distance of
            // 25.5 gives 0.5 before the curve reshapes it.
            float closeFrac = Mathf.InverseLerp(46.0f, 5.0f, distance);
            closeFrac = fadeOutLockCamOverDistanceCurve.Evaluate(closeFrac);

            Vector3 cloPos = Vector3.Lerp(Globals.player.transform.position, orb.transform.position, (0.5f+0.15f)*closeFrac);
            cameraCustomTarget.position = Vector3.Lerp(Globals.player.transform.position, cloPos, lockFrac);
        }
        else
        {
            lockFrac = Mathf.MoveTowards(lockFrac, 0.0f, Time.deltaTime * 1.0f);

            Vector3 idlPos = Vector3.Lerp(Globals.player.transform.position, orb.transform.position, 0.5f);
            cameraCustomTarget.position = Vector3.Lerp(Globals.player.transform.position, idlPos, lockFrac);
            if(lockFrac <= 0.0f){
                Globals.cameraScript.SetCameraTarget(null);
            }
        }

    }

    #endregion
    void Update()
    {
        // The timer advances before the state update, so the first frame of each state already
        // sees one deltaTime.
        stateTimer += Time.deltaTime;

        if(Cheat.cheatsEnabled)
        {
            // Cheat: U arms the sequence and starts it at once, provided the pedestal holds an
            // orb.
            if(Input.GetKeyDown(KeyCode.U) && warpPedestal.GetOrbContainer().GetOrb() != null)
            {
                PreAbilityUnlock(true);
            }
        }

        switch(myState){
            case MyState.idle:                      UpdateIdle();                   break;
            case MyState.clawUp:                    UpdateClawUp();                 break;
            case MyState.zoomAndFadeBeforeBam:      UpdateZoomAndFadeBeforeBam();   break;
            case MyState.unlockAbility:             UpdateUnlock();                 break;
            case MyState.clawMovingDown:            UpdateClawnMovingDown();        break;
            case MyState.clawDown:                  UpdateClawDown();               break;
            case MyState.orbPickedUp:               UpdateOrbPickedUp();            break;
        }

        UpdateCameraLock();

        // When the global flag is set, the current universe's orb has this universe as its parent,
        // and the pedestal holds a Transversium orb, arms the sequence to wait for warp-out and
        // clears the flag so this happens once.
        if(Globals.abilityUnlockActive)
        {
            if(Globals.warpManager.GetCurrentUniverse().GetOrb().GetParentUniverse() == universe)
            {
                if(warpPedestal.GetOrbContainer().GetOrb() != null)
                {
                    if(warpPedestal.GetOrbContainer().GetOrb().orbAbility == OrbAbility.OrbAbilityTypes.Transversium)
                    {
                        PreAbilityUnlock(false);
                        Globals.abilityUnlockActive = false;
                    }
                }
            }
        }
    }
}
