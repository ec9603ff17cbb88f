/*
 * Drives a wheeled, multi-legged boss through nested states registered on a generic mini state
 * machine, and moves its body toward whatever target the active state requests each frame. Update
 * ticks the current state and eases a speed value toward the requested speed, or toward zero when
 * no state asked to move this frame, then copies sticky-wave data into the worm mesh. LateUpdate
 * puts the animation rig on the body, pins a player held by a leg and sweeps a grabbed player
 * toward the rig's grab point. Losing feet moves the fight from Chase and DestroyField through
 * LooseFoot and Furious into the one-legged Stilt states and finally Defeated. Nested states read
 * and write shared fields such as _legCaughtPlayer, _isThrowingOutPlayer and _bodyRotation
 * directly through stateMachine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AnimationCurveClamped;
using CameraShake;
using DG.Tweening;
using FMODUnity;
using Welbelor.Save;
using Gameplay.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Gameplay.Bosses.Bullet
{
    /// <summary>
    /// Start registers each nested state below with this component as its owner, which the states
    /// then reach as stateMachine; because they are nested, they can call its private members.
    /// </summary>
    public class BossBulletStateChase : MiniStateMachine<BossBulletStateChase>
    {
        /// <summary>
        /// One serialized instance per state holds that state's tuning; some states also reach into
        /// others through these fields, e.g. BodySlam reads furious.StateCount and LooseFoot resets
        /// destroyField's field counter.
        /// </summary>
        [Header("States")] [SerializeField] private BodySlam bodySlam;
        [SerializeField] private Chase chaseState;
        [SerializeField] private LooseFoot looseFoot;
        [SerializeField] private DestroyField destroyField;
        [SerializeField] private TakeDamage takeDamage;
        [SerializeField] private FootCaughtPlayer footCaughtPlayer;
        [SerializeField] private Idle idle;
        [SerializeField] private Dormant dormant;
        [SerializeField] private WakeUp wakeUp;
        [SerializeField] private Taunt taunt;
        [SerializeField] private CaughtPlayer caughtPlayer;
        [SerializeField] private HuntDownPlayer huntDownPlayer;
        [SerializeField] private Furious furious;
        [SerializeField] private StiltChase stiltChase;
        [SerializeField] private StiltSlam stiltSlam;
        [SerializeField] private StiltWounded stiltWounded;
        [SerializeField] private Defeated defeated;

        /// <summary>
        /// Sound sources started and stopped with Audio.Play and Audio.Stop, always passing this
        /// component as the owner.
        /// </summary>
        [Header("AudioEvents")]
        public AudioSourceController audTauntBig;

        public AudioSourceController audFuriousScream;

        public AudioSourceController audTauntMedium;

        public AudioSourceController audLegAttackNormal;

        public AudioSourceController audHuntDownPlayer;

        [Space]
        public AudioSourceController audLegAttackAmber;

        /// <summary>
        /// Built in Start on audLegAttackAmber and set from GetStuckAudioIntensity every frame
        /// while a foot is stuck in DestroyField's FootStuck phase or the boss sits in
        /// StiltWounded.
        /// </summary>
        private AudioParameter paramBreakingFreeIntensity;
        /// <summary>
        /// Reference point and range for GetStuckAudioIntensity: the boss's horizontal distance to
        /// this point, divided by maxBreakingFreeAudioDistance, gives an intensity from 0 to 1.
        /// </summary>
        public Transform breakingFreeTopPoint;
        public float maxBreakingFreeAudioDistance;

        [Space]
        public AudioSourceController audLegAmberFree;

        public AudioSourceController audCatchPlayer;

        public AudioSourceController audCaughtByLeg;

        public AudioSourceController audStiltJump;
        public AudioSourceController audBossDies;

        public AudioSourceController audCreateShockwave;

        public AudioSourceController audPreWormAttack;

        public AudioSourceController audStiltStep;
        public AudioSourceController audStiltAnticipation;
        public AudioSourceController audStiltCaught;
        public AudioSourceController audBossExplodes;
        public AudioSourceController audWarpPointReveal;

        [Space]
        public AudioSourceController audBossDamaged;

        public AudioSourceController audDamage01;

        public AudioSourceController audDamage02;

        public AudioSourceController audDamage03;

        public AudioSourceController audBossDeath;

        public AudioSourceController audBossOrbImpact;

        public AudioBulletBossArenaZone audioBossArenaZone;


        /// <summary>
        /// Each event is triggered with its own field name as the label, via nameof.
        /// </summary>
        [Space]
        public UniverseEvent evtLegBeginAttack;

        public UniverseEvent evtHas3Legs;
        public UniverseEvent evtHas2Legs;
        public UniverseEvent evtHas1Leg;
        public UniverseEvent evtLegHitNormal;
        public UniverseEvent evtLegHitAmber;
        public UniverseEvent evtCreateShockwave;
        public UniverseEvent evtBossDamaged;
        public UniverseEvent evtBossDies;

        public UniverseEvent evtLoseLeg;
        public UniverseEvent evtCaughtPlayer;

        /// <summary>
        /// Optional; each use in this class checks it with Unity's bool conversion before calling
        /// into it.
        /// </summary>
        [Space(2)] public AudioBulletBossMachine audioMachine;

        public AudioSourceController audSpinningWheels;
        /// <summary>
        /// Set to 0 by ResetFeet and to 1, 2 and 3 as FootDestroyed brings the feet down to 3, 2
        /// and 1.
        /// </summary>
        private AudioParameter paramWheelsDamaged;

        public AudioSourceController aud1LegMachine;
        [Space] [ParamRef] public string waveCountParameter;
        /// <summary>
        /// Fetched in Start only when AudioGlobals.instance exists; ResetChaseState writes 0 to it.
        /// </summary>
        private AudioParameterGlobal paramWaveCount;

        [Space] public AudioSourceController audMetalArmorLand;

        /// <summary>
        /// Rig wrapper that receives the body position in LateUpdate and every animation request;
        /// its active leg count, not _activeFeetCount, decides between the stilt and wheeled
        /// states.
        /// </summary>
        [Header("Other Stuff")] public BulletBossAnim animInterface;
        public Collider arenaParticleKillVolume;
        public BossBulletLevelHandler levelHandler;
        public BossBulletDashOrb bossBulletDashOrb;
        public BossBulletCameraHandler cameraHandler;
        /// <summary>
        /// Radius checked by GetShouldBodySlam; outside it the dash direction is not looked at.
        /// </summary>
        public float distanceToBodySlam;
        /// <summary>
        /// Non-null while a leg holds the player. LegCatchPlayer sets it; ThrowPlayer,
        /// FootCaughtPlayer.OnExit and both grab paths clear it. LateUpdate pins the player to it
        /// on every frame it is set.
        /// </summary>
        private BulletBossLeg _legCaughtPlayer;

        public BulletBossLeg LegCaughtPlayer => _legCaughtPlayer;
        public bool IsThrowingOutPlayer => _isThrowingOutPlayer;
        
        /// <summary>
        /// Starts at 4 and drops by one per FootDestroyed; Chase derives its allowed dash-field
        /// time from it, and LooseFoot and WakeUp pass it minus one to ActivateArena.
        /// </summary>
        private int _activeFeetCount;
        /// <summary>
        /// Counts AddWave calls and is zeroed by StopAllWaves; Furious lengthens its charge once
        /// more than one wave has been spawned.
        /// </summary>
        private int wavesSpawnedThisFightCounter;

        /// <summary>
        /// Gate for OnPlayerTriggerEvent; HuntDownPlayer is the only state that leaves it on, since
        /// Chase.OnEnter ends by switching it off.
        /// </summary>
        private bool _isDangerous;

        /// <summary>
        /// Seconds the dash orb has been neither ready, dashing nor charging; any of those resets
        /// it to zero. GetIsPlayerInRedStuff treats more than 0.8 s as the player being in the red
        /// stuff.
        /// </summary>
        private float _playerOnRedGroundTimer;
        /// <summary>
        /// Public flag read by the stilt states: StiltChase slams when it is set, and StiltSlam
        /// uses it to track the player and to widen the grab radius to 6.
        /// </summary>
        public bool playerCaughtInWave;

        /// <summary>
        /// Rig position before LateUpdate moves it, used to derive the per-frame movement handed to
        /// the animation.
        /// </summary>
        private Vector3 _prevPosition;
        /// <summary>
        /// Actual move speed in units per second; Update eases it toward _targetSpeed or zero at 40
        /// units per second per second, so from rest it reaches 20 in half a second.
        /// </summary>
        private float _speedMultiplier;

        /// <summary>
        /// Height of the level handler, captured once in Start; SetTargetPosition snaps target
        /// heights onto it.
        /// </summary>
        private float _groundPlaneY;
        /// <summary>
        /// Per-frame flag cleared at the top of Update and set by SetTargetPosition, so a state
        /// that stops requesting a target makes the boss slow down to a halt.
        /// </summary>
        private bool _didSetNewPosition;

        /// <summary>
        /// Range at which a leg attack on a dash field is made; Chase, DestroyField and
        /// HuntDownPlayer add 1, 2 and 5 to it for their own thresholds.
        /// </summary>
        private const float IdealAttackDistance = 12.835f;

        private void Start()
        {
            AddState(chaseState, this);
            AddState(bodySlam, this);
            AddState(huntDownPlayer, this);
            AddState(looseFoot, this);
            AddState(destroyField, this);
            AddState(takeDamage, this);
            AddState(footCaughtPlayer, this);
            AddState(idle, this);
            AddState(caughtPlayer, this);
            AddState(furious, this);
            AddState(dormant, this);
            AddState(wakeUp, this);
            AddState(taunt, this);
            AddState(stiltChase, this);
            AddState(stiltSlam, this);
            AddState(stiltWounded, this);
            AddState(defeated, this);

            // Feet start at 4 to match ResetFeet, and the boss begins Dormant until WakeUpBoss is
            // called.
            animInterface.Init(this);
            _activeFeetCount = 4;
            ChangeState<Dormant>();

            // The target starts at the current position so the first frames pull the body nowhere;
            // the starting speed of 1 decays to 0 unless a state sets a target.
            _targetPosition = transform.position;
            _prevPosition = _targetPosition;
            _speedMultiplier = 1f;
            _groundPlaneY = levelHandler.transform.position.y;

            paramWheelsDamaged = new AudioParameter(audSpinningWheels, "bul_boss_damage", this);
            paramBreakingFreeIntensity = new AudioParameter(audLegAttackAmber, "intensity", this);

            if (AudioGlobals.instance != null) paramWaveCount = AudioGlobals.instance.system.GetGlobalParameter(waveCountParameter);
        }

        public override void Update()
        {
            // Once SetIsDefeated has run, neither the state machine nor movement runs again;
            // LateUpdate has the same guard.
            if (_isDefeated) return;

            // Cleared before base.Update so only a SetTargetPosition call made while the current
            // state updates this frame counts toward acceleration.
            _didSetNewPosition = false;

            base.Update();

            if (!bossBulletDashOrb.IsDashDashReady && !bossBulletDashOrb.IsDashing && !bossBulletDashOrb.IsChargingDash)
            {
                _playerOnRedGroundTimer += Time.deltaTime;
            }
            else
            {
                _playerOnRedGroundTimer = 0f;
            }

            // Only the direction of diff is used, because it is normalised below; the step comes
            // from _speedMultiplier alone, so at speed 10 and 60 fps the body moves about 0.17
            // units per frame. A zero diff normalises to zero, so a body already on its target
            // stays put.
            var diff = _targetPosition - transform.position;
            if (_didSetNewPosition)
            {
                _speedMultiplier = Mathf.MoveTowards(_speedMultiplier, _targetSpeed, Time.deltaTime * 40);
            }
            else
            {
                _speedMultiplier = Mathf.MoveTowards(_speedMultiplier, 0f, Time.deltaTime * 40);
            }


            var velocity = diff.normalized * (_speedMultiplier * Time.deltaTime);
            transform.position += velocity;

            // The rig is handed the transform of the dash field the orb last touched, or null when
            // there is none.
            animInterface.OnUpdate(bossBulletDashOrb.LastBulletDashField ? bossBulletDashOrb.LastBulletDashField.transform : null);

            // Waves
            for (int i = 0; i < stickyWaves.Count; i++)
            {
                // Index i of stickyWaves feeds index i of wormMesh's arrays, so those arrays must
                // be at least as long as the pooled list; an inactive wave writes a zero vector so
                // that slot is cleared.
                if (stickyWaves[i].gameObject.activeSelf)
                {
                    wormMesh.wavesPositions[i] = stickyWaves[i].transform.position;

                    // The radius is mapped over 0 to 30 and halved, so frac never passes 0.5: a
                    // radius of 15 gives 0.25, and any radius of 30 or more stops at 0.5, halfway
                    // between the start and end width and softness.
                    var frac = Mathf.InverseLerp(0f, 30f, stickyWaves[i].currentRadius) * 0.5f;
                    var width = Mathf.Lerp(stickyWaves[i].widthStartEnd.x, stickyWaves[i].widthStartEnd.y, frac);
                    var normalSoftness = Mathf.Lerp(stickyWaves[i].normalSoftnessStartEnd.x, stickyWaves[i].normalSoftnessStartEnd.y, frac);

                    var impactAdd = stickyWaves[i].impactAddCurve.Evaluate(stickyWaves[i].currentTime);

                    // Packs radius plus the visual offset, width, normal softness, and height plus
                    // the impact curve value into one Vector4 per wave for the mesh.
                    wormMesh.wavesParameters[i] = new Vector4(stickyWaves[i].currentRadius + stickyWaves[i].waveWidthVisualOffset, width, normalSoftness,
                        stickyWaves[i].currentHeight + impactAdd);
                }
                else
                {
                    wormMesh.wavesParameters[i] = Vector4.zero;
                }
            }
        }

        /// <summary>
        /// Targets more than 0.1 off the ground plane are flattened onto it: a target at y 3 over a
        /// plane at 0 becomes y 0, while y 0.05 is kept. The call also marks this frame as moving,
        /// so Update accelerates toward targetSpeed.
        /// </summary>
        private void SetTargetPosition(Vector3 targetPosition, float targetSpeed)
        {
            if (Math.Abs(targetPosition.y - _groundPlaneY) > 0.1f)
            {
                targetPosition.y = _groundPlaneY;
            }

            _targetPosition = targetPosition;
            _targetSpeed = targetSpeed;
            _didSetNewPosition = true;
        }

        /// <summary>
        /// Runs after all Update calls, so the rig follows the body's final position for the frame
        /// and the player is placed after the boss has moved.
        /// </summary>
        private void LateUpdate()
        {
            if (_isDefeated) return;

            // velocity is the distance the rig moved this frame, not a per-second value.
            _prevPosition = animInterface.transform.position;
            animInterface.transform.position = transform.position;

            var pos = transform.position;
            Vector3 velocity = (pos - _prevPosition);

            // _bodyRotation, written by SetRotation and by the jump code, overrides the rig body's
            // rotation every frame.
            animInterface._bodyParent.rotation = _bodyRotation;
            // Animation speed rises from 1 to 4 as move speed goes from 5 to 20; a move speed of
            // 12.5 gives 2.5.
            var frac01 = Mathf.InverseLerp(5f, 20f, _speedMultiplier);
            var speed = Mathf.Lerp(1f, 4f, frac01);
            animInterface.OnLateUpdate(velocity, velocity, speed);

            // While a leg holds the player, the player is moved every frame to the offset stored
            // by LegCatchPlayer relative to the leg's catch transform, so the player rides the leg
            // as it moves.
            if (!_didThrowPlayer && IsPlayerStuckInLeg() && !(GetCurrentState() is CaughtPlayer))
            {
                // grab pose
                Globals.player.transform.position = _legCaughtPlayer.playerCaughtTransform.TransformPoint(_playerCaughtInLegPosition);
                // canThrowPlayer is a public switch. When it is on and no catch state is running
                // yet, a one-legged rig goes to the full CaughtPlayer grab and any other rig to
                // FootCaughtPlayer. Furious is checked before the switch because the current state
                // changes with it.
                if (canThrowPlayer && !(GetCurrentState() is CaughtPlayer) && !(GetCurrentState() is FootCaughtPlayer))
                {
                    //leg caught player
                    if (animInterface.GetActiveLegCount() == 1)
                    {
                        UniverseEvent.Trigger(evtCaughtPlayer, this, nameof(evtCaughtPlayer));
                        ChangeState<CaughtPlayer>();
                    }
                    else
                    {
                        footCaughtPlayer.SetWasFurious(GetCurrentState() is Furious);
                        ChangeState<FootCaughtPlayer>();
                    }
                }
            }

            // _playerGrabFrac counts seconds since the grab. The position samples the curve at six
            // times that rate and the rotation at three times, so the position sweep runs through
            // the curve twice as fast as the turn.
            if (_isThrowingOutPlayer)
            {
                _playerGrabFrac += Time.deltaTime;
                Globals.player.transform.position = Vector3.Lerp(
                    _playerGrabStartPosition,
                    animInterface.grabPlayerTransform.position,
                    Globals.player.grabbedByBossCurve.Evaluate(_playerGrabFrac * 6));

                Globals.player.playerAnimation.transform.rotation = Quaternion.Slerp(
                    _playerGrabStartRotation,
                    animInterface.grabPlayerTransform.rotation,
                    Globals.player.grabbedByBossCurve.Evaluate(_playerGrabFrac * 3)
                );
                
                // The one-leg machine loop is stopped during the throw-out, checked each frame in
                // case it is still playing.
                if (aud1LegMachine.isPlaying()) Audio.Stop(aud1LegMachine,this);

            }
            
        }

        /// <summary>
        /// Stores the rotation twice: on this transform, and in _bodyRotation, which LateUpdate
        /// writes onto the rig's body parent.
        /// </summary>
        private void SetRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
            _bodyRotation = rotation;
        }

        private bool IsPlayerStuckInLeg()
        {
            return _legCaughtPlayer != null;
        }

        // ReSharper disable once UnusedMember.Local
        [RuntimeInfo]
        private string EditorInfo()
        {
            return GetEditorInfo();
        }

        /// <summary>
        /// Takes a collider and reacts only while _isDangerous is on, only to the player's own
        /// collider and only when the debug switch is off; it then starts the full CaughtPlayer
        /// grab.
        /// </summary>
        public void OnPlayerTriggerEvent(Collider other)
        {
            if (!_isDangerous) return;

            if (other == Globals.player.collider && !levelHandler.debug_disableBodyCatch)
            {
                UniverseEvent.Trigger(evtCaughtPlayer, this, nameof(evtCaughtPlayer));
                ChangeState<CaughtPlayer>();
            }
        }

        /// <summary>
        /// True from StiltSlam's CatchPlayer until that grab finishes; Idle and Chase also clear it
        /// on entry.
        /// </summary>
        public bool BossCaughtPlayer { get; private set;}

        public void SetIsDangerous(bool state)
        {
            _isDangerous = state;
        }

        /// <summary>
        /// Boss-to-player vector with the height removed, so its magnitude is a horizontal
        /// distance; callers normalise it themselves, and it is zero when the player stands exactly
        /// over the boss.
        /// </summary>
        private Vector3 GetPlayerDirection()
        {
            Vector3 playerDirection = Globals.player.transform.position - transform.position;
            playerDirection.y = 0;
            return playerDirection;
        }

        /// <summary>
        /// Reactivates the object, restores four feet and zero wheel damage, enters the chase
        /// variant that fits the leg count and zeroes the global wave count. ResetFeet runs before
        /// SetChaseState, which reads the rig's active leg count to choose the state.
        /// </summary>
        public void ResetChaseState()
        {
            gameObject.SetActive(true);
            ResetFeet();
            SetChaseState();
            paramWaveCount.Set(0);
        }

        /// <summary>
        /// With exactly one active leg on the rig the boss enters the stilt chase, starting with
        /// its taunt jump; any other count uses the wheeled Chase.
        /// </summary>
        public void SetChaseState()
        {
            if (animInterface.GetActiveLegCount() == 1)
            {
                stiltChase.SetTaunting();
                ChangeState<StiltChase>();
            }
            else
            {
                ChangeState<Chase>();
            }
        }

        public void SetJustWokeUp()
        {
            chaseState.SetJustWokeUp();
        }

        /// <summary>
        /// The duration is set after ChangeState because Taunt.OnEnter resets it to 2 seconds.
        /// </summary>
        public void SetTauntState(float duration = 2f)
        {
            ChangeState<Taunt>();
            taunt.SetTauntDuration(duration);
        }

        private void ResetFeet()
        {
            _activeFeetCount = 4;
            animInterface.Reset();
            paramWheelsDamaged.Set(0);
        }

        /// <summary>
        /// Sets the count and the rig's legs together without firing the leg-loss events or sounds
        /// that FootDestroyed plays.
        /// </summary>
        public void SetFeetLeft(int startWithFeet)
        {
            _activeFeetCount = startWithFeet;
            animInterface.SetNumberOfLegs(startWithFeet);
        }

        #region Dashing

        /// <summary>
        /// Each call removes one foot. The steps 4→3, 3→2 and 2→1 fire the matching leg event,
        /// raise the wheel-damage parameter to 1, 2 or 3 and play a damage sound, and the one-leg
        /// machine loop starts at 1. At 0 the boss is Defeated; otherwise it goes to LooseFoot.
        /// </summary>
        public void FootDestroyed()
        {
            _activeFeetCount--;
            // The DestroyField flag is set before ChangeState<LooseFoot> so that
            // DestroyField.OnExit sees it and skips IncrementFieldsDestroyed.
            if (GetCurrentState() is DestroyField)
            {
                destroyField.SetDidLooseFoot();
            }

            UniverseEvent.Trigger(evtLoseLeg, this, nameof(evtLoseLeg));
            // A count of 0 or below matches no case, so only evtLoseLeg fires before the defeat
            // branch.
            switch (_activeFeetCount)
            {
                case 3:
                    UniverseEvent.Trigger(evtHas3Legs, this, nameof(evtHas3Legs));
                    paramWheelsDamaged.Set(1);
                    Audio.Play(audDamage01, this);
                    break;
                case 2:
                    UniverseEvent.Trigger(evtHas2Legs, this, nameof(evtHas2Legs));
                    paramWheelsDamaged.Set(2);
                    Audio.Play(audDamage02, this);
                    break;
                case 1:
                    UniverseEvent.Trigger(evtHas1Leg, this, nameof(evtHas1Leg));
                    paramWheelsDamaged.Set(3);
                    Audio.Play(audDamage03, this);
                    Audio.Play(aud1LegMachine, this);
                    break;
            }

            // The defeat branch stops the arena zone's fight state; every other remaining count
            // raises the machine's angriness to 1 instead.
            if (_activeFeetCount == 0)
            {
                ChangeState<Defeated>();
                
                Audio.Play(audBossDeath, this);
                audioBossArenaZone.SetFightStartedState(false);
            }
            else
            {
                ChangeState<LooseFoot>();
                animInterface.PlayLoseLeg();

                if (audioMachine)
                {
                    audioMachine.SetAngriness(1); // boss hurt state
                }
            }
        }

        #endregion

        private bool GetIsPlayerInRedStuff()
        {
            return _playerOnRedGroundTimer > 0.8f;
        }

        /// <summary>
        /// True only while the orb reports being inside a dash field trigger and the player is
        /// grounded, so jumping over a field does not count.
        /// </summary>
        private bool GetPlayerIsOnDashField()
        {
            return bossBulletDashOrb.IsInDashFieldTrigger && Globals.player.IsOnGround;
        }

        /// <summary>
        /// Reads the level handler's dash orb rather than bossBulletDashOrb, and returns false when
        /// no field has been touched yet.
        /// </summary>
        private bool GetPlayerOnYellowField()
        {
            if (levelHandler.dashOrb.LastBulletDashField == null) return false;
            return levelHandler.dashOrb.LastBulletDashField.isSticky;
        }

        /// <summary>
        /// True when the player is closer than distanceToBodySlam and the dash points back at the
        /// boss. A dot below -0.5 means more than 120 degrees between the dash and the
        /// boss-to-player direction, i.e. a dash aimed within 60 degrees of straight at the boss.
        /// </summary>
        public bool GetShouldBodySlam()
        {
            var playerDirection = GetPlayerDirection();
            // should a body slam be triggered?
            if (playerDirection.magnitude < distanceToBodySlam)
            {
                if (Vector3.Dot(bossBulletDashOrb.DashDirection.normalized, playerDirection.normalized) < -0.5f)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The boss position is lifted to the top point's height, so only the horizontal gap
        /// counts: with a maximum of 10, a gap of 4 gives 0.4, and gaps of 10 or more give 1.
        /// </summary>
        private float GetStuckAudioIntensity()
        {
            return Mathf.Clamp(Vector3.Distance(new Vector3(transform.position.x, breakingFreeTopPoint.position.y, transform.position.z),
                breakingFreeTopPoint.position), 0, maxBreakingFreeAudioDistance) / maxBreakingFreeAudioDistance;
        }

        /// <summary>
        /// Ignored while the debug switch is set, during CaughtPlayer, or when a leg already holds
        /// the player, so the first leg to call wins. It pauses the dash, records the player's
        /// position in the leg's catch-transform space for LateUpdate to replay, and clears
        /// _didThrowPlayer so a later throw can happen.
        /// </summary>
        public void LegCatchPlayer(BulletBossLeg leg)
        {
            if (levelHandler.debug_disableLegCatch) return;
            if (GetCurrentState() is CaughtPlayer) return;
            if (_legCaughtPlayer != null) return;
            
            RumbleManager.Rumble(rumbleLegCaughtPlayer, gameObject);

            bossBulletDashOrb.SetCaughtByBossFoot(true);

            Globals.player.playerAnimation.PlayBulletBossDashCaught();
            _legCaughtPlayer = leg;
            SetIsDangerous(false);
            bossBulletDashOrb.dash.PauseDash();
            _legCaughtPlayer.SetPlayerAttached();
            _playerCaughtInLegPosition = _legCaughtPlayer.playerCaughtTransform.InverseTransformPoint(Globals.player.transform.position);
            _didThrowPlayer = false;
            Audio.Play(audCaughtByLeg, this);
        }

        private Vector3 _playerCaughtInLegPosition;
        public bool canThrowPlayer;
        /// <summary>
        /// Limits ThrowPlayer to one call per catch; LegCatchPlayer, FootCaughtPlayer.OnEnter and
        /// FootCaughtPlayer.OnExit clear it.
        /// </summary>
        private bool _didThrowPlayer;

        /// <summary>
        /// Set true when a stilt jump starts and false when its move curve reaches 1; StiltChase
        /// uses it to block slams in mid-jump.
        /// </summary>
        [HideInInspector] public bool isJumping;
        /// <summary>
        /// Pooled waves: GetFreeStickyWave hands out ready entries, and Update mirrors each one
        /// into wormMesh at the same index.
        /// </summary>
        public List<BossBulletStickyWave> stickyWaves;
        public WormMesh wormMesh;
        public List<BossBulletBlastWave> blastWaves;
        /// <summary>
        /// Written only by SetTargetPosition and read in Update.
        /// </summary>
        private Vector3 _targetPosition;
        private float _targetSpeed;
        /// <summary>
        /// Grab start pose and elapsed time for the throw-out sweep; CaughtPlayer and StiltSlam's
        /// CatchPlayer set them together with _isThrowingOutPlayer.
        /// </summary>
        private Vector3 _playerGrabStartPosition;
        private Quaternion _playerGrabStartRotation;
        private float _playerGrabFrac;
        /// <summary>
        /// While true, LateUpdate drives the player toward the rig's grab transform; the grab
        /// states clear it once ThrowOutPlayer has been called.
        /// </summary>
        private bool _isThrowingOutPlayer;
        private Quaternion _bodyRotation;
        public RumbleSettings rumbleLegCaughtPlayer;

        /// <summary>
        /// Clears the orb's caught state first, then simply returns to chase if no leg holds the
        /// player. Otherwise it aims 22 units from the boss toward the player, takes the field
        /// closest to that point, and crashes the orb midway between the aim point and a spot 10
        /// units from the field toward the aim point. Example: aim (22,0,0) and field (30,0,0) give
        /// a spot at (20,0,0) and an impact at (21,0,0).
        /// </summary>
        private void ThrowPlayer()
        {
            bossBulletDashOrb.SetCaughtByBossFoot(false);

            if (_legCaughtPlayer == null)
            {
                SetChaseState();
                return;
            }

            Vector3 throwTargetPosition = transform.position + GetPlayerDirection().normalized * 22f;

            BossBulletDashOrbField dashField = levelHandler.GetClosestField(throwTargetPosition);
            var dashPosition = dashField.transform.position;
            var velocity = (throwTargetPosition - dashPosition).normalized;
            var impactPoint = Vector3.Lerp(throwTargetPosition, dashPosition + velocity * 10f, 0.5f);

            // Draws a marker above the chosen field in the scene view for four seconds.
            Debug.DrawLine(dashPosition, dashPosition + Vector3.up * 5f, Color.yellow, 4f);

            bossBulletDashOrb.Crash(levelHandler.GetPositionOnGround(impactPoint), 1f,false);
            _didThrowPlayer = true;

            // Clearing the leg stops LateUpdate from pinning the player.
            _legCaughtPlayer = null;
        }

        /// <summary>
        /// A crash at the ground below the player happens only for the player's own collider while
        /// the player carries an orb and the orb is dashing; any failed check returns with no
        /// effect.
        /// </summary>
        public void WormShieldCatchPlayer(Collider other)
        {
            if (other != Globals.player.collider) return;
            if (Globals.player.GetCarriedOrb() == null) return;
            if (bossBulletDashOrb.IsDashing == false) return;

            bossBulletDashOrb.Crash(levelHandler.GetPositionOnGround(Globals.player.transform.position), 0.75f,false);
        }

        #region Waking Up

        /// <summary>
        /// isAwoken is set once by WakeUpBoss and never cleared in this class; _isDefeated, set by
        /// SetIsDefeated, stops Update and LateUpdate.
        /// </summary>
        private bool isAwoken;
        private bool _isDefeated;

        public bool IsAwoken()
        {
            return isAwoken;
        }

        /// <summary>
        /// onDone is registered after ChangeState&lt;WakeUp&gt; because WakeUp.OnEnter clears any
        /// earlier callback.
        /// </summary>
        public void WakeUpBoss(Action onDone)
        {
            isAwoken = true;
            ChangeState<WakeUp>();
            wakeUp.RegisterOnDone(onDone);
        }

        #endregion

        /// <summary>
        /// Every wave added this fight, kept so StopAllWaves can release the player from each;
        /// AddWave does not check for duplicates, so a reused pooled wave can appear more than
        /// once.
        /// </summary>
        private List<BossBulletStickyWave> _waves = new List<BossBulletStickyWave>();

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries that are still to be checked; the
        /// null test also catches destroyed Unity objects through Unity's overloaded equality.
        /// </summary>
        private void AddWave(BossBulletStickyWave wave)
        {
            wavesSpawnedThisFightCounter++;

            _waves.Add(wave);
            for (int i = _waves.Count - 1; i >= 0; i--)
            {
                var wave2 = _waves[i];
                if (wave2 == null || wave2.gameObject == null)
                {
                    _waves.RemoveAt(i);
                }
            }
        }

        public int GetWavesThisFightCounter()
        {
            return wavesSpawnedThisFightCounter;
        }

        /// <summary>
        /// Zeroes the spawn counter and asks each listed wave to release the player, skipping
        /// destroyed ones; the list itself is kept.
        /// </summary>
        public void StopAllWaves()
        {
            wavesSpawnedThisFightCounter = 0;
            foreach (var wave in _waves)
            {
                if (wave == null) continue;
                if (wave.gameObject == null) continue;

                wave.ReleasePlayer();
            }
        }

        public BossBulletStickyWave GetFreeStickyWave()
        {
            // This returns the first pooled wave marked ready, or null when all are in use.
            return stickyWaves.FirstOrDefault(bossBulletStickyWave => bossBulletStickyWave.isReady);
        }

        /// <summary>
        /// Same rule as GetFreeStickyWave, applied to the blast pool; callers null-check the result
        /// or use ?. before Init.
        /// </summary>
        public BossBulletBlastWave GetFreeBlastWave()
        {
            return blastWaves.FirstOrDefault(bossBulletStickyWave => bossBulletStickyWave.isReady);
        }

        public void AudioPlayTaunt()
        {
            Audio.Play(audTauntBig, this);
        }

        public void AudioPlayStiltJump()
        {
            Audio.Play(audStiltJump, this);
        }

        /// <summary>
        /// After this, Update and LateUpdate return at once, so the body and rig stop moving.
        /// </summary>
        public void SetIsDefeated()
        {
            _isDefeated = true;
            animInterface.DeathOrbSlamImpact();
        }

        /// <summary>
        /// Entered after a grab finishes: it walks back to the level's idle spot at speed 5 while
        /// more than 7 units away and turns to face world -Z.
        /// </summary>
        [Serializable]
        protected class Idle : MiniStateBase<BossBulletStateChase>
        {
            private Vector3 _walkDirection;

            public override void OnInit()
            {
            }

            public override void OnEnter()
            {
                stateMachine.BossCaughtPlayer = false;
                stateMachine.SetIsDangerous(false);
            }

            public override void OnUpdate(float stateTime)
            {
                _walkDirection = stateMachine.levelHandler.bossIdleTransform.position - transform.position;
                if (_walkDirection.magnitude > 7)
                {
                    stateMachine.SetTargetPosition(stateMachine.levelHandler.bossIdleTransform.position, 5);
                }
                // A Slerp factor of deltaTime times 8 closes about 13% of the remaining angle per
                // frame at 60 fps; the other states use the same pattern.
                stateMachine.SetRotation(Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(-Vector3.forward, Vector3.up), Time.deltaTime * 8f));
            }
        }

        /// <summary>
        /// Wheeled chase that follows the player at a distance-scaled speed. Each frame it checks,
        /// in this order, for leaving to BodySlam, HuntDownPlayer or DestroyField, and otherwise
        /// backs away from a field that is too close or keeps chasing.
        /// </summary>
        [Serializable]
        protected class Chase : MiniStateBase<BossBulletStateChase>
        {
            public float chaseMaxSpeed;
            public float chaseMinSpeed;
            public float avoidFieldSpeed;
            public float maxDistance;
            public float minDistance;

            /// <summary>
            /// Butt-stomp rules: the boss must be farther than this from the current sticky field,
            /// and at least buttStompInterval seconds must have passed since the last stomp.
            /// </summary>
            public float distanceToStickyForButtStomp = 20f;
            public float buttStompInterval = 20f;
            private float _currentDashFieldTimeTarget;

            /// <summary>
            /// Suppresses the red-ground switch to HuntDownPlayer; cleared by OnEnter and after 10
            /// s in the state.
            /// </summary>
            private bool _justWokeIpUp;
            private float _legReleaseTimer;
            private Vector3 _playerDirection;
            private float _playerOnDashFieldTimer;
            private BossBulletDashOrbField _lastField;

            public override void OnInit()
            {
            }

            /// <summary>
            /// Compared with Time.time, so it keeps its value when Chase is left and entered again.
            /// </summary>
            private float _lastButtStompTime;

            public override void OnEnter()
            {
                stateMachine.BossCaughtPlayer = false;
                stateMachine.SetIsDangerous(true);

                _lastField = null;
                _playerOnDashFieldTimer = 0;
                stateMachine.SetIsDangerous(false);
                // The allowed dash-field time is random between half the feet and the feet plus
                // one, capped at 2.5 s: 4 feet draw 2 to 5 and cap to 2 to 2.5, 2 feet give 1 to
                // 2.5, and 1 foot gives 0.5 to 2.
                _currentDashFieldTimeTarget = UnityEngine.Random.Range(stateMachine._activeFeetCount / 2f, stateMachine._activeFeetCount + 1f);
                _currentDashFieldTimeTarget = Mathf.Min(_currentDashFieldTimeTarget, 2.5f);

                _justWokeIpUp = false;

                // If a leg is still stuck from an attack, its release animation gets 2 s, during
                // which OnUpdate does nothing else; otherwise idle plays unless the rig is already
                // in or blending into HuntDown.
                if (stateMachine.animInterface.IsLegStuck())
                {
                    stateMachine.animInterface.PlayReleaseLeg();
                    _legReleaseTimer = 2;
                }
                else
                {
                    if (!stateMachine.animInterface.IsPlayingOrTransitioningToState(Animator.StringToHash("HuntDown")))
                    {
                        stateMachine.animInterface.PlayIdle(0.25f);
                    }
                }
            }

            public void SetJustWokeUp()
            {
                _justWokeIpUp = true;
            }

            public override void OnUpdate(float stateTime)
            {
                _playerDirection = stateMachine.GetPlayerDirection();

                if (_justWokeIpUp && stateTime > 10f) _justWokeIpUp = false;

                // The timer is tested twice so that on the frame it runs out, the update falls
                // through into the chase logic.
                if (_legReleaseTimer > 0)
                {
                    _legReleaseTimer -= Time.deltaTime;
                    if (_legReleaseTimer > 0)
                        return;
                }

                #region.

                // Butt stomp needs a sticky field, arena index 1 or 2, more than 3 destroyed
                // fields, a horizontal distance to the sticky field above
                // distanceToStickyForButtStomp, and buttStompInterval elapsed.
                if (stateMachine.levelHandler.CurrentStickyField != null)
                {
                    if (stateMachine.levelHandler.CurrentArenaIndex == 2 || stateMachine.levelHandler.CurrentArenaIndex == 1)
                    {
                        if (stateMachine.levelHandler.CurrentDestroyedFields > 3)
                        {
                            var distanceToYellowField = Vector3.Distance(stateMachine.levelHandler.CurrentStickyField.transform.position.Flattened(),
                                transform.position.Flattened());
                            if (distanceToYellowField > distanceToStickyForButtStomp)
                            {
                                if (Time.time > _lastButtStompTime + buttStompInterval)
                                {
                                    _lastButtStompTime = Time.time;
                                    stateMachine.ChangeState<BodySlam>();
                                    return;
                                }
                            }
                        }
                    }
                }
                #endregion
                

                #region dash field

                // dashField stays null unless the player is grounded in a dash field this frame.
                BossBulletDashOrbField dashField = null;
                if (stateMachine.GetPlayerIsOnDashField())
                {
                    
                    // Increment the player on dash field timer faster if in a yellow dash field
                    if (stateMachine.GetPlayerOnYellowField())
                        _playerOnDashFieldTimer += Time.deltaTime * 2f;
                    else
                        _playerOnDashFieldTimer += Time.deltaTime;


                    // Each change of field, including the first after entering, adds 0.75 s. The
                    // timer is not reset when the player steps off, so separate visits add up.
                    if (stateMachine.bossBulletDashOrb.LastBulletDashField != _lastField)
                    {
                        _playerOnDashFieldTimer += 0.75f;
                    }
                    _lastField = stateMachine.bossBulletDashOrb.LastBulletDashField;

                    dashField = stateMachine.bossBulletDashOrb.LastBulletDashField;
                }

                // Within 1 unit horizontally the boss switches to hunting at once.
                var playerDirection = stateMachine.GetPlayerDirection();
                if (playerDirection.magnitude < 1f)
                {
                    stateMachine.ChangeState<HuntDownPlayer>();
                    return;
                }

                if (stateMachine.GetIsPlayerInRedStuff() && !_justWokeIpUp)
                {
                    stateMachine.ChangeState<HuntDownPlayer>();
                    return;
                }
                var tooCloseToDashField = false;
                if (dashField != null)
                {
                    // The attack window is a ring: a field between 12.835 and 13.835 units away
                    // starts DestroyField straight away, while a nearer field makes the boss back
                    // off below.
                    const float idealAttackDistance = IdealAttackDistance + 1f;
                    var fieldPosition = dashField.transform.position;
                    var pos = transform.position;
                    var fieldIsInFront = (fieldPosition - pos).Flattened().sqrMagnitude <= idealAttackDistance * idealAttackDistance;
                    tooCloseToDashField = (fieldPosition - pos).Flattened().sqrMagnitude < IdealAttackDistance * IdealAttackDistance;

                    if (fieldIsInFront && !tooCloseToDashField)
                    {
                        stateMachine.ChangeState<DestroyField>();
                        return;
                    }
                }
                // A long enough total stay on dash fields also starts DestroyField, which targets
                // the orb's last field.
                if (_playerOnDashFieldTimer > _currentDashFieldTimeTarget)
                {
                    stateMachine.ChangeState<DestroyField>();
                    return;
                }

                // Too close: the boss faces the field and drives toward a point 50 units past
                // itself on the side away from the field, at avoidFieldSpeed, to reopen the attack
                // distance.
                if (tooCloseToDashField)
                {
                    var directionToField = (transform.position.Flattened() - dashField.transform.position.Flattened()).normalized;
                    stateMachine.SetRotation(Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(-directionToField, Vector3.up), Time.deltaTime * 8f));

                    stateMachine.SetTargetPosition(dashField.transform.position + directionToField * 50, avoidFieldSpeed);
                    return;
                }

                #endregion


                // Chase speed scales with distance: chaseMinSpeed at minDistance or closer,
                // chaseMaxSpeed at maxDistance or beyond, and the average halfway between.
                var frac01 = Mathf.InverseLerp(minDistance, maxDistance, _playerDirection.magnitude);
                var direction = _playerDirection.normalized;

                stateMachine.SetRotation(Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction, Vector3.up), Time.deltaTime * 8f));

                stateMachine.SetTargetPosition(Globals.player.transform.position, Mathf.Lerp(chaseMinSpeed, chaseMaxSpeed, frac01));
            }
        }

        /// <summary>
        /// One-legged chase in which the boss travels by jumping at the player. It leaves for
        /// StiltSlam when the player is caught in a wave, keeps standing on dash fields, or stays
        /// in the red stuff nearby.
        /// </summary>
        [Serializable]
        protected class StiltChase : MiniStateBase<BossBulletStateChase>
        {
            public float bodyInitialHeight = 10;
            /// <summary>
            /// Jump time, in seconds, at which the step sound plays.
            /// </summary>
            public float stepAudioTime = 0.9f;
            private float _currentTauntingDuration;
            private bool _isTaunting;
            private bool _hasTauntJumped;
            private Vector3 _playerDirection;
            private float _stompCoolDown;
            private BossBulletDashOrbField _targetField;
            private float _timeOnWhiteGround;
            /// <summary>
            /// Starts at 0.3 s on entry and shrinks by 0.1 per second, so after 3 s in the state
            /// any time at all on a dash field leads to the slam check.
            /// </summary>
            private float _whiteGroundDurationTarget;

            [SerializeField] private AnimationCurve _jumpMoveCurve;
            [SerializeField] private AnimationCurve _jumpBodyRotCurve;
            [SerializeField] private AnimationCurve _jumpLegRotCurve;

            private float _jumpTimer;
            private Vector3 _jumpStartPos, _jumpTargetPos;
            private Quaternion _jumpStartRot, _jumpTargetRot;

            public override void OnInit()
            {
            }

            public override void OnEnter()
            {
                _targetField = null;
                _timeOnWhiteGround = 0;
                _whiteGroundDurationTarget = .3f;
                _stompCoolDown = 3;
                _jumpStartPos = transform.position;
                _jumpTargetPos = transform.position;
            }

            /// <summary>
            /// Makes the state open with one jump at the player and at least 4 s of taunting;
            /// SetChaseState calls it for a one-legged rig.
            /// </summary>
            public void SetTaunting()
            {
                _isTaunting = true;
                _hasTauntJumped = false;
                _currentTauntingDuration = 4;
            }

            public override void OnUpdate(float stateTime)
            {
                _playerDirection = stateMachine.GetPlayerDirection();

                if (_isTaunting)
                {
                    // A taunt jump moves the body only a quarter of the way to the landing point
                    // when the move curve reaches 1, against 0.6 of the way for a normal jump.
                    if (stateMachine.isJumping)
                    {
                        var prevJumpTimer = _jumpTimer;

                        _jumpTimer += Time.deltaTime;
                        var jumpFrac = _jumpMoveCurve.Evaluate(_jumpTimer);
                        transform.position = Vector3.Lerp(_jumpStartPos, _jumpTargetPos, jumpFrac * 0.25f);
                        stateMachine._bodyRotation = Quaternion.Slerp(_jumpStartRot, _jumpTargetRot, _jumpBodyRotCurve.Evaluate(_jumpTimer));
                        stateMachine.animInterface.animatedLegJoints[0].parent.rotation =
                            Quaternion.Slerp(_jumpStartRot, _jumpTargetRot, _jumpLegRotCurve.Evaluate(_jumpTimer));

                        // The step sound fires on the frame the timer crosses stepAudioTime; the
                        // timer restarts at 0 for each jump, so it plays once per jump whatever
                        // the frame rate.
                        if (prevJumpTimer < stepAudioTime && _jumpTimer >= stepAudioTime)
                        {
                            Audio.Play(stateMachine.audStiltStep, stateMachine);
                        }

                        // When the move curve reaches 1 the jump ends, and _bodyRotation takes the
                        // rig's current body rotation so LateUpdate keeps that pose.
                        if (jumpFrac >= 1f)
                        {
                            stateMachine._bodyRotation = stateMachine.animInterface._bodyParent.rotation;
                            stateMachine.isJumping = false;
                        }
                    }
                    else if (!_hasTauntJumped)
                    {
                        var directionToPlayer = (Globals.player.transform.position - transform.position).Flattened();

                        Audio.Play(stateMachine.audStiltJump, stateMachine);

                        _jumpTimer = 0f;
                        _jumpStartPos = transform.position;
                        _jumpTargetPos = stateMachine.levelHandler.GetPositionOnGround(Globals.player.transform.position);
                        _jumpStartRot = stateMachine.animInterface._bodyParent.rotation;
                        _jumpTargetRot = Quaternion.LookRotation(directionToPlayer);

                        stateMachine.animInterface.StartJump();

                        stateMachine.isJumping = true;
                        _hasTauntJumped = true;
                    }

                    // Taunting ends only after 4 s and once the jump has started; until then the
                    // rest of the update is skipped.
                    if (stateTime > _currentTauntingDuration && _hasTauntJumped)
                    {
                        _isTaunting = false;
                    }
                    return;
                }

                if (stateMachine.playerCaughtInWave)
                {
                    stateMachine.ChangeState<StiltSlam>();
                    return;
                }

                // Points at _targetField when one is set and otherwise at the player, flattened
                // onto the ground plane.
                var playerDirection2 = (_targetField != null ? _targetField.transform.position : Globals.player.transform.position) - transform.position;
                playerDirection2.y = 0;

                _stompCoolDown -= Time.deltaTime;

                if (stateMachine.GetPlayerIsOnDashField())
                    _timeOnWhiteGround += Time.deltaTime;
                else
                    _timeOnWhiteGround = 0f;

                _whiteGroundDurationTarget -= Time.deltaTime * 0.1f;

                // A slam at the field closest to the player also needs that field within 20 units
                // of the boss and no jump in progress.
                if (_timeOnWhiteGround > _whiteGroundDurationTarget)
                {
                    var closestField = stateMachine.levelHandler.GetClosestField(Globals.player.transform.position);

                    if (closestField != null && Vector3.Distance(closestField.transform.position, transform.position) < 20f && !stateMachine.isJumping)
                    {
                        stateMachine.stiltSlam.SetTargetField(closestField);
                        stateMachine.ChangeState<StiltSlam>();
                        return;
                    }
                }

                // Before we start the attack double count the chance to hit a dashable field
                if (_stompCoolDown < 0f)
                {
                    // Each time the cooldown runs out (first after 3 s, then every 1 s), the field
                    // closest to the point halfway to the player is probed, e.g. 12 units out for
                    // a player 24 away. If no field is in range, the 1 s cooldown restarts.
                    var targetHit = transform.position + _playerDirection.normalized * (_playerDirection.magnitude * .5f);
                    var closestField = stateMachine.levelHandler.GetClosestField(targetHit);

                    if (closestField != null && Vector3.Distance(closestField.transform.position, transform.position) < 20f && !stateMachine.isJumping)
                    {
                        stateMachine.stiltSlam.SetTargetField(closestField);
                        stateMachine.ChangeState<StiltSlam>();
                        return;
                    }

                    _stompCoolDown = 1f;
                }

                // A remembered target field is dropped once the player is more than 50 units from
                // it.
                if (_targetField != null)
                {
                    if (Vector3.Distance(_targetField.transform.position, Globals.player.transform.position) > 50f)
                        _targetField = null;
                }

                // Red stuff within 15 units slams without a target field, so StiltSlam aims at the
                // player.
                if (stateMachine.GetIsPlayerInRedStuff() && _playerDirection.magnitude < 15f && !stateMachine.isJumping)
                {
                    stateMachine.ChangeState<StiltSlam>();
                    return;
                }

                //jump attack a dashfield
                if (_targetField != null && playerDirection2.magnitude < 20f && !stateMachine.isJumping)
                {
                    stateMachine.stiltSlam.SetTargetField(_targetField);
                    _targetField = null;
                    stateMachine.ChangeState<StiltSlam>();
                    return;
                }

                // Mid-jump the body follows the same curves as the taunt jump but covers 60% of
                // the distance: a landing point 40 units away moves the body 24 units by the time
                // the curve reaches 1.
                if (stateMachine.isJumping)
                {
                    var prevJumpTimer = _jumpTimer;

                    _jumpTimer += Time.deltaTime;
                    var jumpFrac = _jumpMoveCurve.Evaluate(_jumpTimer);
                    transform.position = Vector3.Lerp(_jumpStartPos, _jumpTargetPos, jumpFrac * 0.6f);
                    stateMachine._bodyRotation = Quaternion.Slerp(_jumpStartRot, _jumpTargetRot, _jumpBodyRotCurve.Evaluate(_jumpTimer));
                    stateMachine.animInterface.animatedLegJoints[0].parent.rotation = Quaternion.Slerp(_jumpStartRot, _jumpTargetRot, _jumpLegRotCurve.Evaluate(_jumpTimer));
                    
                    if (prevJumpTimer < stepAudioTime && _jumpTimer >= stepAudioTime)
                    {
                        Audio.Play(stateMachine.audStiltStep, stateMachine);
                    }
                    
                    if (jumpFrac >= 1f)
                    {
                        stateMachine._bodyRotation = stateMachine.animInterface._bodyParent.rotation;
                        stateMachine.isJumping = false;
                        return;
                    }
                }
                else
                {
                    var directionToPlayer = (Globals.player.transform.position - transform.position).Flattened();

                    // New jumps start only when the player is at least 10 units away horizontally;
                    // closer than that, no movement is requested.
                    if (directionToPlayer.magnitude >= 10)
                    {
                        Audio.Play(stateMachine.audStiltJump, stateMachine);

                        _jumpTimer = 0f;
                        _jumpStartPos = transform.position;
                        _jumpTargetPos = stateMachine.levelHandler.GetPositionOnGround(Globals.player.transform.position);
                        _jumpStartRot = stateMachine.animInterface._bodyParent.rotation;
                        _jumpTargetRot = Quaternion.LookRotation(directionToPlayer);

                        stateMachine.animInterface.StartJump();

                        stateMachine.isJumping = true;
                    }
                }
            }
        }

        /// <summary>
        /// Jump slam for the one-legged boss. It jumps toward a target, then either grabs the
        /// player or lands into SlamStun, and SlamStun moves on to Stuck when the target field was
        /// sticky.
        /// </summary>
        [Serializable]
        protected class StiltSlam : MiniStateBase<BossBulletStateChase>
        {
            private enum SlamState
            {
                Jump,
                SlamStun,
                Stuck,
                GrabPlayer,
            }

            public float slamDuration;
            public float slamStunDuration;
            public AnimationCurve bodyMoveCurve;
            [SerializeField] private AnimationCurve _jumpBodyRotCurve;
            [SerializeField] private AnimationCurve _jumpLegRotCurve;
            public CameraShakeSettingsBase stiltSlamShake;
            private SlamState _currentSlamState;
            private float _slamTimer;
            private Vector3 _startPosition;
            private BossBulletDashOrbField _targetField;
            private bool _targetIsSticky;
            private Vector3 _targetPosition;
            private bool _trackPlayer;
            private bool _hasShaken;

            private Quaternion _jumpStartRot, _jumpTargetRot;

            public RumbleSettings rumbleStiltSlam;
            public CameraShakeSettingsBase shakeStiltSlam;
            public RumbleSettings rumbleThrowOutPlayer;

            /// <summary>
            /// Must be called before ChangeState&lt;StiltSlam&gt;, because OnEnter reads
            /// _targetField; OnExit clears it, so every entry needs it set again.
            /// </summary>
            public void SetTargetField(BossBulletDashOrbField field)
            {
                _targetPosition = stateMachine.levelHandler.GetPositionOnGround(field.transform.position);
                _targetField = field;
            }

            public override void OnEnter()
            {
                _hasShaken = false;
                _startPosition = transform.position;
                _currentSlamState = SlamState.Jump;
                _slamTimer = 0f;
                Audio.Play(stateMachine.audStiltAnticipation, stateMachine);


                // Without a field the slam is never treated as sticky.
                if (_targetField == null)
                {
                    // Without a field the landing point lies toward the player and at most 25
                    // units away: a player 40 units off gives a landing 25 units out.
                    _targetIsSticky = false;
                    var playerDirection = stateMachine.GetPlayerDirection();
                    _targetPosition = stateMachine.levelHandler.GetPositionOnGround(transform.position + playerDirection.normalized *
                        Mathf.Min(playerDirection.magnitude, 25));
                }
                else
                {
                    _targetIsSticky = _targetField.isSticky;
                }

                // The jump follows the player's ground position each frame only if, at the start,
                // the player was caught in a wave and within 35 units.
                if (stateMachine.playerCaughtInWave && Vector3.Distance(transform.position, Globals.player.transform.position) < 35f)
                {
                    _trackPlayer = true;
                }
                else
                {
                    _trackPlayer = false;
                }

                _jumpStartRot = stateMachine.animInterface._bodyParent.rotation;
                _jumpTargetRot = Quaternion.LookRotation(Vector3Extensions.Flattened(Globals.player.transform.position - transform.position));

                stateMachine.animInterface.StartJumpAttack(_targetField);
            }

            /// <summary>
            /// Every exit counts as a destroyed field on the level handler, including slams without
            /// a target field and grabs.
            /// </summary>
            public override void OnExit()
            {
                _targetField = null;
                stateMachine.levelHandler.IncrementFieldsDestroyed();
            }


            public override void OnUpdate(float stateTime)
            {
                _slamTimer += Time.deltaTime;

                switch (_currentSlamState)
                {
                    case SlamState.Jump:
                        if (_trackPlayer)
                        {
                            _targetPosition = stateMachine.levelHandler.GetPositionOnGround(Globals.player.transform.position);
                        }

                        // Position samples bodyMoveCurve in raw seconds, while the landing test
                        // uses _slamTimer divided by slamDuration, so landing fires at
                        // slamDuration seconds whatever the curve's length.
                        var frac = _slamTimer / slamDuration;
                        transform.position = Vector3.Lerp(_startPosition, _targetPosition, bodyMoveCurve.Evaluate(_slamTimer));
                        stateMachine._bodyRotation = Quaternion.Slerp(_jumpStartRot, _jumpTargetRot, _jumpBodyRotCurve.Evaluate(_slamTimer));
                        stateMachine.animInterface.animatedLegJoints[0].parent.rotation =
                            Quaternion.Slerp(_jumpStartRot, _jumpTargetRot, _jumpLegRotCurve.Evaluate(_slamTimer));

                        if (frac >= 1)
                        {
                            RumbleManager.Rumble(rumbleStiltSlam, stateMachine.gameObject);
                            CameraShakeManager.Shake(shakeStiltSlam);
                            Audio.Play(stateMachine.audCreateShockwave, stateMachine);
                            UniverseEvent.Trigger(stateMachine.evtCreateShockwave, stateMachine, nameof(stateMachine.evtCreateShockwave));

                            var distanceToPlayer = Vector3.Distance(stateMachine.transform.position, Globals.player.transform.position);
                            // A grab needs the target field to be absent or non-sticky, plus
                            // either the player caught in a wave within 6 units or within 4 units
                            // while the orb is neither dashing nor charging (&& binds before ||).
                            if (_targetField == null || !_targetField.isSticky)
                            {
                                if ((stateMachine.playerCaughtInWave && distanceToPlayer < 6) ||
                                    distanceToPlayer < 4 && stateMachine.bossBulletDashOrb.IsDashing == false &&
                                    stateMachine.bossBulletDashOrb.IsChargingDash == false)
                                {
                                    _currentSlamState = SlamState.GrabPlayer;
                                    CatchPlayer();
                                    _slamTimer = 0;

                                    stateMachine._isThrowingOutPlayer = true;

                                    return;
                                }
                            }

                            // PlayStunned
                            _currentSlamState = SlamState.SlamStun;
                            // A non-grab landing destroys the target field and spawns a blast wave
                            // and a sticky wave, with a random height of 5 to 8, at the landing
                            // spot whenever their pools have a free entry.
                            stateMachine._bodyRotation = stateMachine.animInterface._bodyParent.rotation;

                            _slamTimer = 0f;

                            if (_targetField != null)
                            {
                                _targetField.DestroyField();
                            }

                            stateMachine.GetFreeBlastWave()?.Init(stateMachine.bossBulletDashOrb, stateMachine,
                                stateMachine.levelHandler.GetPositionOnGround(transform.position));

                            var sticky = stateMachine.GetFreeStickyWave();
                            if (sticky != null)
                            {
                                sticky.Init(4f, stateMachine, stateMachine.levelHandler.GetPositionOnGround(transform.position), Random.Range(5, 8f));
                                stateMachine.AddWave(sticky);
                            }
                        }
                        break;
                    case SlamState.SlamStun:
                    {
                        if (_hasShaken == false)
                        {
                            _hasShaken = true;
                            CameraShakeManager.Shake(stiltSlamShake);
                        }

                        // A sticky target holds the boss: it moves to Stuck, the orb auto-aims at
                        // the field and the field stops being sticky, so on the next frame the
                        // Stuck case runs once.
                        if (_targetIsSticky)
                        {
                            _currentSlamState = SlamState.Stuck;
                            stateMachine.bossBulletDashOrb.SetAutoAimTarget(_targetField.transform);

                            _targetField.SetIsSticky(false);
                        }
                        else
                        {
                            if (_slamTimer / slamStunDuration >= 1f)
                            {
                                stateMachine.ChangeState<StiltChase>();
                            }
                        }
                        break;
                    }
                    case SlamState.Stuck:
                        // PlayWounded
                        stateMachine.StopAllWaves();
                        stateMachine.ChangeState<StiltWounded>();
                        break;
                    case SlamState.GrabPlayer:
                        // The throw-out happens 1.25 s after landing, and at 2.5 s the grab ends
                        // with the feet reset and the boss idling.
                        if (stateMachine._isThrowingOutPlayer && _slamTimer > 1.25f)
                        {
                            stateMachine.levelHandler.ThrowOutPlayer();
                            stateMachine._isThrowingOutPlayer = false;
                        }

                        if (_slamTimer > 2.5f)
                        {
                            stateMachine.ResetFeet();
                            stateMachine.ChangeState<Idle>();
                        
                            stateMachine.BossCaughtPlayer = false;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Takes the orb away and freezes the player, records the grab's start pose for
            /// LateUpdate's sweep, switches to the warp camera, and releases any leg still holding
            /// the player so LateUpdate stops pinning it.
            /// </summary>
            private void CatchPlayer()
            {
                RumbleManager.Rumble(rumbleThrowOutPlayer, stateMachine.gameObject);
                
                stateMachine.BossCaughtPlayer = true;
                stateMachine.SetIsDangerous(false);
                stateMachine.animInterface.PlayOneLegGrabPlayer();

                stateMachine.StopAllWaves();

                Globals.player.RemoveOrb();
                Globals.player.Freeze();
                Globals.player.FreezePhysics();

                Globals.player.playerAnimation.PlayGrabbedByBoss();
                stateMachine._playerGrabStartPosition = Globals.player.transform.position;
                stateMachine._playerGrabStartRotation = Globals.player.playerAnimation.transform.rotation;
                stateMachine._isThrowingOutPlayer = true;
                stateMachine._playerGrabFrac = 0f;
                stateMachine.cameraHandler.TransitionToWarpCam();

                if (stateMachine._legCaughtPlayer != null)
                {
                    stateMachine._legCaughtPlayer.ResetAfterOnlyAttached();
                    stateMachine._legCaughtPlayer = null;
                }
            }
        }

        /// <summary>
        /// Stuck stilt that drives the breaking-free intensity every frame. Its own code never
        /// changes state; FootDestroyed, which switches to Defeated or LooseFoot, ends it, and
        /// OnExit removes the orb auto-aim that StiltSlam set.
        /// </summary>
        [Serializable]
        protected class StiltWounded : MiniStateBase<BossBulletStateChase>
        {
            public override void OnEnter()
            {
                stateMachine.cameraHandler.TransitionToBossDamageCamera_stilt();
                Audio.Play(stateMachine.audStiltCaught, stateMachine);
                Audio.Stop(stateMachine.aud1LegMachine, stateMachine);
            }

            public override void OnInit()
            {
            }

            public override void OnExit()
            {
                stateMachine.bossBulletDashOrb.SetAutoAimTarget(null);
            }

            public override void OnUpdate(float stateTime)
            {
                stateMachine.paramBreakingFreeIntensity.Set(stateMachine.GetStuckAudioIntensity());
            }
        }

        /// <summary>
        /// Death sequence. OnEnter stops the machine sounds, saves, shrinks fields around the
        /// player and crashes the orb; once orbSlamDownDuration seconds pass, OnUpdate explodes the
        /// orb and marks the fight done, a single time.
        /// </summary>
        [Serializable]
        protected class Defeated : MiniStateBase<BossBulletStateChase>
        {
            public float orbSlamDownDuration = 3f;
            private float _stateTime;
            private bool _warpPointRevealed;

            public RumbleSettings rumbleBossDies;
            public RumbleSettings rumbleOrbSlamDown;
            
            public override void OnEnter()
            {
                RumbleManager.Rumble(rumbleBossDies, stateMachine.gameObject);
                
                stateMachine.levelHandler.ShrinkAllFields(Globals.player.transform.position, 60, 2.5f);

                stateMachine.levelHandler.outOfArenaWorms.SetIsActive(false);
                Audio.Play(stateMachine.audBossDies, stateMachine);
                Audio.Stop(stateMachine.audStiltCaught, stateMachine);

                Audio.Stop(stateMachine.aud1LegMachine, stateMachine);
                
                UniverseEvent.Trigger(stateMachine.evtBossDies, stateMachine, nameof(stateMachine.evtBossDies));

                if (stateMachine.audioMachine)
                {
                    stateMachine.audioMachine.EndMachine();
                    Audio.Stop(stateMachine.audSpinningWheels, stateMachine);
                }

                stateMachine.animInterface.PlayDeath(() => stateMachine.cameraHandler.TransitionToBossDefeated());
                SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.bulletAbilityUnlocked, false);
               
                stateMachine.cameraHandler.TransitionToBossDyingCamera();
                Vector3 bossPos = transform.position;
                // The crash direction is halfway (Slerp at 0.5) between the reverse of the dash
                // direction and the direction to the arena centre, 10 units from the boss;
                // LooseFoot builds the same point.
                Vector3 bossDashDirection = stateMachine.bossBulletDashOrb.DashDirection.Flattened().normalized;
                Vector3 dirToCenter = stateMachine.levelHandler.arenaCenterTransform.position - bossPos;
                Quaternion orgRot = Quaternion.LookRotation(bossDashDirection * -1);
                Quaternion targetRot = Quaternion.LookRotation(dirToCenter);
                Vector3 impactDirection = Quaternion.Slerp(orgRot, targetRot, .5f) * Vector3.forward;

                stateMachine.bossBulletDashOrb.Crash(bossPos + impactDirection * 10f, 2f, true);
            }

            public override void OnUpdate(float stateTime)
            {
                // _stateTime is a separate counter that OnEnter does not reset, and
                // _warpPointRevealed limits the reveal to one time.
                _stateTime += Time.deltaTime;
                if (!_warpPointRevealed && _stateTime > orbSlamDownDuration)
                {
                    RumbleManager.Rumble(rumbleOrbSlamDown, stateMachine.gameObject);
                    
                    _warpPointRevealed = true;
                    Audio.Play(stateMachine.audWarpPointReveal, stateMachine);
                    stateMachine.bossBulletDashOrb.Explode();
                    stateMachine.levelHandler.SetBossFightDone(true);
                }
            }
        }

        /// <summary>
        /// Slams down for slamDownDuration, spawns a blast wave and a sticky wave, then after
        /// raiseUpDuration either goes Furious or returns to chase.
        /// </summary>
        [Serializable]
        protected class BodySlam : MiniStateBase<BossBulletStateChase>
        {
            private enum State
            {
                SlamDown,
                RaiseUp
            }

            public float slamDownDuration = 1;
            public float raiseUpDuration = 1;
            [ClampedCurve] public AnimationCurve slamDownCurve;
            [ClampedCurve] public AnimationCurve raiseUpCurve;
            private State _state;
            private float _timer;
            public CameraShakeSettingsBase slamShake;
            public RumbleSettings rumbleButtStomp;

            public override void OnInit()
            {
            }

            public override void OnEnter()
            {
                _state = State.SlamDown;
                _timer = 0f;
                stateMachine.animInterface.PlayBodySlam();
                Audio.Play(stateMachine.audPreWormAttack, stateMachine);
            }

            public override void OnUpdate(float stateTime)
            {
                _timer += Time.deltaTime;
                switch (_state)
                {
                    case State.SlamDown:
                        if (_timer / slamDownDuration > 1f)
                        {
                            Audio.Stop(stateMachine.audPreWormAttack, stateMachine);
                            Audio.Play(stateMachine.audCreateShockwave, stateMachine);
                            UniverseEvent.Trigger(stateMachine.evtCreateShockwave, stateMachine, nameof(stateMachine.evtCreateShockwave));
                            

                            CameraShakeManager.Shake(slamShake);
                            
                            
                            RumbleManager.Rumble(rumbleButtStomp, stateMachine.gameObject);
                            _timer = 0;
                            _state = State.RaiseUp;

                            var blastWave = stateMachine.GetFreeBlastWave();
                            if (blastWave != null)
                            {
                                blastWave.Init(stateMachine.bossBulletDashOrb, stateMachine, stateMachine.levelHandler.GetPositionOnGround(transform.position));
                            }

                            var stickyWave = stateMachine.GetFreeStickyWave();
                            if (stickyWave != null)
                            {
                                stickyWave.Init(4f, stateMachine, stateMachine.levelHandler.GetPositionOnGround(transform.position));
                                stateMachine.AddWave(stickyWave);
                            }
                        }
                        break;
                    case State.RaiseUp:
                        if (_timer > raiseUpDuration)
                        {
                            // Furious.StateCount counts entries into Furious, so slams alternate:
                            // at an even count, including 0, the boss goes Furious and the count
                            // becomes odd; at an odd count it chases. QuickSwitch follows
                            // ChangeState because Furious.OnEnter sets the anticipation back to
                            // anticipateDuration.
                            if (stateMachine.furious.StateCount % 2 == 0)
                            {
                                stateMachine.ChangeState<Furious>();
                                stateMachine.furious.QuickSwitch();
                            }
                            else
                            {
                                stateMachine.SetChaseState();
                            }
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Dangerous pursuit: coming within 1 unit triggers the full grab. It returns to chase when
        /// the player stands on a dash field that is close enough or stands on fields long enough,
        /// or after 6 s.
        /// </summary>
        [Serializable]
        protected class HuntDownPlayer : MiniStateBase<BossBulletStateChase>
        {
            public float aimSpeed = 3.0f;
            public float approachSpeedMax = 5f;
            public float approachSpeedMin = 5f;
            private Vector3 _playerDirection;

            private BossBulletDashOrbField _lastDashField;
            private float _playerOnDashFieldTimer;
            
            public RumbleSettings rumbleHuntDown;

            public override void OnEnter()
            {
                stateMachine.SetIsDangerous(true);
                stateMachine.animInterface.PlayHuntDown();
                _playerOnDashFieldTimer = 0;
                Audio.Play(stateMachine.audHuntDownPlayer, stateMachine);
                
                RumbleManager.Rumble(rumbleHuntDown, stateMachine.gameObject);
            }

            public override void OnExit()
            {
                RumbleManager.StopRumble(rumbleHuntDown, stateMachine.gameObject);
            }

            public override void OnUpdate(float stateTime)
            {
                var distanceToPlayer = stateMachine.GetPlayerDirection();
                if (distanceToPlayer.magnitude < 1f)
                {
                    UniverseEvent.Trigger(stateMachine.evtCaughtPlayer, stateMachine, nameof(stateMachine.evtCaughtPlayer));
                    stateMachine.ChangeState<CaughtPlayer>();
                    return;
                }

                _playerDirection = stateMachine.GetPlayerDirection();

                stateMachine.SetRotation(Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(_playerDirection.normalized, Vector3.up),
                    Time.deltaTime * aimSpeed));

                // aggro when dash field is charged
                if (stateMachine.GetPlayerIsOnDashField())
                {
                    if (stateMachine.GetPlayerOnYellowField())
                        _playerOnDashFieldTimer += Time.deltaTime * 2f;
                    else
                        _playerOnDashFieldTimer += Time.deltaTime;

                    if (stateMachine.bossBulletDashOrb.LastBulletDashField != _lastDashField)
                    {
                        _playerOnDashFieldTimer += 0.75f;
                    }
                    _lastDashField = stateMachine.bossBulletDashOrb.LastBulletDashField;

                    // The radius here is 17.835, wider than Chase's 13.835, so any field inside it
                    // hands control back to chase.
                    var idealAttackDistance = IdealAttackDistance + 5f;
                    var fieldIsInFront = (_lastDashField.transform.position - transform.position).Flattened().sqrMagnitude < idealAttackDistance * idealAttackDistance;
                    if (fieldIsInFront)
                    {
                        stateMachine.SetChaseState();
                        return;
                    }

                    // A fixed 2 s threshold, with the same yellow-field doubling and 0.75 s per
                    // new field as Chase.
                    if (_playerOnDashFieldTimer > 2f)
                    {
                        stateMachine.SetChaseState();
                        return;
                    }
                }

                // Movement starts after 0.6 s; the speed is approachSpeedMax at 20 units or more
                // and approachSpeedMin at 8 or less, and both default to 5.
                if (stateTime > .6f)
                {
                    var frac01 = Mathf.Lerp(approachSpeedMax, approachSpeedMin, Mathf.InverseLerp(20f, 8f, _playerDirection.magnitude));
                    stateMachine.SetTargetPosition(Globals.player.transform.position, frac01);
                }

                if (stateTime > 6f)
                {
                    stateMachine.SetChaseState();
                }
            }
        }

        /// <summary>
        /// Reaction to a lost foot: crashes the orb, shrinks fields and resets DestroyField's
        /// counter, then pushes the body along the dash direction before re-arming the arena and
        /// choosing the next state.
        /// </summary>
        [Serializable]
        protected class LooseFoot : MiniStateBase<BossBulletStateChase>
        {
            public float moveAwaySpeed;
            [ClampedCurve] public AnimationCurve moveAwaySpeedCurve;

            public CameraShakeSettingsBase shakeLooseFoot;
            public RumbleSettings rumbleLooseFoot;
            private bool _didResetFields;
            private Vector3 _moveDirection;

            public override void OnEnter()
            {
                var bossPos = transform.position;
                var dashDirection = stateMachine.bossBulletDashOrb.DashDirection.Flattened().normalized;
                var dirToCenter = stateMachine.levelHandler.arenaCenterTransform.position - bossPos;
                var orgRot = Quaternion.LookRotation(dashDirection * -1);
                var targetRot = Quaternion.LookRotation(dirToCenter);
                var impactDirection = Quaternion.Slerp(orgRot, targetRot, .5f) * Vector3.forward;

                _moveDirection = dashDirection.normalized;

                stateMachine.bossBulletDashOrb.Crash(bossPos + impactDirection * 10f, 2f, true);

                stateMachine.levelHandler.ShrinkAllFields(Globals.player.transform.position, 60, 2.5f);
                
                _didResetFields = false;
                stateMachine.destroyField.SetFieldsDestroyed(0);

                CameraShakeManager.Shake(shakeLooseFoot);
                RumbleManager.Rumble(rumbleLooseFoot, stateMachine.gameObject);

                
                Audio.Play(stateMachine.audBossDamaged, stateMachine);
                
                UniverseEvent.Trigger(stateMachine.evtBossDamaged, stateMachine, nameof(stateMachine.evtBossDamaged));
            }

            public override void OnUpdate(float stateTime)
            {
                // Speed follows moveAwaySpeedCurve over the first 2.5 s, since stateTime divided
                // by 2.5 runs from 0 to 1; at 1.25 s the curve is sampled at 0.5.
                float speed = moveAwaySpeed * moveAwaySpeedCurve.Evaluate(stateTime / 2.5f);
                stateMachine.SetTargetPosition(transform.position + _moveDirection * 50f, speed);
                
                if (stateTime > 2.5f && _didResetFields == false)
                {
                    // ActivateArena receives the feet minus one, a single time, after 2.5 s; with
                    // 3 feet left that is 2.
                    stateMachine.levelHandler.ActivateArena(stateMachine._activeFeetCount - 1);
                    _didResetFields = true;
                }

                if (stateTime > 3f)
                {
                    // In this case last leg destroyed
                    if (stateMachine.animInterface.GetActiveLegCount() == 1)
                    {
                        // A one-legged rig waits until 4 s, then enters the stilt chase and its
                        // camera; any other rig goes Furious at 3 s.
                        if (stateTime > 4)
                        {
                            stateMachine.SetChaseState();
                            stateMachine.cameraHandler.TransitionToBattleSTILTCamera();
                        }
                    }
                    else
                    {
                        stateMachine.ChangeState<Furious>();
                    }
                }
            }
        }

        /// <summary>
        /// Leg attack on the dash field the orb last touched: Anticipation, then GotoField, then
        /// DestroyField. A normal field leaves the boss Stunned briefly; a sticky one leads to
        /// PositionBody and then FootStuck until its timer runs out.
        /// </summary>
        [Serializable]
        protected class DestroyField : MiniStateBase<BossBulletStateChase>
        {
            private enum State
            {
                Anticipation,
                GotoField,
                DestroyField,
                PositionBody,
                FootStuck,
                Stunned,
            }

            public float bodyHeight = 8f;
            public float approachSpeed = 4f;
            public float anticipationDuration;
            [FormerlySerializedAs("stompDownDuration")] public float stompStepDuration = .5f;
            public float stompStunDuration = .5f;
            public float footCaughtDuration = .5f;
            public CameraShakeSettingsBase stompShake;
            private float _currentAnticipationDuration;
            private float _currentFootCaughtDuration;
            private bool _didLooseFoot;
            private int _fieldDestroyedCount;
            private Vector3 _playerDirection;
            private State _state;
            private float _stateTimer;
            private float _throwPlayerTimer;
            private bool _stickyField;
            private Vector3 _targetBodyPosition;
            private BossBulletDashOrbField _targetField;
            private float _currentStompStunDuration;

            public RumbleSettings rumbleDestroyField;

            private int _attackLegIndex;

            public override void OnEnter()
            {
                // The stun time is reset on every entry because a close, grounded player halves it
                // below.
                _currentStompStunDuration = stompStunDuration;

                // _targetField comes from the orb's last field and is dereferenced straight away;
                // Chase reaches this state only after the player has stood on a dash field.
                _targetField = stateMachine.bossBulletDashOrb.LastBulletDashField;
                _stickyField = _targetField.isSticky;
                // Only sticky fields hold the foot, so a non-sticky one gets 0 s; non-sticky
                // fields also halve the anticipation.
                _currentFootCaughtDuration = _targetField.isSticky ? footCaughtDuration : 0;

                _stateTimer = 0f;
                _state = State.Anticipation;

                _currentAnticipationDuration = _stickyField ? anticipationDuration : anticipationDuration / 2;
                
                _didLooseFoot = false;

                var directionToDashField = (_targetField.transform.position - transform.position).Flattened();
                // The leg parent turns toward the field over the anticipation time plus 0.5 s, and
                // the leg closest to that direction is chosen to attack.
                stateMachine.animInterface.StartLegParentRotation(directionToDashField, _currentAnticipationDuration + 0.5f, true);

                _attackLegIndex = stateMachine.animInterface.GetIndexOfClosestLegToDirection(directionToDashField);

                stateMachine.animInterface.SetFollowAnimLegIndex(_attackLegIndex);
                stateMachine.animInterface.PlayLegAttackAnticipation();

                Audio.Play(stateMachine.audTauntMedium, stateMachine);

                _throwPlayerTimer = 0;

                UniverseEvent.Trigger(stateMachine.evtLegBeginAttack, stateMachine, nameof(stateMachine.evtLegBeginAttack));
            }

            /// <summary>
            /// The field counter advances on every exit, but the level handler is told only from
            /// the second exit after a reset, and never when the attack cost a foot: after
            /// SetFieldsDestroyed(0), the first exit makes it 1 and reports nothing, the second
            /// reports.
            /// </summary>
            public override void OnExit()
            {
                stateMachine.bossBulletDashOrb.SetAutoAimTarget(null);
                _fieldDestroyedCount++;

                if (_didLooseFoot == false && _fieldDestroyedCount > 1)
                {
                    stateMachine.levelHandler.IncrementFieldsDestroyed();
                }
                
                stateMachine.cameraHandler.TransitionToBattleCamera();
            }

            public override void OnUpdate(float stateTime)
            {
                _playerDirection = stateMachine.GetPlayerDirection();

                // If the field reference becomes null, the attack is dropped for chase.
                if (_targetField == null)
                {
                    stateMachine.SetChaseState();
                    return;
                }

                var directionToDashField = (_targetField.transform.position - transform.position).Flattened();
                var distanceToDashField = directionToDashField.magnitude;
                stateMachine.SetRotation(Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(directionToDashField.normalized, Vector3.up),
                    Time.deltaTime * 8f));
                _stateTimer += Time.deltaTime;

                switch (_state)
                {
                    case State.GotoField:
                        // While approaching, red stuff sends the boss hunting, and a player more
                        // than 35 units from the field cancels the attack.
                        if (stateMachine.GetIsPlayerInRedStuff())
                        {
                            stateMachine.ChangeState<HuntDownPlayer>();
                            return;
                        }

                        if (Vector3.Distance(Globals.player.transform.position, _targetField.transform.position) > 35f)
                        {
                            stateMachine.SetChaseState();
                            return;
                        }

                        stateMachine.SetTargetPosition(_targetField.transform.position, approachSpeed);

                        // Striking starts within 14.835 units of the field.
                        if (distanceToDashField < (IdealAttackDistance + 2f))
                        {
                            ChangeState(State.DestroyField);
                        }
                        break;
                    case State.DestroyField:
                        // After stompStepDuration the field is destroyed; sticky fields lead to
                        // PositionBody and others to Stunned. _stickyField was read again from the
                        // field when this phase began.
                        if (_stateTimer > stompStepDuration)
                        {
                            RumbleManager.Rumble(rumbleDestroyField, stateMachine.gameObject);
                            CameraShakeManager.Shake(stompShake);
                            ChangeState(_stickyField ? State.PositionBody : State.Stunned);
                            _targetField.DestroyField(true);

                            if (_stickyField)
                            {
                                Audio.Play(stateMachine.audLegAttackAmber, stateMachine);
                                UniverseEvent.Trigger(stateMachine.evtLegHitAmber, stateMachine, nameof(stateMachine.evtLegHitAmber));
                            }
                            else
                            {
                                Audio.Play(stateMachine.audLegAttackNormal, stateMachine);
                                UniverseEvent.Trigger(stateMachine.evtLegHitNormal, stateMachine, nameof(stateMachine.evtLegHitNormal));
                            }

                            if (Globals.player.IsOnGround)
                            {
                                var distanceToPlayer = stateMachine.GetPlayerDirection().magnitude;
                                if (distanceToPlayer < 10)
                                {
                                    // A grounded player within 10 units halves the stun, so 0.5 s
                                    // becomes 0.25 s.
                                    _currentStompStunDuration = stompStunDuration * .5f;
                                }
                            }
                        }
                        break;
                    case State.Stunned:
                        if (_stateTimer > _currentStompStunDuration)
                        {
                            stateMachine.SetChaseState();
                        }
                        break;
                    case State.FootStuck:
                        // The timer gains deltaTime at the top of OnUpdate. While the orb dashes
                        // against the boss-to-player direction (dot below zero), the same amount
                        // is taken off again, so the timer holds still. A force dash past the
                        // limit removes 1 s, and once the timer exceeds _currentFootCaughtDuration
                        // the foot frees and the boss chases.
                        var value = 0f;
                        if (stateMachine.bossBulletDashOrb.IsDashing)
                        {
                            value = Vector3.Dot(_playerDirection.normalized, stateMachine.bossBulletDashOrb.DashDirection.normalized);
                        }
                        stateMachine.paramBreakingFreeIntensity.Set(stateMachine.GetStuckAudioIntensity());
                        _stateTimer += value < 0f ? -Time.deltaTime : 0f;

                        if (_stateTimer > _currentFootCaughtDuration && stateMachine.bossBulletDashOrb.IsForceDashActive())
                        {
                            _stateTimer -= 1f;
                        }

                        if (_stateTimer > _currentFootCaughtDuration)
                        {
                            Audio.Play(stateMachine.audLegAmberFree, stateMachine);
                            stateMachine.SetChaseState();
                        }

                        // If a leg has the player, the throw animation starts on the first frame
                        // and ThrowPlayer runs once 1.33 s later.
                        if (stateMachine._legCaughtPlayer != null)
                        {
                            if (_throwPlayerTimer == 0)
                            {
                                stateMachine._legCaughtPlayer.StartThrowAnimation();
                            }

                            _throwPlayerTimer += Time.deltaTime;
                            if (stateMachine._didThrowPlayer == false && _throwPlayerTimer > 1.33f)
                            {
                                stateMachine.ThrowPlayer();
                                _throwPlayerTimer = 0;
                                return;
                            }
                        }
                        break;
                    case State.Anticipation:
                        if (_stateTimer > _currentAnticipationDuration)
                        {
                            ChangeState(State.GotoField);
                        }
                        break;
                    case State.PositionBody:
                        var current = transform.position;
                        var err = (_targetBodyPosition - current).Flattened();

                        if (err.magnitude > 1)
                        {
                            // PositionBody speed is three times the remaining horizontal gap,
                            // capped at 50, so a 10-unit gap gives 30; within 1 unit the foot
                            // becomes stuck.
                            var speed = Mathf.Min(50f, err.magnitude * 3);
                            stateMachine.SetTargetPosition(_targetBodyPosition, speed);
                        }
                        else
                        {
                            ChangeState(State.FootStuck);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Resets the phase timer and runs the entry actions of the new phase; Anticipation,
            /// GotoField and Stunned have none.
            /// </summary>
            private void ChangeState(State newState)
            {
                _state = newState;
                _stateTimer = 0f;
                switch (_state)
                {
                    case State.DestroyField:
                        _stickyField = _targetField.isSticky;

                        if (_stickyField)
                        {
                            stateMachine.animInterface.PlayLegAttackSticky(_targetField);
                        }
                        else
                        {
                            stateMachine.animInterface.PlayLegAttack();
                        }

                        UniverseEvent.Trigger(stateMachine.evtLegBeginAttack, stateMachine, nameof(stateMachine.evtLegBeginAttack));
                        break;
                    case State.PositionBody:
                        var targetFieldPosition = _targetField.transform.position;
                        // If the rig reports the field as obscured, the body goes to the fixed
                        // offset from GetUnobscuredPosition and the leg parent turns back to face
                        // the field; otherwise the body stands 12 units from the field on the side
                        // it approached from.
                        if (stateMachine.animInterface.IsFieldObscured(targetFieldPosition))
                        {
                            _targetBodyPosition = GetUnobscuredPosition(12);
                            stateMachine.animInterface.StartLegParentRotation(_targetField.transform.position - _targetBodyPosition, 1.5f, true,
                                _attackLegIndex);
                        }
                        else
                        {
                            var dirFromBossToDashField = transform.position - _targetField.transform.position;
                            _targetBodyPosition = targetFieldPosition + dirFromBossToDashField.normalized * 12f;
                        }
                        break;
                    case State.FootStuck:
                        stateMachine.bossBulletDashOrb.SetAutoAimTarget(_targetField.transform);
                        stateMachine.cameraHandler.TransitionToBossDamageCamera();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                    case State.Anticipation:
                        break;
                    case State.GotoField:
                        break;
                    case State.Stunned:
                        break;
                }
            }

            /// <summary>
            /// The offset direction is (±0.4, 0, -1) normalised, with +0.4 when the player is at a
            /// lower x than the boss; at distance 12 that places the body about (4.46, 0, -11.14)
            /// from the field.
            /// </summary>
            private Vector3 GetUnobscuredPosition(float distance)
            {
                var dashFieldPosition = _targetField.transform.position;
                var val = (Globals.player.transform.position - transform.position).x < 0f ? .4f : -.4f;
                var directionFromFieldToPreAttack = new Vector3(val, 0, -1).normalized;

                return dashFieldPosition + directionFromFieldToPreAttack * distance;
            }

            /// <summary>
            /// LooseFoot sets this to 0, so the first field destroyed after a lost foot is not
            /// reported.
            /// </summary>
            public void SetFieldsDestroyed(int count)
            {
                _fieldDestroyedCount = count;
            }

            public void SetDidLooseFoot()
            {
                _didLooseFoot = true;
            }
        }

        /// <summary>
        /// Spawns a blast wave on entry. Its reset timer starts disabled at -1; once OnBreak sets
        /// it to 0, the chase is restored through ResetChaseState 1 s later.
        /// </summary>
        [Serializable]
        protected class TakeDamage : MiniStateBase<BossBulletStateChase>
        {
            private float _resetTimer = -1f;

            public override void OnEnter()
            {
                stateMachine.GetFreeBlastWave()?.Init(stateMachine.bossBulletDashOrb, stateMachine,
                    stateMachine.levelHandler.GetPositionOnGround(transform.position));

                _resetTimer = -1;
            }

            private void OnBreak()
            {
                _resetTimer = 0f;
            }

            public override void OnUpdate(float stateTime)
            {
                if (_resetTimer <= -1f)
                {
                    return;
                }

                _resetTimer += Time.deltaTime;
                if (_resetTimer > 1)
                {
                    stateMachine.ResetChaseState();
                }
            }
        }

        /// <summary>
        /// A leg holds the player: the boss faces the direction recorded on entry, throws at 1.33
        /// s, and after 2 s goes Furious or HuntDownPlayer depending on whether the catch
        /// interrupted Furious. With no holding leg it goes straight back to chase.
        /// </summary>
        [Serializable]
        protected class FootCaughtPlayer : MiniStateBase<BossBulletStateChase>
        {
            private Vector3 _playerDirection;
            private float _timer;
            private bool _wasFurious;

            public override void OnEnter()
            {
                if (stateMachine._legCaughtPlayer == null)
                {
                    stateMachine.SetChaseState();
                    return;
                }

                stateMachine.SetIsDangerous(false);
                stateMachine._didThrowPlayer = false;

                _timer = 0;
                stateMachine.bossBulletDashOrb.dash.PauseDash();
                stateMachine._legCaughtPlayer.StartThrowAnimation();

                _playerDirection = stateMachine.GetPlayerDirection();
            }

            /// <summary>
            /// Clearing the leg and the throw flag here ends LateUpdate's pinning even when the
            /// state is left early.
            /// </summary>
            public override void OnExit()
            {
                stateMachine._legCaughtPlayer = null;
                stateMachine._didThrowPlayer = false;
            }

            public override void OnUpdate(float stateTime)
            {
                stateMachine.SetRotation(Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(_playerDirection.normalized, Vector3.up),
                    Time.deltaTime * 8f));

                _timer += Time.deltaTime;
                if (stateMachine._didThrowPlayer == false && _timer > 1.33f)
                {
                    stateMachine.ThrowPlayer();
                }

                if (_timer > 2)
                {
                    if (_wasFurious)
                    {
                        stateMachine.ChangeState<Furious>();
                    }
                    else
                    {
                        stateMachine.ChangeState<HuntDownPlayer>();
                    }
                }
            }

            public void SetWasFurious(bool state)
            {
                _wasFurious = state;
            }
        }

        /// <summary>
        /// Full grab, reached from a one-legged foot catch, HuntDownPlayer and
        /// OnPlayerTriggerEvent. The player loses the orb and is frozen while LateUpdate sweeps
        /// them to the grab point; ThrowOutPlayer is called at 1.33 s, and at 2 s the feet reset
        /// and the boss idles.
        /// </summary>
        [Serializable]
        protected class CaughtPlayer : MiniStateBase<BossBulletStateChase>
        {
            public RumbleSettings rumbleThrowOutPlayer;
            public override void OnEnter()
            {
                RumbleManager.Rumble(rumbleThrowOutPlayer, stateMachine.gameObject);
                
                stateMachine.SetIsDangerous(false);
                stateMachine.cameraHandler.TransitionToWarpCam();

                stateMachine.StopAllWaves();

                stateMachine.animInterface.PlayGrabPlayer();
                Globals.player.RemoveOrb();
                Globals.player.Freeze();
                Globals.player.FreezePhysics();

                Globals.player.playerAnimation.PlayGrabbedByBoss();
                stateMachine._playerGrabStartPosition = Globals.player.transform.position;
                stateMachine._playerGrabStartRotation = Globals.player.playerAnimation.transform.rotation;
                stateMachine._isThrowingOutPlayer = true;
                stateMachine._playerGrabFrac = 0f;
                Audio.Play(stateMachine.audCatchPlayer, stateMachine);

                Audio.Stop(stateMachine.aud1LegMachine, stateMachine);

                if (stateMachine._legCaughtPlayer != null)
                {
                    stateMachine._legCaughtPlayer.ResetAfterOnlyAttached();
                    stateMachine._legCaughtPlayer = null;
                }
            }

            public override void OnUpdate(float stateTime)
            {
                if (stateMachine._isThrowingOutPlayer && stateTime >= 1.33f)
                {
                    stateMachine.levelHandler.ThrowOutPlayer();
                    stateMachine._isThrowingOutPlayer = false;
                }

                if (stateTime > 2f)
                {
                    stateMachine.ResetFeet();
                    stateMachine.ChangeState<Idle>();
                }
            }
        }

        [Serializable]
        protected class CreateWhirlWind : MiniStateBase<BossBulletStateChase>
        {
            public override void OnEnter()
            {
            }

            public override void OnUpdate(float stateTime)
            {
            }
        }

        /// <summary>
        /// Wind-up, then charge. During the wind-up the boss only turns toward the player;
        /// afterwards it drives forward along its aim, and BodySlam follows after 0.7 s of
        /// charging, after 1.5 s once more than one wave has spawned, or after stateDuration if
        /// that is shorter.
        /// </summary>
        [Serializable]
        protected class Furious : MiniStateBase<BossBulletStateChase>
        {
            public float topMoveSpeed;
            public float topAimSpeed;
            [ClampedCurve] public AnimationCurve aimCurve;
            [ClampedCurve] public AnimationCurve speedCurve;
            public float stateDuration;
            public float anticipateDuration;
            private Vector3 _aimDirection;
            private float _currentAnticipationDuration;
            private bool _isAnticipating;
            private Vector3 _playerDirection;
            private int _stateCount;

            public CameraShakeSettingsBase shakeTaunt;

            public RumbleSettings rumbleTaunt;
            
            public int StateCount
            {
                get { return _stateCount; }
            }

            public override void OnEnter()
            {
                _stateCount++;
                _isAnticipating = true;
                _currentAnticipationDuration = anticipateDuration;
                _aimDirection = transform.forward;

                Audio.Play(stateMachine.audFuriousScream, stateMachine);
                
                CameraShakeManager.Shake(shakeTaunt);
                
                RumbleManager.Rumble(rumbleTaunt, stateMachine.gameObject);

                stateMachine.animInterface.PlayTaunt();
            }

            public void QuickSwitch()
            {
                _isAnticipating = true;
                _currentAnticipationDuration = 1f;
            }

            public override void OnUpdate(float stateTime)
            {
                _playerDirection = stateMachine.GetPlayerDirection();

                // The turn rate follows aimCurve over charge time divided by stateDuration, and
                // the aim lags behind the player, so a sideways move during the charge is followed
                // only gradually.
                _aimDirection = Vector3.Slerp(_aimDirection, _playerDirection,
                    Time.deltaTime * topAimSpeed * aimCurve.Evaluate(AnticipatedStateTime(stateTime) / stateDuration));

                stateMachine.SetRotation(Quaternion.LookRotation(_aimDirection, Vector3.up));

                if (_isAnticipating)
                {
                    if (AnticipatedStateTime(stateTime) > _currentAnticipationDuration)
                    {
                        _isAnticipating = false;
                    }

                    // A ready dash ends the wind-up at once.
                    if (stateMachine.bossBulletDashOrb.IsDashDashReady)
                    {
                        _isAnticipating = false;
                    }
                }
                else
                {
                    var speed = topMoveSpeed * speedCurve.Evaluate(AnticipatedStateTime(stateTime) / stateDuration);
                    stateMachine.SetTargetPosition(transform.position + _aimDirection.normalized * 50, speed);
                    var maxTime = .7f;
                    if (stateMachine.GetWavesThisFightCounter() > 1)
                    {
                        maxTime = 1.5f;
                    }

                    if (AnticipatedStateTime(stateTime) > maxTime)
                    {
                        stateMachine.ChangeState<BodySlam>();
                        return;
                    }

                    if (AnticipatedStateTime(stateTime) > stateDuration)
                    {
                        stateMachine.ChangeState<BodySlam>();
                        return;
                    }
                }
            }

            /// <summary>
            /// Charge time counts from the end of the wind-up: with a 1 s wind-up, stateTime 1.8
            /// gives 0.8. If a ready dash ended the wind-up early, the result starts negative, e.g.
            /// stateTime 0.3 gives -0.7, which lengthens the charge.
            /// </summary>
            private float AnticipatedStateTime(float stateTime)
            {
                if (_isAnticipating) return stateTime;

                return stateTime - _currentAnticipationDuration;
            }
        }

        /// <summary>
        /// Remembers the local position on entry and restores it on exit, so any movement of the
        /// transform while dormant is undone when the boss wakes.
        /// </summary>
        [Serializable]
        protected class Dormant : MiniStateBase<BossBulletStateChase>
        {
            private Vector3 _overGroundPosition;

            public override void OnEnter()
            {
                var transformCachedLocalPosition = transform.localPosition;
                _overGroundPosition = transformCachedLocalPosition;

                stateMachine.animInterface.PlayDormant();
            }

            public override void OnExit()
            {
                transform.localPosition = _overGroundPosition;
            }
        }

        /// <summary>
        /// Shrinks fields within 100 units over 3 s and starts the machine sound, shakes at 3.5 s,
        /// and after moveUpDuration calls the registered callback and enters Chase; OnExit
        /// activates the arena for the current feet count.
        /// </summary>
        [Serializable]
        protected class WakeUp : MiniStateBase<BossBulletStateChase>
        {
            private Action _onDidWakeUp;
            public float moveUpDuration = 5;

            public RumbleSettings rumbleWakeUp;
            
            public RumbleSettings rumbleTaunt;
            
            public CameraShakeSettingsBase shakeTaunt;
            private bool _didTaunt;

            public override void OnEnter()
            {
                _didTaunt = false;
                RumbleManager.Rumble(rumbleWakeUp, stateMachine.gameObject);
                _onDidWakeUp = null;

                stateMachine.levelHandler.ShrinkAllFields(stateMachine.levelHandler.GetPositionOnGround(transform.position), 100, 3f);

                stateMachine.animInterface.PlayAwaken();

                if (stateMachine.audioMachine)
                {
                    stateMachine.audioMachine.StartMachine();
                }
                Audio.Play(stateMachine.audSpinningWheels, stateMachine);
            }

            public void RegisterOnDone(Action callBack)
            {
                _onDidWakeUp = callBack;
            }

            public override void OnExit()
            {
                // With 4 feet the index passed is 3.
                stateMachine.levelHandler.ActivateArena(stateMachine._activeFeetCount - 1);
            }

            public override void OnUpdate(float stateTime)
            {
                if (stateTime > 3.5f && !_didTaunt)
                {
                    _didTaunt = true;
                    
                    RumbleManager.Rumble(rumbleTaunt, stateMachine.gameObject);
                    
                    CameraShakeManager.Shake(shakeTaunt);
                }
                
                if (stateTime > moveUpDuration)
                {
                    // The callback runs before switching to Chase. Chase's wake-up leniency is set
                    // after the switch, because Chase.OnEnter clears it.
                    _onDidWakeUp?.Invoke();
                    stateMachine.ChangeState<Chase>();
                    stateMachine.chaseState.SetJustWokeUp();
                }
            }
        }

        /// <summary>
        /// Turns toward the player at a Slerp rate of deltaTime times 2 for _tauntDuration seconds,
        /// then chases with the wake-up leniency set.
        /// </summary>
        [Serializable]
        protected class Taunt : MiniStateBase<BossBulletStateChase>
        {
            public CameraShakeSettingsBase tauntShake;
            private Vector3 _playerDirection;
            private float _tauntDuration = 2;
            private Vector3 _aimDirection;

            public RumbleSettings rumbleTaunt;

            public override void OnEnter()
            {
                _tauntDuration = 2;
                CameraShakeManager.Shake(tauntShake);
                
                RumbleManager.Rumble(rumbleTaunt, stateMachine.gameObject);
                
                stateMachine.animInterface.PlayTaunt();
                stateMachine.AudioPlayTaunt();
                _aimDirection = transform.forward;
            }

            public void SetTauntDuration(float duration)
            {
                _tauntDuration = duration;
            }

            public override void OnUpdate(float stateTime)
            {
                _playerDirection = stateMachine.GetPlayerDirection();
                _aimDirection = Vector3.Slerp(_aimDirection, _playerDirection,
                    Time.deltaTime * 2f);

                stateMachine.SetRotation(Quaternion.LookRotation(_aimDirection, Vector3.up));
                if (stateTime > _tauntDuration)
                {
                    stateMachine.SetChaseState();
                    stateMachine.chaseState.SetJustWokeUp();
                }
            }
        }

    }
}
