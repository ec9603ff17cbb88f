/*
 * Runs the sun boss encounter as a per-frame state machine. Update dispatches on the current
 * State: each Set...State method prepares the player, boss, camera and stage handler and then
 * switches state, and the matching ...State method advances stateTimer and picks the next
 * transition. A run goes from Inactive, through either the teleport intro or the retry trigger,
 * into EnterArenaTransition. It then alternates StageTransition and Fighting until a stage flagged
 * isBossDefeated is reached, then goes through BossDeafeated and FloatDown to Complete, while a
 * player defeat goes PlayerDefeated, DefeatedFall and back to Inactive. The static dangers and
 * jumpTriggers lists are walked to lower and shrink every registered obstacle at each stage
 * change. Start wires player, camera and boss to each other before Update's first tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using DG.Tweening;
using Welbelor.Save;

namespace Gameplay.Bosses.Sun
{
    public class SunBossArenaHandler : MonoBehaviour
    {
        /// <summary>
        /// Shared across handlers; stage changes call SetLoweringState on each entry, and
        /// StageTransitionState and BossDefeatedState wait until every entry reports Inactive
        /// before rebuilding obstacles.
        /// </summary>
        public static List<SunBossDanger> dangers = new List<SunBossDanger>();
        /// <summary>
        /// Each entry is told to shrink at stage changes and on boss defeat; unlike dangers, their
        /// state is never waited on.
        /// </summary>
        public static List<SunBossJumpTrigger> jumpTriggers = new List<SunBossJumpTrigger>();
        /// <summary>
        /// Animator parameter hashes for the door animations, computed once so they are addressed
        /// by int rather than by string.
        /// </summary>
        public static readonly int openDoorAnim = Animator.StringToHash("OpenDoorAnim");
        public static readonly int closeDoorAnim = Animator.StringToHash("CloseDoorAnim");

        /// <summary>
        /// Phases of the encounter; Update calls the matching ...State method for each phase that
        /// has a case there.
        /// </summary>
        public enum State
        {
            Unknown,
            Inactive,
            Welcome,
            IntroSequence,
            EnterArenaTransition,
            EnterArenaRetry,
            Tutorial,
            TutorialTransition,
            Fighting,
            StageTransition,
            PlayerDefeated,
            BossDeafeated,
            FloatDown,
            DefeatedFall,
            Complete,
        }

        /// <summary>
        /// Read only by AutoStart: zero or below selects stages[0], and any higher value indexes
        /// stageHandler.stages directly, so it must be below the stage count.
        /// </summary>
        public int debugStage = -1;

        /// <summary>
        /// Velocity added when the retry pull reaches the start height, e.g. 25 up plus 10 along
        /// world forward, which launches the player back into the arena.
        /// </summary>
        public float retryVerticalImpulse = 25f;
        public float retryHorizontalImpulse = 10f;

        [Header("--- Debug ---")]
        public bool showGizmos;
        [Space]
        public bool autoWelcome;
        [Space]
        public bool autoStart;
        [Space]
        public bool invinciblePlayer;
        public bool bossPassive;
        [Space]
        public bool orbitExperiment;

        [Header("--- Player ---")]
        public SunBossPlayerMovement player;
        public Transform playerStart;
        public Transform playerLockOn;
        public GameObject hole;
        [Space]
        public Transform playerCharge;
        public Transform playerRespawn;
        public GameObject playerRetry;
        public CollisionEvents retryTrigger;
        [Space]
        public float cullingDistance;

        [Space]
        public GameObject arenaHolder;

        [Space]
        public SunBoss boss;
        public SunBossDanger innerDamage;
        public Transform particleRing;

        [Space]
        public SunBossCamera cameraHandler;
        public SunBossStageHandler stageHandler;

        /// <summary>
        /// Start resolves each reference to its component only if the referenced object exists, so
        /// the matching cached fields below can stay null.
        /// </summary>
        [Space]
        public GuidReference orbCarrierHandler_ref;
        public GuidReference bossBridge_ref;
        public GuidReference walkSlowTrigger_ref;
        public GuidReference alter_ref;

        [Header("--- Setup ---")]
        public LoadGameStateSystem.GameStates saveCompleteState = LoadGameStateSystem.GameStates.sunBossPart1Complete;

        [Header("--- Intro ---")]
        public Animator arenaDoor;
        public SuperJumpButton teleportButton;

        /// <summary>
        /// Set by CullingToggle to the handler whose arena is visible, and cleared when that same
        /// handler hides it; Update reads the boss orbit factor through it.
        /// </summary>
        public static SunBossArenaHandler Instance;

        /// <summary>
        /// Shown only in the debug GUI while in Tutorial.
        /// </summary>
        private float bulletSwitchTimer;

        private SunBossOrbCarrierHandler orbCarrierHandler;

        private BossBridgePoweredByOrbs bossBridge;
        private SunBossAlter alter;

        /// <summary>
        /// Player position captured at the intro; the full intro sequence eases it toward
        /// playerCharge.
        /// </summary>
        private Vector3 playerChargePos;

        /// <summary>
        /// True from a stage change until the new obstacles have been built; while it is set,
        /// StageTransitionState and BossDefeatedState keep polling instead of advancing.
        /// </summary>
        private bool updateObstacles;

        /// <summary>
        /// Keeps the proximity welcome from firing more than once; nothing here clears it once it
        /// is set.
        /// </summary>
        private bool welcomeActivated;

        /// <summary>
        /// Last object that damaged the player while damage was allowed; cleared at each battle
        /// start.
        /// </summary>
        private GameObject latestDamageDealer;

        /// <summary>
        /// Seconds after entering EnterArenaTransition before the first stage transition may start;
        /// it is checked only once the camera is no longer locked forward.
        /// </summary>
        private float enterTransitionDelay;

        /// <summary>
        /// Seconds spent in the current state; the intro starts it at -2.5 so that its timed steps
        /// fall after a lead-in.
        /// </summary>
        private float stateTimer;

        /// <summary>
        /// Smoothed toward the current stage's particleRingSpeed each frame, and reset to 0 at
        /// battle start so the ring spins up.
        /// </summary>
        private float currentParticleRingSpeed;

        private SunBossStage currentStage;

        private State state;

        /// <summary>
        /// Clears the stage obstacles before anything else runs, then hands this component to
        /// SceneActivator.SleepUntilScenesLoaded.
        /// </summary>
        private void Awake()
        {
            stageHandler.ClearStageObstacles();

            SceneActivator.SleepUntilScenesLoaded(this, null);
        }

        /// <summary>
        /// Resolves the cross-scene references, wires player, camera and boss, subscribes to the
        /// teleport button and the retry trigger, then hides the arena and enters Inactive.
        /// </summary>
        private void Start()
        {
            if (bossBridge_ref.gameObject)
            {
                bossBridge = bossBridge_ref.gameObject.GetComponent<BossBridgePoweredByOrbs>();
            }
            if (orbCarrierHandler_ref.gameObject)
            {
                orbCarrierHandler = orbCarrierHandler_ref.gameObject.GetComponent<SunBossOrbCarrierHandler>();
            }
            if (alter_ref.gameObject)
            {
                alter = alter_ref.gameObject.GetComponent<SunBossAlter>();
            }

            // Each part receives the others it talks to: the player gets the camera and lock-on
            // target, the camera gets the player, and the boss gets this handler and the player.
            player.Setup(this, cameraHandler, playerLockOn);
            cameraHandler.Setup(player);
            boss.Setup(this, player);

            // teleportButton is optional; without it, the intro starts only if something calls the
            // public SetIntroSequenceState.
            if (teleportButton)
            {
                teleportButton.activated += OnTeleportActivated;
            }

            retryTrigger.OnTriggerEnterEvent += OnRetryTriggerEnter;

            // The inner damage zone stays off until the player has left its arrive state during
            // the enter transition.
            innerDamage.gameObject.SetActive(false);

            // The arena starts hidden and only becomes visible once the welcome, the teleport's
            // intro or auto start runs.
            CullingToggle(false);

            SetInactiveState();
        }

        /// <summary>
        /// Teleport button callback; it starts the short intro from whatever state the handler is
        /// in.
        /// </summary>
        private void OnTeleportActivated()
        {
            SetIntroSequenceState();
        }

        private void SetInactiveState()
        {
            state = State.Inactive;
        }
        /// <summary>
        /// Checks in priority order: the debug auto start, then the debug auto welcome, then the
        /// proximity welcome. The proximity welcome needs an active boss bridge and a player within
        /// cullingDistance - 2 of playerRetry.
        /// </summary>
        private void InactiveState()
        {
            if (autoStart)
            {
                AutoStart();
                return;
            }

            if(autoWelcome)
            {
                SetWelcomeState();
                welcomeActivated = true;
                // Cleared so the auto welcome fires only once.
                autoWelcome = false;
                return;
            }

            if(welcomeActivated == false && bossBridge && bossBridge.GetBridgeActive())
            {
                float distance = Vector3.Distance(player.GetPlayerPosition(), playerRetry.transform.position);

                if(distance < cullingDistance - 2f)
                {
                    welcomeActivated = true;
                    SetWelcomeState();

                    return;
                }
            }
        }

        /// <summary>
        /// Shows or hides the arena and the boss together and keeps Instance in step. Showing
        /// claims Instance, while hiding releases it only if this handler held it, so hiding one
        /// arena cannot clear another's claim.
        /// </summary>
        private void CullingToggle(bool value)
        {
            if(value == true)
            {
                Instance = this;
            }
            else if(Instance == this)
            {
                Instance = null;
            }

            arenaHolder.SetActive(value);
            boss.gameObject.SetActive(value);
        }

        /// <summary>
        /// Only reveals the arena; leaving Welcome happens through the teleport callback, not
        /// through WelcomeState.
        /// </summary>
        private void SetWelcomeState()
        {
            CullingToggle(true);

            state = State.Welcome;
        }
        private void WelcomeState()
        {
            float distance = Vector3.Distance(player.GetPlayerPosition(), playerRetry.transform.position);
        }

        /// <summary>
        /// Starts the teleport intro. It gives the player an orb if needed, disables the walk-slow
        /// trigger, resets to the first stage and applies the intro field of view, pitch and
        /// distance. It then starts the battle on boss and player and pins the camera at the
        /// player's current position until the cut at stateTimer 1.25.
        /// </summary>
        public void SetIntroSequenceState()
        {
            CullingToggle(true);

            // If the player carries no orb, one is taken from the cheat orb list, provided that
            // entry exists.
            if(!Globals.player.GetCarriedOrb())
            {
                Orb orb = Cheat.instance.orbs[3];

                if(orb)
                {
                    Cheat.instance.CheatOrbToPlayer(orb);
                }
            }

            if (walkSlowTrigger_ref.gameObject)
            {
                walkSlowTrigger_ref.gameObject.SetActive(false);
            }

            currentStage = stageHandler.stages[0];
            // Stores the camera placement before the intro field of view, pitch and distance
            // change it.
            cameraHandler.CacheCameraPlacement();

            cameraHandler.SetFieldOfView(cameraHandler.introFieldOfView);
            cameraHandler.SetPitch(cameraHandler.introPitch);

            cameraHandler.InitiateBattle(cameraHandler.introBlendDuration);

            boss.InitiateBattle();
            player.InitiateBattle();

            currentParticleRingSpeed = 0f;

            latestDamageDealer = null;

            boss.EnterStage(currentStage);
            cameraHandler.EnterStage(currentStage);

            cameraHandler.SetDistance(cameraHandler.introDistance);
            cameraHandler.SetDistanceTarget(cameraHandler.introDistance);

            playerChargePos = Globals.player.transform.position;

            // Starting at -2.5 delays the first timed step: the scale change at 0 s happens 2.5 s
            // after entry.
            stateTimer = -2.5f;

            // The camera holds the pre-teleport player position; at 1.25 s the offset to the new
            // position is applied, so the camera jumps with the player.
            cameraHandler.overridePosition = player.GetPlayerPosition();
            cameraHandler.overrideActive = true;

            state = State.IntroSequence;
        }
        /// <summary>
        /// Plays timed steps, each firing in the frame where stateTimer crosses its threshold
        /// (lastTimer &lt;= t &lt; stateTimer), so each step runs once. For example, with lastTimer
        /// 0.1 and a 0.1 s frame, stateTimer becomes 0.2 and only the 0.15 step fires; a long frame
        /// can fire several steps together.
        /// </summary>
        private void IntroSequenceState()
        {
            float lastTimer = stateTimer;

            stateTimer += Time.deltaTime;

            if(stateTimer > 0f && lastTimer <= 0f)
            {
                // teleportScaleTarget goes to 1 here and back to 0 at 1.5 s, bracketing the
                // position jump at 0.15 s.
                player.teleportScaleTarget = 1f;
            }

            if (stateTimer > 0.15f && lastTimer <= 0.15f)
            {
                // Drops the player in 5 units above the start point.
                Vector3 playerPos = playerStart.position + Vector3.up * 5f;
                player.SetPlayerPosition(playerPos);
            }

            if (stateTimer > 1.25f && lastTimer <= 1.25f)
            {
                // Moves the camera by the same offset the player just travelled, then releases the
                // override so the stage framing resumes at distance 35.
                Vector3 cameraTeleportDelta = player.GetPlayerPosition() - cameraHandler.overridePosition;

                cameraHandler.TeleportCamera(cameraTeleportDelta);
                cameraHandler.overrideActive = false;

                cameraHandler.EnterStage(currentStage);

                cameraHandler.SetFovHeightOffset(cameraHandler.fovHeightOffset);
                cameraHandler.SetPitchFraction(cameraHandler.cameraPitchFraction);
                cameraHandler.SetPitchHeightFraction(1f);

                cameraHandler.SetDistance(35f);
                cameraHandler.SetDistanceTarget(35f);

                cameraHandler.SetFarClipPlane();

                // The orbs attach and the boss is placed at its down position in the same frame as
                // the camera cut.
                boss.AttachOrbs();

                boss.bossTransform.position = boss.bossDownPos.position;
            }

            if (stateTimer > 1.5f && lastTimer <= 1.5f)
            {
                player.teleportScaleTarget = 0f;
            }

            // After 1.75 s, the flying entry starts with a one-second delay.
            if(stateTimer > 1.75f)
            {
                SetEnterArenaTransitionState(1f);
            }
        }

        /// <summary>
        /// Longer variant of the intro that uses the same threshold-crossing steps. The player
        /// drifts toward playerCharge with a small jitter until 2.9 s and then teleports to the
        /// start. The camera cuts at 4 s, and the entry begins after 4.5 s with a three-second
        /// delay.
        /// </summary>
        private void IntroSequenceStateFullSequence()
        {
            float lastTimer = stateTimer;

            stateTimer += Time.deltaTime;

            if (stateTimer < 2.9f)
            {
                // Frame-rate dependent easing: each frame covers 0.5 * deltaTime of the remaining
                // gap, about 0.83% at 60 fps.
                playerChargePos = Vector3.Lerp(playerChargePos, playerCharge.position, 0.5f * Time.deltaTime);

                // A random offset of 0.05 units each frame makes the player shake while charging.
                Vector3 playerPos = playerChargePos + UnityEngine.Random.onUnitSphere * 0.05f;
                player.SetPlayerPosition(playerPos);
            }

            if (stateTimer > 2.75f && lastTimer <= 2.75f)
            {
                player.teleportScaleTarget = 1f;
            }

            if(stateTimer > 2.9f && lastTimer <= 2.9f)
            {
                Vector3 playerPos = playerStart.position + Vector3.up * 5f;
                player.SetPlayerPosition(playerPos);
            }

            if(stateTimer > 4f && lastTimer <= 4f)
            {
                Vector3 cameraTeleportDelta = player.GetPlayerPosition() - cameraHandler.overridePosition;

                cameraHandler.TeleportCamera(cameraTeleportDelta);
                cameraHandler.overrideActive = false;

                cameraHandler.EnterStage(currentStage);

                cameraHandler.SetFovHeightOffset(cameraHandler.fovHeightOffset);
                cameraHandler.SetPitchFraction(cameraHandler.cameraPitchFraction);
                cameraHandler.SetPitchHeightFraction(1f);

                cameraHandler.SetDistance(35f);
                cameraHandler.SetDistanceTarget(35f);

                cameraHandler.SetFarClipPlane();
            }

            if (stateTimer > 4.25f && lastTimer <= 4.25f)
            {
                player.teleportScaleTarget = 0f;
            }

            if(stateTimer > 4.5f)
            {
                SetEnterArenaTransitionState(3f);
            }
        }

        /// <summary>
        /// Puts the player into MoveState with flying on and restarts stateTimer, which
        /// EnterArenaTransitionState compares against transitionDelay.
        /// </summary>
        private void SetEnterArenaTransitionState(float transitionDelay)
        {
            enterTransitionDelay = transitionDelay;

            player.ChangeState<MoveState>();
            player.ActivateFlying();
            cameraHandler.SetFarClipPlane();

            stateTimer = 0f;

            state = State.EnterArenaTransition;
        }
        /// <summary>
        /// Turns on inner damage once the player has left its arrive state and hides the hole after
        /// one second. While the camera is locked forward, it releases the lock once the player's
        /// lock-on point is more than 7 units from the camera in the flattened offset. Only when
        /// the lock is off can stateTimer &gt; enterTransitionDelay start the first stage
        /// transition.
        /// </summary>
        private void EnterArenaTransitionState()
        {
            stateTimer += Time.deltaTime;

            if (innerDamage.gameObject.activeSelf == false && player.GetState() != player.arriveState)
            {
                innerDamage.gameObject.SetActive(true);
            }

            if (hole.activeSelf)
            {
                if(stateTimer > 1f)
                {
                    hole.SetActive(false);
                }
            }

            if (cameraHandler.GetLockOnForward())
            {
                Vector3 lockOnVec = (player.GetLockOnPosition() - cameraHandler.GetCameraPos()).Flattened();

                if (lockOnVec.magnitude > 7f)
                {
                    cameraHandler.SetLockOnForward(false);
                }
            }
            else
            {
                if (stateTimer > enterTransitionDelay)
                {
                    hole.SetActive(false);

                    SetStageTransitionState();
                }
            }
        }

        /// <summary>
        /// Restarts the fight after a defeat. It gives an orb if needed, resets to the first stage
        /// with cleared obstacles, restarts the battle on camera, boss and player, locks the camera
        /// forward and opens the hole beneath playerStart.
        /// </summary>
        private void SetEnterArenaRetryState()
        {
            if(!Globals.player.GetCarriedOrb())
            {
                Orb orb = Cheat.instance.orbs[3];

                if(orb)
                {
                    Cheat.instance.CheatOrbToPlayer(orb);
                }
            }

            currentStage = stageHandler.GetFirstStage();
            stageHandler.ClearStageObstacles();

            cameraHandler.CacheCameraPlacement();
            cameraHandler.InitiateBattle(2f);

            boss.InitiateBattle();
            player.InitiateBattle();

            currentParticleRingSpeed = 0f;

            latestDamageDealer = null;

            boss.EnterStage(currentStage);
            cameraHandler.EnterStage(currentStage);

            cameraHandler.SetLockOnForward(true);

            // Keeps the hole's own height and moves only its x and z under playerStart.
            Vector3 holePos = playerStart.transform.position;
            holePos.y = hole.transform.position.y;
            hole.transform.position = holePos;
            hole.SetActive(true);

            state = State.EnterArenaRetry;
        }

        /// <summary>
        /// Pulls the player toward playerStart at 150 units per second. Once a frame moves the
        /// player less than 0.01 vertically, the player counts as arrived, gets the retry impulse
        /// and starts the normal entry with a one-second delay. From 30 units straight below at 60
        /// fps, each frame closes 2.5 units, so the pull takes about 12 frames.
        /// </summary>
        private void EnterArenaRetryState()
        {
            Vector3 playerPos = player.GetPlayerPosition();
            Vector3 respawnPos = playerStart.transform.position;
            Vector3 intermediatePos = Vector3.MoveTowards(playerPos, respawnPos, 150f * Time.deltaTime);

            player.SetPlayerPosition(intermediatePos);

            Vector3 playerVel = Globals.player.GetVelocity();

            if (Mathf.Abs(intermediatePos.y - playerPos.y) < 0.01f) 
            {
                Vector3 impulse = Vector3.up * retryVerticalImpulse;
                impulse += Vector3.forward * retryHorizontalImpulse;

                player.AddVelocity(impulse, 0f);

                cameraHandler.SetLockOnForward(false);

                SetEnterArenaTransitionState(1f);
            }
        }

        /// <summary>
        /// Re-enters the current stage on boss and camera and puts the boss in IdleState; the idle
        /// bounds, -1 by default, are passed to PrepareState unchanged.
        /// </summary>
        private void SetFightingState(float idleDurationMinSet = -1f, float idleDurationMaxSet = -1f)
        {
            boss.EnterStage(currentStage);
            boss.idleState.PrepareState(idleDurationMinSet, idleDurationMaxSet);
            boss.ChangeState<IdleState>();

            cameraHandler.EnterStage(currentStage);

            stateTimer = 0f;

            state = State.Fighting;
        }
        /// <summary>
        /// Advances when the boss is hurt and not in its vulnerable state. The stage is marked
        /// complete and the next stage is fetched; a stage flagged isBossDefeated ends the fight
        /// instead of starting another transition.
        /// </summary>
        private void FightingState()
        {
            stateTimer += Time.deltaTime;

            if(boss.IsHurt() && boss.GetState() != boss.vulnerableState)
            {
                currentStage.isComplete = true;

                // Relies on GetNextStage returning a non-null stage, because its result is used at
                // once.
                currentStage = stageHandler.GetNextStage(currentStage);

                if(currentStage.isBossDefeated)
                {
                    SetBossDefeatedState();
                }
                else
                {
                    SetStageTransitionState();
                }
            }
        }

        /// <summary>
        /// Puts the boss in AggressiveState, telling it whether the new stage has any attacks, and
        /// starts lowering every danger and shrinking every jump trigger; StageTransitionState
        /// rebuilds the obstacles once they are down.
        /// </summary>
        private void SetStageTransitionState()
        {
            bool valueToSet = currentStage.attacks.Length != 0;
            boss.aggressiveState.PrepareState(valueToSet);
            boss.ChangeState<AggressiveState>();

            stateTimer = 0f;

            int dangerCount = dangers.Count;
            for(int i = 0; i < dangerCount; i++)
            {
                dangers[i].SetLoweringState();
            }

            int jumpTriggerCount = jumpTriggers.Count;
            for(int i = 0; i < jumpTriggerCount; i++)
            {
                jumpTriggers[i].SetShrinkState();
            }

            updateObstacles = true;
            state = State.StageTransition;
        }

        /// <summary>
        /// Works in two phases. While updateObstacles is set, it waits until every danger is
        /// Inactive and the boss has left its Anticipate sub-state, then builds the new stage's
        /// obstacles around the player's angle. After that, it starts Fighting as soon as the boss
        /// leaves AggressiveState or that state reaches Complete.
        /// </summary>
        private void StageTransitionState()
        {
            stateTimer += Time.deltaTime;

            if(updateObstacles)
            {
                bool canUpdateTerrain = true;

                int dangerCount = dangers.Count;
                for(int i = 0; i < dangerCount; i++)
                {
                    if (dangers[i].GetState() != SunBossDanger.State.Inactive)
                    {
                        canUpdateTerrain = false;
                        break;
                    }
                }

                if (boss.aggressiveState.GetSubState() == AggressiveState.SubState.Anticipate)
                {
                    canUpdateTerrain = false;
                }

                if(canUpdateTerrain)
                {
                    Vector3 arenaPos = arenaHolder.transform.position;
                    Vector3 playerPosDelta = player.GetPlayerPosition() - arenaPos;
                    playerPosDelta.y = 0f;

                    // Player angle around the arena centre in the horizontal plane, measured from
                    // world -Z and signed about up: a player straight along -Z gives 0, and one on
                    // the +X side gives -90.
                    float angle = Vector3.SignedAngle(-Vector3.forward, playerPosDelta, Vector3.up);

                    stageHandler.UpdateStageObstacles(currentStage, angle);

                    // The boss orbit speed factor is restored to 1 once the new obstacles are in
                    // place.
                    boss.orbitSpeedFactor = 1f;

                    updateObstacles = false;
                }
            }
            else if(boss.GetState() != boss.aggressiveState || boss.aggressiveState.GetSubState() == AggressiveState.SubState.Complete)
            {
                SetFightingState(-1f, -1f);
            }
        }

        private void SetPlayerDefeatedState()
        {
            state = State.PlayerDefeated;
        }
        /// <summary>
        /// Waits until the player reports defeated and its horizontal speed is 0.05 or below before
        /// starting the fall.
        /// </summary>
        private void PlayerDeafeated()
        {
            if (player.IsDefeated() == false)
            {
                return;
            }

            Vector3 velHorizontal = player.GetVelocityHorizontal();

            if(velHorizontal.magnitude > 0.05f)
            {
                return;
            }

            SetDefeatedFallState();
        }

        /// <summary>
        /// Tells every power sphere that the player is falling, opens the hole under the player at
        /// the hole's own height, and puts the player into DefeatedFallState.
        /// </summary>
        private void SetDefeatedFallState()
        {
            for(int i = 0, c = SunBossPlayerPickup.powerSpheres.Count; i < c; i++)
            {
                SunBossPlayerPickup.powerSpheres[i].PlayerStartFalling();
            }

            Vector3 holePos = player.GetPlayerPosition();
            holePos.y = hole.transform.position.y;
            hole.transform.position = holePos;

            hole.SetActive(true);

            player.ChangeState<DefeatedFallState>();

            stateTimer = 0f;

            state = State.DefeatedFall;
        }
        /// <summary>
        /// When the player reaches its inactive state, the obstacles, camera and boss are reset and
        /// playerRetry is re-enabled. The handler then returns to Inactive, where the retry trigger
        /// can restart the fight.
        /// </summary>
        private void DefeatedFallState()
        {
            stateTimer += Time.deltaTime;

            if(player.GetState() == player.inactiveState)
            {
                stageHandler.ClearStageObstacles();

                cameraHandler.Respawn();
                boss.Respawn();

                playerRetry.SetActive(true);

                SetInactiveState();
            }
        }

        /// <summary>
        /// Activates the bridge with its triggers off, lowers and shrinks all obstacles, saves the
        /// completion state and puts the boss into DefeatedState.
        /// </summary>
        private void SetBossDefeatedState()
        {
            bossBridge.Activate();
            bossBridge.SetBridgeTriggersDisabled(true);

            int dangerCount = dangers.Count;
            for (int i = 0; i < dangerCount; i++)
            {
                dangers[i].SetLoweringState();
            }

            int jumpTriggerCount = jumpTriggers.Count;
            for (int i = 0; i < jumpTriggerCount; i++)
            {
                jumpTriggers[i].SetShrinkState();
            }

            boss.EnterStage(currentStage);
            cameraHandler.EnterStage(currentStage);

            // The completion save is triggered at the moment of defeat, before the float down
            // runs.
            SaveSystem.Instance.TriggerSavePoint(saveCompleteState, false);

            boss.ChangeState<DefeatedState>();

            stateTimer = 0f;

            updateObstacles = true;

            state = State.BossDeafeated;
        }
        /// <summary>
        /// Builds the final stage's obstacles at angle 0 once every danger is Inactive. It starts
        /// the float down once the boss's defeat sequence is Complete and the player is within 9
        /// units of its current surface position.
        /// </summary>
        private void BossDefeatedState()
        {
            if (updateObstacles)
            {
                bool canUpdateTerrain = true;

                int dangerCount = dangers.Count;
                for (int i = 0; i < dangerCount; i++)
                {
                    if (dangers[i].GetState() != SunBossDanger.State.Inactive)
                    {
                        canUpdateTerrain = false;
                        break;
                    }
                }

                if (canUpdateTerrain)
                {
                    stageHandler.UpdateStageObstacles(currentStage, 0f);

                    updateObstacles = false;
                }
            }

            stateTimer += Time.deltaTime;

            if (boss.GetState() == boss.defeatedState)
            {
                if (boss.defeatedState.GetSubState() == DefeatedState.SubState.Complete)
                {
                    if (Vector3.Distance(player.GetPlayerPosition(), player.currentSurfacePos) < 9f)
                    {
                        SetFloatDownState();
                    }
                }
            }
        }

        /// <summary>
        /// Starts the orb carrier's float down, hides the retry object and moves the player into
        /// FloatDownState; FloatDownState then waits for the player to go inactive.
        /// </summary>
        private void SetFloatDownState()
        {
            orbCarrierHandler.SetFloatDownState();

            playerRetry.SetActive(false);

            player.ChangeState<FloatDownState>();

            stateTimer = 0f;

            state = State.FloatDown;
        }
        private void FloatDownState()
        {
            stateTimer += Time.deltaTime;

            if (player.GetState() == player.inactiveState)
            {
                SetCompleteState();
            }
        }

        /// <summary>
        /// Resets boss and camera, sends the orb carrier along its ground path and hides the arena;
        /// Update leaves the particle ring alone in Complete.
        /// </summary>
        private void SetCompleteState()
        {
            boss.Respawn();
            cameraHandler.Respawn();

            orbCarrierHandler.SetGroundPathState();

            CullingToggle(false);

            state = State.Complete;
        }

        /// <summary>
        /// Reaches Complete without playing the fight. It places the boss down, attaches each orb
        /// from orb_refs to its container under the enclosing Universe, activates the bridge,
        /// attaches an orb to the carrier and hides the arena.
        /// </summary>
        public void SetCompleteStateDirectly()
        {
            boss.bossTransform.position = boss.bossDownPos.position;

            Universe universe = Universe.GetUniverseInParent(this);

            // Uses orbContainers.Length as the bound, so orb_refs needs at least as many entries.
            for (int i = 0, c = boss.orbContainers.Length; i < c; i++)
            {
                Orb orb = boss.orb_refs[i].gameObject.GetComponentNoAlloc<Orb>();
                boss.orbContainers[i].AttachOrb(orb);
                orb.SetTransformToFollow(boss.orbContainers[i].orbAttachPos);
                orb.SetParentUniverse(universe);
            }

            bossBridge.Activate();
            bossBridge.SetBridgeTriggersDisabled(true);

            orbCarrierHandler.AttachOrbToCarrier();
            orbCarrierHandler.SetGroundPathState();

            CullingToggle(false);

            state = State.Complete;
        }

        private void CompleteState()
        {
        }

        /// <summary>
        /// Spins the particle ring while a stage is active, then runs the handler for the current
        /// state; Unknown, Tutorial and TutorialTransition have no case here and do nothing.
        /// </summary>
        private void Update()
        {
            if(state != State.Inactive && state != State.Complete && currentStage != null)
            {
                // Exponential easing at a rate of 1 per second: at 60 fps, each frame closes about
                // 1.7% of the gap to the stage speed.
                currentParticleRingSpeed = Mathf.Lerp(currentParticleRingSpeed, currentStage.particleRingSpeed, 1f * Time.deltaTime);

                // Degrees the ring turns this frame, scaled by the boss orbit factor read through
                // Instance.
                float speed = currentParticleRingSpeed * Instance.boss.orbitSpeedFactor * Time.deltaTime;

                particleRing.Rotate(0f, speed, 0f);
            }

            switch(state)
            {
                case State.Inactive:
                    InactiveState();
                    break;
                case State.Welcome:
                    WelcomeState();
                    break;
                case State.IntroSequence:
                    IntroSequenceState();
                    break;
                case State.EnterArenaTransition:
                    EnterArenaTransitionState();
                    break;
                case State.EnterArenaRetry:
                    EnterArenaRetryState();
                    break;
                case State.Fighting:
                    FightingState();
                    break;
                case State.StageTransition:
                    StageTransitionState();
                    break;
                case State.PlayerDefeated:
                    PlayerDeafeated();
                    break;
                case State.BossDeafeated:
                    BossDefeatedState();
                    break;
                case State.FloatDown:
                    FloatDownState();
                    break;
                case State.DefeatedFall:
                    DefeatedFallState();
                    break;
                case State.Complete:
                    CompleteState();
                    break;
            }
        }

        /// <summary>
        /// Debug start that skips the intro. It shows the arena, gives an orb if needed, attaches
        /// the boss orbs and places the player at playerStart facing world forward. It then picks
        /// stages[0] or stages[debugStage], sets up the camera and skips its transition, enables
        /// inner damage and begins the flying entry.
        /// </summary>
        private void AutoStart()
        {
            CullingToggle(true);

            if(!Globals.player.GetCarriedOrb())
            {
                Orb orb = Cheat.instance.orbs[3];

                if(orb)
                {
                    Cheat.instance.CheatOrbToPlayer(orb);
                }
            }

            boss.AttachOrbs();

            boss.InitiateBattle();
            player.InitiateBattle();

            currentParticleRingSpeed = 0f;

            player.SetPlayerPosition(playerStart.position);
            Globals.player.playerAnimation.transform.forward = playerStart.forward;

            Quaternion lookRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
            player.SetLookRotation(lookRotation);

            if (debugStage <= 0)
            {
                currentStage = stageHandler.stages[0];
            }
            else
            {
                currentStage = stageHandler.stages[debugStage];
            }

            boss.EnterStage(currentStage);

            cameraHandler.SetFovHeightOffset(cameraHandler.fovHeightOffset);
            cameraHandler.SetPitchFraction(cameraHandler.cameraPitchFraction);
            cameraHandler.SetPitchHeightFraction(1f);
            cameraHandler.SetPitch(cameraHandler.cameraPitch);

            cameraHandler.CacheCameraPlacement();
            cameraHandler.InitiateBattle(2f);
            cameraHandler.EnterStage(currentStage);
            cameraHandler.SkipCameraTransition(1f);
            cameraHandler.SetFarClipPlane();

            latestDamageDealer = null;

            innerDamage.gameObject.SetActive(true);

            boss.bossTransform.position = boss.bossDownPos.position;

            SetEnterArenaTransitionState(1f);

            // With orbitExperiment set, the player's MoveState from the entry is immediately
            // replaced by OrbitState.
            if(orbitExperiment)
            {
                player.ChangeState<OrbitState>();
            }

            // Both debug flags are cleared so the next Inactive tick does not start again.
            autoStart = false;
            autoWelcome = false;
        }

        /// <summary>
        /// Returns false when the player is already dead or the hit is only a push: a Push type, or
        /// a collision-required hit during cooldown. Otherwise it returns true. If damage is
        /// allowed, or ignoreCoolDown forces it, it applies the damage, records the dealer and,
        /// unless the stage marks the boss defeated, asks DefeatPlayer to end the attempt.
        /// </summary>
        public bool DamagePlayer(GameObject damageDealer, Vector3 force, float angularForce = 0f, float stunDuration = 0.75f, float fireDuration = 6f, bool collisionRequired = false, bool ignoreCoolDown = false, float horizontalFriction = 4f, SunBossDanger.Type type = SunBossDanger.Type.Stun)
        {
            if (IsPlayerDead())
            {
                return false;
            }

            bool damageAllowed = player.DamageAllowed();

            if (ignoreCoolDown)
            {
                damageAllowed = true;
            }

            // For example, a Stun hit with collisionRequired during cooldown becomes a push and
            // reports false; without collisionRequired, the same hit returns true but applies
            // nothing.
            if (type == SunBossDanger.Type.Push || (collisionRequired && !damageAllowed))
            {
                player.PushPlayer(force, angularForce, stunDuration, fireDuration, horizontalFriction);
                return false;
            }

            bool instaDeath = type == SunBossDanger.Type.Kill;

            instaDeath = true;

            if (damageAllowed)
            {
                if(damageAllowed)
                {
                    if(instaDeath || player.IsWounded())
                    {
                        if(currentStage.isBossDefeated == false)
                        {
                            DefeatPlayer();
                        }
                    }
                }
                // The damage is applied after the defeat request; the state change only has an
                // effect on the next Update.
                player.DamagePlayer(instaDeath, force, angularForce, stunDuration, fireDuration, horizontalFriction);
                latestDamageDealer = damageDealer;
            }

            return true;
        }

        /// <summary>
        /// Ignored when invinciblePlayer is set, when the player is already defeated, or while
        /// Inactive.
        /// </summary>
        private void DefeatPlayer()
        {
            if (invinciblePlayer || state == State.PlayerDefeated || state == State.Inactive)
            {
                return;
            }

            SetPlayerDefeatedState();
        }

        /// <summary>
        /// The player counts as dead if the encounter is in a defeat state, the player is in a
        /// defeated or falling state, or the player is in its damage state with no hit points left.
        /// </summary>
        public bool IsPlayerDead()
        {
            if (state == State.PlayerDefeated || state == State.DefeatedFall)
            {
                return true;
            }

            if (player.GetState() == player.defeatedState || player.GetState() == player.defeatedFallState)
            {
                return true;
            }

            if (player.GetState() == player.damageState && player.GetHitPoints() <= 0)
            {
                return true;
            }

            return false;
        }

        public bool IsInactive()
        {
            return state == State.Inactive;
        }

        public GameObject GetLatestDamageDealer()
        {
            return latestDamageDealer;
        }

        public SunBossOrbCarrierHandler GetOrbCarrierHandler()
        {
            return orbCarrierHandler;
        }

        /// <summary>
        /// Only the player's own collider, and only while Inactive, starts the retry entry.
        /// </summary>
        private void OnRetryTriggerEnter(Collider coll)
        {
            if(coll == Globals.player.collider && state == State.Inactive)
            {
                SetEnterArenaRetryState();
            }
        }

        private void OnDrawGizmos()
        {
            if (showGizmos == false)
            {
                return;
            }

            if (playerStart)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(playerStart.position, 1f);
            }

            if (playerRespawn)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(playerRespawn.position, 1f);
            }

            Color color = Color.cyan;
            color.a = 0.4f;

            Gizmos.color = color;
            // The translucent cyan sphere shows the cullingDistance radius around playerRetry.
            Gizmos.DrawSphere(playerRetry.transform.position, cullingDistance);
        }

        /// <summary>
        /// Only the handler holding Instance draws, or any handler while none holds it; the player,
        /// boss and camera lines are drawn even without showGizmos.
        /// </summary>
        private void OnGUI()
        {
            if(Instance != null && Instance != this)
            {
                return;
            }

            Vector2 guiPos = new Vector2(10, 10);

            if (showGizmos)
            {
                guiPos = DrawLabel("---- Sun Boss Arena Handler ----", guiPos);
                guiPos = DrawLabel("State " + state.ToString(), guiPos);
                guiPos = DrawLabel("Bullet Activaor Unlocked " + (SunBossBulletActivator.GetUnlockedBulletActivator() != null).ToString(), guiPos);

                if(state == State.Tutorial)
                {
                    guiPos = DrawLabel("Bullet Switch Timer " + bulletSwitchTimer.ToString(), guiPos);
                }
            }

            guiPos = player.DrawGUI(guiPos);
            guiPos = boss.DrawGUI(guiPos);
            guiPos = cameraHandler.DrawGUI(guiPos);
        }

        /// <summary>
        /// Draws a 1000 by 20 label and returns the position 20 pixels lower, so calls chain down
        /// the screen.
        /// </summary>
        public static Vector2 DrawLabel(string text, Vector2 guiPos)
        {
            GUI.Label(new Rect(guiPos.x, guiPos.y, 1000, 20), text);
            guiPos.y += 20;
            return guiPos;
        }
    }
}
