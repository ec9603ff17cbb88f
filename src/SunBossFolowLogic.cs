/*
 * Runs the sun boss sequence as a state machine that Update ticks. A trigger entry moves idle to
 * playerInArea. When the sun universe's orb is warped in, the orbs are attached, the boss appears
 * and warping is disabled. After warp-in ends, the boss follows up to five paths, each started by
 * the previous path's trigger, while a custom camera target and two blend-box modifiers track it.
 * At the end of path 5 the boss hides and the state becomes finished, which enables the slow-walk
 * triggers. LoadFinished jumps straight to finished.
 */
using UnityEngine;

public class SunBossFolowLogic : MonoBehaviour
{
    /// <summary>
    /// States advance only forward in declaration order; LoadFinished is the only jump, and it goes
    /// straight to finished.
    /// </summary>
    public enum MyState
    {
        idle,
        playerInArea,
        warpInStarted,
        bossStarted,
        finished
    }

    public CollisionEvents trigger;
    public Transform boss;
    public SunCanonElevator canonElevator;

    public Transform customCamTargetTransform;
    public CameraBlendBoxTranslateFromPivot camPivot1;
    public CameraBlendBoxTranslateFromPivot camPivot2_atBossBridge;

    public OrbContainer transversiumOrbContainer;
    public OrbContainer cloakOrbContainer;
    public OrbContainer teleportOrbContainer;

    public GuidReference transversiumOrb_ref;
    public GuidReference cloakOrb_ref;
    public GuidReference teleportOrb_ref;

    public Transform transversiumOrbBossTransform;
    public Transform cloakOrbBossTransform;
    public Transform teleportOrbBossTransform;

    [Space]
    public CollisionEvents triggerPath2;
    public CollisionEvents triggerPath3;
    public CollisionEvents triggerPath4;
    public CollisionEvents triggerPath5;

    [Space]
    public SmoothPath bossPath1;
    public SmoothPath bossPath2;
    public SmoothPath bossPath3;
    public SmoothPath bossPath4;
    public SmoothPath bossPath5;

    [Space]
    public CollisionEvents flyUpToArenaTrigger;

    public CollisionEvents walkSlowTrigger;
    public CollisionEvents disableWalkSlowTrigger;

    public BossBridgePoweredByOrbs bossBridgePoweredByOrbs;

    // info
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier_atBossBridge;

    /// <summary>
    /// Grows every frame in every state but is reset to 0 on entering bossStarted, so the boss
    /// timings count from there.
    /// </summary>
    private float stateTimer = 0f;
    private float camFrac = 0f;
    /// <summary>
    /// 0 means no path has started yet, and 1 to 5 select bossPath1 to bossPath5; it only rises one
    /// step at a time.
    /// </summary>
    private int currentPathIndex = 0;
    private float pathTimer = 0f;
    private bool bossBridgeOpened;
    private Universe sunUniverse;
    private Orb transversiumOrb;
    private Orb cloakOrb;
    private Orb teleportOrb;



    private Vector3 bossStartPos;

    private MyState myState = MyState.idle;

    private bool slowWalkTriggerActive = false;

    private bool warpPointClosed = false;

    /// <summary>
    /// Set by TempFollowTransformToNextPath and never cleared here; it only holds path 1 still.
    /// </summary>
    private bool paused = false;

    /// <summary>
    /// Follows the boss until path 5 begins and then stays fixed, so the camera target stops
    /// tracking the boss during path 5.
    /// </summary>
    private Vector3 cameraBossPos;


    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);

        // Subscribed in Awake, unlike the other triggers, so this entry is caught even before
        // Start runs.
        trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
    }

    private void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        // Any collider entering moves idle on; no player check is made here.
        if (myState == MyState.idle)
        {
            {
                myState = MyState.playerInArea;
            }
        }
    }

    /// <summary>
    /// Disabling the component stops Update and LateUpdate, so none of the states after this one
    /// run.
    /// </summary>
    public void LoadFinished()
    {
        canonElevator.SetLoad_Finished();
        this.enabled = false;
        myState = MyState.finished;
    }

    private void Start()
    {
        sunUniverse = Universe.GetUniverseInParent(gameObject);
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        teleportOrb = teleportOrb_ref.gameObject.GetComponentNoAlloc<Orb>();

        // The boss stays hidden until the warp-in begins.
        boss.gameObject.SetActive(false);

        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camPivot1.AddExternalModifier(externalCameraBlendBoxModifier);

        externalCameraBlendBoxModifier_atBossBridge = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camPivot2_atBossBridge.AddExternalModifier(externalCameraBlendBoxModifier_atBossBridge);

        // Captured before the boss moves; both the warp-in descent and the start of bossStarted
        // place the boss relative to it.
        bossStartPos = boss.transform.position;

        triggerPath2.OnTriggerEnterEvent += TriggerPath2_OnTriggerEnterEvent;
        triggerPath3.OnTriggerEnterEvent += TriggerPath3_OnTriggerEnterEvent;
        triggerPath4.OnTriggerEnterEvent += TriggerPath4_OnTriggerEnterEvent;
        triggerPath5.OnTriggerEnterEvent += TriggerPath5_OnTriggerEnterEvent;

        walkSlowTrigger.OnTriggerEnterEvent += WalkSlowTrigger_OnTriggerEnterEvent;
        disableWalkSlowTrigger.OnTriggerEnterEvent += DisableWalkSlowTrigger_OnTriggerEnterEvent;
    }

    private void DisableWalkSlowTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (myState == MyState.finished && coll == Globals.player.collider)
        {
            slowWalkTriggerActive = false;
            Globals.player.SetStickScale(1f);

            walkSlowTrigger.enabled = false;
        }
    }

    private void WalkSlowTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (myState == MyState.finished && coll == Globals.player.collider)
        {
            slowWalkTriggerActive = true;
        }
    }

    private void TriggerPath2_OnTriggerEnterEvent(Collider coll)
    {
        if (myState == MyState.bossStarted && coll == Globals.player.collider)
        {
            // Each path trigger advances only from the index just before it, so triggers hit out
            // of order or hit twice do nothing. pathTimer restarts so the new path begins at its
            // start.
            if (currentPathIndex == 1)
            {
                currentPathIndex = 2;
                pathTimer = 0;
            }
        }
    }

    private void TriggerPath3_OnTriggerEnterEvent(Collider coll)
    {
        if (myState == MyState.bossStarted && coll == Globals.player.collider)
        {
            if (currentPathIndex == 2)
            {
                currentPathIndex = 3;
                pathTimer = 0;
            }
        }
    }

    private void TriggerPath4_OnTriggerEnterEvent(Collider coll)
    {
        if (myState == MyState.bossStarted && coll == Globals.player.collider)
        {
            if (currentPathIndex == 3)
            {
                currentPathIndex = 4;
                pathTimer = 0;
            }
        }
    }

    private void TriggerPath5_OnTriggerEnterEvent(Collider coll)
    {
        if (myState == MyState.bossStarted && coll == Globals.player.collider)
        {
            if (currentPathIndex == 4)
            {
                currentPathIndex = 5;
                pathTimer = 0;
            }
        }

    }

    private void UpdatePlayerInArea()
    {
        // Only a warp-in of this universe's own orb starts the boss; other warps are ignored.
        if (Globals.warpManager.IsWarpINActive() && (Globals.warpManager.GetOrbBeingWarped() == sunUniverse.GetOrb()))
        {
            myState = MyState.warpInStarted;

            transversiumOrbContainer.AttachOrb(transversiumOrb);
            cloakOrbContainer.AttachOrb(cloakOrb);
            teleportOrbContainer.AttachOrb(teleportOrb);

            boss.gameObject.SetActive(true);
            canonElevator.warpPoint.DisableCanWarp();
        }
    }

    private void UpdateWarpINStarted()
    {
        if (!Globals.warpManager.IsWarpINActive())
        {
            myState = MyState.bossStarted;

            stateTimer = 0;

            // The custom camera target starts at the player, and UpdateCameraTarget moves it
            // toward the boss each frame afterward.
            customCamTargetTransform.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget(customCamTargetTransform);
            boss.transform.position = bossStartPos;
        }
        else
        {
            // Example: a warp fraction of 0.5 gives a yaw of 360 and a height 24 above the start.
            // At 1 the boss is at its start position with a yaw of 540.
            Vector3 a = new Vector3(0, 180f + Globals.warpManager.GetWarpFrac() * 360, 0);
            boss.localRotation = Quaternion.Euler(a);

            boss.transform.position = bossStartPos + (1f - Globals.warpManager.GetWarpFrac()) * Vector3.up * 48f;
        }
    }

    public void TempFollowTransformToNextPath()
    {
        paused = true;
    }

    private void UpdateBossStarted()
    {
        Vector3 playerPos = Globals.player.transform.position;
        playerPos.y = boss.position.y;

        boss.LookAt(playerPos);

        if (!warpPointClosed && stateTimer > 0.66f)
        {
            canonElevator.CloseWarpPoint();
        }

        // camFrac ramps from 0 to 1 over the first 2 seconds of bossStarted; path 5 replaces it
        // with a fade-out.
        camFrac = Mathf.InverseLerp(0f, 2f, stateTimer);

        Vector3 bossOffset = Vector3.zero;

        // Path 1 begins 0.33 seconds after the boss state starts.
        if (stateTimer > 0.33f && currentPathIndex == 0)
        {
            currentPathIndex = 1;
            pathTimer = 0f;
        }

        if (currentPathIndex == 1 && !paused)
        {
            pathTimer += Time.deltaTime;
            float frac = Mathf.InverseLerp(0f, 2.2f, pathTimer);
            // SmoothStep eases both ends. The paths last 2.2, 2.2, 3.33, 2.5 and 4.33 seconds for
            // paths 1 to 5.
            frac = Mathf.SmoothStep(0f, 1f, frac);

            boss.transform.position = bossPath1.GetPosition(frac);
        }
        else if (currentPathIndex == 2)
        {
            pathTimer += Time.deltaTime;
            float frac = Mathf.InverseLerp(0f, 2.2f, pathTimer);
            frac = Mathf.SmoothStep(0f, 1f, frac);


            boss.transform.position = bossPath2.GetPosition(frac);
            boss.RotateAroundLocal(Vector3.up, (2f * Mathf.PI) * frac);

        }
        else if (currentPathIndex == 3)
        {
            pathTimer += Time.deltaTime;
            float frac = Mathf.InverseLerp(0f, 3.33f, pathTimer);
            frac = Mathf.SmoothStep(0f, 1f, frac);

            boss.transform.position = bossPath3.GetPosition(frac);
            boss.RotateAroundLocal(Vector3.up, (2f * Mathf.PI) * frac);

        }
        else if (currentPathIndex == 4)
        {
            pathTimer += Time.deltaTime;
            float frac = Mathf.InverseLerp(0f, 2.5f, pathTimer);
            frac = Mathf.SmoothStep(0f, 1f, frac);

            boss.transform.position = bossPath4.GetPosition(frac);
            boss.RotateAroundLocal(Vector3.up, (2f * Mathf.PI) * frac);

        }
        else if (currentPathIndex == 5)
        {
            pathTimer += Time.deltaTime;
            float frac = Mathf.InverseLerp(0f, 4.33f, pathTimer);
            frac = Mathf.SmoothStep(0f, 1f, frac);

            boss.transform.position = bossPath5.GetPosition(frac);

            // The bridge activates once, when path 5 passes 7.5% of its eased progress;
            // bossBridgeOpened blocks repeats.
            if (frac >= 0.075f && !bossBridgeOpened)
            {
                bossBridgeOpened = true;
                bossBridgePoweredByOrbs.Activate();
            }

            boss.RotateAroundLocal(Vector3.up, (2f * Mathf.PI) * frac);

            // During path 5 the camera influence fades from 1 to 0, while the bridge camera is
            // pushed up to 3 units forward through bossOffset.
            camFrac = 1f - frac;

            bossOffset.z = 3f * frac;

            // Finishing hides the boss and passes null to SetCameraTarget.
            if (frac >= 1f)
            {
                boss.gameObject.SetActive(false);
                myState = MyState.finished;
                Globals.cameraScript.SetCameraTarget(null);
            }
        }

        if (currentPathIndex != 5)
        {
            cameraBossPos = boss.position;
        }

        UpdateCameraTarget(cameraBossPos);

        // At camFrac 1 the zooms are 1.5 and 0.85 and the forward offsets are 1.5 and 0.75 (plus
        // bossOffset); at 0 all of them drop out.
        externalCameraBlendBoxModifier.externalZoom = 1.5f * camFrac;
        externalCameraBlendBoxModifier.externalOffset = Vector3.forward * 1.5f * camFrac;

        externalCameraBlendBoxModifier_atBossBridge.externalZoom = 0.85f * camFrac;
        externalCameraBlendBoxModifier_atBossBridge.externalOffset = Vector3.forward * 0.75f * camFrac + bossOffset;
    }

    /// <summary>
    /// Places the camera target on the line from the player toward the boss, farther out the
    /// farther away the boss is. Example: at 10 units f is 0.5, giving 6.5 units at camFrac 1; at
    /// camFrac 0 the target sits on the player.
    /// </summary>
    private void UpdateCameraTarget(Vector3 bossPos)
    {
        Vector3 dirToBoss = bossPos - Globals.player.transform.position;
        float f = Mathf.InverseLerp(0f, 20f, dirToBoss.magnitude);

        float bust = Mathf.Lerp(4.5f, 8.5f, f);

        customCamTargetTransform.position = Globals.player.transform.position + (dirToBoss.normalized * bust) * camFrac;
    }

    private void LateUpdate()
    {
        // In the warp-in and boss states the orbs are pinned to the boss's orb transforms after
        // Update, overriding any other placement each frame.
        if (myState == MyState.warpInStarted || myState == MyState.bossStarted)
        {
            transversiumOrb.transform.position = transversiumOrbBossTransform.position;
            cloakOrb.transform.position = cloakOrbBossTransform.position;
            teleportOrb.transform.position = teleportOrbBossTransform.position;
        }
    }

    private void UpdateSlowWalkLogic()
    {
        // z is the player's depth in the slow-walk trigger's local space. From -0.5 to 0.5 the
        // stick scale falls from 1 to 0.4; for example, a z of 0 gives 0.7.
        float f = walkSlowTrigger.transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).z;
        f = Mathf.InverseLerp(-0.5f, 0.5f, f);

        Globals.player.SetStickScale(Mathf.Lerp(1f, 0.4f, f));

        // Rising 60 units above this object ends slow walking and restores full stick scale.
        if (Globals.player.transform.position.y > transform.position.y + 60f)
        {
            slowWalkTriggerActive = false;
            Globals.player.SetStickScale(1f);

            walkSlowTrigger.enabled = false;
        }
    }

    private void Update()
    {
        stateTimer += Time.deltaTime;
        if (slowWalkTriggerActive)
        {
            UpdateSlowWalkLogic();
        }

        // The idle and finished states have no per-frame work here.
        switch (myState)
        {
            case MyState.playerInArea:
                UpdatePlayerInArea();
                break;
            case MyState.warpInStarted:
                UpdateWarpINStarted();
                break;
            case MyState.bossStarted:
                UpdateBossStarted();
                break;
        }
    }

    public MyState GetState()
    {
        return myState;
    }
}
