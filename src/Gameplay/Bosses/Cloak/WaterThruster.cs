/*
 * Drives a water orb jetpack that carries the player over the cloak boss arena and can be dropped
 * onto the boss as a bomb. When the pulled orb snaps into place, OnPickup freezes the player and
 * enters Hover. In Hover, Update moves the player transform directly, springs a beam aim across
 * the water, and counts how long the player hovers over the boss before arming the bomb. A
 * buffered attack press while armed runs AttackCharge, Attack and AttackImpact, which reports the
 * hit to the boss and queues a bounce-back of the player; TakeHit instead runs Destroyed,
 * CrashImpact and InActive. ChangeThrusterState does each state's entry work and Update its
 * per-frame work, both keyed on _thrusterState, while a second switch in Update blinks the jetpack
 * materials from the armed flag.
 */
using System;
using CameraShake;
using DG.Tweening;
using FMOD.Studio;
using TMPro;
using UnityEngine;

namespace Gameplay.Bosses.Cloak
{
    public class WaterThruster : MonoBehaviour
    {
        private enum SurfaceTypes
        {
            None,
            Water,
            Cage,
            Boss,
            Solid
        }

        /// <summary>
        /// States set by ChangeThrusterState. The attack path is Hover, AttackCharge, Attack,
        /// AttackImpact, and the hit path is Destroyed, CrashImpact, InActive. Idle is entered from
        /// Start, InitThruster and Remove. AttackImpact and InActive have no per-frame work in
        /// Update and stay until another call changes the state.
        /// </summary>
        public enum ThrusterStates
        {
            Idle,
            Hover,
            AttackCharge,
            Attack,
            AttackImpact,
            CrashImpact,
            Destroyed,
            InActive
        }

        /// <summary>
        /// Velocity of the carried player in units per second during Hover and AttackCharge. During
        /// Destroyed, Update overwrites it each frame with the previous position minus the new one,
        /// which is a per-frame offset. GetVelocity returns it unchanged.
        /// </summary>
        private Vector3 _movementDelta;
        public float initialHoverPush;
        public float maxMovementSpeed;
        public float movementForce;
        public float movementDrag;
        public float crashLandDrag;
        public float attackDrag;
        public float attackChargeHeight;
        public float hoverSinFactor;
        public float thrustHeight;
        public float hoverSinSpeed;
        public float stompDuration;
        public float bounceBackDuration;
        public AnimationCurve stompCurve;
        public float attackChargeHeightForce;
        /// <summary>
        /// Set on entering AttackCharge to the player's height plus attackChargeHeight; rising
        /// above it ends the charge.
        /// </summary>
        private float _attackChargeTargetHeight;
        private Transform _playerTransform;
        public LayerMask groundLayer;
        public LayerMask bossLayer;
        public BossCloak bossCloak;
        public GameObject stringyHolder;
        /// <summary>
        /// Assigned only at the end of ChangeThrusterState, so entry code inside that method still
        /// reads the state being left.
        /// </summary>
        private ThrusterStates _thrusterState;
        private float _distanceToGround;
        /// <summary>
        /// Ground point under the player found by the raycast on entering Attack. If the ray hits
        /// nothing within 100 units, the value from an earlier attack stays.
        /// </summary>
        private Vector3 _stompEndPosition;
        /// <summary>
        /// Orb position captured on entering Attack; it is the start of the stomp lerp.
        /// </summary>
        private Vector3 _stateStartPosition;
        private float _stompTimer;
        /// <summary>
        /// True from TakeHit until the crash lands, the next pickup, or Reset.
        /// </summary>
        private bool _isCrashing;

        private bool _isOverTarget;
        public ThrusterStates ThrusterState => _thrusterState;
        public bool IsOverTarget => _isOverTarget;
        public bool IsCrashing => _isCrashing;
        public Color canAttackColor;
        /// <summary>
        /// Armed flag, changed only through SetBombReadyState so the armed and disarmed sounds play
        /// once per change.
        /// </summary>
        private bool _bombReady;
        /// <summary>
        /// Value of _bombReady at the end of the last Hover frame. Comparing the two detects a
        /// change made since then, including one made outside Hover.
        /// </summary>
        private bool _prevBombReady;
        private bool _bossOpen;
        /// <summary>
        /// Seconds spent over an idle or landed boss, scaled up at low speed. Reaching
        /// waterBossTimeBeforeAttack opens the boss, and reaching that plus bombReadyDelay arms the
        /// bomb.
        /// </summary>
        private float _canAttackTimer;
        /// <summary>
        /// Radius on the XZ plane around arena.position beyond which Hover pushes the player back
        /// toward the centre.
        /// </summary>
        public float arenaSize = 19;
        private Vector3 _crashPosition;
        public Orb thisOrb;
        public PullPhysicsOrb pullPhysicsOrb;
        private PullPhysicsOrbSnap _pullPhysicsOrbSnap;
        private float _yRotationOld;
        private float _yRotationLerpSpeed;
        private Vector3 _playerStartPosition;
        private Vector3 _playerGotoPosition;
        public AnimationCurve playerBounceBackCurve;
        public float bounceBackDelay;
        /// <summary>
        /// -1 means no bounce-back is pending. Attack sets it to minus bounceBackDelay; Update
        /// counts it up, moves the player once it reaches 0 and ends at 1. The check is "greater
        /// than -1", so a bounceBackDelay of 1 or more never starts the motion.
        /// </summary>
        private float _bounceBackTimer = -1f;
        public Transform waterBeam;
        public Transform arena;
        /// <summary>
        /// Seconds since the last ChangeThrusterState. It gates the attack (over 1 s of Hover), the
        /// charge timeout (1.5 s) and the crash-impact pause (0.1 s), and it sets the blink phase.
        /// </summary>
        private float _stateTime;
        public CameraShakeSettingsBase impactCameraShake;
        /// <summary>
        /// Invoked on entering CrashImpact; may be null.
        /// </summary>
        public Action onCrashImpact;
        public Animator jetPackAnimator;
        public Renderer jetPackScrewRenderer;
        public Renderer jetPackShellRenderer;
        public Renderer jetPackBarnacleRenderer;
        public BossCloak cloakBoss;
        
        [Header("Water Beam")]
        public float beamAimFollowForce = 0.25f;
        public float beamAimMaxVelocity;
        public float waterBossTimeBeforeAttack = 1;
        public float bombReadyDelay = 0.33f;
        public SphereCollider beamTrigger;
        public Transform beamAim;
        public float extraWaterTimeScaleWhenLowSpeed = 1f;
        public Color canAttackShellColor;
        /// <summary>
        /// Velocity of beamAim while elastic beam movement is on; Update damps and clamps it each
        /// frame.
        /// </summary>
        private Vector3 _thrusterAimVelocity;
        
        [Range(0f,1f)]
        public float thrusterAimDrag;
        public Transform streaksObjectAnchor;
        public GameObject streaksObject;
        public ParticleSystem waterRippleParticles;
        public ParticleSystem thrusterParticleSystem;
        public ParticleSystem impactParticleRipples;
        public ParticleSystem impactParticles;
        public ParticleSystem attackBurstParticles;
        public ParticleSystem bombFlashParticles;

        /// <summary>
        /// Set true on entering Hover and false on entering AttackCharge. While true, beamAim
        /// springs toward the water point under the thruster; otherwise it only settles onto the
        /// water level.
        /// </summary>
        private bool _elasticBeamMovement;
        private MaterialPropertyBlock _blinkPropertyBlock;
        private MaterialPropertyBlock _blinkShellPropertyBlock;
        /// <summary>
        /// Shell base and emission colours read from the shared material in Start; the blink
        /// restores these while the bomb is not armed.
        /// </summary>
        private Color _blinkStartColor;
        private Color _blinkStartEmissionColor;
        
        /// <summary>
        /// Time since the attack button was last pressed in Hover; 1000 stands for no recent press.
        /// A press counts for 0.5 s, so pressing just before the bomb arms still starts the charge.
        /// </summary>
        private float _timeSinceAttackButtonPressed = 1000;

        [AnimationCurveClamped.ClampedCurve] public AnimationCurve crashYCurve;
        public float crashDuration = 2f;
        private Vector3 _crashStartPosition;
        private Vector3 _crashTargetPosition;
        private Vector3 _bulletImpactPosition;
        private Vector3 _bulletImpactDirection;
        /// <summary>
        /// Seconds into the crash flight; exceeding crashDuration lands it.
        /// </summary>
        private float _crashTimer;


        [Header("AUDIO")] 
        public AudioSourceController audOrbFlying;
        public AudioSourceController audOrbArmed;
        public AudioSourceController audOrbDeArmed;
        public AudioSourceController audOrbDrop;
        public AudioSourceController audExplosionFirst;
        public AudioSourceController audExplosionMain;
        public AudioSourceController audBulletHit;
        private AudioParameter _paramIsOverBoss;
        private AudioParameter _paramOrbFlyingSpeed;

        [Header("Particles")] 
        public ParticleSystem particleBulletImpact;
        public ParticleSystem particleBulletWater;
        public ParticleSystem particleOrbDestroy;

        [Header("Rumble")]
        public RumbleSettings rumbleCharge;
        public RumbleSettings rumbleOrbImpact;
        public RumbleSettings rumbleThrusterDestroyed;
        public RumbleSettings rumbleThrusterHover;
        public RumbleSettings rumbleCrashImpact;
        private float _lastHoverRumble;
        private SurfaceTypes _currentSurface;

        private bool _didExplodeOnce;
        /// <summary>
        /// Set by TakeHit and cleared only on entering Idle, so later hits are ignored until Start,
        /// InitThruster or Remove returns to Idle.
        /// </summary>
        private bool _destroyed;

        private void Start()
        {
            thisOrb.DisableGyroRotation();
            particleBulletWater.Stop();

            SetWaterThrusterIsHidden(false);
            ChangeThrusterState(ThrusterStates.Idle);

            // Snapping the pulled orb into place starts flight: OnPickup calls Attach, which
            // enters Hover.
            _pullPhysicsOrbSnap = pullPhysicsOrb.GetComponent<PullPhysicsOrbSnap>();
            _pullPhysicsOrbSnap.OnSnap += OnPickup;
            waterBeam.gameObject.SetActive(false);
            
            // Grabbing shows the string holder and plays the pickup clip; releasing blends back to
            // the grounded idle.
            pullPhysicsOrb.orbContainer.orbPickUpEvent += OnGrab;
            pullPhysicsOrb.orbContainer.orbPutDownEvent += OnRelease;

            // Screw and barnacle share one block and the shell has its own, so the two groups get
            // different colours; Update refills and reapplies both every frame.
            _blinkPropertyBlock = new MaterialPropertyBlock();
            _blinkShellPropertyBlock = new MaterialPropertyBlock();
            
            jetPackScrewRenderer.SetPropertyBlock(_blinkPropertyBlock);
            jetPackShellRenderer.SetPropertyBlock(_blinkShellPropertyBlock);

            // Baseline shell colours, taken from the shared material so the unarmed blink shows
            // the material's own look.
            _blinkStartColor = jetPackShellRenderer.sharedMaterial.GetColor("_BaseColor");
            _blinkStartEmissionColor = jetPackShellRenderer.sharedMaterial.GetColor("_EmissionColor");

            // Parameters on the flying sound. Hover sets speed to its speed as a fraction of
            // maxMovementSpeed, and sets is_above_cloak_boss to 1 or 0.
            _paramOrbFlyingSpeed = new AudioParameter(audOrbFlying, "speed", this);
            _paramIsOverBoss = new AudioParameter(audOrbFlying, "is_above_cloak_boss", this);
            
        }

        private void OnDestroy()
        {
            // Skips unsubscribing when the orb or its container is already gone during teardown.
            if (pullPhysicsOrb == null || pullPhysicsOrb.orbContainer == null) return;
            pullPhysicsOrb.orbContainer.orbPickUpEvent -= OnGrab;
            pullPhysicsOrb.orbContainer.orbPutDownEvent -= OnRelease;
        }
        
        /// <summary>
        /// Ignored while Idle, so the flag and hover rumble only follow the boss while the thruster
        /// is in play. Starting the rumble records the time so Hover repeats it no sooner than 0.7
        /// s later.
        /// </summary>
        public void SetIsOverTarget(bool state)
        {
            if (ThrusterState == ThrusterStates.Idle) return;
            _isOverTarget = state;
            if (state)
            {
                RumbleManager.Rumble(rumbleThrusterHover, gameObject);
                _lastHoverRumble = Time.time;
            }
            else
            {
                RumbleManager.StopRumble(rumbleThrusterHover, gameObject);
            }
        }
        /// <summary>
        /// Hiding also switches off the water beam. Showing only re-enables the orb graphics; the
        /// beam comes back on the next Hover entry.
        /// </summary>
        public void SetWaterThrusterIsHidden(bool state)
        {
            thisOrb.CustomGFX.SetActive(!state);
            if (state)
            {
                waterBeam.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Turns off the pull line and returns to Idle, which puts the orb back in its container.
        /// </summary>
        public void InitThruster()
        {
            pullPhysicsOrb.SetLineRendererIsActive(false);
            ChangeThrusterState(ThrusterStates.Idle);
        }
        private void OnGrab()
        {
            stringyHolder.SetActive(true);
            jetPackAnimator.Play("Pickup");
        }
        private void OnRelease()
        {
            jetPackAnimator.CrossFadeInFixedTime("GroundedIdle", 1.3f);
        }
        /// <summary>
        /// Runs when the pulled orb snaps into place. It clears crash and over-target flags left
        /// from an earlier flight before Attach hands control to Hover.
        /// </summary>
        private void OnPickup()
        {
            _isCrashing = false;
            _isOverTarget = false;
            stringyHolder.SetActive(false);
            jetPackAnimator.Play("FlyIdle");
            Audio.Play(audOrbFlying, this);
            Attach();
        }

        /// <summary>
        /// Freezes the player's own movement and physics so Hover can write the player's position
        /// directly. It also caches the transform used by Hover, the charge and the crash.
        /// </summary>
        public void Attach()
        {
            Globals.player.Freeze();
            Globals.player.FreezePhysics();

            _playerTransform = Globals.player.transform;
            //Change thruster state. It takes control over the player and thinks about moving on its own.
            ChangeThrusterState(ThrusterStates.Hover);
        }
        
        private void Update()
        {
            // Springs the beam aim toward the water point under the thruster. The pull per frame
            // grows from 0.25 at zero distance to beamAimFollowForce at 6 units or more. For
            // example, with beamAimFollowForce 1 at a distance of 3, InverseLerp gives 0.5 and the
            // pull is 0.625.
            if (_elasticBeamMovement)
            {
                Vector3 targetPosFlat = bossCloak.GetPositionOnWaterSurface(transform.position) - beamAim.position;
                targetPosFlat.y = 0;
                _thrusterAimVelocity += targetPosFlat.normalized * Mathf.Lerp(0.25f, beamAimFollowForce, Mathf.InverseLerp(0f,6f, targetPosFlat.magnitude));
                _thrusterAimVelocity = Vector3.ClampMagnitude(_thrusterAimVelocity, beamAimMaxVelocity);

                Vector3 moveInput = PlayerInput.GetMoveInput();
                // Damping is lighter (0.1) while the stick is held, so the aim swings more. With
                // no input thrusterAimDrag applies, and a value of 1 stops the aim each frame.
                float drag = moveInput.magnitude > 0 ? 0.1f : thrusterAimDrag;
                
                _thrusterAimVelocity *= 1-drag;
                
                // Caps the lag at 5 units. targetPosFlat points from the aim to the target, so the
                // aim is placed 5 units short of the target on the side it was already on.
                if (targetPosFlat.magnitude > 5)
                {
                    beamAim.position = bossCloak.GetPositionOnWaterSurface(transform.position) - targetPosFlat.normalized * 5;
                }
                
                beamAim.position += _thrusterAimVelocity * Time.deltaTime;
            }
            else
            {
                // Without the spring, the aim keeps its XZ position and its height eases onto the
                // water level at a rate of 5 per second.
                Vector3 waterNeutral = beamAim.position;
                waterNeutral.y = BossCloak.ArenaWaterLevel;
                beamAim.position = Vector3.Lerp(beamAim.position, waterNeutral, Time.deltaTime * 5f);
            }
            

            // Bounce-back after an attack. X and z move linearly toward the goto point, while y
            // follows playerBounceBackCurve unclamped, so the curve can arc above both ends. The
            // fractions use bounceBackDuration, but the motion ends when the timer reaches 1, so x
            // and z arrive only if bounceBackDuration is at most 1.
            if (_bounceBackTimer > -1)
            {
                _bounceBackTimer += Time.deltaTime;
                if (_bounceBackTimer >= 0)
                {
                    Vector3 pos;
                    pos.x = Mathf.Lerp(_playerStartPosition.x, _playerGotoPosition.x, _bounceBackTimer / bounceBackDuration);
                    pos.y = Mathf.LerpUnclamped(_playerStartPosition.y, _playerGotoPosition.y, playerBounceBackCurve.Evaluate(_bounceBackTimer / bounceBackDuration));
                    pos.z = Mathf.Lerp(_playerStartPosition.z, _playerGotoPosition.z, _bounceBackTimer / bounceBackDuration);
                    _playerTransform.position = pos;
                }
                
                Debug.DrawLine(_playerGotoPosition, _playerGotoPosition + Vector3.up, Color.yellow);
                // Ending hands movement back to the player and detaches the jetpack pose.
                if (_bounceBackTimer >= 1)
                {
                    _bounceBackTimer = -1;
                    Globals.player.UnFreeze();
                    Globals.player.UnFreezePhysics();
                    Globals.player.playerAnimation.SetJetPackDetached();
                }
            }

            // Drops any buffered attack press outside Hover so an earlier press can't start a
            // charge on the next flight.
            if (_thrusterState != ThrusterStates.Hover)
            {
                _timeSinceAttackButtonPressed = 1000;
            }

            _stateTime += Time.deltaTime;

            switch (_thrusterState)
            {
                case ThrusterStates.Idle:
                    _movementDelta = Vector3.zero;
                    break;
                case ThrusterStates.Hover:
                {
                    // Speed as a fraction of maxMovementSpeed. It can exceed 1 because the
                    // vertical correction is added after the clamp.
                    _paramOrbFlyingSpeed.Set(_movementDelta.magnitude / maxMovementSpeed);
                    // The thruster follows the player, whose position is driven further down this
                    // case.
                    transform.position = _playerTransform.position;

                    Vector3 waterParticlePosition = transform.position;
                    waterParticlePosition.y = BossCloak.ArenaWaterLevel;
                    waterRippleParticles.transform.position = waterParticlePosition;
                    
                    if (PlayerInput.GetWarpButtonPressed())
                    {
                        _timeSinceAttackButtonPressed = 0;
                    }
                    else
                    {
                        _timeSinceAttackButtonPressed += Time.deltaTime;
                    }

                    // The charge starts only if the bomb is armed, the attack was pressed within
                    // the last 0.5 s and Hover has lasted over 1 s. The return skips the rest of
                    // this frame's hover work.
                    if (_bombReady && _timeSinceAttackButtonPressed < 0.5f && _stateTime > 1)
                    {
                        ChangeThrusterState(ThrusterStates.AttackCharge);
                        return;
                    }
                    
                    Vector3 moveInput = PlayerInput.GetMoveInput();

                    // Input force and drag are scaled by deltaTime*60 so they match per-frame
                    // values at 60 fps; for example, movementDrag 0.1 at 60 fps keeps 90% of the
                    // velocity each frame. Drag is floored at 0 so a long frame cannot reverse the
                    // velocity.
                    _movementDelta += moveInput * (movementForce * Time.deltaTime * 60);
                    float dragTemp = 1.0f - movementDrag * Time.deltaTime * 60;
                    if (dragTemp < 0.0f) { dragTemp = 0.0f; }
                    _movementDelta *= dragTemp;
                    _movementDelta = Vector3.ClampMagnitude(_movementDelta, maxMovementSpeed);
                    // Spring toward the hover height, added after the speed clamp: 20% of the
                    // height error each frame. For example, being 1 unit below
                    // waterLevel+thrustHeight adds 0.2 upward.
                    _movementDelta += Vector3.up * (((BossCloak.ArenaWaterLevel + thrustHeight) -
                                                    _playerTransform.position.y) * 0.2f);

                    Vector2 dtPos2 = new Vector2(_movementDelta.x, _movementDelta.z) * Time.deltaTime;
                    Vector2 thisPos = new Vector2(transform.position.x, transform.position.z);
                    Vector2 arenaPos = new Vector2(arena.position.x, arena.position.z);

                    Vector2 dirToArenaCenter = thisPos - arenaPos;


                    // Boundary push, applied only when the next step would leave the radius and
                    // points outward. Its strength is 0 at arenaSize and 2 at one unit beyond,
                    // scaled to 60 fps. With arenaSize 19 and the player at 19.5, each 60 fps
                    // frame removes 1 unit per second of velocity toward the outside. The Vector2
                    // casts keep XZ in x and y, so the distance stays planar.
                    if (Vector3.Distance((Vector3)(thisPos + dtPos2), (Vector3)arenaPos) > arenaSize &&
                        Vector2.Dot(dtPos2, dirToArenaCenter) > 0)
                    {
                        _movementDelta -= new Vector3(dirToArenaCenter.normalized.x, 0, dirToArenaCenter.normalized.y) *
                                          (Mathf.InverseLerp(arenaSize, arenaSize + 1, dirToArenaCenter.magnitude) * 2) *
                                          Time.deltaTime * 60;
                    }

                    _playerTransform.position += _movementDelta * Time.deltaTime;

                    // Faces the horizontal travel direction, or identity when there is none. The
                    // extra Euler(90,0,0) pitches the model 90 degrees about its x axis.
                    Vector3 lookTargetDirection = _movementDelta.normalized;
                    lookTargetDirection.y = 0;

                    Quaternion lookTargetRotation = Quaternion.identity;
                    if (lookTargetDirection != Vector3.zero)
                    {
                        lookTargetRotation = Quaternion.LookRotation(lookTargetDirection, Vector3.up);
                    }
                    
                    Globals.player.playerAnimation.transform.rotation =
                        Quaternion.Slerp(Globals.player.playerAnimation.transform.rotation,
                            lookTargetRotation * Quaternion.Euler(90, 0, 0), Time.deltaTime * 8);
                    thisOrb.transform.rotation = Globals.player.orbCarryTransform.rotation;
                    
                    float playerMovementSpeed = _movementDelta.magnitude;

                    // Animation blend values: the model's forward and right components of the
                    // travel direction, times speed times 0.1.
                    float forwardInput =
                        Vector3.Dot(Globals.player.playerAnimation.transform.forward, lookTargetDirection) *
                        playerMovementSpeed * 0.1f;
                    float rightInput =
                        Vector3.Dot(Globals.player.playerAnimation.transform.right, lookTargetDirection) *
                        playerMovementSpeed * 0.1f;
                    
                    Globals.player.playerAnimation.SetJetPackMovementValues(rightInput,forwardInput,0);

                    //cloak boss
                    float movementSpeedModifier =
                        1f + extraWaterTimeScaleWhenLowSpeed * Mathf.InverseLerp(5,3, _movementDelta.magnitude);
                    
                    // Arming only counts while over the boss and the boss is idle or has landed
                    // while reloading. For example, with the defaults 1 and 0.33,
                    // extraWaterTimeScaleWhenLowSpeed 1 and a speed of 3 or less, the timer runs
                    // at double rate. The boss then opens after 0.5 s and the bomb arms after
                    // 0.665 s.
                    if (_isOverTarget && (bossCloak.IsReloadingAndHasLanded() || bossCloak.IsIdle()))
                    {
                        // Repeats the hover rumble at most every 0.7 s while hovering over the
                        // boss.
                        if (Time.time > _lastHoverRumble + 0.7f)
                        {
                            RumbleManager.Rumble(rumbleThrusterHover, gameObject);
                            _lastHoverRumble = Time.time;
                        }
                        
                        // A change of the armed flag since the last frame restarts the count, for
                        // example when Hover entry disarmed a bomb left armed from an earlier
                        // flight.
                        if (_bombReady != _prevBombReady)
                        {
                            _canAttackTimer = 0;
                        }

                        _paramIsOverBoss.Set(1);
                        if (_canAttackTimer < waterBossTimeBeforeAttack + bombReadyDelay)
                        {
                            _canAttackTimer += Time.deltaTime * movementSpeedModifier;
                        }
                        else
                        {
                            SetBombReadyState(true);
                            _canAttackTimer += Time.deltaTime * movementSpeedModifier;
                        }
                    }

                    else
                    {
                        // Leaving the boss keeps at most 0.5 s of progress and drains it in real
                        // time, so a short slip off the target costs little.
                        if (_canAttackTimer > 0.5f)
                        {
                            _canAttackTimer = 0.5f;
                        }
                        SetBombReadyState(false);
                        _bossOpen = false;
                        _canAttackTimer = Mathf.Max(0, _canAttackTimer - Time.deltaTime);
                        _paramIsOverBoss.Set(0);
                    }

                    if (_prevBombReady != _bombReady)
                    {
                        jetPackAnimator.CrossFadeInFixedTime(_bombReady ? "FlyIdleAttackReady" : "FlyIdle", 0.1f);
                    }

                    // An open boss widens the beam trigger from 0.5 to 1. The boss animation is
                    // told the open and over-target state only while the boss is idle or landed
                    // while reloading.
                    if (_canAttackTimer >= waterBossTimeBeforeAttack)
                    {
                        beamTrigger.radius = 1;
                        _bossOpen = true;
                    }
                    else
                    {
                        beamTrigger.radius = 0.5f;
                        _bossOpen = false;
                    }

                    if (bossCloak.IsIdle() || bossCloak.IsReloadingAndHasLanded())
                    {
                        bossCloak.cloakBossAnimInterface.EvaluateWateredState(_bossOpen,_isOverTarget);
                    }
                    

                    // Stored last so the next frame can detect a change.
                    _prevBombReady = _bombReady;
                    break;
                }
                // Rises with a fixed upward force each frame under per-frame attackDrag, until the
                // player is above the target height or 1.5 s have passed. No return follows the
                // state change, so this frame still applies the charge movement after entering
                // Attack.
                case ThrusterStates.AttackCharge:
                    transform.position = _playerTransform.position;

                    if (_playerTransform.position.y > _attackChargeTargetHeight || _stateTime > 1.5f)
                    {
                        ChangeThrusterState(ThrusterStates.Attack);
                    }

                    float chargeDragTemp = 1.0f - attackDrag;
                    if (chargeDragTemp < 0.0f) { chargeDragTemp = 0.0f; }
                    _movementDelta *= chargeDragTemp;
                    _movementDelta += Vector3.up * attackChargeHeightForce;
                    _playerTransform.position += _movementDelta * Time.deltaTime;
                    break;
                case ThrusterStates.Attack:
                    // Moves the orb, not the player, from its position at Attack entry to the
                    // ground point, shaped by stompCurve over stompDuration.
                    thisOrb.transform.position = Vector3.Lerp(_stateStartPosition, _stompEndPosition, stompCurve.Evaluate(_stompTimer / stompDuration));
                    _stompTimer += Time.deltaTime;
                    if (_stompTimer > stompDuration)
                    {
                        ChangeThrusterState(ThrusterStates.AttackImpact);
                    }

                    break;
                case ThrusterStates.CrashImpact: 
                    // Holds the crash impact for 0.1 s before going inactive.
                    if (_stateTime > 0.1f)
                    {
                        ChangeThrusterState(ThrusterStates.InActive);
                    }

                    break;
                case ThrusterStates.Destroyed:
                    // Crash flight. The start point slides 20 units along the flattened bullet
                    // direction over crashDuration. Mathfx.Hermite blends from that start toward
                    // the landing point, and crashYCurve is added as a height offset. At half of
                    // crashDuration, the start is 10 units along and the blend fraction is 0.5.
                    _crashTimer += Time.deltaTime;
                    _crashStartPosition = Vector3.Lerp(_bulletImpactPosition, _bulletImpactPosition + _bulletImpactDirection * 20, _crashTimer / crashDuration);
                    DebugUtils.DrawCross(_crashStartPosition, Color.yellow, 1);
                    
                    Vector3 waterParticlePosDestroyed = transform.position;
                    waterParticlePosDestroyed.y = BossCloak.ArenaWaterLevel;
                    waterRippleParticles.transform.position = waterParticlePosDestroyed;

                    // Spins the player model about its forward axis at 300 degrees per second.
                    Globals.player.playerAnimation.transform.Rotate(Vector3.forward, 300 * Time.deltaTime);

                    Vector3 crashPosition = Mathfx.Hermite(_crashStartPosition, _crashTargetPosition, _crashTimer / crashDuration);
                    crashPosition.y += crashYCurve.Evaluate(_crashTimer / crashDuration);

                    // Stored as the previous position minus the new one, a per-frame offset, for
                    // the animation blend below.
                    _movementDelta = _playerTransform.position - crashPosition;
                    _playerTransform.position = crashPosition;

                    // Landing starts the crash rumble and the impact. The return skips rotating
                    // the orb and updating the blend for this frame.
                    if (_crashTimer > crashDuration)
                    {
                        RumbleManager.Rumble(rumbleCrashImpact, gameObject);
                        ChangeThrusterState(ThrusterStates.CrashImpact);
                        _isCrashing = false;
                        return;
                    }

                    thisOrb.transform.rotation = Globals.player.orbCarryTransform.rotation;

                    Vector3 dir = _movementDelta.normalized.Flattened();
                    float speed = _movementDelta.magnitude;

                    // The crash blend uses 0.05 instead of Hover's 0.1, because speed here is a
                    // per-frame offset; the third value is 1 instead of 0.
                    float forward = Vector3.Dot(Globals.player.playerAnimation.transform.forward, dir) * speed * 0.05f;
                    float right = Vector3.Dot(Globals.player.playerAnimation.transform.right, dir) * speed * 0.05f;

                    Globals.player.playerAnimation.SetJetPackMovementValues(right,forward,1);
                    break;
            }


            // Every state is listed, so the blink runs every frame. When armed, the screw and
            // barnacle emission pulses between 0 and 10 at sin(stateTime*40), about 6.4 times per
            // second, and the shell alpha pulses between 0.1 and 0.6. When unarmed, the emission
            // is 4 and the shell uses its start colours.
            switch (_thrusterState)
            {
                case ThrusterStates.AttackImpact:
                case ThrusterStates.InActive:
                case ThrusterStates.Idle:
                case ThrusterStates.Hover:
                case ThrusterStates.CrashImpact:
                case ThrusterStates.Destroyed:
                case ThrusterStates.AttackCharge:
                case ThrusterStates.Attack:
                    _blinkPropertyBlock.SetFloat("_Emission",_bombReady ? (Mathf.Sin(_stateTime * 40) * 0.5f + 0.5f) * 10f : 4);
                    _blinkPropertyBlock.SetColor("_EmissiveColor",_bombReady ? canAttackColor : Color.white);
                    _blinkPropertyBlock.SetColor("_BaseColor",_bombReady ? canAttackShellColor : Color.white);
                    
                    jetPackScrewRenderer.SetPropertyBlock(_blinkPropertyBlock);
                    jetPackBarnacleRenderer.SetPropertyBlock(_blinkPropertyBlock);
                    
                    Color fromC = _bombReady ? canAttackShellColor : _blinkStartColor;
                    if (_bombReady)
                    {
                        fromC.a = ((Mathf.Sin(_stateTime * 40) * 0.5f + 0.5f) * 0.5f) + 0.1f;
                    }

                    Color fromCEmission = _bombReady ? canAttackShellColor : _blinkStartEmissionColor;
                    _blinkShellPropertyBlock.SetFloat("_OscillatorFrequency",_bombReady ? 10 : 1);
                    _blinkShellPropertyBlock.SetColor("_BaseColor", fromC);
                    _blinkShellPropertyBlock.SetColor("_EmissionColor", fromCEmission);
                    jetPackShellRenderer.SetPropertyBlock(_blinkShellPropertyBlock);
                    
                    break;
            }
        }

        /// <summary>
        /// Toggles only the streaks; the water beam object is switched separately.
        /// </summary>
        private void SetBeamActive(bool state)
        {
            streaksObject.SetActive(state);
        }

        /// <summary>
        /// Runs after every Update, so the streaks and ripples use this frame's final positions.
        /// The streaks sit on their anchor facing beamAim, and both ripple systems are pinned to
        /// the water level with no rotation.
        /// </summary>
        private void LateUpdate()
        {
            streaksObject.transform.position = streaksObjectAnchor.transform.position;
            streaksObject.transform.LookAt(beamAim,Vector3.up);
            
            Vector3 waterParticlePos = waterRippleParticles.transform.position;
            Vector3 waterImpactRipplesPos = impactParticleRipples.transform.position;
            waterParticlePos.y = BossCloak.ArenaWaterLevel;
            waterImpactRipplesPos.y = BossCloak.ArenaWaterLevel;
            waterRippleParticles.transform.position = waterParticlePos;
            impactParticleRipples.transform.position = waterImpactRipplesPos;
            waterRippleParticles.transform.rotation = Quaternion.identity;
            impactParticleRipples.transform.rotation = Quaternion.identity;
        }


        /// <summary>
        /// Resets _stateTime and does the entry work for newState. _thrusterState is assigned only
        /// after the switch, so checks inside read the state being left.
        /// </summary>
        private void ChangeThrusterState(ThrusterStates newState)
        {
            _stateTime = 0;
            switch (newState)
            {
                case ThrusterStates.Idle:
                    // Idle puts the orb back in its container, makes the pull orb follow the
                    // attach point, and clears the destroyed flag and the armed state.
                    pullPhysicsOrb.orbContainer.AttachOrb(thisOrb);
                    pullPhysicsOrb.pullOrb.SetTransformToFollow(pullPhysicsOrb.orbContainer.orbAttachPos);
                    pullPhysicsOrb.SetReady();
                    thisOrb.transform.rotation = Quaternion.identity;
                    _destroyed = false;
                    SetBombReadyState(false);

                    break;
                case ThrusterStates.Hover:
                    // Hover entry starts the beam and particles with the aim on the water under
                    // the thruster. It gives an upward push plus one unscaled step of the current
                    // input.
                    Audio.Play(audOrbFlying, this);
                    
                    SetBeamActive(true);
                    _elasticBeamMovement = true;
                    Vector3 waterParticlePos = transform.position;
                    waterParticlePos.y = BossCloak.ArenaWaterLevel;
                    waterRippleParticles.transform.position = waterParticlePos;
                    waterBeam.gameObject.SetActive(true);
                    beamAim.position = waterParticlePos;

                    thrusterParticleSystem.Play();
                    waterRippleParticles.Play();
                    _movementDelta = Vector3.up * initialHoverPush;
                    Vector3 moveInput = PlayerInput.GetMoveInput();

                    _movementDelta += movementForce * moveInput;
                    Globals.player.playerAnimation.SetJetPackAttached();
                    SetBombReadyState(false);
                    break;
                
                case ThrusterStates.AttackCharge:
                    // The charge freezes the beam aim spring, stops the flight particles and sets
                    // the height to rise to.
                    _elasticBeamMovement = false;
                    waterRippleParticles.Stop();
                    thrusterParticleSystem.Stop();
                    _attackChargeTargetHeight = _playerTransform.position.y + attackChargeHeight;
                    Globals.player.playerAnimation.PlayJetPackAttackCharge();
                    Audio.Play(audOrbDrop, this);
                    bossCloak.OnDropAudio();
                    jetPackAnimator.Play("AttackCharge");
                    RumbleManager.Rumble(rumbleCharge, gameObject);

                    break;
                case ThrusterStates.Attack:

                    // The nested call below runs the full InActive entry: it removes the orb from
                    // the player, unfreezes them, zeroes velocity and stops particles. The
                    // assignment after this switch still leaves the state as Attack, so Update
                    // runs the stomp next. The bounce-back is armed here toward a point at least 4
                    // units toward the boss area anchor.
                    SetBeamActive(false);
                    _bounceBackTimer = bounceBackDelay * -1;
                    thrusterParticleSystem.Stop();
                    waterRippleParticles.Stop();
                    
                    attackBurstParticles.Play();
                    
                    _stompTimer = 0;
                    
                    Ray ray = new Ray(_playerTransform.position, Vector3.down);
                    RaycastHit hit = new RaycastHit();
                    if (Physics.Raycast(ray, out hit, 100, groundLayer))
                    {
                        _stompEndPosition = hit.point;
                    }

                    Vector3 dir = arena.position - Globals.player.transform.position;
                    dir.y = 0;
                    dir.Normalize();

                _playerStartPosition = Globals.player.transform.position;
                _playerGotoPosition = GetPositionThatIsNotOnBoss(4f);

                    _stateStartPosition = thisOrb.transform.position;
                    thisOrb.SetTransformToFollow(null);
                    Globals.player.playerAnimation.PlayJetPackAttack();
                    jetPackAnimator.Play("Attack");
                    ChangeThrusterState(ThrusterStates.InActive);
                    break;
                case ThrusterStates.AttackImpact:
                    // Impact hides the orb and swaps the charge rumble for the impact rumble. It
                    // plays effects with the ripples on the water level, and reports the hit to
                    // the boss.
                    RumbleManager.StopRumble(rumbleCharge, gameObject);
                    RumbleManager.Rumble(rumbleOrbImpact, gameObject);
                    SetIsOverTarget(false);
                    Globals.player.UnFreeze();
                    Globals.player.UnFreezePhysics();
                    CameraShakeManager.Shake(impactCameraShake);
                    //cloak boss
                    SetWaterThrusterIsHidden(true);
                    _movementDelta = Vector3.zero;

                    Vector3 pos = thisOrb.transform.position;
                    pos.y = BossCloak.ArenaWaterLevel;
                    impactParticleRipples.transform.position = pos;
                    impactParticleRipples.Play();

                    impactParticles.transform.position = thisOrb.transform.position;
                    impactParticles.Play();

                    pullPhysicsOrb.SetLineRendererIsActive(false);

                    _didExplodeOnce = true;
                    cloakBoss.GotHitByWaterOrb();

                    bombFlashParticles.transform.position = transform.position + (Vector3.up * 1);
                    bombFlashParticles.Play();
                    // _thrusterState still holds the state being left here.
                    if (_thrusterState == ThrusterStates.Destroyed)
                    {
                        Globals.player.playerAnimation.SetJetPackDetached();
                    }

                    break;
                case ThrusterStates.CrashImpact:
                    // Unfreezes the player and puts them on the water surface, then plays the
                    // shared impact effects and signals onCrashImpact.
                    Globals.player.UnFreeze();
                    Globals.player.UnFreezePhysics();
                    Globals.player.transform.position = bossCloak.GetPositionOnWaterSurface(Globals.player.transform.position);
                    CameraShakeManager.Shake(impactCameraShake);
                    SetWaterThrusterIsHidden(true);
                    _movementDelta = Vector3.zero;

                    Vector3 pos2 = thisOrb.transform.position;
                    pos2.y = BossCloak.ArenaWaterLevel;
                    impactParticleRipples.transform.position = pos2;
                    impactParticleRipples.Play();

                    impactParticles.transform.position = thisOrb.transform.position;
                    impactParticles.Play();

                    pullPhysicsOrb.SetLineRendererIsActive(false);

                    onCrashImpact?.Invoke();
                    
                    particleBulletWater.Stop();
                    particleOrbDestroy.Play();
                    
                    
                    // Arriving from Destroyed, the normal way into this state, detaches the
                    // jetpack pose.
                    if (_thrusterState == ThrusterStates.Destroyed)
                    {
                        Globals.player.playerAnimation.SetJetPackDetached();
                    }

                    break;
                case ThrusterStates.Destroyed:
                    // Update drives the flight from values TakeHit set before this call.
                    RumbleManager.Rumble(rumbleThrusterDestroyed, gameObject);
                    SetBeamActive(false);
                    _movementDelta += Vector3.up * 10 * Time.deltaTime;
                    _stateStartPosition = transform.position;
                    _crashPosition = GetPositionThatIsNotOnBoss(5);
                    _crashTimer = 0;
                    break;
                
                case ThrusterStates.InActive:
                    // Hands the player back: removes the orb, restores normal ground and walk
                    // scale, unfreezes, and stops the thruster and impact particles.
                    Globals.player.RemoveOrb();
                    Globals.player.SetForcedCustomMovingGround(null);
                    Globals.player.SetRunningVsWalkScale(1.0f);
                    Globals.player.UnFreeze();
                    Globals.player.UnFreezePhysics();
                    _movementDelta = Vector3.zero;
                    thrusterParticleSystem.Stop();
                    waterRippleParticles.Stop();
                    impactParticles.Stop();
                    break;
                default:
                    // Reached only for values outside the enum; every declared state has a case.
                    throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
            }

            _thrusterState = newState;
        }

        /// <summary>
        /// Walks from the player toward the boss area anchor on the XZ plane, starting
        /// distanceFromCurrent away. It projects each point onto the water and steps 1 unit further
        /// while a capsule 3 units wide and 4 tall touches bossLayer. For example, with a start of
        /// 4, blocked at 4 and 5 but clear at 6, it returns the point 6 units away. The loop has no
        /// step limit.
        /// </summary>
        private Vector3 GetPositionThatIsNotOnBoss(float distanceFromCurrent)
        {
            float dist = distanceFromCurrent;
            Vector3 dirToBossArenaCenter = (bossCloak.bossArea.anchor.position - Globals.player.transform.position).normalized;
            dirToBossArenaCenter.y = 0;
            dirToBossArenaCenter.Normalize();
            Vector3 colPos = bossCloak.GetPositionOnWaterSurface(Globals.player.transform.position + dirToBossArenaCenter * dist);
            while (Physics.CheckCapsule(colPos, colPos + Vector3.up * 4, 3, bossLayer))
            {
                dist += 1;
                Debug.DrawLine(colPos, colPos + Vector3.up * 10, Color.yellow,1);
                colPos = bossCloak.GetPositionOnWaterSurface(Globals.player.transform.position + dirToBossArenaCenter * dist);
            }
            
            Debug.DrawLine(colPos, colPos + Vector3.up * 10, Color.green,1);
            return colPos;
        }

        /// <summary>
        /// Ignored once destroyed. It plays the hit effects facing back along the bullet, then
        /// records the flight start at the player, the flattened bullet direction and a landing
        /// point at least 10 units toward the anchor. Only after that does it enter Destroyed,
        /// whose Update reads these values.
        /// </summary>
        public void TakeHit(Vector3 direction, Vector3 bulletPosition)
        {
            if (_destroyed) return;
            _isCrashing = true;
            particleBulletImpact.transform.position = bulletPosition;
            particleBulletImpact.transform.rotation = Quaternion.LookRotation(direction * -1);
            particleBulletImpact.Play();
            particleBulletWater.Play();
            Audio.Play(audBulletHit, this);
            _destroyed = true;
            _movementDelta = direction.normalized * 16;
            _bulletImpactPosition = _playerTransform.position;
            _bulletImpactDirection = direction.Flattened().normalized;
            _crashTimer = 0;
            _crashTargetPosition = GetPositionThatIsNotOnBoss(10);
            ChangeThrusterState(ThrusterStates.Destroyed);
        }

        /// <summary>
        /// Repeated calls with the same value do nothing, so the armed and disarmed sounds play
        /// only on a change.
        /// </summary>
        private void SetBombReadyState(bool state)
        {
            if (state == _bombReady)
            {
                return;
            }

            _bombReady = state;
            Audio.Play(state ? audOrbArmed : audOrbDeArmed, this);
        }
        /// <summary>
        /// Returns to Idle, which reattaches the orb and clears the destroyed flag.
        /// </summary>
        public void Remove()
        {
            ChangeThrusterState(ThrusterStates.Idle);
        }

        /// <summary>
        /// True during AttackCharge and Attack only; AttackImpact is not counted.
        /// </summary>
        public bool IsAttacking()
        {
            return _thrusterState == ThrusterStates.Attack || _thrusterState == ThrusterStates.AttackCharge;
        }

        /// <summary>
        /// Units per second in Hover, but a per-frame offset during Destroyed.
        /// </summary>
        public Vector3 GetVelocity()
        {
            return _movementDelta;
        }

        /// <summary>
        /// Hides the orb and goes inactive. The state is read before the change because
        /// ChangeThrusterState overwrites it.
        /// </summary>
        public void DestroyThruster()
        {
            SetWaterThrusterIsHidden(true);
            _movementDelta = Vector3.zero;
            pullPhysicsOrb.SetLineRendererIsActive(false);
            bool wasDestroyed = _thrusterState == ThrusterStates.Destroyed;
            ChangeThrusterState(ThrusterStates.InActive);
            if (wasDestroyed)
            {
                Globals.player.playerAnimation.SetJetPackDetached();
            }
        }

        /// <summary>
        /// Clears only the crashing flag. Unity also calls a method named Reset in the editor when
        /// the component is added or reset.
        /// </summary>
        public void Reset()
        {
            _isCrashing = false;
        }
    }
}
