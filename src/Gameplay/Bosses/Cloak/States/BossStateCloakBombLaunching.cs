/*
 * Runs the Cloak boss's bomb-launching phase as its own sub-state machine. OnStateEnter arms the
 * bombs for the current boss phase, hooks trigger, animation and thruster events, and picks the
 * first sub-state. OnStateUpdate advances _stateTime and moves between sub-states, while
 * ChangeState does each sub-state's entry work before resetting _stateTime. In phases 0 and 1 the
 * boss surfaces at a point away from the player, releases pods through the onLaunchPod animation
 * event into LaunchPods, then either lies down to reload or dives and surfaces again; in the final
 * phase (bossPhase 2) it moves to the arena anchor and fires the center bombs instead. A stomp, a
 * thruster crash or a thruster that is not hovering sends it to ToParticleChaseState, which hands
 * over to the surface chase, and touching the player during a release hands over to the grab
 * state.
 */
using System;
using System.Linq;
using BitCode;
using CameraShake;
using Gameplay.Bosses;
using Gameplay.Bosses.BossStateMachine;
using UnityEngine;
using UnityEngine.Serialization;

namespace Gameplay.Bosses.Cloak.States
{
    /// <summary>
    /// Must sit on the same GameObject as BossCloak, which OnStateEnter fetches with GetComponent;
    /// TakeDamage and IsReloadingAndHasLanded are the members meant for outside callers.
    /// </summary>
    public class BossStateCloakBombLaunching : BossStateBase
    {
        /// <summary>
        /// Serializable so that arrays of it, such as bulletPatternsPhase1 and
        /// bulletPatternsPhase2, can be edited in the Unity inspector.
        /// </summary>
        [Serializable]
        public struct BulletPattern
        {
            public int spread;
            public float delay;
            public bool[] bulletStates;
        }
        
        /// <summary>
        /// Sub-states internal to this boss state; ChangeState is the only place that assigns
        /// _currentState.
        /// </summary>
        private enum States
        {
            Submerged,
            Descending,
            Reloading,
            GotoAscendPosition,
            FindAscendPosition,
            JumpOutOfWater,
            MoveToCenter,
            FireFinalBombs,
            ReleaseBombs,
            GotoReload,
            ToParticleChaseState,
        }

        /// <summary>
        /// Running pattern index passed to each standard bomb in LaunchPods; set to 0 on entry and
        /// incremented after every standard launch.
        /// </summary>
        private int _bossBulletPattern = -1;

        private States _currentState;
        private Vector3 _stateStartPosition;

        private BossCloak _bossCloak;
        /// <summary>
        /// Seconds spent in the current sub-state; ChangeState zeroes it and OnStateUpdate adds
        /// Time.deltaTime each frame.
        /// </summary>
        private float _stateTime;
        private Vector3 _currentPosition;
        private Vector3 _currentGotoPosition;
        private float _safeTime;

        /// <summary>
        /// Time gathered toward reloading the next used bomb in Reloading, compared against
        /// _reloadDurationPerBomb.
        /// </summary>
        private float _reloadTimer;
        
        [Header("Movement/Timing")]
        [FormerlySerializedAs("preDashWaitDuration")] public float findAscendPositionDuration = .5f;
        
        public float ascendDelay = 1f;
        public float reloadDescendDuration = 2f;
        public float moveToCenterDuration = 2.25f;
        public float finalReloadDurationAdd = 3f;

        [Header("Reloading")]
        public float reloadDuration;

        public float jumpOutOfWaterDuration;
        public float centerBombShootInterval;
        /// <summary>
        /// Indexed by bossPhase to give the default ReleaseBombs wait, so it needs an entry for
        /// every phase that reaches ReleaseBombs.
        /// </summary>
        public float[] launchPodsDurationPerPhase;
        private Transform _currentHangSpot;
        private WaterThruster _waterThruster;
        private float _currentShootWaitDuration;
        /// <summary>
        /// Set when Reloading finds no used bomb left; the Descending entry reads it to play the
        /// vulnerable-exit animation, and the flag is cleared when the descent ends.
        /// </summary>
        private bool _didReload;
        private float _toCloakDuration;
        private bool _finalPhase;
        /// <summary>
        /// Counts phase-1 releases since entry or the last reload; round 0 plays the dive launch
        /// variant.
        /// </summary>
        private int _currentBombReleaseRound;

        /// <summary>
        /// bombsPerPhase is indexed by bossPhase: it sets how many bossBombs are armed on entry,
        /// and the used-bomb count that sends ReleaseBombs to reload instead of Descending.
        /// </summary>
        [Header("Launching")]
        public int[] bombsPerPhase;
        private float _reloadDurationPerBomb;
        /// <summary>
        /// True once Reloading has lasted 0.5 s; while it is set in Reloading, the grab trigger
        /// ignores the player.
        /// </summary>
        private bool _hasLanded;

        public CloakBossBombCenter[] centerBombsNormal;
        public CloakBossBombCenter[] centerBombsAlt;
        /// <summary>
        /// Center bomb set used in the final phase; MoveToCenter picks the normal or alt list by
        /// which side of the boss the player is on.
        /// </summary>
        private CloakBossBombCenter[] _currentCenterBombList;

        public BulletPattern[] bulletPatternsPhase1;
        public BulletPattern[] bulletPatternsPhase2;

        [Header("Misc")]
        public LayerMask damageLayer;
        public BossTrigger grabTrigger;

        public CameraShakeSettingsRumble jumpOutOfWaterShake;
        
        public BossTrigger waterBeamTrigger;
        public GameObject waterBeamEnd;
        
        public WaterThruster waterThruster;

        private bool _didStomp;
        private bool _didCrash;
        private SphereCollider _grabTriggerSphere;
        private bool _canGrabPlayer;

        public CameraShakeSettingsBase shakeDiveDown;
        public CameraShakeSettingsBase shakeDiveUp;

        [Header("Rumble")]
        public RumbleSettings rumbleDiveDown;
        public RumbleSettings rumbleDiveUp;
        
        public override void OnStateEnter()
        {
            // Enlarges and raises the grab sphere for this state, and OnStateExit puts back center
            // zero and radius 0.8; TryGetComponent leaves the field null without a SphereCollider,
            // so the trigger needs one.
            grabTrigger.TryGetComponent(out _grabTriggerSphere);
            _grabTriggerSphere.center = Vector3.up * 3;
            _grabTriggerSphere.radius = 1;

            _bossCloak = GetComponent<BossCloak>();
            _finalPhase = _bossCloak.bossPhase == 2;

            _currentCenterBombList = centerBombsNormal;

            // Arms only the first bombsPerPhase[bossPhase] entries of bossBombs, so that array
            // must be at least that long; the true flag goes to the first bomb only.
            for (int i = 0; i < bombsPerPhase[_bossCloak.bossPhase]; i++)
            {
                _bossCloak.bossBombs[i].Activate(i == 0);
            }

            if (_finalPhase)
            {
                // In the final phase every normal center bomb is armed, again flagging only the
                // first.
                for (int i = 0; i < _currentCenterBombList.Length; i++)
                {
                    _currentCenterBombList[i].Activate(i == 0);
                }

                _bossCloak.cloakBossArenaHandler.HideFinalOrbWalls(false);
            }

            Orb orb = Globals.player.GetCarriedOrb();

            if (orb != null)
            {
                _waterThruster = orb.GetComponentInChildren<WaterThruster>();
            }

            _bossBulletPattern = 0;

            // The final phase skips the Submerged slide and starts its ascend wait at once; the
            // Submerged entry reloads every bomb in bossBombs.
            ChangeState(_finalPhase ? States.FindAscendPosition : States.Submerged);
            
            _bossCloak.cameraLogic.TransitionToAirBattleCam(2f, 0.5f);
            _bossCloak.rippleParticles.Stop();
            _currentBombReleaseRound = 0;
            
            grabTrigger.onBossTriggerEnter += OnBossGrabTriggerEnter;
            
            _bossCloak.cloakBossAnimInterface.onLaunchPod += LaunchPods;
            waterThruster.onCrashImpact += OnCrashImpact;
            waterBeamTrigger.onBossTriggerEnter += OnWaterBeamTriggerEnter;
            waterBeamTrigger.onBossTriggerExit += OnWaterBeamTriggerExit;
            
            _didReload = false;
            _didStomp = false;
            _didCrash = false;
            
            // Starts with the beam counted as off target; the water beam trigger handlers toggle
            // it while waterBeamEnd is inside waterBeamTrigger, and Reloading advances its timer
            // only while it is false.
            waterThruster.SetIsOverTarget(false);
        }

        /// <summary>
        /// OnStateUpdate reacts on its next frame by forcing ToParticleChaseState from any other
        /// sub-state.
        /// </summary>
        private void OnCrashImpact()
        {
            _didCrash = true;
        }
        
        /// <summary>
        /// Only waterBeamEnd counts; any other object entering or leaving the trigger is ignored.
        /// </summary>
        private void OnWaterBeamTriggerEnter(GameObject obj)
        {
            if(obj == waterBeamEnd)
                waterThruster.SetIsOverTarget(true);
        }
        
        private void OnWaterBeamTriggerExit(GameObject obj)
        {
            if(obj == waterBeamEnd)
                waterThruster.SetIsOverTarget(false);
        }
        
        public override void OnStateExit()
        {
            _grabTriggerSphere.center = Vector3.zero;
            _grabTriggerSphere.radius = 0.8f;
            
            // Every entry of bossBombs is deactivated, not only the bombsPerPhase ones armed on
            // entry.
            foreach (var bomb in _bossCloak.bossBombs)
            {
                bomb.DeActivate();
            }

            // The normal list activated on entry and the list chosen last are both deactivated;
            // MoveToCenter may have swapped it from centerBombsNormal to centerBombsAlt.
            foreach (var launcher in centerBombsNormal.Union(_currentCenterBombList))
            {
                launcher.DeActivate();
            }

            grabTrigger.onBossTriggerEnter -= OnBossGrabTriggerEnter;
            
            _bossCloak.cloakBossAnimInterface.onLaunchPod -= LaunchPods;
            waterThruster.onCrashImpact -= OnCrashImpact;
            waterBeamTrigger.onBossTriggerEnter -= OnWaterBeamTriggerEnter;
            waterBeamTrigger.onBossTriggerExit -= OnWaterBeamTriggerExit;
        }

        /// <summary>
        /// The checks run in order: only player objects, never in the final phase, not while the
        /// boss lies landed in Reloading, not while the player is invincible; past them, only
        /// ReleaseBombs or GotoReload lead to the grab, with the thruster destroyed before the
        /// handover.
        /// </summary>
        private void OnBossGrabTriggerEnter(GameObject obj)
        {
            if (obj.GetComponentInParent<Player>() == null)
                return;
            
            if (_finalPhase)
                return;
            
            if (IsReloadingAndHasLanded())
                return;

            if (Globals.instance.isPlayerInvincible)
                return;
            
            if (_currentState == States.ReleaseBombs || _currentState == States.GotoReload)
            {
                _bossCloak.cloakBossArenaHandler.waterThruster.DestroyThruster();
                _bossCloak.ChangeState<BossStateCloakGrabPlayer>();
            }
        }
        
        public override void OnStateUpdate(float globalStateTime)
        {
            // A stomp forces the dive-out unless the boss is already diving or is Reloading; the
            // guard against ToParticleChaseState keeps ChangeState from replaying its rumble and
            // zeroing _stateTime every frame.
            if (_didStomp && _currentState != States.ToParticleChaseState && _currentState != States.Reloading)
            {
                ChangeState(States.ToParticleChaseState);
            }
            
            // A crash forces the dive-out from every sub-state, Reloading included.
            if (_didCrash && _currentState != States.ToParticleChaseState)
            {
                ChangeState(States.ToParticleChaseState);
            }
            
            // Advanced after any forced change, so a new sub-state starts its first frame at one
            // deltaTime rather than zero.
            _stateTime += Time.deltaTime;

            switch (_currentState)
            {
                case States.Submerged:
                    // Vector3.Lerp clamps t to 0..1 and t here is raw seconds, so in the 0.25 s
                    // this sub-state lasts the boss covers only about a quarter of the way to
                    // _currentGotoPosition.
                    transform.position = Vector3.Lerp(_stateStartPosition, _currentGotoPosition, _stateTime);

                    if (_stateTime <= .25f)
                    {
                        break;
                    }

                    ChangeState(States.FindAscendPosition);
                    break;

                case States.Descending:

                    // Nothing moves here; the descent waits reloadDescendDuration seconds (2 s by
                    // default) before ascending again.
                    if (_stateTime / reloadDescendDuration < 1f)
                        break;
                    
                    _didReload = false;
                    ChangeState(States.FindAscendPosition);
                    break;

                case States.Reloading:
                    // The reload clock pauses while the beam is on target and runs at quarter
                    // speed with the player within 6 units; with reloadDuration 6 and 3 bombs each
                    // bomb takes 2 s, or 8 s with the player close.
                    if (!waterThruster.IsOverTarget)
                    {
                        Single reloadStep = _bossCloak.GetPlayerDistance() < 6f ? Time.deltaTime * 0.25f : Time.deltaTime;
                        _reloadTimer += reloadStep;
                    }
                    
                    // Any thruster attack restarts the current bomb's wait from zero.
                    if (waterThruster.IsAttacking())
                        _reloadTimer = 0;

                    if (_reloadTimer > _reloadDurationPerBomb)
                    {
                        // Standard bombs reload from the end of bossBombs backwards and center
                        // bombs from the front of the current list; when no used active bomb
                        // remains, the boss marks the reload done and descends.
                        var shooter = _finalPhase ? GetUsedCenterBombShooter() : GetUsedBombShooter();

                        if (shooter != null)
                        {
                            shooter.Reload();
                            _reloadTimer = 0f;
                        }
                        else
                        {
                            _didReload = true;
                            ChangeState(States.Descending);
                            break;
                        }
                    }

                    // _hasLanded turns true after 0.5 s here and is cleared again on MoveToCenter
                    // or ReleaseBombs entry.
                    if(_stateTime < 0.5f)
                        break;
                    
                    _hasLanded = true;
                    break;

                case States.GotoAscendPosition:
                    {
                        // InverseLerp clamps, so percent runs 0 to 1 over ascendDelay seconds; the
                        // target is recomputed each frame from the player's position and thruster
                        // velocity, so the underwater path follows the player, and
                        // _currentGotoPosition from the entry is not read here.
                        var percent = Mathf.InverseLerp(0, ascendDelay, _stateTime);
                        transform.position = Mathfx.Hermite(_stateStartPosition,
                            _bossCloak.GetSubmergedPosition(GetFurthestPositionFromPlayer()), percent);

                        if (percent < 1)
                            break;
                        
                        // Surfacing continues only while the thruster hovers; in any other
                        // thruster state the boss dives off into the chase.
                        if(waterThruster.ThrusterState == WaterThruster.ThrusterStates.Hover)
                            ChangeState(States.JumpOutOfWater);
                        else
                            ChangeState(States.ToParticleChaseState);
                    }
                    break;

                case States.JumpOutOfWater:
                    if (_stateTime <= jumpOutOfWaterDuration)
                    {
                        break;
                    }

                    ChangeState(_finalPhase ? States.MoveToCenter : States.ReleaseBombs);
                    break;

                case States.FindAscendPosition:
                    // Waits findAscendPositionDuration (0.5 s by default) before the underwater
                    // move starts.
                    if (_stateTime <= findAscendPositionDuration)
                    {
                        break;
                    }

                    ChangeState(States.GotoAscendPosition);
                    break;
                
                case States.ToParticleChaseState:
                    // Waits the distance-based _toCloakDuration plus a fixed 2 s, e.g. 2.8 s after
                    // a 10-unit dive, before handing control to BossStateCloakSurfaceChase.
                    if (_stateTime < _toCloakDuration + 2f)
                    {
                        break;
                    }

                    _bossCloak.ChangeState<BossStateCloakSurfaceChase>();
                    break;

                case States.MoveToCenter:
                    // Eases from the entry position toward the arena anchor over
                    // moveToCenterDuration; the ratio is not clamped here, and the switch happens
                    // on the first frame it passes 1.
                    transform.position = Mathfx.Hermite(_stateStartPosition, _currentGotoPosition, _stateTime / moveToCenterDuration);

                    if ((_stateTime / moveToCenterDuration) <= 1)
                    {
                        break;
                    }

                    ChangeState(States.FireFinalBombs);
                    break;

                case States.ReleaseBombs:

                    // Also holds while waterThruster.IsCrashing, so a release never ends during a
                    // crash.
                    if (_stateTime <= _currentShootWaitDuration || waterThruster.IsCrashing)
                    {
                        break;
                    }

                    // If the used active bombs number exactly bombsPerPhase[bossPhase], the boss
                    // goes to reload, otherwise it descends and surfaces again; in the final phase
                    // the count comes from the center bomb list but is still compared with
                    // bombsPerPhase[2].
                    ChangeState(GetUsedBombShootersAmount() == bombsPerPhase[_bossCloak.bossPhase] ? States.GotoReload : States.Descending);
                    break;

                case States.FireFinalBombs:
                    // A fixed 1 s pause at the center before ReleaseBombs.
                    if (_stateTime <= 1f)
                    {
                        break;
                    }

                    ChangeState(States.ReleaseBombs);
                    break;

                // Nothing to do: entering GotoReload forwards straight into Reloading.
                case States.GotoReload:
                    break;

                // Every States value has its own case, so this only runs for a value outside the
                // enum.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Picks a surfacing point across the arena from the player: the flattened direction from
        /// the anchor to the player, plus the thruster velocity, is turned 25 degrees about the
        /// vertical, and the point 12 units the opposite way from the anchor is clamped into the
        /// arena and placed on the water surface. With the player 5 units along +x and no velocity,
        /// the result lies about 12 units toward -x, turned by 25 degrees. If the sum is zero,
        /// normalized gives zero and the point is the anchor itself.
        /// </summary>
        private Vector3 GetFurthestPositionFromPlayer()
        {
            Vector3 origin = _bossCloak.bossArea.anchor.position;
            
            Vector3 dir = (Globals.player.transform.position.Flattened() - origin.Flattened() + 
                           waterThruster.GetVelocity().Flattened()).normalized;
            
            dir = Quaternion.Euler(0, 25, 0) * dir;

            origin = _bossCloak.bossArea.ClampToArea(origin + (dir * -12));
            
            return _bossCloak.GetPositionOnWaterSurface(origin);
        }
        
        /// <summary>
        /// Scans from the last bomb backwards and returns the highest-index bomb that is both used
        /// and active, or null when there is none.
        /// </summary>
        private CloakBossBombStandard GetUsedBombShooter()
        {
            for (int i = _bossCloak.bossBombs.Length - 1; i >= 0; i--)
            {
                CloakBossBombStandard shooter = _bossCloak.bossBombs[i];
                
                if(shooter.IsUsed && shooter.IsActive)
                    return shooter;
            }

            return null;
        }
        
        /// <summary>
        /// Unlike GetUsedBombShooter, returns the first used active bomb in list order, or null.
        /// </summary>
        private CloakBossBombBase GetUsedCenterBombShooter()
        {
            return _currentCenterBombList.FirstOrDefault(bomb => bomb.IsUsed && bomb.IsActive);
        }

        private int GetUsedBombShootersAmount()
        {
            if (_finalPhase)
            {
                return _currentCenterBombList.Count(bomb => bomb.IsUsed && bomb.IsActive);
            }
            
            return _bossCloak.bossBombs.Count(bomb => bomb.IsUsed && bomb.IsActive);
        }

        /// <summary>
        /// Builds a flat fan of directions: the anchor-ward direction plus the player direction is
        /// crossed with up to get a sideways base, and each later entry turns a further
        /// 180/(bombs-1) degrees in integer math. For the 3 used by LaunchPods the step is 90,
        /// giving the base, a right-angle turn and the reverse; integer division truncates, so 8
        /// bombs would step 25 rather than about 25.7.
        /// </summary>
        private Vector3[] CalculateBombLaunchDirection(int bombs)
        {
            Vector3 dir = _bossCloak.bossArea.anchor.position.Flattened() - transform.position.Flattened();
            
            dir = dir.normalized;

            var up = Vector3.up;
            var tempDir = _bossCloak.GetPlayerDirection2D() + dir;
            tempDir = Vector3.Cross(up, tempDir.normalized);
            
            dir = tempDir.normalized;

            var bombDirs = new Vector3[bombs];
            var angleStepPerPod = 180 / (bombDirs.Length - 1);
            
            for (int i = 0; i < bombDirs.Length; i++)
            {
                bombDirs[i] = dir;
                dir = Quaternion.Euler(0, -angleStepPerPod, 0) * dir;
            }

            return bombDirs;
        }

        /// <summary>
        /// Runs the entry work for newState, then zeroes _stateTime and stores the state; until
        /// those last two lines _currentState still holds the state being left, which
        /// ToParticleChaseState reads. JumpOutOfWater and GotoReload do their work and forward to
        /// another state with return, so neither is ever stored.
        /// </summary>
        private void ChangeState(States newState)
        {

            switch (newState)
            {
                // Uncloaks, resets both rotations and reloads all bombs; the start and the target
                // both come from GetSubmergedPosition, the target from the already submerged
                // start.
                case States.Submerged:
                    _bossCloak.SetCloaked(false);

                    transform.rotation = Quaternion.identity;
                    
                    _stateStartPosition = _bossCloak.GetSubmergedPosition(transform.position);
                    _currentGotoPosition = _bossCloak.GetSubmergedPosition(_stateStartPosition);

                    _bossCloak.bossModel.transform.localRotation = Quaternion.identity;
                    
                    foreach(var bomb in _bossCloak.bossBombs)
                        bomb.Reload();

                    break;

                case States.Descending:
                    _stateStartPosition = transform.position;
                    _currentGotoPosition = _bossCloak.GetSubmergedPosition(_stateStartPosition);
                    
                    _bossCloak.cameraLogic.TransitionToAirBattleCam(2f, 0);

                    // Only a descent that follows a finished reload plays the vulnerable-exit
                    // animation; a descent straight from ReleaseBombs does not.
                    if (_didReload)
                    {
                        _bossCloak.cloakBossAnimInterface.PlayVulnerableExit01();
                    }

                    break;

                case States.Reloading:
                    // Final phase: (reloadDuration + finalReloadDurationAdd) is split over the
                    // center bombs, e.g. (6 + 3) / 3 = 3 s each; otherwise reloadDuration is split
                    // over bombsPerPhase[bossPhase], e.g. 6 / 3 = 2 s.
                    _reloadDurationPerBomb = _finalPhase ? reloadDuration / _currentCenterBombList.Length + finalReloadDurationAdd / _currentCenterBombList.Length : 
                        reloadDuration / bombsPerPhase[_bossCloak.bossPhase];

                    _reloadTimer = 0f;
 
                    // Resetting the round count makes the next phase-1 release after a reload use
                    // the dive launch again.
                    _currentBombReleaseRound = 0;
                    
                    Audio.Play(_bossCloak.audBossLayOnGround, this);
                    break;

                case States.GotoAscendPosition:
                    _stateStartPosition = transform.position;
                    _currentGotoPosition = GetFurthestPositionFromPlayer();
                    break;

                // Plays the surfacing rumble and shake, snaps the boss to the surfacing point and
                // moves straight on to MoveToCenter or ReleaseBombs.
                case States.JumpOutOfWater:

                    RumbleManager.Rumble(rumbleDiveUp, gameObject);
                    CameraShakeManager.Shake(shakeDiveUp);
                    
                    transform.position = GetFurthestPositionFromPlayer();
                    ChangeState(_finalPhase ? States.MoveToCenter : States.ReleaseBombs);
                    return;

                // Reloading is entered before the final-phase vulnerable animation plays.
                case States.GotoReload:
                    _bossCloak.cloakBossAnimInterface.ResetWateredState();
                    
                    _bossCloak.cameraLogic.TransitionToStompAnticipationCam(3f, 2f);
                    ChangeState(States.Reloading);
                    
                    if (_finalPhase)
                        _bossCloak.cloakBossAnimInterface.PlayVulnerable01();
                    
                    return;

                case States.FindAscendPosition:
                    CameraShakeManager.Shake(jumpOutOfWaterShake);
                    break;
                
                // _toCloakDuration is 0.08 s per unit of dive distance, e.g. 0.8 s for 10 units;
                // the checks below read _currentState, still the state being left, to pick the
                // matching exit animation.
                case States.ToParticleChaseState:

                    RumbleManager.Rumble(rumbleDiveDown, gameObject);
                    CameraShakeManager.Shake(shakeDiveDown);
                    
                    _stateStartPosition = transform.position;
                    _currentGotoPosition = _bossCloak.GetSubmergedPosition(_stateStartPosition);
                    _toCloakDuration = Vector3.Distance(_stateStartPosition, _currentGotoPosition) * .08f;

                    // In the final phase the camera is left as it is.
                    if (!_finalPhase)
                        _bossCloak.cameraLogic.TransitionToGroundBattleCam(5f);
                    
                    if (_currentState == States.Reloading || _currentState == States.GotoReload)
                    {
                        _bossCloak.cloakBossAnimInterface.PlayVulnerableExit01();
                    }

                    if (_currentState == States.JumpOutOfWater)
                    {
                        _bossCloak.cloakBossAnimInterface.PlayDive();
                    }

                    if (_currentState == States.ReleaseBombs)
                    {
                        if (!_finalPhase)
                            _bossCloak.cloakBossAnimInterface.PlayVulnerableExit01();
                        else
                            _bossCloak.cloakBossAnimInterface.PlayLaunchPodsExit03();
                    }

                    if (_currentState == States.FireFinalBombs || _currentState == States.MoveToCenter)
                    {
                        _bossCloak.cloakBossAnimInterface.PlayLaunchPodsExit03();
                    }

                    break;

                case States.MoveToCenter:
                    _hasLanded = false;
                    _currentCenterBombList = centerBombsNormal;

                    // Picks centerBombsAlt when the player's x is below the boss's, otherwise
                    // centerBombsNormal; only the first bomb of the chosen list is shown here.
                    if (Globals.player.transform.position.x < transform.position.x)
                    {
                        _currentCenterBombList = centerBombsAlt;
                    }

                    if (_finalPhase)
                    {
                        _currentCenterBombList[0].Show(0f);
                    }

                    _stateStartPosition = transform.position;
                    _currentGotoPosition = _bossCloak.bossArea.anchor.position;
                    
                    _bossCloak.cloakBossAnimInterface.PlayLaunchPods03();

                    break;

                // Enables grabbing and clears _hasLanded; the wait defaults to
                // launchPodsDurationPerPhase[bossPhase], and only phases 0 and 1 override it.
                case States.ReleaseBombs:
                    _canGrabPlayer = true;
                    _hasLanded = false;

                    bool doRotate = false;
                    
                    _currentShootWaitDuration = launchPodsDurationPerPhase[_bossCloak.bossPhase];
                    
                    if (!_finalPhase)
                    {
                        // Phase 1 alternates by round: the first release after entry or a reload
                        // plays the dive launch with a 2 s wait, and later ones face the player
                        // with a 5 s wait.
                        if (_bossCloak.bossPhase == 1)
                        {
                            if (_currentBombReleaseRound == 0)
                            {
                                _bossCloak.cloakBossAnimInterface.PlayLaunchPodsWithDive();
                                _currentShootWaitDuration = 2;
                            }
                            else
                            {
                                doRotate = true;
                                _bossCloak.cloakBossAnimInterface.PlayLaunchPods01();
                                _currentShootWaitDuration = 5;
                            }

                            _currentBombReleaseRound++;
                        }
                        else if(_bossCloak.bossPhase == 0)
                        {
                            // Phase 0 always faces the player and waits 5 s.
                            doRotate = true;
                            _bossCloak.cloakBossAnimInterface.PlayLaunchPods01();
                            _currentShootWaitDuration = 5;
                        }
                    }

                    if (doRotate)
                    {
                        // Turns only the model, not the root transform, toward the player's
                        // flattened direction.
                        _bossCloak.bossModel.transform.localRotation =
                            Quaternion.LookRotation(_bossCloak.GetPlayerDirection2D(), Vector3.up);
                    }
                    
                    break;

                case States.FireFinalBombs:
                    _stateStartPosition = transform.position;

                    // The start and the target are the same point, so the boss holds position
                    // while firing.
                    _currentGotoPosition = _stateStartPosition;
                    break;
            }

            _stateTime = 0f;
            _currentState = newState;
        }

        /// <summary>
        /// Called through the animation interface's onLaunchPod event with a pod index; in the
        /// final phase the center bomb at that index fires from the boss with a delay of index
        /// times centerBombShootInterval, and only index 0 gets the true flag, so the index must
        /// fit the current center list.
        /// </summary>
        private void LaunchPods(int index)
        {
            if (_finalPhase)
            {
                if (index == 0)
                {
                    _currentCenterBombList[index].DoShoot(transform.position, _bossCloak, 0, true);
                }
                else
                {
                    _currentCenterBombList[index].DoShoot(transform.position, _bossCloak,
                        index * centerBombShootInterval, false);
                }

                return;
            }
            
            // Standard pods spawn 8 units out along one of three fan directions picked by index
            // modulo 3, e.g. index 4 uses direction 1; the last argument is -0.5 times the index,
            // so index 2 passes -1.
            var bombDirs = CalculateBombLaunchDirection(3);
            
            _bossCloak.bossBombs[index].DoShoot(transform.position +
                                                bombDirs[(int)Mathf.Repeat(index, 3)].normalized * 8, _bossBulletPattern,
                _bossCloak, 0, (index * 0.5f) * -1);

            _bossBulletPattern++;
        }

        public bool IsReloadingAndHasLanded()
        {
            return _currentState == States.Reloading && _hasLanded;
        }

        /// <summary>
        /// Any hit ends this state at once: phase 2 goes to the death state, earlier phases to the
        /// damage state.
        /// </summary>
        public void TakeDamage()
        {
            _didStomp = true;
            
            if (_bossCloak.bossPhase == 2)
            {
                _bossCloak.ChangeState<BossStateCloakDie>();
            }     
            else
            {
                _bossCloak.ChangeState<BossStateCloakTakeDamage>();               
            }

        }
    }
}
