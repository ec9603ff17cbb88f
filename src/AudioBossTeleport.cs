/*
 * Plays the teleport boss's sounds in response to events from its animation component, the torpedo
 * prefab and the teleport orb, and drives two global music parameters. Start passes the arena to
 * Init, which subscribes every handler; OnDestroy removes them. The first torpedo hit locks both
 * parameters and death unlocks them, and LateUpdate writes them only in between. Speed follows
 * per-frame movement, or is 1 while spinning; danger is 1 while a teleport charge is pending.
 */
using Gameplay.Bosses.Teleport;
using UnityEngine;

public class AudioBossTeleport : MonoBehaviour
{
    public GuidReference refTeleportBossArena;
    public AudioSourceController audOrbSnap;
    public AudioSourceController audFirstTorpedoHit;
    public AudioSourceController audTorpedoHit;
    public AudioSourceController audEmerge;
    public AudioSourceController audPhaseOne;
    public AudioSourceController audPhaseTwo;
    public AudioSourceController audPhaseThree;
    public AudioSourceController audStompAttack;
    public AudioSourceController audStompCharge;
    public AudioSourceController audDeath;
    public AudioSourceController audEject;

    /// <summary>
    /// Scales squared per-frame displacement into the speed parameter.
    /// </summary>
    [Range(0.5f, 5f)]
    public float paramSpeedScale = 1.3f;
    public AudioParamGlobalExclusive paramMusicSpeed;
    public AudioParamGlobalExclusive paramMusicDanger;

    /// <summary>
    /// Zero until the first torpedo hit; that first hit plays its own sound and turns on parameter
    /// updates.
    /// </summary>
    private int torpedoHitCount = 0;
    private bool isInitialized = false;
    private bool isDead = false;
    /// <summary>
    /// Set by the teleport-charge event and cleared by the teleport-hit event; drives the danger
    /// parameter.
    /// </summary>
    private bool chargingTeleport = false;

    BossTeleport boss;
    TeleportBossAnim bossAnim;
    BossTeleportBombOrb torpedo;
    BossTeleportOrb teleportOrb;
    Vector3 posOld;
    bool isSpinning;

    private void Awake()
    {
        this.SleepUntilScenesLoaded();
    }

    void Start()
    {
        GameObject arenaGameObject = refTeleportBossArena.gameObject;
        Init(arenaGameObject);
    }

    void HandleOrbSnap(Object source, Object evtId)
    {
        Audio.Play(audOrbSnap, this);
    }

    void LateUpdate()
    {
        if (!isDead)
        {
            if (torpedoHitCount > 0)
            {
                Vector3 pos = bossAnim.transform.position;
                // Squared displacement per frame, not divided by time: a 0.5 unit move gives 0.25,
                // times 1.3 is 0.325, while a 1 unit move gives 1.3 and clamps to 1.
                float speedSqr = (pos - posOld).sqrMagnitude;
                float intensity;

                posOld = pos;

                if (isSpinning)
                {
                    intensity = 1;
                }
                else
                {
                    intensity = MathUtils.Clamp01(speedSqr * paramSpeedScale);
                }

                paramMusicSpeed.Set(intensity, this);
                paramMusicDanger.Set(chargingTeleport ? 1 : 0, this);
            }
        }
    }

    /// <summary>
    /// Reads the arena through refTeleportBossArena; when it does not resolve, no handler is added
    /// and bossAnim stays null.
    /// </summary>
    void Init(GameObject arenaGameObject)
    {
        if (refTeleportBossArena.gameObject != null)
        {
            BossTeleportArenaHandler bossTeleportArenaHandler = refTeleportBossArena.gameObject.GetComponentNoAlloc<BossTeleportArenaHandler>();

            boss = bossTeleportArenaHandler.bossTeleport;
            teleportOrb = bossTeleportArenaHandler.bossTeleportOrb;
            // The hit handler is added to the prefab's event, not to a spawned instance.
            torpedo = bossTeleportArenaHandler.bombOrbPrefab;
            bossAnim = boss.teleportBossAnim;
            bossAnim.evtArmorBreak.TryAddHandler(HandleArmorBreak);
            bossAnim.evtArmorCharge.TryAddHandler(HandleArmorCharge);
            bossAnim.evtArmorHit.TryAddHandler(HandleArmorHit);
            bossAnim.evtEmerge.TryAddHandler(HandleEmerge);
            bossAnim.evtPhaseTwo.TryAddHandler(HandlePhaseTwo);
            bossAnim.evtPhaseThree.TryAddHandler(HandlePhaseThree);
            bossAnim.evtSpinAttack.TryAddHandler(HandleSpinStart);
            bossAnim.evtSpinStop.TryAddHandler(HandleSpinStop);
            bossAnim.evtStompAttack.TryAddHandler(HandleStompAttack);
            bossAnim.evtStompCharge.TryAddHandler(HandleStompCharge);
            bossAnim.evtTeleportCharge.TryAddHandler(HandleTeleportCharge);
            bossAnim.evtTeleportHit.TryAddHandler(HandleTeleportHit);
            bossAnim.evtDeath.TryAddHandler(HandleDeath);
            bossAnim.evtEject.TryAddHandler(HandleEject);
            torpedo.evtHit.TryAddHandler(HandleTorpedoHit);
            teleportOrb.evtSnap.TryAddHandler(HandleOrbSnap);
        }
    }

    void OnDestroy()
    {
        // Releases what Init added; with no arena found, nothing was added.
        if (bossAnim == null)
            return;
        bossAnim.evtArmorBreak.RemoveHandler(HandleArmorBreak);
        bossAnim.evtArmorCharge.RemoveHandler(HandleArmorCharge);
        bossAnim.evtArmorHit.RemoveHandler(HandleArmorHit);
        bossAnim.evtEmerge.RemoveHandler(HandleEmerge);
        bossAnim.evtPhaseTwo.RemoveHandler(HandlePhaseTwo);
        bossAnim.evtPhaseThree.RemoveHandler(HandlePhaseThree);
        bossAnim.evtSpinAttack.RemoveHandler(HandleSpinStart);
        bossAnim.evtSpinStop.RemoveHandler(HandleSpinStop);
        bossAnim.evtStompAttack.RemoveHandler(HandleStompAttack);
        bossAnim.evtStompCharge.RemoveHandler(HandleStompCharge);
        bossAnim.evtTeleportCharge.RemoveHandler(HandleTeleportCharge);
        bossAnim.evtTeleportHit.RemoveHandler(HandleTeleportHit);
        bossAnim.evtDeath.RemoveHandler(HandleDeath);
        bossAnim.evtEject.RemoveHandler(HandleEject);
        torpedo.evtHit.RemoveHandler(HandleTorpedoHit);
        teleportOrb.evtSnap.RemoveHandler(HandleOrbSnap);
    }

    void HandleEject(Object source, Object evtId)
    {
        Audio.Play(audEject, this);
    }

    void HandleEmerge(Object source, Object evtId)
    {
        Audio.Play(audEmerge, this);
    }

    void HandleTorpedoHit(Object source, Object evtId)
    {
        // Only the first hit locks the parameters, so later hits just play the regular hit sound.
        if (torpedoHitCount == 0)
        {
            Audio.Play(audFirstTorpedoHit, this);

            paramMusicSpeed.Lock(this);
            paramMusicDanger.Lock(this);
        }
        else
        {
            Audio.Play(audTorpedoHit, this);
        }

        torpedoHitCount++;
    }

    void HandleTeleportCharge(Object source, Object evtId)
    {
        chargingTeleport = true;
    }

    void HandleTeleportHit(Object source, Object evtId)
    {
        chargingTeleport = false;
    }

    void HandleStompCharge(Object source, Object evtId)
    {
        Audio.Play(audStompCharge, this);
    }

    void HandleStompAttack(Object source, Object evtId)
    {
        Audio.Play(audStompAttack, this);
    }

    void HandleSpinStart(Object source, Object evtId)
    {
        isSpinning = true;
    }

    void HandleSpinStop(Object source, Object evtId)
    {
        isSpinning = false;
    }

    void HandlePhaseTwo(Object source, Object evtId)
    {
        Audio.Play(audPhaseTwo, this);
    }

    void HandlePhaseThree(Object source, Object evtId)
    {
        Audio.Play(audPhaseThree, this);
    }

    void HandleDeath(Object source, Object evtId)
    {
        // Stops LateUpdate from writing the parameters before they are unlocked below.
        isDead = true;

        Audio.Play(audDeath, this);
        paramMusicSpeed.Unlock(this);
        paramMusicDanger.Unlock(this);
    }

    void HandleArmorHit(Object source, Object evtId)
    {
    }

    void HandleArmorCharge(Object source, Object evtId)
    {
        // The armor charge event is what starts the phase-one sound.
        Audio.Play(audPhaseOne, this);
    }

    void HandleArmorBreak(Object source, Object evtId)
    {

    }
}
