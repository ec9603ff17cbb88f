/*
 * Coordinates what happens after a boss fight. Start resolves GUID references, subscribes to the
 * pressure plate and warp manager, lowers the ability warp point with warping disabled, and hooks
 * the retract triggers. Pressing the plate marks the boss defeated and shows the text. It then
 * either reveals the sun boss key for the matching end-chapter socket or tells the orb bridge the
 * boss is defeated. After defeat, Update raises the warp point back. The first retract trigger the
 * player enters opens the lift orb switches, lowers their containers and forces the bridge to
 * retract.
 */
using UnityEngine;

public class BossFightPlaceholder : MonoBehaviour
{
    public bool isSunBossPlacerHolder = true;
    public WarpPoint abilityWarpPoint;
    public GuidReference preBossWarppoint_ref;

    public PressurePlateInteractive pressurePlateInteractive;

    public GameObject textGameObject;
    public Key sunBossKey_socket1;
    public Key sunBossKey_socket2;
    public Key sunBossKey_socket3;

    public GuidReference bossBridgePoweredByOrbs_ref;
    public BossBridgePoweredByOrbs bossBridgePoweredByOrbs;
    public GuidReference EndChapterMachine_ref;

    public OrbAbility.OrbAbilityTypes keyOrbType;

    public bool resetBridgeAfterBoss;
    public CollisionEvents[] rectractBridgeTriggers;

    private EndOfChapterMachine endOfChapterMachine;
    private WarpPoint preBossWarpPoint;
    private Vector3 abilityWarpPointStartPos;
    private bool bossDefeated;
    private bool warpPointReady;

    private bool setSunBossKeyNextFrameTest;

    private bool setPreBossWarppointToActiveAfterWarp;

    private bool bridgeRetracted;

    public SunLiftOrbCarrier sunLiftOrbCarrier;
    public Transform sunCarrierOrbContainerToTranslateDown;
    public OrbSwitchForLiftAnimation orbSwitchForLift;
    private Vector3 orbContainerTranslateStartPos;

    public SunLiftOrbCarrier sunLiftOrbCarrier2;
    public Transform sunCarrierOrbContainerToTranslateDown2;

    public OrbSwitchForLiftAnimation orbSwitchForLift2;
    private Vector3 orbContainerTranslateStartPos2;

    private bool firstUpdate = true;

    private float timer;
    private float translateOrbContainerDownTimer;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void BossFightPlaceholder_OnTriggerEnterEvent(Collider coll)
    {
        // One-shot after defeat: bridgeRetracted is set before anything else, so later entries
        // return here, and entries before the plate is pressed do nothing.
        if (bridgeRetracted)
        {
            return;
        }

        if (bossDefeated && coll == Globals.player.collider)
        {
            bridgeRetracted = true;
            if (orbSwitchForLift != null)
            {
                orbSwitchForLift.Open();
                orbSwitchForLift.orbContainer.disablePutDown = true;
            }

            if (orbSwitchForLift2 != null)
            {
                orbSwitchForLift2.Open();
                orbSwitchForLift2.orbContainer.disablePutDown = true;
            }

            if (sunCarrierOrbContainerToTranslateDown != null)
            {
                // Start positions captured here feed the lowering movement in Update.
                orbContainerTranslateStartPos = sunCarrierOrbContainerToTranslateDown.position;
            }

            if (sunCarrierOrbContainerToTranslateDown2 != null)
            {
                orbContainerTranslateStartPos2 = sunCarrierOrbContainerToTranslateDown2.position;
            }

            if (sunLiftOrbCarrier)
            {
                sunLiftOrbCarrier.DisconnectFromLift();
            }

            if (sunLiftOrbCarrier2)
            {
                sunLiftOrbCarrier2.DisconnectFromLift();
            }

            bossBridgePoweredByOrbs.ForceRetract();
        }
    }

    public void OnButtonPressed()
    {
        textGameObject.SetActive(true);
        bossDefeated = true;

        if (abilityWarpPoint)
        {
            Globals.abilityUnlockActive = true;
        }

        if (isSunBossPlacerHolder)
        {
            // Makes the next FixedUpdate call ExternalSetFollowState again on every key that is
            // active.
            setSunBossKeyNextFrameTest = true;
            // Sockets are checked north, then east, then west. Only the first whose orb matches
            // keyOrbType gets its key shown, and no key appears when none matches.
            if (sunBossKey_socket1 && (endOfChapterMachine.orbSocketNorth.endChapterSocket.GetOrbOnSocket() != null)
                && endOfChapterMachine.orbSocketNorth.endChapterSocket.GetOrbOnSocket().orbAbility == keyOrbType)
            {
                sunBossKey_socket1.gameObject.SetActive(true);
                sunBossKey_socket1.ExternalSetFollowState();
            }
            else
            {
                if (sunBossKey_socket2 && (endOfChapterMachine.orbSocketEast.endChapterSocket.GetOrbOnSocket() != null)
                    && endOfChapterMachine.orbSocketEast.endChapterSocket.GetOrbOnSocket().orbAbility == keyOrbType)
                {
                    sunBossKey_socket2.gameObject.SetActive(true);
                    sunBossKey_socket2.ExternalSetFollowState();
                }
                else
                {
                    if (sunBossKey_socket3 && (endOfChapterMachine.orbSocketWest.endChapterSocket.GetOrbOnSocket() != null)
                        && endOfChapterMachine.orbSocketWest.endChapterSocket.GetOrbOnSocket().orbAbility == keyOrbType)
                    {
                        sunBossKey_socket3.gameObject.SetActive(true);
                        sunBossKey_socket3.ExternalSetFollowState();
                    }
                }
            }
        }
        else
        {
            // The non-sun variant freezes the orb bridge's orb checks and shuts off its switches.
            bossBridgePoweredByOrbs.CloakOrTeleportBossDefeated();
        }

        if (preBossWarpPoint != null)
        {
            // Deferred: the pre-boss warp point is activated by OnWarpedOut after the next warp
            // out, not here.
            setPreBossWarppointToActiveAfterWarp = true;
        }
    }

    void OnWarpedOut()
    {
        if (setPreBossWarppointToActiveAfterWarp)
        {
            setPreBossWarppointToActiveAfterWarp = false;
            preBossWarpPoint.ActivateWarpPoint(false);
        }
    }

    void Start()
    {
        // Each GUID reference is resolved only when it points at an object.
        if (preBossWarppoint_ref.gameObject)
        {
            preBossWarpPoint = preBossWarppoint_ref.gameObject.GetComponent<WarpPoint>();
        }

        if (EndChapterMachine_ref.gameObject)
        {
            endOfChapterMachine = EndChapterMachine_ref.gameObject.GetComponentNoAlloc<EndOfChapterMachine>();
        }


        pressurePlateInteractive.plateDown += OnButtonPressed;
        Globals.warpManager.warpedOut += OnWarpedOut;

        // An inspector-assigned bridge takes precedence over the GUID reference.
        if (this.bossBridgePoweredByOrbs == null && bossBridgePoweredByOrbs_ref.gameObject)
        {
            bossBridgePoweredByOrbs = bossBridgePoweredByOrbs_ref.gameObject.GetComponentNoAlloc<BossBridgePoweredByOrbs>();
        }

        if (abilityWarpPoint)
        {
            abilityWarpPoint.DisableCanWarp();
            abilityWarpPointStartPos = abilityWarpPoint.transform.position;
            // The warp point starts 2 units below its placed position with warping disabled;
            // Update raises it after the boss is defeated.
            abilityWarpPoint.transform.position = abilityWarpPointStartPos + Vector3.down * 2f;
        }

        for (int c = 0; c < rectractBridgeTriggers.Length; c++)
        {
            rectractBridgeTriggers[c].OnTriggerEnterEvent += BossFightPlaceholder_OnTriggerEnterEvent;
        }
    }

    private void OnDestroy()
    {
        // Unity's object check skips unsubscribing when the warp manager no longer exists.
        if (Globals.warpManager)
        {
            Globals.warpManager.warpedOut -= OnWarpedOut;
        }
    }

    private void FixedUpdate()
    {
        if (setSunBossKeyNextFrameTest)
        {
            if (sunBossKey_socket1 && sunBossKey_socket1.gameObject.activeSelf)
            {
                sunBossKey_socket1.ExternalSetFollowState();
            }

            if (sunBossKey_socket2 && sunBossKey_socket2.gameObject.activeSelf)
            {
                sunBossKey_socket2.ExternalSetFollowState();
            }

            if (sunBossKey_socket3 && sunBossKey_socket3.gameObject.activeSelf)
            {
                sunBossKey_socket3.ExternalSetFollowState();
            }

            setSunBossKeyNextFrameTest = false;
        }
    }

    private void Update()
    {
        // Keys are hidden on the first frame; OnButtonPressed later shows only the matching one.
        if (firstUpdate)
        {
            firstUpdate = false;
            if (sunBossKey_socket1)
            {
                sunBossKey_socket1.gameObject.SetActive(false);
            }

            if (sunBossKey_socket2)
            {
                sunBossKey_socket2.gameObject.SetActive(false);
            }

            if (sunBossKey_socket3)
            {
                sunBossKey_socket3.gameObject.SetActive(false);
            }
        }

        if (bridgeRetracted)
        {
            translateOrbContainerDownTimer += Time.deltaTime;
            if (sunCarrierOrbContainerToTranslateDown)
            {
                // Example: after 0.375 seconds the fraction is 0.5 and the container sits 1 unit
                // down. From 0.75 seconds on, it stays 2 units down.
                float inverseLerpOrbContainerTranslateDown = Mathf.InverseLerp(0f, 0.75f, translateOrbContainerDownTimer);
                sunCarrierOrbContainerToTranslateDown.position =
                    orbContainerTranslateStartPos + Vector3.down * 2f * inverseLerpOrbContainerTranslateDown;
            }

            if (sunCarrierOrbContainerToTranslateDown2)
            {
                float inverseLerpOrbContainerTranslateDown = Mathf.InverseLerp(0f, 0.75f, translateOrbContainerDownTimer);
                sunCarrierOrbContainerToTranslateDown2.position =
                    orbContainerTranslateStartPos2 + Vector3.down * 2f * inverseLerpOrbContainerTranslateDown;
            }
        }

        if (!warpPointReady)
        {
            if (bossDefeated)
            {
                timer += Time.deltaTime;
                // Without an ability warp point the timer keeps running, but nothing moves and
                // warpPointReady stays false.
                if (abilityWarpPoint)
                {
                    // Example: a timer of 0.8 gives a = 0.5, so the point is 1 unit below its
                    // start. Before 0.3 it stays 2 units down, and at 1.3 it is back at its start
                    // and warping is enabled once.
                    float a = Mathf.InverseLerp(0.3f, 1.3f, timer);
                    abilityWarpPoint.transform.position = abilityWarpPointStartPos + Vector3.down * 2 + Vector3.up * 2f * a;
                    if (a >= 1f)
                    {
                        warpPointReady = true;
                        abilityWarpPoint.EnableCanWarp();
                    }
                }
            }
        }
    }
}
