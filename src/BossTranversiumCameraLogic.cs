/*
 * Drives the boss fight's camera by writing offset, zoom and angle into an
 * ExternalCameraBlendBoxModifier registered on the blend-box pivot, and by moving a custom camera
 * target between the player and a lock point. Public event methods (FightStarted, BossResumed,
 * PlayerCaught, PlayerWarpOutStarted, BossKilled, ArenaExploded) switch a private state and reset
 * the timers they own. Each Update, the current state calls two of the per-state functions: one
 * gives the values to blend from and the other the values to blend to. It mixes them by a fraction
 * that grows with stateTimer. A carried orb, a caught player and the boss's chargeDrones state
 * then adjust the result.
 */
using BitCode;
using UnityEngine;

public class BossTranversiumCameraLogic : MonoBehaviour
{
    public BossTransversium       bossTransversium;
    public CameraBlendBoxTranslateFromPivot blendBoxPivot;
    public BossTransversiumAnimator bossAnimation;
    public Transform              bossCenter;
    public Transform              arenaCenter;
    public Transform              customCameraTarget;
    /// <summary>
    /// Created and registered in Start; Update writes to it every frame, so Start must run before
    /// the first Update.
    /// </summary>
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
    
    private enum MyState
    {
        bossSleeping,
        bossAwakening,
        bossActive,
        bossWaiting,
        bossDying,
        arenaExloded,
    };
    MyState myState;
    
    private bool         fightActive;
    private bool         playerIsCaught;
    /// <summary>
    /// Set once the player warps out, so a later bossActive blends from the waiting framing instead
    /// of the waking-up one; nothing here clears it.
    /// </summary>
    private bool         bossStartedFromWaiting;
    private bool         bossKilled;
    /// <summary>
    /// Counts up only while fightActive; it drives the waking-up zoom ramp and the 3.25 s switch to
    /// bossActive, and is cleared on warp-out.
    /// </summary>
    private float        fightActiveTimer;
    /// <summary>
    /// Time since the player was caught; drives the 1.33 s pull back onto the player in Update.
    /// </summary>
    private float        stopBossCameraTimer;
    
    private void Start()
    {
        myState = MyState.bossSleeping;
        
        // The modifier lives on this GameObject and is handed to the pivot, which reads the
        // external values this script writes.
        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        blendBoxPivot.AddExternalModifier(externalCameraBlendBoxModifier);
    }

    public void PlayerCaught()
    {
        playerIsCaught = true;
        stopBossCameraTimer = 0.0f;
    }
    
    /// <summary>
    /// Places the custom target at the player's current position before the camera switches to it,
    /// so the view does not jump when the awakening blend begins.
    /// </summary>
    public void FightStarted()
    {
        fightActive = true;
        myState = MyState.bossAwakening;
        stateTimer = 0.0f;            
        
        customCameraTarget.transform.position = Globals.player.transform.position;
        Globals.cameraScript.SetCameraTarget(customCameraTarget);
    }

    /// <summary>
    /// Same as FightStarted but skips the awakening and goes straight to bossActive.
    /// </summary>
    public void BossResumed()
    {
        fightActive = true;
        myState = MyState.bossActive;
        stateTimer = 0.0f;            
        
        customCameraTarget.transform.position = Globals.player.transform.position;
        Globals.cameraScript.SetCameraTarget(customCameraTarget);
    }
    
    /// <summary>
    /// Hands the camera back to its default target and parks the state in bossWaiting; fight timers
    /// restart so a later awakening ramps the wake-up zoom again.
    /// </summary>
    public void PlayerWarpOutStarted()
    {
        playerIsCaught = false;
        stopBossCameraTimer = 0.0f;
        fightActive = false;
        fightActiveTimer = 0.0f;
        
        Globals.cameraScript.SetCameraTarget(null);
        myState = MyState.bossWaiting;
        bossStartedFromWaiting = true;
    }

    /// <summary>
    /// bossKilled also makes UpdateBossActive advance stopBossCameraTimer at half speed.
    /// </summary>
    public void BossKilled()
    {
        bossKilled = true;
        myState = MyState.bossDying;
        stateTimer = 0.0f;            
    }

    /// <summary>
    /// Idle framing: pushes the view toward the boss as the player gets further away and shifts it
    /// along z by where the player stands relative to a point 2 units before the boss. Example: at
    /// 6.5 units from the boss, InverseLerp(3,10) gives 0.5, halved to 0.25, so the offset along
    /// the boss direction is 4.5*0.25 = 1.125. Zoom, angle and pivot lock are all zero.
    /// </summary>
    void UpdateBossSleeping(out Vector3 externalOffset, out float externalZoom, out float externalAngleOffset,
        out float cameraPivotLockFrac, out Vector3 cameraLockPos)
    {
        Vector3 diff = bossCenter.position - Globals.player.transform.position;
        float angledOffsetFrac = Mathf.InverseLerp(3, 10, diff.magnitude) * 0.5f;
        float zOffsetFrac = Mathf.InverseLerp(0, 10, Globals.player.transform.position.z - (bossCenter.transform.position.z - 2));
        // A player at that reference z gives +2 forward; 10 units past it gives -1.2 forward.
        Vector3 zOffset = Vector3.Lerp(Vector3.forward * 2, -Vector3.forward * 1.2f, zOffsetFrac);
        float angle = -0;
        externalOffset = diff.normalized * 4.5f * angledOffsetFrac + zOffset * 1.0f;
        
        externalZoom = angle;
        cameraPivotLockFrac = 0.0f;
        externalAngleOffset = 0;
        cameraLockPos = bossCenter.position;
    }

    /// <summary>
    /// Same framing as UpdateBossSleeping, used while the boss waits and as the blend source when
    /// the fight resumes after a warp-out.
    /// </summary>
    void UpdateBossWaiting(out Vector3 externalOffset, out float externalZoom, out float externalAngleOffset,
        out float cameraPivotLockFrac, out Vector3 cameraLockPos)
    {
        Vector3 diff = bossCenter.position - Globals.player.transform.position;
        float angledOffsetFrac = Mathf.InverseLerp(3, 10, diff.magnitude) * 0.5f;
        float zOffsetFrac = Mathf.InverseLerp(0, 10, Globals.player.transform.position.z - (bossCenter.transform.position.z - 2));
        Vector3 zOffset = Vector3.Lerp(Vector3.forward * 2, -Vector3.forward * 1.2f, zOffsetFrac);
        float angle = -0;
        externalOffset = diff.normalized * 4.5f * angledOffsetFrac + zOffset * 1.0f;
        
        externalZoom = angle;
        cameraPivotLockFrac = 0.0f;
        externalAngleOffset = 0;
        cameraLockPos = bossCenter.position;
    }

    /// <summary>
    /// Close-up on the boss pelvis during the wake-up: the camera target is pulled 70 % toward the
    /// pelvis, the angle tilts by -5, and the zoom ramps from 0 to -0.35 between 0.75 s and 1.75 s
    /// of fightActiveTimer.
    /// </summary>
    void UpdateBossWakingUp(out Vector3 externalOffset, out float externalZoom, out float externalAngleOffset,
        out float cameraPivotLockFrac, out Vector3 cameraLockPos)
    {
        if (fightActive)
        {
            fightActiveTimer += Time.deltaTime;
        }
        Vector3 diff = bossCenter.position - Globals.player.transform.position;
        float angledOffsetFrac = Mathf.InverseLerp(3, 10, diff.magnitude);
        float zOffsetFrac = Mathf.InverseLerp(0, 10, Globals.player.transform.position.z - (bossCenter.transform.position.z - 2));
        float frac = Mathf.InverseLerp(0.75f, 1.75f, fightActiveTimer);
        externalOffset = diff.normalized * 4.5f * angledOffsetFrac * 0.5f;
        externalZoom = -0.35f * frac;
        externalAngleOffset = -5;
        cameraPivotLockFrac = 0.7f;
        cameraLockPos = bossAnimation.pelvis.position;
        // Only the awakening state switches here; newStateSet makes Update zero stateTimer at the
        // end of the frame, so the bossActive blend starts from 0.
        if (myState == MyState.bossAwakening && fightActiveTimer > 3.25f)
        {
            newStateSet = true;
            myState = MyState.bossActive;
        }
    }

    private bool newStateSet;
    private float chargeDronesStateFrac;

    /// <summary>
    /// Arena framing: locks 60 % toward the arena centre and pulls away and zooms with boss
    /// distance over 3..20 units. Example: 11.5 units gives 0.5, an offset of 2.25 toward the boss
    /// and zoom 0.55. The boss's z relative to the arena centre adds up to 1.5 forward and 0.3
    /// zoom, plus up to 1.33 more forward while chargeDronesStateFrac is raised.
    /// </summary>
    void UpdateBossActive(out Vector3 externalOffset, out float externalZoom, out float externalAngleOffset,
        out float cameraPivotLockFrac, out Vector3 cameraLockPos)
    {
        if (playerIsCaught)
        {
            stopBossCameraTimer += Time.deltaTime;
        }
        else if (bossKilled)
        {
            stopBossCameraTimer += Time.deltaTime * 0.5f;
        }
                
        if (fightActive)
        {
            fightActiveTimer += Time.deltaTime;
        }
        Vector3 diff = bossCenter.position - Globals.player.transform.position;
        float angledOffsetFrac = Mathf.InverseLerp(3, 20, diff.magnitude);

        cameraPivotLockFrac = 0.6f;

        externalAngleOffset = 0;
        float zOffsetFrac0 = Mathf.InverseLerp(-11, 11, (bossCenter.transform.position.z - arenaCenter.position.z));
        externalOffset = diff.normalized * 4.5f * angledOffsetFrac + Vector3.forward * 1.5f * zOffsetFrac0;
            externalZoom = 1.1f * angledOffsetFrac;
        float zOffsetFrac = Mathf.InverseLerp(-1, 11, (bossCenter.transform.position.z - arenaCenter.position.z));
        // chargeDronesStateFrac is advanced at the end of Update, so this uses the previous
        // frame's value.
        externalOffset.z += zOffsetFrac * chargeDronesStateFrac * 1.33f;
        externalZoom += (0.3f * zOffsetFrac);
        cameraLockPos = arenaCenter.position;
    }

    private float bossdyingTimer;
    private float stateTimer;

    /// <summary>
    /// Dying framing on the pelvis with 80 % lock. The zoom moves from -0.25 to 0.1 between 2 s and
    /// 5 s of bossdyingTimer, which counts up each frame this runs and is not reset here.
    /// </summary>
    void UpdateBossDying(out Vector3 externalOffset, out float externalZoom, out float externalAngleOffset,
        out float cameraPivotLockFrac, out Vector3 cameraLockPos)
    {
        bossdyingTimer += Time.deltaTime;
        Vector3 diff = bossCenter.position - Globals.player.transform.position;
        float angledOffsetFrac  = Mathf.InverseLerp(3, 20, diff.magnitude);
        float zOffsetFrac       = Mathf.InverseLerp(0, 10, Globals.player.transform.position.z - (bossCenter.transform.position.z - 2));
        float frac              = Mathf.InverseLerp(2, 5, bossdyingTimer);
        float amountFrac        = Mathf.InverseLerp(2, 5, bossdyingTimer);
        externalOffset          = diff.normalized * 4.5f * angledOffsetFrac * 0.3f;
        externalZoom            = Mathf.Lerp(-0.25f, 0.1f, frac);
        externalAngleOffset     = -5;
        cameraPivotLockFrac     = 0.8f;
        cameraLockPos           = bossAnimation.pelvis.position;
    }
    
    public float arenaExploded_lockFrac = 0.8f;
    /// <summary>
    /// Exploded-state zoom when the player is at or within 2 units of the boss; it rises by 0.4
    /// toward 12 units, so with the default -0.4 it ends at 0.
    /// </summary>
    public float arenaExploded_externalZoom = -0.4f;
    public void ArenaExploded()
    {
        myState = MyState.arenaExloded;
        stateTimer = 0.0f;
    }
    /// <summary>
    /// Final framing after the arena explodes: no offset, a -5 angle and an 80 % lock on the boss
    /// centre.
    /// </summary>
    void UpdateArenaExploded(out Vector3 externalOffset, out float externalZoom, out float externalAngleOffset,
        out float cameraPivotLockFrac, out Vector3 cameraLockPos)
    {
        Vector3 diff            = bossCenter.position - Globals.player.transform.position;
        externalOffset          = Vector3.zero;
        externalAngleOffset     = -5;
        float dist              = diff.magnitude;
        cameraPivotLockFrac     = 0.8f;
        cameraLockPos           = bossCenter.position;
        externalZoom            = arenaExploded_externalZoom + 0.4f * Mathf.InverseLerp(2, 12, dist);
    }

    /// <summary>
    /// Eased 0..1 while the player carries an orb; it subtracts up to 0.3 zoom.
    /// </summary>
    private float hasBombOrbFrac;
    /// <summary>
    /// Order matters: state values are blended, the orb zoom is added, the caught-player pull is
    /// applied on top, and then the target is placed. chargeDronesStateFrac and the stateTimer
    /// reset come last and take effect next frame.
    /// </summary>
    private void Update()
    {
        stateTimer += Time.deltaTime;
        float cameraPivotLockFrac = 0.0f;
        Vector3 externalOffset = Vector3.zero;
        float externalZoom = 0.0f;
        float externalAngleOffset = 0.0f;
        // Fallback values only; every state branch overwrites the start set.
        Vector3 cameraLockPos = arenaCenter.position;
        Vector3 finalExternalOffset = Vector3.zero;
        float finalExternalZoom = 0.0f;
        float finalExternalAngleOffset = 0.0f;
        float finalCameraPivotLockFrac = 0.0f;
        Vector3 finalCameraLockPos = arenaCenter.position;
        Vector3 camTargetLockPos = arenaCenter.position;
        float camTargetLockFrac = 0.0f;
        
        if (myState == MyState.bossSleeping)
        {
            UpdateBossSleeping(out externalOffset, out externalZoom, out externalAngleOffset, out cameraPivotLockFrac, out cameraLockPos);
            camTargetLockFrac = 0.0f;
        }
        else if (myState == MyState.bossAwakening)
        {
            UpdateBossSleeping(out externalOffset, out externalZoom, out externalAngleOffset, out cameraPivotLockFrac, out cameraLockPos);
            UpdateBossWakingUp(out finalExternalOffset, out finalExternalZoom, out finalExternalAngleOffset, out finalCameraPivotLockFrac, out finalCameraLockPos);
            // Sleeping-to-waking blend over the first 0.6 s of the state.
            camTargetLockFrac = Mathf.InverseLerp(0, 0.6f, stateTimer);
        }
        else if (myState == MyState.bossActive)
        {
            // A fight resumed after a warp-out starts from the waiting framing rather than the
            // pelvis close-up.
            if (!bossStartedFromWaiting)
                UpdateBossWakingUp(out externalOffset, out externalZoom, out externalAngleOffset, out cameraPivotLockFrac, out cameraLockPos);
            else
                UpdateBossWaiting(out externalOffset, out externalZoom, out externalAngleOffset, out cameraPivotLockFrac, out cameraLockPos);
            UpdateBossActive(out finalExternalOffset, out finalExternalZoom, out finalExternalAngleOffset, out finalCameraPivotLockFrac, out finalCameraLockPos);
            // Blends into the arena framing over 3.5 s; at 1.75 s, for example, the values sit
            // halfway.
            camTargetLockFrac = Mathf.InverseLerp(0, 3.5f, stateTimer);
        }
        else if (myState == MyState.bossWaiting)
        {
            UpdateBossWaiting(out externalOffset, out externalZoom, out externalAngleOffset, out cameraPivotLockFrac, out cameraLockPos);
            camTargetLockFrac = 0.0f;
        }
        else if (myState == MyState.bossDying)
        {
            UpdateBossActive(out externalOffset, out externalZoom, out externalAngleOffset, out cameraPivotLockFrac, out cameraLockPos);
            UpdateBossDying(out finalExternalOffset, out finalExternalZoom, out finalExternalAngleOffset, out finalCameraPivotLockFrac, out finalCameraLockPos);
            // Active-to-dying blend over 2 s.
            camTargetLockFrac = Mathf.InverseLerp(0, 2.0f, stateTimer);
        }
        else if (myState == MyState.arenaExloded)
        {
            UpdateBossDying(out externalOffset, out externalZoom, out externalAngleOffset, out cameraPivotLockFrac, out cameraLockPos);
            UpdateArenaExploded(out finalExternalOffset, out finalExternalZoom, out finalExternalAngleOffset, out finalCameraPivotLockFrac, out finalCameraLockPos);
            // Holds the dying framing for 2.5 s, then blends to the exploded framing by 7.5 s.
            camTargetLockFrac = Mathf.InverseLerp(2.5f, 7.5f, stateTimer);
        }


        externalCameraBlendBoxModifier.externalOffset = Vector3.Lerp(externalOffset, finalExternalOffset, camTargetLockFrac);
        externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(externalZoom, finalExternalZoom, camTargetLockFrac);
        externalCameraBlendBoxModifier.externalAngle = Mathf.Lerp(externalAngleOffset, finalExternalAngleOffset, camTargetLockFrac);
        if (Globals.player.GetCarriedOrb())
        {
            // Rises in 2.5 s but falls in 0.125 s, so dropping the orb snaps the zoom back.
            hasBombOrbFrac = Mathf.MoveTowards(hasBombOrbFrac, 1.0f, Time.deltaTime * 0.4f);
        }
        else
        {
            hasBombOrbFrac = Mathf.MoveTowards(hasBombOrbFrac, 0.0f, Time.deltaTime * 8.0f);
        }
        
        externalCameraBlendBoxModifier.externalZoom += -0.3f * hasBombOrbFrac;

        cameraPivotLockFrac = Mathf.Lerp(cameraPivotLockFrac, finalCameraPivotLockFrac, camTargetLockFrac);
        camTargetLockPos = Vector3.Lerp(cameraLockPos, finalCameraLockPos, camTargetLockFrac);
        
        
        if (playerIsCaught)
        {
            stopBossCameraTimer += Time.deltaTime;
            // Over 1.33 s the zoom goes to -0.4, the offset to zero and the pivot lock to zero,
            // which puts the target back on the player.
            float frac = Mathf.InverseLerp(0, 1.33f, stopBossCameraTimer);
            externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(externalCameraBlendBoxModifier.externalZoom, -0.4f, frac);
            externalCameraBlendBoxModifier.externalOffset = Vector3.Lerp(externalCameraBlendBoxModifier.externalOffset, Vector3.zero, frac);
            cameraPivotLockFrac = Mathf.Lerp(cameraPivotLockFrac, 0, frac);
        }
        
        // A lock fraction of 0 follows the player and 1 sits on the lock point; once the active
        // blend completes, 0.6 places the target 60 % of the way to the arena centre.
        customCameraTarget.transform.position = Vector3.Lerp(Globals.player.transform.position, camTargetLockPos, cameraPivotLockFrac);

        if (bossTransversium.GetBossState() == BossTransversium.MyState.chargeDrones)
        {
            // Reaches 1 after 0.8 s in chargeDrones and falls back at the same rate.
            chargeDronesStateFrac = Mathf.MoveTowards(chargeDronesStateFrac, 1.0f, Time.deltaTime * 1.25f);
        }
        else
        {
            chargeDronesStateFrac = Mathf.MoveTowards(chargeDronesStateFrac, 0.0f, Time.deltaTime * 1.25f);
        }

        // Deferred so the state switch and this frame's blend still use the old timer.
        if (newStateSet)
        {
            stateTimer = 0.0f;            
        }
        newStateSet = false;
    }
}
