/*
 * Runs a timed puzzle sequence as a state machine that Update steps once per frame. A key door
 * trigger schedules a delayed opening of two doors. The orb container is then checked each frame
 * against a cached chain of orbs, and a correct chain raises a spire, lights the sun indicators,
 * opens a gate, slides two walls apart and extends a bridge. Update keeps both the current and the
 * previous value of _stateTimer, so each state can fire a one-shot action on the frame a threshold
 * is crossed; each Set...State method that changes state resets that timer and switches myState.
 * Two load methods jump straight to the open or finished state without playing the sequence, and
 * they use materials that Start creates.
 */
using System.Collections.Generic;
using UnityEngine;
using Welbelor.Save;

public class Sun_StarSeedMachine : MonoBehaviour
{
    public KeySwitch keySwitch;
    public KeyDoorTrigger keyDoorTrigger;
    public OrbContainer orbContainer;

    [Header("----- Star Seed Indicators -----")]
    public Sun_StarSeed_Indicator[] correctOrbIndicatorRings;
    public GuidReference[] correctOrbSequence_refs;
    public Renderer[] sunIndicators;
    public Renderer sunIndicatorFlare;
    [Space]
    public float sunIndicatorDelay = 4;
    public float sunIndicatorDuration = 3;
    public AnimationCurve sunIndicatorCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve sunIndicatorFlickerCurve = AnimationCurve.Linear(0, 1, 1, 1);
    [ColorUsage(true, true)]
    public Color sunIndicatorEmission = Color.black;

    [Header("----- Bridge To Orb Container-----")]
    public Animator orbContainerBridge;
    public float orbContainerBridgeDelay = 10;

    [Header("----- Dyson Door-----")]
    public float dysonOpenDelayDuration;
    private float dysonOpenDelayTimer;
    public Animator dysonDoorAnimatorLeft;
    public Animator dysonDoorAnimatorRight;
    public GameObject dysonDoorCollider;
    public float dysonDoorOpenDuration = 8.5f;
    public AudioSourceController audDysonDoorOpen;
    public UniverseEvent evtDysonDoorOpen;
    [Space]
    public GameObject[] doorRendererParents;

    [Header("----- Star Gate Door -----")]
    public Animator starseedGate;
    public GameObject starGateDoorCollider;
    [Space]
    public float deactivateColliderTime = 2.8f;
    [Space]
    public Collider[] starSeedGateArmColliders;
    public Light correctCodeLight;
    public Light behindGateLight;
    public Transform behindGateLightFadeStart;
    public Transform behindGateLightFadeEnd;

    [Header("----- Spire -----")]
    public Animator spireAnimator;
    public Renderer spireGravityRing;
    public Renderer spireGravityRingSmall;
    public Collider spireCollider;

    [Header("----- Dyson Wall -----")]
    [Space]
    [Min(0)] public float openGateDelay = 4;
    public Transform dysonWallRight;
    public Transform dysonWallLeft;
    [Space]
    public float dysonWallsOpenAmount = 15;
    public float startOpening = 5.5f;
    public float finishOpening = 12.5f;
    public AnimationCurve dysonWallOpenCurve;

    [Header("----- Star Gate Bridge -----")]
    public Animator starGateBridge;
    public GameObject starGateBridgeCollider;
    public GameObject shadowCasterExtra;
    public float starGateBridgeDelay = 10;
    public float starGateBridgeColliderTimer = 10;
    public float shadowCasterTime = 2;

    [Header("----- Rumble -----")]

    public RumbleSettings dysonDoorRumble;
    public RumbleSettings starSeedGateRumble;

    [Header("----- Audio -----")]

    public AudioSourceController audSpireRaise;
    public AudioSourceController audPuzzleComplete;
    public AudioSourceController audSpireLoadDone;
    public AudioSourceController audLocked;
    public AudioSourceController audRemoveOrb;

    public AudioSourceController audCompleteOpen;
    public UniverseEvent evtCompleteOpen;

    /// <summary>
    /// A value of -1 means no orb has been evaluated since the container was last empty. Otherwise
    /// it holds how many sequence links matched, which also stops ReadyStarSeedState from
    /// re-checking the same orb every frame.
    /// </summary>
    private int _indicatorIndex = -1;
    private Orb[] correctOrbSequence;
    private Vector3 dysonWallRightStartPos;
    private Vector3 dysonWallLeftStartPos;
    private Material _dysonDoorMaterial;
    /// <summary>
    /// Length in seconds of the iridescence ramp at the start of the dyson open delay. It is also
    /// added to dysonOpenDelayDuration, so the doors open only after both have passed.
    /// </summary>
    private const float materialLerpT = 0.45f;
    /// <summary>
    /// Amplitude authored on the door material, read in Start before the copy is zeroed. It is the
    /// target of the ramp in UpdateIdle and is restored directly when a solved game is loaded.
    /// </summary>
    private Vector4 _iridescenceSpectrumAmplitude;
    
    /// <summary>
    /// Hashes are computed once, so Play calls and state comparisons do not hash strings each time.
    /// </summary>
    private static class GateAnim
    {
        public static readonly int Idle = Animator.StringToHash("Idle");
        public static readonly int Open = Animator.StringToHash("Open");
    }
    
    private static class BridgeAnim
    {
        public static readonly int Idle = Animator.StringToHash("Idle");
        public static readonly int Extend = Animator.StringToHash("Extend");
        public static readonly int ExtendIdle = Animator.StringToHash("ExtendIdle");
    }
    
    private static class DysonAnim
    {
        public static readonly int Open = Animator.StringToHash("Open");
    }

    private static class SpireAnim
    {
        public static readonly int Idle = Animator.StringToHash("Idle");
        public static readonly int Raise = Animator.StringToHash("Raise");
        public static readonly int Hover = Animator.StringToHash("Hover");
    }
    private static class Props
    {
        public static readonly int Color = Shader.PropertyToID("_Color");
        public static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        public static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        public static readonly int BaseMapST = Shader.PropertyToID("_BaseMap_ST");
        public static readonly int FlareProperties = Shader.PropertyToID("_FlareProperties");
        public static readonly int IridecenceAmplitude = Shader.PropertyToID("_IridecenceAmplitude");
        public static readonly int IridecenceSpectrumAmplitude = Shader.PropertyToID("_IridecenceSpectrum_Amplitude");
    }

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    // Start is called before the first frame update
    void Start()
    {
        // The authored intensity is saved before the light is zeroed, so the later fades in
        // OpenStarSeedGateState and Update can scale back up to it.
        if (behindGateLight)
        {
            _behindGateLightIntensity = behindGateLight.intensity;
            behindGateLight.intensity = 0;
        }
        correctCodeLight.enabled = false;
        keySwitch.switchOn += KeySwitch_switchOn;
        keyDoorTrigger.doorTriggered += KeyDoorTrigger_doorTriggered;

        //cache orbs and colors
        correctOrbSequence = new Orb[correctOrbSequence_refs.Length];
        for (int i = 0; i < correctOrbSequence.Length; i++)
        {
            // Order matters: entry 0 must sit in the container, and each later entry must have a
            // parent universe whose orb is the entry before it.
            correctOrbSequence[i] = correctOrbSequence_refs[i].gameObject.GetComponentNoAlloc<Orb>();
        }

        // These flags keep the poses that the load methods set if the objects are later
        // deactivated.
        starseedGate.keepAnimatorStateOnDisable = true;
        spireAnimator.keepAnimatorStateOnDisable = true;
        starGateBridge.keepAnimatorStateOnDisable = true;
        orbContainerBridge.keepAnimatorStateOnDisable = true;

        // The spire stays non-solid until the code is solved, live or on load.
        spireCollider.enabled = false;

        dysonWallRightStartPos = dysonWallRight.localPosition;
        dysonWallLeftStartPos = dysonWallLeft.localPosition;

        // All indicators share one material copy, so a single SetColor recolors them all. The
        // dimmed color keeps hue and saturation and quarters the brightness value, so V 0.8
        // becomes 0.2.
        if (sunIndicators.Length > 0)
        {
            _sunIndicatorMaterial = new Material(sunIndicators[0].sharedMaterial);
            _sunIndicatorMaterial.name += " (Instance)";
            _sunIndicatorFinalColor = _sunIndicatorMaterial.GetColor(Props.BaseColor);
            Color.RGBToHSV(_sunIndicatorFinalColor, out var h, out var s, out var v);
            _sunIndicatorDimmedColor = Color.HSVToRGB(h, s, v * 0.25f);
            _sunIndicatorMaterial.SetColor(Props.BaseColor, _sunIndicatorDimmedColor);

            _sunIndicatorFlareMaterial = new Material(sunIndicatorFlare.sharedMaterial);
            _sunIndicatorFlareMaterial.name += " (Instance)";
            sunIndicatorFlare.sharedMaterial = _sunIndicatorFlareMaterial;
            Color flareColor = _sunIndicatorFlareMaterial.GetColor(Props.Color);
            // The flare starts fully transparent until CorrectCodeState fades it in. Its authored
            // scale is kept as the size it grows back to.
            flareColor.a = 0.0f;
            _sunIndicatorFlareMaterial.SetColor(Props.Color, flareColor);
            _sunIndicatorFlareStartScale = sunIndicatorFlare.transform.localScale;

            foreach (var indicator in sunIndicators)
            {
                indicator.sharedMaterial = _sunIndicatorMaterial;
            }
        }

        // Each ring gets its own instance so that the UV scrolling in UpdateSpire does not alter
        // the shared asset.
        _spireGravityRingMaterial = new Material(spireGravityRing.sharedMaterial);
        spireGravityRing.sharedMaterial = _spireGravityRingMaterial;


        _spireGravityRingSmallMaterial = new Material(spireGravityRingSmall.sharedMaterial);
        spireGravityRingSmall.sharedMaterial = _spireGravityRingSmallMaterial;


        // Every renderer under the door parents receives one copy of the first renderer's
        // material. Its spectrum amplitude is zeroed after the original is saved, so the doors
        // start with no iridescence.
        List<Renderer> doorRenderers = new List<Renderer>();
        foreach (var parent in doorRendererParents)
        {
            doorRenderers.AddRange(parent.GetComponentsInChildren<Renderer>());
        }

        if (doorRenderers.Count > 0)
        {
            _dysonDoorMaterial = new Material(doorRenderers[0].sharedMaterial);
            _dysonDoorMaterial.name += " (Instance)";
            _iridescenceSpectrumAmplitude = _dysonDoorMaterial.GetVector(Props.IridecenceSpectrumAmplitude);
            _dysonDoorMaterial.SetVector(Props.IridecenceSpectrumAmplitude, Vector4.zero);
            for (int i = 0; i < doorRenderers.Count; i++)
            {
                doorRenderers[i].sharedMaterial = _dysonDoorMaterial;
            }
        }
    }
    
    /// <summary>
    /// Only materials created with new in Start are destroyed here. The null checks cover copies
    /// that were never made.
    /// </summary>
    void OnDestroy()
    {
        if (_sunIndicatorMaterial != null)
        {
            Destroy(_sunIndicatorMaterial);
        }

        if (_sunIndicatorFlareMaterial != null)
        {
            Destroy(_sunIndicatorFlareMaterial);
        }
        
        if (_spireGravityRingMaterial != null)
        {
            Destroy(_spireGravityRingMaterial);
        }
        
        if (_spireGravityRingSmallMaterial != null)
        {
            Destroy(_spireGravityRingSmallMaterial);
        }

        if (_dysonDoorMaterial != null)
        {
            Destroy(_dysonDoorMaterial);
        }
    }

    /// <summary>
    /// Load path for a save taken after the doors opened but before the puzzle was solved. The gate
    /// and walls go back to their start poses, and SetOpenState replays the door opening and bridge
    /// timing from a timer of zero.
    /// </summary>
    public void SetLoad_StarSeedReady()
    {
        starseedGate.Play(GateAnim.Idle);
        dysonWallRight.localPosition = dysonWallRightStartPos;
        dysonWallLeft.localPosition = dysonWallLeftStartPos;

        SetOpenState();
    }

    /// <summary>
    /// Load path for a solved save. Each animator jumps to the end of its clip (normalized time 1)
    /// or to its idle end state, and blocking colliders are switched off. It ends in Finished,
    /// where Update runs no state logic except the light fade.
    /// </summary>
    public void SetLoad_StarSeedSolved()
    {
        dysonDoorAnimatorLeft.Play(DysonAnim.Open, 0, 1);
        dysonDoorAnimatorRight.Play(DysonAnim.Open, 0, 1);
        dysonDoorCollider.SetActive(false);
        _dysonDoorMaterial.SetVector(Props.IridecenceSpectrumAmplitude, _iridescenceSpectrumAmplitude);

        dysonWallRight.localPosition = dysonWallRightStartPos + Vector3.right * dysonWallsOpenAmount;
        dysonWallLeft.localPosition = dysonWallLeftStartPos + Vector3.left * dysonWallsOpenAmount;

        orbContainerBridge.Play(BridgeAnim.ExtendIdle);
        orbContainer.disablePickUp = orbContainer.disablePutDown = true;

        spireAnimator.Play(SpireAnim.Hover);
        audSpireLoadDone.PlayAtTransform(spireAnimator.transform, this);
        spireCollider.enabled = true;

        starGateBridge.Play(BridgeAnim.ExtendIdle);
        // Update(0) evaluates the new pose in the same frame instead of waiting for the next
        // animator tick.
        starGateBridge.Update(0); //make sure the transforms are exactly correct
        starGateBridgeCollider.SetActive(false);


        starseedGate.Play(GateAnim.Open, 0, 1);
        starseedGate.Update(0); //make sure the transforms are exactly correct

        foreach (var column in starSeedGateArmColliders)
        {
            column.enabled = false;
        }

        foreach (var indicator in correctOrbIndicatorRings)
        {
            // Each ring is placed at its follow target and faces that target's forward direction,
            // with the machine's up as its up, before being hidden.
            Quaternion rot = Quaternion.LookRotation(indicator.followTarget.forward, transform.up);
            indicator.transform.SetPositionAndRotation(indicator.followTarget.position, rot);
            indicator.gameObject.SetActive(false);
        }

        starGateDoorCollider.SetActive(false);
        shadowCasterExtra.SetActive(false);

        SetFinishedState();
    }

    /// <summary>
    /// Does nothing until KeyDoorTrigger_doorTriggered sets the flag. From then on it counts its
    /// own timer, separate from _stateTimer, ramps the door iridescence, and saves and opens once
    /// the full delay has passed.
    /// </summary>
    private void UpdateIdle()
    {
        if (_scheduleDysonOpen)
        {
            dysonOpenDelayTimer += Time.deltaTime;

            // hot dog iridecense beam lerp while it is holographic
            if (dysonOpenDelayTimer - Time.deltaTime < materialLerpT)
            {
                float t = Mathf.InverseLerp(0, materialLerpT, dysonOpenDelayTimer);
                Vector4 amp = _iridescenceSpectrumAmplitude;
                amp.x = t;
                amp.y = t * 4;
                _dysonDoorMaterial.SetVector(Props.IridecenceSpectrumAmplitude, Vector4.Lerp(Vector4.zero, amp, t));
            }
            
            // For example, with a duration of 2 the doors open 2.45 s after the trigger. The save
            // point is taken before the state changes.
            if (dysonOpenDelayTimer >= dysonOpenDelayDuration + materialLerpT)
            {
                SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.starSeedPuzzle, false);
                SetOpenState();
                _scheduleDysonOpen = false;
            }
        }
    }

    /// <summary>
    /// Plays both door animations and unlocks the orb container. It also resets the sun indicators
    /// to dimmed with black emission, rumbles if settings exist, and restarts the state timer.
    /// </summary>
    private void SetOpenState()
    {
        dysonDoorAnimatorLeft.Play(DysonAnim.Open);
        dysonDoorAnimatorRight.Play(DysonAnim.Open);
        orbContainer.disablePickUp = orbContainer.disablePutDown = false;
        _sunIndicatorMaterial.SetColor(Props.BaseColor, _sunIndicatorDimmedColor);
        _sunIndicatorMaterial.SetColor(Props.EmissionColor, Color.black);

        if (dysonDoorRumble != null)
        {
            RumbleManager.Rumble(dysonDoorRumble, gameObject);
        }
        audDysonDoorOpen.Play(this);
        evtDysonDoorOpen.Trigger(this);

        _stateTimer = 0;
        myState = MyState.Open;
    }

    private void OpenState()
    {
        // The pair "reached now, not reached last frame" fires once. PlayInFixedTime skips the
        // overshoot, so with a delay of 10 and a timer of 10.02 the bridge clip starts 0.02 s in.
        if (_stateTimer >= orbContainerBridgeDelay && _previousStateTimer < orbContainerBridgeDelay)
        {
            orbContainerBridge.PlayInFixedTime(BridgeAnim.Extend, 0, _stateTimer - orbContainerBridgeDelay);
        }

        if (_stateTimer >= dysonDoorOpenDuration && _previousStateTimer < dysonDoorOpenDuration)
        {
            dysonDoorCollider.SetActive(false);
        }

        // After the doors finish, the state waits until the bridge animator has actually reached
        // ExtendIdle, whatever the timers say.
        if (_stateTimer > dysonDoorOpenDuration)
        {
            if (orbContainerBridge.GetCurrentAnimatorStateInfo(0).shortNameHash == BridgeAnim.ExtendIdle)
            {
                SetReadyStartSeedState();
            }
        }
    }

    private void SetReadyStartSeedState()
    {
        dysonDoorCollider.SetActive(false);
        _stateTimer = 0;
        myState = MyState.ReadyStarSeed;
    }

    private void ReadyStarSeedState()
    {
        //check our orb
        //if no orb or wrong order
        //indicators show error
        //else if correct orb
        //if correct sequence
        //trigger final state
        //else indicators show correct
        //else - nothing
        //sound Play locked sound when orb is in right position
        if (!orbContainer.OrbFullyInPlace())
        {
            // Runs once when an evaluated orb is removed: it plays the removal sound, stops the
            // locked sound and resets every ring. The -1 reset also allows the next orb to be
            // checked.
            if (_indicatorIndex > -1)
            {
                audRemoveOrb.Play(this);
                audLocked.Stop(this);
                _indicatorIndex = -1;
                foreach (var indicator in correctOrbIndicatorRings)
                {
                    indicator.ShowInactive();
                }
            }
            return;
        }

        //we have an orb - check it
        if (_indicatorIndex > -1)
            return;

        //find the orb
        Orb orb = orbContainer.GetOrb();
        // Counting starts at 0, so a wrong first orb marks every ring as an error.
        _indicatorIndex = 0;

        //fast check for the correct orb sequence
        if (orb == correctOrbSequence[0])
        {
            //we have the correct starting orb
            _indicatorIndex++;
            // Example with sequence [A, B, C] and A in the container: the index becomes 1. B's
            // parent universe holding A makes it 2, and C's holding B makes it 3, which equals the
            // length, so the code is correct. If C fails, the index stays 2.
            while (_indicatorIndex < correctOrbSequence.Length)
            {
                //check the next orb (if it's active)
                Universe childUniverse = correctOrbSequence[_indicatorIndex].GetParentUniverse();
                // A missing parent universe ends the walk just like a mismatch does.
                if (childUniverse == null || childUniverse.GetOrb() != correctOrbSequence[_indicatorIndex - 1])
                    break;

                _indicatorIndex++;
            }
        }

        //do our check
        if (_indicatorIndex == correctOrbSequence.Length)
        {
            //orb code is correct
            SetCorrectCodeState();
        }
        else
        {
            //check against indicators
            for (int i = 0; i < correctOrbIndicatorRings.Length; i++)
            {
                // Rings are matched to the sequence by position: ring i shows correct when i is
                // below the matched count, and error otherwise.
                Sun_StarSeed_Indicator indicator = correctOrbIndicatorRings[i];
                if (i < _indicatorIndex)
                {
                    indicator.ShowCorrect();
                }
                else
                {
                    indicator.ShowError();
                }
            }

            // The locked sound only starts if it is not already playing, so it is not restarted
            // every frame.
            if (!audLocked.isPlaying())
            {
                audLocked.Play(this);
            }
        }
    }

    /// <summary>
    /// Locks the container, raises the spire, makes it solid, plays audio and fires the complete
    /// event. It fades the orb's volume and cookie lights out over 0.1 and clears the flag, so
    /// OpenStarSeedGateState turns them back on later. It then saves the solved state.
    /// </summary>
    public void SetCorrectCodeState()
    {
        orbContainer.disablePickUp = orbContainer.disablePutDown = true;

        spireAnimator.Play(SpireAnim.Raise);
        audSpireRaise.PlayAtTransform(spireAnimator.transform, this);
        audPuzzleComplete.Play(this);

        audCompleteOpen.Play(this);
        evtCompleteOpen.Trigger(this);

        spireCollider.enabled = true;

        Orb orb = orbContainer.GetOrb();
        if (orb != null)
        {
            OrbVisuals visuals = orb.GetOrbVisuals();
            visuals.SetVolumeLightActive(false, 0.1f);
            visuals.SetCookieLightsActive(false, 0.1f);
            _reactivatedOrbVolumeLight = false;
        }

        for (int i = 0; i < correctOrbIndicatorRings.Length; i++)
        {
            correctOrbIndicatorRings[i].CodeComplete();
        }
        SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.starSeedPuzzleSolved, false);

        _stateTimer = 0;
        myState = MyState.CorrectCode;
    }

    private void CorrectCodeState()
    {
        // The correct-code light turns on once, 0.1 s into the state.
        if (_stateTimer > 0.1f && !correctCodeLight.enabled)
        {
            correctCodeLight.enabled = true;
        }
        // The window runs from sunIndicatorDelay to the first frame past delay plus duration, so
        // the last frame writes t clamped to 1. It only advances while this state lasts: once the
        // timer passes openGateDelay the state changes and this block stops.
        if (_stateTimer >= sunIndicatorDelay && _previousStateTimer < sunIndicatorDelay + sunIndicatorDuration)
        {
            float t = Mathf.Clamp01((_stateTimer - sunIndicatorDelay) / sunIndicatorDuration);
            // The flicker fraction moves toward the curve value by at most deltaTime/0.15 per
            // frame, so a full 0-to-1 swing takes at least 0.15 s.
            _sunIndicatorFlickerFrac = Mathf.MoveTowards(_sunIndicatorFlickerFrac, sunIndicatorFlickerCurve.Evaluate(t), Time.deltaTime / 0.15f);
            float value = sunIndicatorCurve.Evaluate(t) * _sunIndicatorFlickerFrac;
            // LerpUnclamped lets curve values outside 0..1 overshoot the colors. The flare alpha
            // is clamped, and its scale is kept at or above a near-zero size by Max(0, value).
            _sunIndicatorMaterial.SetColor(Props.BaseColor, Color.LerpUnclamped(_sunIndicatorDimmedColor, _sunIndicatorFinalColor, value));
            _sunIndicatorMaterial.SetColor(Props.EmissionColor, Color.LerpUnclamped(Color.black, sunIndicatorEmission, value));

            Color flareColor = _sunIndicatorFlareMaterial.GetColor(Props.Color);
            flareColor.a = Mathf.Clamp01(value);
            _sunIndicatorFlareMaterial.SetColor(Props.Color, flareColor);
            sunIndicatorFlare.transform.localScale = Vector3.LerpUnclamped(Vector3.one * float.Epsilon, _sunIndicatorFlareStartScale, Mathf.Max(0, value));
        }

        //flare pulse
        float pulse = Mathf.Sin(Time.time * 3.2f);
        Vector4 flareProperties = _sunIndicatorFlareMaterial.GetVector(Props.FlareProperties);
        // A sine at 3.2 rad/s is mapped from -1..1 onto 0.8..1.1, so a pulse of 0 writes 0.95 into
        // w.
        flareProperties.w = Remap(pulse, -1, 1, 0.8f, 1.1f);
        _sunIndicatorFlareMaterial.SetVector(Props.FlareProperties, flareProperties);

        // The gate opens on the first frame after openGateDelay has passed.
        if (_stateTimer > openGateDelay)
        {
            //hold sequence for atleast 4 sec then transition states
            SetOpenStarSeedGateState();
        }
    }

    /// <summary>
    /// Starts the gate animation, disables the arm colliders, tells each ring to open and rumbles
    /// if settings exist.
    /// </summary>
    private void SetOpenStarSeedGateState()
    {
        starseedGate.Play(GateAnim.Open);
        foreach (var column in starSeedGateArmColliders)
        {
            column.enabled = false;
        }

        foreach (var indicator in correctOrbIndicatorRings)
        {
            indicator.OpenGate();
        }

        if (starSeedGateRumble != null)
        {
            RumbleManager.Rumble(starSeedGateRumble, gameObject);
        }

        _stateTimer = 0;
        myState = MyState.OpenStarSeedGate;
    }

    private void OpenStarSeedGateState()
    {
        //move walls
        float walls = Mathf.InverseLerp(startOpening, finishOpening, _stateTimer);
        // InverseLerp clamps, so the walls hold still before startOpening and after finishOpening.
        // With 5.5 and 12.5, a timer of 9 gives 0.5 before the curve is applied; the right wall
        // moves along +x and the left along -x, in local space.
        float curveVal = dysonWallOpenCurve.Evaluate(walls);
        dysonWallRight.localPosition = dysonWallRightStartPos + Vector3.right * (dysonWallsOpenAmount * curveVal);
        dysonWallLeft.localPosition = dysonWallLeftStartPos + Vector3.left * (dysonWallsOpenAmount * curveVal);

        // Same overshoot-aware one-shot start as the orb container bridge in OpenState.
        if (_previousStateTimer < starGateBridgeDelay)
        {
            if (_stateTimer >= starGateBridgeDelay)
            {
                //start animation
                starGateBridge.PlayInFixedTime(BridgeAnim.Extend, 0, _stateTimer - starGateBridgeDelay);
            }
        }

        if (_stateTimer >= deactivateColliderTime && _previousStateTimer < deactivateColliderTime)
        {
            starGateDoorCollider.SetActive(false);
        }

        if (_stateTimer >= starGateBridgeColliderTimer && _previousStateTimer < starGateBridgeColliderTimer)
        {
            starGateBridgeCollider.SetActive(false);
        }

        if (_stateTimer >= shadowCasterTime && _previousStateTimer < shadowCasterTime)
        {
            shadowCasterExtra.SetActive(false);
        }

        // The flare fades from full at 1 s to zero at 3 s, so 2 s gives an alpha of 0.5. The
        // previous-timer test lets the frame that crosses 3 write 0.
        if (_stateTimer >= 1 && _previousStateTimer < 3)
        {
            Color color = _sunIndicatorFlareMaterial.GetColor(Props.Color);
            color.a = Mathf.InverseLerp(3, 1, _stateTimer);
            _sunIndicatorFlareMaterial.SetColor(Props.Color, color);
        }

        // The light behind the gate ramps from 0 to its authored intensity between 2.25 and 4.5 s.
        // After Finished, Update takes over this light.
        float behindGateLightT = Mathf.InverseLerp(2.25f, 4.5f, _stateTimer);
        if (behindGateLight)
            behindGateLight.intensity = Mathf.Lerp(0, _behindGateLightIntensity, behindGateLightT);

        if (!_reactivatedOrbVolumeLight)
        {
            AnimatorStateInfo state = spireAnimator.GetCurrentAnimatorStateInfo(0);
            // Because && binds tighter than ||, this passes in Hover, or in Raise past 49%
            // normalized time.
            if (state.shortNameHash == SpireAnim.Hover || state.shortNameHash == SpireAnim.Raise && state.normalizedTime > 0.49f)
            {
                // re-enable orb light when the spire stops bouncing - this might look a bit strange when the spire comes down quickly
                Orb orb = orbContainer.GetOrb();
                if (orb != null)
                {
                    OrbVisuals visuals = orb.GetOrbVisuals();
                    visuals.SetVolumeLightActive(true, 0.1f);
                    visuals.SetCookieLightsActive(true, 0.1f);
                }

                _reactivatedOrbVolumeLight = true;
            }
        }

        // Every one-shot timer must have passed and the orb light must be back on. Since the light
        // waits on the spire animator, this state can outlast the timers.
        if (_stateTimer >= deactivateColliderTime && _stateTimer >= starGateBridgeColliderTimer && _stateTimer >= finishOpening && _reactivatedOrbVolumeLight)
        {
            SetFinishedState();
        }
    }

    /// <summary>
    /// Turns the orb's volume light on, without the cookie lights, and enters Finished. The timer
    /// is not reset, because Finished has no timed logic.
    /// </summary>
    private void SetFinishedState()
    {
        Orb orb = orbContainer.GetOrb();
        if (orb != null)
        {
            OrbVisuals visuals = orb.GetOrbVisuals();
            visuals.SetVolumeLightActive(true, 0.1f);
        }
        myState = MyState.Finished;
    }

    private void Update()
    {
        // The previous value is saved before adding deltaTime, so each state sees the interval
        // from _previousStateTimer to _stateTimer that the threshold checks rely on.
        _previousStateTimer = _stateTimer;
        _stateTimer += Time.deltaTime;
        switch (myState)
        {
            case MyState.Idle:
                UpdateIdle(); break;
            case MyState.Open:
                OpenState(); break;
            case MyState.ReadyStarSeed:
                ReadyStarSeedState(); break;
            case MyState.CorrectCode:
                CorrectCodeState(); break;
            case MyState.OpenStarSeedGate:
                OpenStarSeedGateState(); break;
            default:
                break;
        }
        if (myState == MyState.Finished && behindGateLight && behindGateLightFadeStart && behindGateLightFadeEnd)
        {
            // The light fades by the player's z between two markers: zero at the fade-end marker,
            // full at the fade-start marker, smoothed by SmoothStep.
            float behindGateLightT = Mathf.InverseLerp(behindGateLightFadeEnd.position.z, behindGateLightFadeStart.position.z, Globals.player.transform.position.z);
            behindGateLight.intensity = _behindGateLightIntensity * Mathf.SmoothStep(0, 1, behindGateLightT);
        }
        UpdateSpire();
    }

    private void KeySwitch_switchOn()
    {
    }

    /// <summary>
    /// Only sets a flag. UpdateIdle acts on it, and only while the machine is still Idle.
    /// </summary>
    private void KeyDoorTrigger_doorTriggered()
    {
        _scheduleDysonOpen = true;
    }

    private void UpdateSpire()
    {
        // Relies on the enum's declaration order: only CorrectCode, OpenStarSeedGate and Finished
        // get past this check.
        if ((int)myState < (int)MyState.CorrectCode)
            return;

        // Repeat keeps the offsets in 0..1. The large ring tiles 4x4 and scrolls at 1.5 and 0.3
        // per second; the small one tiles 3x3, scrolls the opposite way and is shifted by half a
        // second, with x kept between -0.5 and 0.
        _spireGravityRingMaterial.SetVector(Props.BaseMapST, new Vector4(4, 4, Mathf.Repeat(Time.time * 1.5f, 1), Mathf.Repeat(Time.time * 0.3f, 1)));
        _spireGravityRingSmallMaterial.SetVector(Props.BaseMapST, new Vector4(3, 3, -Mathf.Repeat((Time.time + 0.5f) * 1, 1) / 2, -Mathf.Repeat(((Time.time + 0.5f) * 0.3f), 1)));
    }

    private static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // A linear, unclamped remap: 0 from -1..1 onto 0.8..1.1 gives 0.5 * 0.3 + 0.8 = 0.95.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    /// <summary>
    /// Order matters to UpdateSpire's comparison. Idle, as the default value, is the starting
    /// state.
    /// </summary>
    private enum MyState
    {
        Idle,
        Open,

        ReadyStarSeed,
        CorrectCode,

        OpenStarSeedGate,
        Finished
    }

    private MyState myState;

    private Material _spireGravityRingMaterial;
    private Material _spireGravityRingSmallMaterial;

    private float _stateTimer;
    private float _previousStateTimer;

    private float _behindGateLightIntensity;
    private bool _scheduleDysonOpen;

    private Material _sunIndicatorMaterial;
    private Material _sunIndicatorFlareMaterial;
    private Color _sunIndicatorDimmedColor;
    private Color _sunIndicatorFinalColor;
    /// <summary>
    /// Starts at 0 and is never reset, so the first flicker always rises from zero.
    /// </summary>
    private float _sunIndicatorFlickerFrac;
    private Vector3 _sunIndicatorFlareStartScale;
    private bool _reactivatedOrbVolumeLight;
}
