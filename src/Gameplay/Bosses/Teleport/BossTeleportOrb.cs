/*
 * Lets the player, while carrying this orb, aim at the point mirrored through the arena center and
 * teleport there with the warp button. The orb becomes active when it is picked up from its
 * container or when its string snaps. Update then keeps the target at the mirrored point, reads
 * the button and steps a state machine from Active through StartStomp and Teleporting back to
 * Active, pausing while the aimed tile is destroyed. ChangeTeleportMoveState runs each state's
 * one-time effects and tells the arena handler about teleports and explosions. Every frame also
 * eases the orb, target, light, spin and colour visuals toward their goals.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using CameraShake;

namespace Gameplay.Bosses.Teleport
{
    /// <summary>
    /// A component for handling the mirror orbs in the teleporter boss battle.
    /// </summary>
    public class BossTeleportOrb : MonoBehaviour
    {
        /// <summary>
        /// Active waits for a warp press. StartStomp stuns the player for teleportStompDuration.
        /// Teleporting moves the player, then returns to Active unless the boss has caught them.
        /// GetArmed becomes Armed after getArmedDuration, Armed explodes on a press, and Explode
        /// returns to Active on the next frame that reaches the switch.
        /// </summary>
        private enum TeleportMoveState
        {
            StartStomp,
            Teleporting,
            Idle,
            Hidden,
            Explode,
            GetArmed,
            Armed,
            Active,
        }
        
        /// <summary>
        /// Recomputed on every read from the player's current position.
        /// </summary>
        public Vector3 TeleportDestination => GetTeleportDestination();
        
        /// <summary>
        /// Set on entering Armed and cleared only on entering Explode.
        /// </summary>
        public bool IsAboutToExplode => _isAboutToExplode;

        /// <summary>
        /// True from StartStomp until the Teleporting state is entered or an Active frame runs.
        /// </summary>
        public bool IsAboutToTeleport => _isAboutToTeleport;

        /// <summary>
        /// Holds one of the player's renderers together with its initial material.
        /// </summary>
        [System.Serializable]
        struct PlayerMaterialGroup
        {
            [FormerlySerializedAs("Renderer")] 
            public Renderer renderer;
            [FormerlySerializedAs("Material")] [FormerlySerializedAs("InitialMaterial")]
            public Material initialMaterial;

            public PlayerMaterialGroup(Renderer renderer, Material initialMaterial)
            {
                this.renderer = renderer;
                this.initialMaterial = initialMaterial;
            }
        }
        
        public Transform arenaCenter;
        
        /// <summary>
        /// Seconds after pick-up during which Update ignores teleport input.
        /// </summary>
        const float triggerDeadZone = 0.0125f;
        private bool _buttonDownState;
        /// <summary>
        /// Frame of the last accepted press. States act only on that exact frame, so a held button
        /// triggers once.
        /// </summary>
        private int _buttonPressFrame;
        /// <summary>
        /// Seconds in the current move state. ChangeTeleportMoveState resets it, and it advances
        /// only when Update gets through to the state switch.
        /// </summary>
        private float _moveTimer;
        public float teleportStompDuration;
        public CameraShakeSettingsBase explodeShake;
        public BossTeleportArenaHandler arenaHandler;
        private bool _isAboutToExplode;
        private bool _isAboutToTeleport;
        /// <summary>
        /// Scale of the mirrored offset used to place the target while the boss is dormant and the
        /// orb is not picked up. A value of 1 gives a full mirror.
        /// </summary>
        public float stringMirrorFraction = 1;
        private List<PlayerMaterialGroup> _playerMaterialGroups = new List<PlayerMaterialGroup>();
        public OrbContainer initialOrbContainer;
        private bool _isOrbPickedUp;
        private float _pickUpTime;
        public BossTeleport bossTeleport;
        private bool _teleportActive;
        public System.Action OnTeleport;
        private bool _isArmed;
        public float getArmedDuration;
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        private MaterialPropertyBlock _orbMaterialPropertyBlock;
        
        #region Orb

        [Header("---- Orb ----")]
        public Orb orb;
        public Renderer orbRenderer;
        public Gradient blinkGradient;
        public AnimationCurve blinkStrengthCurve;
        public AnimationCurve targetLightStrengthCurve;
        public Light destinationLight;
        /// <summary>
        /// Time fed to the blink and light curves. It starts at 10, and StartStomp resets it to 0
        /// so the curves replay after each press.
        /// </summary>
        private float _blinkTimer;
        private Color _orbInitialColor;
        public ParticleSystem orbDisappearParticles;
        private bool _orbVisualActive = true;
        /// <summary>
        /// Eased at 4 per second, so a full fade between 0 and 1 takes 0.25 seconds.
        /// </summary>
        private float _orbVisualActiveScale = 1f;
        #endregion
        
        #region Orb string
        
        [Header("---- Orb String ----")]
        public Gameplay.Bosses.Cloak.PullPhysicsOrbSnap orbSnap;
        public GameObject stringyHolder;
        public ParticleSystem orbSnapParticles;
        #endregion

        #region Target
        
        [Header("---- Target ----")]
        public GameObject teleportTarget;
        public GameObject visualTeleportTarget;
        public Light targetLight;
        #endregion
        
        #region Feet
        
        public float spinSpeed = -250f;
        
        [Space]
        public float spinAcceleration = 20f;
        public float spinDecceleration = 0.5f;
        
        [Space]
        public float bodySpinFraction = -0.2f;
        public Transform feet;
        public Animator feetAnimator;

        private float _currentSpinSpeed;
        /// <summary>
        /// Eases toward 1 while the aimed tile is intact and toward 0 otherwise. It scales the feet
        /// and fades the target particle colours.
        /// </summary>
        private float _canTeleportFrac;

        #endregion

        #region Visuals
        private bool _targetVisualActive = true;
        float _targetVisualActiveScale = 1f;
        public ParticleSystem teleportDestinationParticles;
        public ParticleSystem teleportOriginParticles;
        public ParticleSystem teleportOriginLoopParticles;
        public Renderer targetParticlesRenderer;
        #endregion


        #region Audio
        [Space]
        [Header("Audio")]
        public AudioSourceController audioEventBossPlayerTeleport;
        public AudioSourceController audioEventOrbSnap;
        public AudioSourceController audioEventMirrorMovement;
        public UniverseEvent evtSnap;
        private AudioParameter auParamMirrorMovementSpeed;
        Vector3 mirrorPositionLastFrame;

        #endregion

        [Space]
        [Header("---- Rumble ----")]
        public RumbleSettings teleportRumble;

        public SpringPosition spring { get; private set; }
        /// <summary>
        /// Damping value that UpdateStrech restores after OnSnap raises it.
        /// </summary>
        float springDampingOriginal;

        private MaterialPropertyBlock _targetParticlesMaterialBlock;

        private Color _targetParticlesBaseDefaultColor;
        private Color _targetParticlesEmissionDefaultColor;
        private Color _targetParticlesCloudDefaultColor;
        private Color _targetParticlesBaseColor;
        private Color _targetParticlesEmissionColor;
        private Color _targetParticlesCloudColor;
        /// <summary>
        /// Player position just before the last teleport, used to hold the visual target there if
        /// the player is caught.
        /// </summary>
        private Vector3 teleportTargetCached;
        private TeleportMoveState _currentTeleportMoveState;
        private float _nextBlink;

        private void Awake()
        {
            _orbMaterialPropertyBlock = new MaterialPropertyBlock();
            // Seeds the block with the renderer's current overrides, so later SetPropertyBlock
            // calls keep them.
            orbRenderer.GetPropertyBlock(_orbMaterialPropertyBlock);
            _orbInitialColor = orbRenderer.sharedMaterial.GetColor("_GlowColor");
            spring = visualTeleportTarget.GetComponent<SpringPosition>();
            springDampingOriginal = spring.dampingRatio;
            
            _targetParticlesMaterialBlock = new MaterialPropertyBlock();
            // These defaults are the full-strength end of the colour fades in UpdateSpinVisuals.
            _targetParticlesBaseDefaultColor = targetParticlesRenderer.sharedMaterial.GetColor("_BaseColor");
            _targetParticlesEmissionDefaultColor = targetParticlesRenderer.sharedMaterial.GetColor("_EmissionColor");
            _targetParticlesCloudDefaultColor = teleportOriginLoopParticles.main.startColor.color;

            // Keeps the feet animation state when the object is disabled and re-enabled.
            feetAnimator.keepAnimatorStateOnDisable = true;
        }

        private void Start()
        {
            // Parented to the arena center, the target moves with the arena rather than with this
            // object.
            teleportTarget.transform.SetParent(arenaCenter);
            foreach (var playerRenderer in Globals.player.playerAnimation.GetComponentsInChildren<Renderer>())
            {
                _playerMaterialGroups.Add(new PlayerMaterialGroup(playerRenderer, playerRenderer.material));
            }

            orbSnap.OnSnap += OnSnap;
            initialOrbContainer.orbPickUpEvent += OnOrbPickedUp;
            initialOrbContainer.orbPutDownEvent += OnOrbPutDown;

            _currentTeleportMoveState = TeleportMoveState.Idle;

            // Starting at 10 holds the blink curves at that time until the first stomp.
            _blinkTimer = 10f;
            
            auParamMirrorMovementSpeed = new AudioParameter(audioEventMirrorMovement, "speed", this);
        }

        private void OnOrbPickedUp()
        {
            // While the boss is dormant, picking the orb up does not call ActivateOrb.
            if (!bossTeleport.IsDormant())
                ActivateOrb();
        }

        private void OnOrbPutDown()
        {
            _isOrbPickedUp = false;
            // Sets Idle without ChangeTeleportMoveState, so Idle's entry effects, such as hiding
            // the target, don't run here.
            _currentTeleportMoveState = TeleportMoveState.Idle;
            Audio.Stop(audioEventMirrorMovement, this);
        }

        public void OnSnap()
        {
            Globals.player.SetForcedCustomMovingGround(null);
            Globals.player.SetRunningVsWalkScale(1f);

            stringyHolder.SetActive(false);
            // A raised damping ratio, which UpdateStrech eases back to the original at one unit
            // per second once the orb counts as picked up.
            spring.dampingRatio = 1.75f;
            Audio.Play(audioEventOrbSnap, this);

            UniverseEvent.Trigger(evtSnap, this, nameof(evtSnap));

            ActivateOrb();

            if (orbSnapParticles != null)
            {
                var orbSnapPos = orbSnapParticles.transform.position;
                var orbPos = orb.transform.position;
                var pos = transform.position;
                // The particles sit halfway between this object and the orb at their own height,
                // facing from this object toward the orb.
                var middle = (pos + orbPos) / 2f;
                middle.y = orbSnapPos.y;
                orbSnapParticles.transform.position = middle;
                orbSnapParticles.transform.rotation = Quaternion.LookRotation(orbPos - pos, Vector3.up);
                orbSnapParticles.Play();
            }
        }

        private void ActivateOrb()
        {
            _isOrbPickedUp = true;
            // The pick-up time opens the triggerDeadZone window that Update checks.
            _pickUpTime = Time.time;
            initialOrbContainer.disablePutDown = true;
            ChangeTeleportMoveState(TeleportMoveState.Active);
            // Clears any earlier press, so only a new press after activation can start a stomp.
            _buttonDownState = false;
            if (!bossTeleport.IsDormant())
            {
                spring.SetCurrentToTarget();
            }
            
            Audio.Play(audioEventMirrorMovement, this);
            teleportOriginLoopParticles.Play();
        }

        private void ChangeTeleportMoveState(TeleportMoveState newState)
        {
            // The timer resets before the entry effects run, so each state's duration counts from
            // the switch.
            _moveTimer = 0;
            _currentTeleportMoveState = newState;
            switch (_currentTeleportMoveState)
            {
                case TeleportMoveState.StartStomp:
                    _blinkTimer = 0;
                    // The stun length of 0.75 seconds is fixed and independent of
                    // teleportStompDuration.
                    Globals.player.Stun(0.75f);
                    Globals.player.playerAnimation.PlayOrbTeleport();
                    _isAboutToTeleport = true;
                    break;
                
                case TeleportMoveState.Teleporting:
                    RumbleManager.Rumble(teleportRumble, gameObject, false);
                    teleportTargetCached = Globals.player.transform.position;
                    // The player moves first, so the second GetTeleportDestination call mirrors
                    // the new position back. With the center at the origin, a player at (3, 1, 4)
                    // lands at (-3, 0, -4), and the target goes to (3, 0, 4), the old spot at the
                    // center's height.
                    Globals.player.transform.position = GetTeleportDestination();
                    teleportTarget.transform.position = GetTeleportDestination();
                    spring.SetCurrentToTarget();
                    feetAnimator.Play("Teleport", 0, 0f);
                    Audio.Play(audioEventBossPlayerTeleport, this);
                    teleportDestinationParticles.transform.position = Globals.player.transform.position + Vector3.up * 1.4f;
                    teleportDestinationParticles.Play();
                    teleportOriginParticles.Play();
                    // The tile looked up is the one under this object, not the one under the
                    // player.
                    arenaHandler.RemovePlayerFromArenaTile(arenaHandler.GetArenaTileAtPosition(transform.position));
                    teleportTarget.gameObject.SetActive(false);
                    arenaHandler.HandlePlayerDidTeleport();
                    arenaHandler.UpdateArenaTiles();
                    _isAboutToTeleport = false;
                    OnTeleport?.Invoke();
                    break;

                case TeleportMoveState.Idle:
                    SetTargetVisual(false);
                    _orbVisualActive = true;
                    spring.SetCurrentToTarget();
                    _teleportActive = false;
                    break;
                
                case TeleportMoveState.Hidden:
                    CancelTeleport();
                    // Update shrinks the orb to zero scale over 0.25 seconds.
                    _orbVisualActive = false;
                    orbDisappearParticles.transform.position = orb.transform.position;
                    orbDisappearParticles.Play();
                    SetTargetVisual(false);
                    break;
                
                case TeleportMoveState.Explode:
                    CameraShakeManager.Shake(explodeShake);
                    _isAboutToExplode = false;
                    arenaHandler.HandleOrbExploded();
                    SetIsArmed(false);
                    break;

                case TeleportMoveState.Armed:
                    _nextBlink = 0;
                    SetIsArmed(true);
                    break;

                case TeleportMoveState.Active:
                    _teleportActive = true;
                    SetTargetVisual(true);
                    break;
                
                case TeleportMoveState.GetArmed:
                    break;
                
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private void Update()
        {
            // The distance moved this frame, multiplied by deltaTime and 1000, drives the movement
            // sound's speed parameter. SetTeleportTargetActive may then set it to zero.
            var mirrorPosition = audioEventMirrorMovement.transform.position;
            float speed = Vector3.Distance(mirrorPosition, mirrorPositionLastFrame) * Time.deltaTime * 1000;
            mirrorPositionLastFrame = mirrorPosition;
            
            auParamMirrorMovementSpeed.Set(speed);
            
            SetTeleportTargetActive();
            UpdateStrech();
            
            // Grows or shrinks the loop particles toward 1 or 0 at 4 per second, following
            // SetTargetVisual's flag.
            _targetVisualActiveScale = Mathf.MoveTowards(_targetVisualActiveScale, _targetVisualActive ? 1 : 0, Time.deltaTime * 4);
            teleportOriginLoopParticles.transform.localScale = Vector3.one * _targetVisualActiveScale;

            if (_currentTeleportMoveState == TeleportMoveState.Active || _currentTeleportMoveState == TeleportMoveState.Hidden)
            {
                // Only Active and Hidden drive the lights from the curves. In other states the
                // destination light fades out at 20 intensity units per second.
                float light = blinkStrengthCurve.Evaluate(_blinkTimer);
                destinationLight.intensity = light * 20;
                targetLight.intensity = targetLightStrengthCurve.Evaluate(_blinkTimer) * 10 * _targetVisualActiveScale;
            }
            else
            {
                float prevIntensity = destinationLight.intensity;
                if (prevIntensity > 0)
                {
                    destinationLight.intensity = Mathf.MoveTowards(prevIntensity, 0, 20 * Time.deltaTime);
                }
            }
            
            _orbVisualActiveScale = Mathf.MoveTowards(_orbVisualActiveScale, _orbVisualActive ? 1 : 0, Time.deltaTime * 4);
            orb.transform.localScale = Vector3.one * _orbVisualActiveScale;
            
            // Teleport input is read only when this orb is fully carried, marked picked up, past
            // the dead zone, and teleporting is active.
            if (Globals.player.GetCarriedOrb() != orb || !Globals.player.IsOrbFullyCarried())
            {
                return;
            }

            if (!_isOrbPickedUp)
            {
                return;
            }

            if (Time.time < _pickUpTime + triggerDeadZone)
            {
                return;
            }

            if (!_teleportActive)
            {
                return;
            }
            
            // Checked against the target's position from the previous frame, before the target is
            // moved just below.
            bool aimingAtTarget = !arenaHandler.GetArenaTileAtPosition(teleportTarget.transform.position).IsDestroyed();
            
            teleportTarget.transform.position = GetTeleportDestination();
            UpdateSpinVisuals(aimingAtTarget);


            if (PlayerInput.GetWarpButtonPressed())
            {
                SetButtonDownState(true);
            }

            if (PlayerInput.GetWarpButtonReleased())
            {
                SetButtonDownState(false);
            }
            
            // While the aimed tile is destroyed, both the state machine and _moveTimer stop, so a
            // stomp in progress waits until an intact tile is aimed at.
            if (!aimingAtTarget) return;

            switch (_currentTeleportMoveState)
            {
                case TeleportMoveState.StartStomp:
                    if (_moveTimer > teleportStompDuration)
                    {
                        ChangeTeleportMoveState(TeleportMoveState.Teleporting);
                    }

                    break;

                case TeleportMoveState.Teleporting:
                    // While the player is caught, the state stays Teleporting and the visual
                    // target is held at the position the player left.
                    if (bossTeleport.IsPlayerCaught())
                    {
                        _blinkTimer = 10;
                        visualTeleportTarget.transform.position = teleportTargetCached;
                    }
                    else
                    {
                        ChangeTeleportMoveState(TeleportMoveState.Active);
                    }
                    break;
                    

                case TeleportMoveState.Explode:
                    ChangeTeleportMoveState(TeleportMoveState.Active);
                    break;
                
                case TeleportMoveState.GetArmed:
                    if (_moveTimer > getArmedDuration)
                    {
                        ChangeTeleportMoveState(TeleportMoveState.Armed);
                    }

                    break;
                
                case TeleportMoveState.Armed:
                    if (_buttonDownState && Time.frameCount == _buttonPressFrame)
                    {
                        ChangeTeleportMoveState(TeleportMoveState.Explode);
                    }

                    break;

                case TeleportMoveState.Active:
                    _blinkTimer = _blinkTimer + Time.deltaTime;
                    // Repeat(_blinkTimer * 4, 1) cycles the gradient four times per second. The
                    // gradient colour is doubled and blended over the initial glow by the strength
                    // curve.
                    var blinkGradientEval = blinkGradient.Evaluate(Mathf.Repeat(_blinkTimer * 4, 1));
                    _orbMaterialPropertyBlock.SetColor("_GlowColor", Color.Lerp(_orbInitialColor, blinkGradientEval * 2, blinkStrengthCurve.Evaluate(_blinkTimer)));
                    orbRenderer.SetPropertyBlock(_orbMaterialPropertyBlock);

                    _isAboutToTeleport = false;
                    
                    if (_buttonDownState && Time.frameCount == _buttonPressFrame)
                    {
                        ChangeTeleportMoveState(TeleportMoveState.StartStomp);
                    }

                    break;
                
                case TeleportMoveState.Idle:
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            // Advanced after the switch, so a state entered this frame starts counting on the next
            // one.
            _moveTimer += Time.deltaTime;
        }

        /// <summary>
        /// Ignores a repeat of the current state and any change while the player is frozen. Only a
        /// change to pressed stamps the frame.
        /// </summary>
        private void SetButtonDownState(bool state)
        {
            if (state == _buttonDownState) return;
            if (Globals.player.IsFrozen()) return;

            _buttonDownState = state;
            if (state)
            {
                _buttonPressFrame = Time.frameCount;
            }
        }

        private void SetTeleportTargetActive()
        {
            // A destroyed tile under the target hides it and silences the movement sound, whatever
            // the other conditions are.
            if (arenaHandler.GetArenaTileAtPosition(teleportTarget.transform.position).IsDestroyed())
            {
                teleportTarget.SetActive(false);
                auParamMirrorMovementSpeed.Set(0f);
                return;
            }

            if (!Globals.player.GetCarriedOrb() || _isArmed || !_teleportActive || !_isOrbPickedUp ||
                _currentTeleportMoveState == TeleportMoveState.Teleporting ||
                _currentTeleportMoveState == TeleportMoveState.Idle || _currentTeleportMoveState == TeleportMoveState.Hidden)
            {
                teleportTarget.SetActive(false);
            }
            else
            {
                teleportTarget.SetActive(true);
            }
        }

        Vector3 GetTeleportDestination()
        {
            Vector3 center = arenaCenter.position;
            Vector3 dir = (Globals.player.transform.position - center);
            dir.y = 0;
            // Mirrors the player's horizontal offset through the center, at the center's height.
            // With the center at the origin, a player at (3, 1, 4) gives (-3, 0, -4).
            Vector3 hit = center + dir * (-1);
            hit.y = center.y;
            return hit;
        }

        public void Remove()
        {
            SetInactive();
            
            // Takes the orb from the player only if it has not been placed.
            if (!orb.OrbIsPlaced && Globals.player.GetCarriedOrb() != null)
            {
                Globals.player.RemoveOrb();
            }
            orb.SetTransformToFollow(null);
            Audio.Stop(audioEventMirrorMovement, this);
        }

        public void CancelTeleport()
        {
        }

        public void SetInactive()
        {
            ChangeTeleportMoveState(TeleportMoveState.Hidden);
        }

        public void SetIdle()
        {
            ChangeTeleportMoveState(TeleportMoveState.Idle);
        }

        public void SetActive()
        {
            ChangeTeleportMoveState(TeleportMoveState.Active);
        }

        private void SetIsArmed(bool state)
        {
            // Arming sets the about-to-explode flag. Disarming leaves that flag to the Explode
            // state.
            _isArmed = state;
            if (state)
            {
                _isAboutToExplode = true;
            }
        }

        private void UpdateStrech()
        {
            if (_isOrbPickedUp)
            {
                if (spring.dampingRatio > springDampingOriginal)
                {
                    spring.dampingRatio =
                        Mathf.MoveTowards(spring.dampingRatio, springDampingOriginal, Time.deltaTime);
                }
            }
            else if (bossTeleport.IsDormant())
            {
                var center = arenaCenter.position;
                Vector3 flattenedDir = (transform.position - center).Flattened();
                // Places the target across the center from this object, scaled by
                // stringMirrorFraction. A fraction of 0.5 puts it half the distance away on the
                // far side.
                teleportTarget.transform.position = center - flattenedDir * stringMirrorFraction;
                UpdateSpinVisuals(false);
            }
        }

        /// <summary>
        /// The target spin maps spring speed times 80 from the range 1 to 3 onto 0 to spinSpeed: a
        /// speed of 0.025 gives 2, so half of spinSpeed, which is -125 by default. spinAcceleration
        /// applies when the target's magnitude exceeds the current one, and spinDecceleration
        /// applies when slowing down.
        /// </summary>
        private void UpdateSpinVisuals(bool canTeleportToTarget)
        {
            //Spin
            var targetSpinSpeed = (Mathf.InverseLerp(1, 3, spring.velocity.magnitude * 80)) * spinSpeed;
            float deAcc = Mathf.Abs(targetSpinSpeed) > Mathf.Abs(_currentSpinSpeed) ? spinAcceleration : spinDecceleration;
            _currentSpinSpeed = Mathf.Lerp(_currentSpinSpeed, targetSpinSpeed, deAcc * Time.deltaTime);
            feet.Rotate(0, _currentSpinSpeed * Time.deltaTime, 0);

            // Crossfades start only outside transitions, swapping Idle for Spin above 80 degrees
            // per second and back again below it.
            if (!feetAnimator.IsInTransition(0))
            {
                if (Mathf.Abs(_currentSpinSpeed) > 80f)
                {
                    if (feetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                    {
                        feetAnimator.CrossFadeInFixedTime("Spin", 0.3f);
                    }
                }
                else if (feetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Spin"))
                {
                    feetAnimator.CrossFadeInFixedTime("Idle", 1.5f);
                }
            }

            _canTeleportFrac = Mathf.MoveTowards(_canTeleportFrac, canTeleportToTarget ? 1 : 0, Time.deltaTime * 5);
            // The feet keep their scale while the boss is dormant.
            if (!bossTeleport.IsDormant())
            {
                feet.localScale = Vector3.one * _canTeleportFrac;
            }

            // Colours fade from black at 0 to their captured defaults at 1.
            _targetParticlesBaseColor = Color.Lerp(Color.black, _targetParticlesBaseDefaultColor, _canTeleportFrac);
            _targetParticlesEmissionColor =
                Color.Lerp(Color.black, _targetParticlesEmissionDefaultColor, _canTeleportFrac);
            _targetParticlesCloudColor = Color.Lerp(Color.black, _targetParticlesCloudDefaultColor, _canTeleportFrac);

            _targetParticlesMaterialBlock.SetColor(BaseColor, _targetParticlesBaseColor);
            _targetParticlesMaterialBlock.SetColor("_EmissionColor", _targetParticlesEmissionColor);
            targetParticlesRenderer.SetPropertyBlock(_targetParticlesMaterialBlock);

            var main = teleportOriginLoopParticles.main;
            main.startColor = new ParticleSystem.MinMaxGradient(_targetParticlesCloudColor);
        }

        private void OnDisable()
        {
            Audio.Stop(audioEventMirrorMovement, this);
        }

        public void SetTargetVisual(bool active)
        {
            // Repeated calls with the same value do nothing. Because the flag starts true, a first
            // request to show is ignored until a hide has happened.
            if (active == _targetVisualActive)
            {
                return;
            }
            
            if (active)
            {
                feetAnimator.Play("Teleport");
                teleportOriginLoopParticles.Play();
                spring.enabled = true;
            }
            else
            {
                feetAnimator.Play("Hide");
                teleportOriginParticles.Play();
                teleportOriginLoopParticles.Stop();
                spring.enabled = false;
            }
            
            _targetVisualActive = active;
        }
    }
}
