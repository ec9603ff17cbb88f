/*
 * Drives the cloak boss fight's audio: a global intensity parameter follows the boss's movement
 * speed, and one-shot universe events fire on the arena door closing, on boss state changes and on
 * cloak toggles. Start resolves the boss through cloakBossRef, subscribes to its state changes and
 * door events, and takes the intensity lock that OnDestroy releases. Update polls the thruster
 * and, once a state change has copied a non-negative boss phase, turns per-frame displacement into
 * intensity and edge-detects the cloak flag. HandleStateChange stores the phase first, then picks
 * an event from the state's type and that phase.
 */
using Gameplay.Bosses.BossStateMachine;
using Gameplay.Bosses.Cloak;
using Gameplay.Bosses.Cloak.States;
using UnityEngine;

public class AudioBossCloak : UniverseBehaviour
{
    public AudioParamGlobalExclusive paramIntensity;
    public float intensitySpeedScale = 1.6f;
    public GuidReference cloakBossRef;

    public UniverseEvent evtIntro;
    public UniverseEvent evtWakeUp;
    public UniverseEvent evtPhase1;
    public UniverseEvent evtPhase2;
    public UniverseEvent evtGrabPlayer;
    public UniverseEvent evtFinalBulletHell;
    public UniverseEvent evtDie;
    public UniverseEvent evtCloak;
    public UniverseEvent evtDecloak;

    public bool enableFileLog;

    bool isCloaked;
    /// <summary>
    /// Stays -1 until HandleStateChange copies bossCloak.bossPhase; while negative, Update sets no
    /// intensity and tracks no cloaking.
    /// </summary>
    int phase = -1;
    Vector3 bossPos;
    BossCloak bossCloak;
    WaterThruster waterThruster;
    /// <summary>
    /// Starting at InActive means a change is reported only once the thruster reports some other
    /// state.
    /// </summary>
    WaterThruster.ThrusterStates thrusterStateLast = WaterThruster.ThrusterStates.InActive;

    void Awake()
    {
        if (enableFileLog)
        {
            EnableFileLog();
        }

        this.SleepUntilScenesLoaded();
    }

    void OnDestroy()
    {
        paramIntensity.Unlock(this);
    }

    void Start()
    {
        paramIntensity.Lock(this);

        // Without a resolved boss, bossCloak and waterThruster stay null, so Update does nothing
        // and no events are subscribed.
        if (cloakBossRef.gameObject != null)
        {
            bossCloak = cloakBossRef.gameObject.GetComponent<BossCloak>();
            bossCloak.OnStateChange += HandleStateChange;
            CloakBossArenaHandler arenaHandler = bossCloak.cloakBossArenaHandler;
            CloakBossArenaDoor door = arenaHandler.arenaDoor;
            waterThruster = arenaHandler.waterThruster;

            door.evtDoorOpen += HandleGateOpen;
            door.evtDoorClose += HandleGateClose;
        }
    }

    void Update()
    {
        if (waterThruster != null)
        {
            WaterThruster.ThrusterStates thrustState = waterThruster.ThrusterState;

            if (thrustState != thrusterStateLast)
            {
                HandleWaterThrusterStateChange(thrustState);
                thrusterStateLast = thrustState;
            }

            if (phase >= 0)
            {
                float dT = Time.deltaTime;
                Vector3 pos = bossCloak.transform.position;
                Vector3 velocity = pos - bossPos;
                // Frame displacement times 1/60 divided by frame time; a 0.5 unit move in a 1/60 s
                // frame gives 0.5, times 1.6 is 0.8, while a 1 unit move gives 1.6 and clamps to
                // 1.
                float speed = velocity.magnitude * (1f / 60f) / dT;
                float intensity = Mathf.Clamp01(speed * intensitySpeedScale);

                // Intensity is sent only when time advanced, but the stored position is updated
                // either way.
                if (dT > 0f)
                {
                    paramIntensity.Set(intensity, this);
                }
                bossPos = pos;

                // Fires evtCloak or evtDecloak once per flip of the boss flag, not every frame.
                if (bossCloak.isCloaked != isCloaked)
                {
                    isCloaked = bossCloak.isCloaked;
                    if (isCloaked)
                    {
                        UniverseEvent.Trigger(evtCloak, this, nameof(evtCloak));
                    }
                    else
                    {
                        UniverseEvent.Trigger(evtDecloak, this, nameof(evtDecloak));
                    }
                }
            }
        }
    }

    void HandleWaterThrusterStateChange(WaterThruster.ThrusterStates state)
    {
    }

    void HandleGateOpen()
    {
    }

    void HandleGateClose()
    {
        // The door closing behind the player is what starts the intro event.
        UniverseEvent.Trigger(evtIntro, this, nameof(evtIntro));
    }

    void HandleStateChange(BossStateBase newState)
    {
        System.Type stateType = newState.GetType();

        // Updated before the branches below so they test the phase the boss is in now.
        if (bossCloak.bossPhase != phase)
        {
            phase = bossCloak.bossPhase;
        }

        if (newState is BossStateCloakDie)
        {
            UniverseEvent.Trigger(evtDie, this, nameof(evtDie));

            // Death ends the fight, so file logging enabled in Awake is switched off here.
            DisableFileLog();
        }
        else if (newState is BossStateCloakGrabPlayer)
        {
            UniverseEvent.Trigger(evtGrabPlayer, this, nameof(evtGrabPlayer));
        }
        else if (newState is BossStateCloakSurfaceChase)
        {
            // Phases 0, 1 and 2 map to wake-up, phase 1 and phase 2 events; any other phase
            // triggers nothing.
            if (phase == 0)
            {
                UniverseEvent.Trigger(evtWakeUp, this, nameof(evtWakeUp));
            }
            else if (phase == 1)
            {
                UniverseEvent.Trigger(evtPhase1, this, nameof(evtPhase1));
            }
            else if (phase == 2)
            {
                UniverseEvent.Trigger(evtPhase2, this, nameof(evtPhase2));
            }
        }
        else if (newState is BossStateCloakBombLaunching)
        {
            // Bomb launching only signals the final bullet hell in phase 2.
            if (phase == 2)
            {
                UniverseEvent.Trigger(evtFinalBulletHell, this, nameof(evtFinalBulletHell));
            }
        }
    }
}
