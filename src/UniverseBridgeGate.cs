/*
 * Drives a bridge gate through a state machine. It stays idle until every orb switch is filled, or
 * until a key switch, pressure plate or open trigger fires. It then opens, blending the camera in
 * and shrinking two scalers on x. It holds open and later closes, either when the player passes
 * the close trigger under key and universe conditions or when an orb is removed. Start subscribes
 * to events on referenced objects, Update dispatches on myState, and the SetLoad_ methods jump
 * straight to a saved end state.
 */
using UnityEngine;

public class UniverseBridgeGate : MonoBehaviour
{
    /// <summary>
    /// x scale is 1 when closed and 0.1 when fully open; y and z are always set to 1.
    /// </summary>
    public Transform scaler1;
    public Transform scaler2;

    /// <summary>
    /// Each element's orbContainer must hold an orb fully in place for the idle state to open the
    /// gate. The same check runs on every opening frame, and while open when
    /// closeAgainWhenOrbRemoved is set.
    /// </summary>
    public OrbSwitchForLiftAnimation[] orbSwitchesForLift;
    /// <summary>
    /// Matched to orbSwitchesForLift by index; it may be shorter, in which case the extra switches
    /// get no cable disabled.
    /// </summary>
    public OrbCable[] orbSwitchesCables;


    public KeySwitch keySwitch;

    /// <summary>
    /// Evaluated at openFrac while closing; the close finishes only once it returns 0 or less.
    /// </summary>
    public AnimationCurve moveCurve;

    public float openTime_first = 4.0f;
    public float openTime = 2.5f;

    /// <summary>
    /// Seconds for openFrac to run from 1 to 0; with 0.5 it drops by 2 per second.
    /// </summary>
    public float closeTime = 0.5f;

    [Space]
    public float openCollidersStart = 8.8f;
    public float openCollidersEnd = 9.0f;


    enum MyState
    {
        idle,
        openIdle,
        closing,
        opening,
        finished,
        finishedClosing
    }

    /// <summary>
    /// Points at an object with CollisionEvents; the player entering it sets
    /// sunWorldCloseTriggerHit.
    /// </summary>
    public GuidReference ref_triggerInSunThatEnablesClosing;
    public GuidReference startSeedKeySwitch_ref;
    public GuidReference puzzleSolvedMusicTrigger1_ref;
    public GuidReference puzzleSolvedMusicTrigger2_ref;
    public GuidReference puzzleSolvedMusicTrigger3_ref;
    private Tel_GreenInGreenPuzzleSolvedMusicTrigger puzzleSolvedMusicTrigger1;
    private Tel_GreenInGreenPuzzleSolvedMusicTrigger_Part2 puzzleSolvedMusicTrigger2;
    private Tel_GreenInGreenPuzzleSolvedMusicTrigger_Part3 puzzleSolvedMusicTrigger3;


    public CameraBlendBoxTranslateFromPivot camBlendPivot;
    public float openCamZoom;
    public float openCamForward;

    [Space]
    public CollisionEvents openTrigger;
    public CollisionEvents closeTrigger;
    public bool closeAgainWhenOrbRemoved = false;
    public GameObject toggle;

    [Space]
    public PressurePlateInteractive pressurePlateInteractive;

    public GuidReference transversiumOrb_ref;
    public GuidReference cloakOrb_ref;

    public GameObject universeBridgeRendererGameobject;

    public bool triggerASave = false;
    public LoadGameStateSystem.GameStates savepointState;


    /// <summary>
    /// Once true it is never cleared here, and every later close caused by orb removal also closes
    /// the orb switches.
    /// </summary>
    public bool sunWorldCloseTriggerHit = false;

    private Orb transversiumOrb;
    private Orb cloakOrb;

    private float stateTimer = 0.0f;
    private float openFrac = 0.0f;
    /// <summary>
    /// Set after the first completed opening; until then the orb switches are closed before opening
    /// and reopened once it completes.
    /// </summary>
    private bool openenedFirstTime = false;
    private MyState myState;

    public UniverseBridgeAnim universeBridgeAnim;
    public AudioUniverseBridge universeBridgeAudio;

    /// <summary>
    /// Set by universeBridgeAnim's OnFinishedOpening and cleared only in Start, so later openings
    /// can complete as soon as the timer allows.
    /// </summary>
    private bool openingAnimationFinished = false;
    private bool hasIdleAudioStarted = false;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    KeySwitch startSeedKeySwitch;
    /// <summary>
    /// Lets the close trigger work without a key following the player.
    /// </summary>
    bool startSeedKeyDeliveted = false;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }


    // Start is called before the first frame update
    void Start()
    {
        // Each GUID reference may be unresolved, so every lookup is guarded by its gameObject.
        if (puzzleSolvedMusicTrigger1_ref.gameObject)
        {
            puzzleSolvedMusicTrigger1 = puzzleSolvedMusicTrigger1_ref.gameObject
                .GetComponent<Tel_GreenInGreenPuzzleSolvedMusicTrigger>();
        }
        if (puzzleSolvedMusicTrigger2_ref.gameObject)
        {
            puzzleSolvedMusicTrigger2 = puzzleSolvedMusicTrigger2_ref.gameObject
                .GetComponent<Tel_GreenInGreenPuzzleSolvedMusicTrigger_Part2>();
        }
        if (puzzleSolvedMusicTrigger3_ref.gameObject)
        {
            puzzleSolvedMusicTrigger3 = puzzleSolvedMusicTrigger3_ref.gameObject
                .GetComponent<Tel_GreenInGreenPuzzleSolvedMusicTrigger_Part3>();
        }

        if (keySwitch)
        {
            keySwitch.keyInPlace += KeySwitch_keyInPlace;
        }

        if (startSeedKeySwitch_ref.gameObject)
        {
            startSeedKeySwitch = startSeedKeySwitch_ref.gameObject.GetComponentNoAlloc<KeySwitch>();
            // Assumes the referenced object carries a KeySwitch; a missing component would throw
            // here.
            startSeedKeySwitch.switchOn += StartSeedKeySwitch_switchOn;
        }

        if (ref_triggerInSunThatEnablesClosing.gameObject)
        {
            ref_triggerInSunThatEnablesClosing.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent += TriggerInSunWorldEnter;
        }

        if (openTrigger)
        {
            openTrigger.OnTriggerEnterEvent += OpenTrigger_OnTriggerEnterEvent;
        }

        if (closeTrigger)
        {
            closeTrigger.OnTriggerEnterEvent += CloseTrigger_OnTriggerEnterEvent;
        }
        if (pressurePlateInteractive)
        {
            pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;
        }
        if (transversiumOrb_ref.gameObject != null)
        {
            transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        }
        if (cloakOrb_ref.gameObject != null)
        {
            cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        }

        // The bridge visual stays hidden until SetOpenState or SetLoad_Opened shows it.
        universeBridgeRendererGameobject.SetActive(false);
        if (universeBridgeAnim)
        {
            openingAnimationFinished = false;
            universeBridgeAnim.OnFinishedOpening += OpeningAnimationFinished;
        }
        if (camBlendPivot)
        {
            // A modifier owned by this object, through which the opening and openIdle states push
            // zoom and forward offset into camBlendPivot.
            externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            camBlendPivot.AddExternalModifier(externalCameraBlendBoxModifier);
        }

        if (toggle)
        {
            toggle.SetActive(false);
        }
    }

    private void StartSeedKeySwitch_switchOn()
    {
        startSeedKeyDeliveted = true;
    }


    /// <summary>
    /// True for closing as well as finishedClosing; idle and opening report neither closed nor
    /// open.
    /// </summary>
    public bool IsClosed()
    {
        return (myState == MyState.closing || myState == MyState.finishedClosing);
    }

    public bool IsOpen()
    {
        return myState == MyState.openIdle;
    }

    private void OpeningAnimationFinished()
    {
        openingAnimationFinished = true;
    }

    /// <summary>
    /// Restores the closed end state from a save: scalers back at full x and the close animation
    /// told it finished, without playing it.
    /// </summary>
    public void SetLoad_FinishedAndClosed()
    {
        myState = MyState.finishedClosing;
        scaler1.localScale = Vector3.one;
        scaler2.localScale = Vector3.one;
        universeBridgeAnim.FinishedClosing(true);
    }
    public void SetLoad_Opened()
    {
        myState = MyState.openIdle;
        // Set to 1 so a later close animates from fully open.
        openFrac = 1.0f;
        scaler1.localScale = new Vector3(0.1f, 1.0f, 1.0f);
        scaler2.localScale = new Vector3(0.1f, 1.0f, 1.0f);
        universeBridgeAnim.FinishedOpening(true);
        universeBridgeRendererGameobject.SetActive(true);

        if (toggle)
        {
            toggle.SetActive(true);
        }
    }


    /// <summary>
    /// Opens in any state, so pressing the plate while already open restarts the opening from timer
    /// 0.
    /// </summary>
    private void PressurePlateInteractive_plateDown()
    {
        SetOpenState();
    }

    private void OpenTrigger_OnTriggerEnterEvent(Collider coll)
    {
        // Only an idle gate opens here; repeated entries while opening or open are ignored.
        if (myState == MyState.idle)
        {
            SetOpenState();
        }
    }

    private void CloseTrigger_OnTriggerEnterEvent(Collider coll)
    {
        // Closing needs the gate held open and the player's own collider.
        if (myState == MyState.openIdle && coll == Globals.player.collider)
        {
            if (Globals.player.GetKeyFollowingPlayer() || startSeedKeyDeliveted)
            {
                // Neither orb may have its parent universe equal to the other orb's universe; both
                // orbs must have been resolved in Start.
                if (transversiumOrb.GetParentUniverse() != cloakOrb.GetUniverse() && cloakOrb.GetParentUniverse() != transversiumOrb.GetUniverse())
                {
                    universeBridgeAnim.PlayClose();


                    if (toggle)
                    {
                        toggle.SetActive(false);
                    }

                    myState = MyState.closing;
                }
            }
        }
    }

    private void TriggerInSunWorldEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            sunWorldCloseTriggerHit = true;
        }
    }

    private void KeySwitch_keyInPlace()
    {
        SetOpenState();
    }


    /// <summary>
    /// With an empty switch array this never opens the gate; the other triggers must do it.
    /// </summary>
    private void UpdateIdle()
    {
        if (orbSwitchesForLift.Length > 0)
        {
            int numFull = 0;
            for (int i = 0; i < orbSwitchesForLift.Length; i++)
            {
                if (orbSwitchesForLift[i].orbContainer.OrbFullyInPlace() == true) { numFull++; }
            }

            if (numFull == orbSwitchesForLift.Length)
            {
                if (openenedFirstTime == false)
                {
                    // On the first opening the switches are closed first and reopened in
                    // UpdateOpening once the gate finishes opening.
                    for (int i = 0; i < orbSwitchesForLift.Length; i++)
                    {
                        orbSwitchesForLift[i].Close();
                    }
                }

                SetOpenState();
            }
        }
    }





    /// <summary>
    /// stateTimer was reset to 0 on entering openIdle, so the camera zoom and offset fade out over
    /// 2 seconds; at 1s they are half of openCamZoom and openCamForward.
    /// </summary>
    private void UpdateOpenIdle()
    {
        stateTimer += Time.deltaTime;
        float fader = Mathf.InverseLerp(0.0f, 2.0f, stateTimer);
        if (externalCameraBlendBoxModifier)
        {
            externalCameraBlendBoxModifier.externalZoom = openCamZoom * (1.0f - fader);
            externalCameraBlendBoxModifier.externalOffset = Vector3.forward * (1.0f - fader) * openCamForward;
        }

        if (closeAgainWhenOrbRemoved)
        {
            UpdateShouldWeClose();
        }

        // Plays the opened sound once per stay open; the flag is cleared only by an orb-removal
        // close.
        if (hasIdleAudioStarted == false)
        {
            universeBridgeAudio?.OnGateOpened();
            hasIdleAudioStarted = true;
        }
    }

    /// <summary>
    /// If theres no orbs in the slot when open, close the gate
    /// </summary>
    private bool UpdateShouldWeClose()
    {
        // Returns true when it switched to closing, so UpdateOpening can stop its frame early.
        int numFull = 0;
        for (int i = 0; i < orbSwitchesForLift.Length; i++)
        {
            if (orbSwitchesForLift[i].orbContainer.OrbFullyInPlace())
            {
                numFull++;
            }
        }
        
        // With no switches, 0 < 0 is false and the gate never closes here.
        if (numFull < orbSwitchesForLift.Length)
        {
            // The close-trigger path does not call OnGateClosed; only this path does.
            myState = MyState.closing;
            
            if (hasIdleAudioStarted)
            {
                universeBridgeAudio?.OnGateClosed();
                hasIdleAudioStarted = false;
            }

            if (sunWorldCloseTriggerHit)
            {
                for (int i = 0; i < orbSwitchesForLift.Length; i++)
                {
                    orbSwitchesForLift[i].Close();
                }
            }

            return true;
        }

        return false;
    }






    /// <summary>
    /// Called by every opening route. The music triggers are notified on each call, including
    /// repeat pressure-plate presses.
    /// </summary>
    void SetOpenState()
    {
        universeBridgeRendererGameobject.SetActive(true);
        universeBridgeAnim.PlayOpen();

        stateTimer = 0.0f;
        myState = MyState.opening;

        if (puzzleSolvedMusicTrigger1)
        {
            puzzleSolvedMusicTrigger1.UniverseBridgeOpened();
        }
        if (puzzleSolvedMusicTrigger2)
        {
            puzzleSolvedMusicTrigger2.UniverseBridgeOpened();
        }
        if (puzzleSolvedMusicTrigger3)
        {
            puzzleSolvedMusicTrigger3.UniverseBridgeOpened();
        }
    }

    /// <summary>
    /// Runs the orb check first, so an opening started with any switch empty moves straight to
    /// closing.
    /// </summary>
    private void UpdateOpening()
    {
        if (UpdateShouldWeClose())
        {
            return;
        }

        // The previous time lets the toggle switch on exactly once, on the frame the timer crosses
        // openCollidersEnd.
        float oldSeconds = stateTimer;
        stateTimer += Time.deltaTime;

        // The camera blends in over 3.5 seconds, independent of the collider window.
        float fader = Mathf.InverseLerp(0.0f, 3.5f, stateTimer);
        if (externalCameraBlendBoxModifier)
        {
            externalCameraBlendBoxModifier.externalZoom = openCamZoom * fader;
            externalCameraBlendBoxModifier.externalOffset = Vector3.forward * fader * openCamForward;
        }

		fader = Mathf.InverseLerp(openCollidersStart, openCollidersEnd, stateTimer);
        Vector3 scale = Vector3.one;
        scale.x = 1.0f - fader * 0.9f;
        openFrac = fader;
        scaler1.localScale = scale;
        scaler2.localScale = scale;
        
        // Shows the toggle once, on the frame the timer crosses openCollidersEnd.
        if (toggle && stateTimer >= openCollidersEnd && oldSeconds < openCollidersEnd)
        {
            toggle.SetActive(true);
        }



        // fader reaches 1 at openCollidersEnd. If an animator exists, the gate also waits for its
        // finished event before going to openIdle.
        if (fader >= 1.0f)
        {
            if (universeBridgeAnim == null ||
                (universeBridgeAnim != null && openingAnimationFinished))
            {
                myState = MyState.openIdle;
                stateTimer = 0.0f;

                if (triggerASave)
                {
                    Welbelor.Save.SaveSystem.Instance.TriggerSavePoint(savepointState, false);
                }

                // First opening only: reopens the switches closed in UpdateIdle and disables the
                // matching cables, guarded by the cable array length.
                if (openenedFirstTime == false)
                {
                    for (int i = 0; i < orbSwitchesForLift.Length; i++)
                    {
                        orbSwitchesForLift[i].Open();
                        if (orbSwitchesForLift.Length > 0 && i < orbSwitchesCables.Length)
                            orbSwitchesCables[i].DisableCable();
                    }
                }

                openenedFirstTime = true;
            }
        }

    }

    private void UpdateClosing()
    {
        // openFrac starts at 1 after a full opening or SetLoad_Opened, but keeps whatever partial
        // value it had if closing began mid-opening.
        openFrac = Mathf.MoveTowards(openFrac, 0.0f, Time.deltaTime / closeTime);

        float fader = 1.0f - moveCurve.Evaluate(openFrac);

        // Equals 0.1 + 0.9 * fader: x is 0.1 when the curve gives 1 and x is 1 when it gives 0.
        scaler1.localScale = new Vector3(1.0f - 0.9f * (1.0f - fader), 1.0f, 1.0f);
        scaler2.localScale = new Vector3(1.0f - 0.9f * (1.0f - fader), 1.0f, 1.0f);


        if (fader >= 1.0f)
        {
            myState = MyState.finishedClosing;
        }
    }

    /// <summary>
    /// finished and finishedClosing have no per-frame work, so the gate stays put in them.
    /// </summary>
    void Update()
    {
        switch (myState)
        {
            case MyState.idle:
                UpdateIdle();
                break;
            case MyState.opening:
                UpdateOpening();
                break;
            case MyState.openIdle:
                UpdateOpenIdle();
                break;
            case MyState.closing:
                UpdateClosing();
                break;
        }
    }
}
