/*
 * Controls one amber target, which carries a key through a chain of states. Init puts it in
 * UnBorn, held at unBornPoint. WakeUp flies it along a path to hover and patrol around the
 * activation platform. While it hovers or is flying in, a trigger hit from the player carrying a
 * dashing orb smashes it. The key is then launched to a hover position, and KeyIdle starts once it
 * arrives. A later KeyDeactivateBossAmor sends the key into its receiver and finishes the chain.
 * The smash also starts a separate explosion effect that Update runs alongside whatever state is
 * current.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
    public class BossBulletAmberTarget : MonoBehaviour
    {
        public State currentState { get; private set; }
        
        public KeyBulletBoss key;
        [Space]
        public CollisionEvents collisionEvents;
        public GameObject gfxObject;
        public GameObject destroyAnimation;
        public GameObject destroyAnimation_animator;
        public Light explosionPointLight;
        public Action<BossBulletAmberTarget> OnAmberTargetDestroy;
        
        public BossBulletWakeUpTarget bossBulletWakeUpTarget;

        /// <summary>
        /// Cached from unBornPoint in Awake and again in Init; the UnBorn state pins the target
        /// there every frame.
        /// </summary>
        private Vector3 _keyPosition;
        private Action<BossBulletAmberTarget> _onKeyActivatedTarget;
        private BossBulletWakeUpTarget.KeyReceiver _keyTarget;
        private Vector3 _unBornPosition;
        public BossBulletDashOrb bulletDashOrb;

        private Vector3 _keyStartPosition;
        private Vector3 _keyStartVelocity;
        private Action<BossBulletAmberTarget> _onKeyCompletelyWoken;
        public Transform patrolPoint1;
        public Transform unBornPoint;
        
        public bool isPatrolling;
        private float _patrolTimer;
        [AnimationCurveClamped.ClampedCurve(0, 1, 0, 1)]
        public AnimationCurve patrolMovementCurve;
        public float patrolDuration;
        public float targetBounceAmount = 0.1f;
        public float targetBounceSpeed = 1f;
        
        /// <summary>
        /// Reset to zero by every ChangeState, so each state measures time from its own entry.
        /// </summary>
        private float _stateTimer = -1f;
        private bool _keyLightActive;
        private Vector3 _startDirection;
        private float _startPatrolDistance;
        public AmberWobble amberWobble;
        public float flyTimeToArena = 10f;
        private Quaternion _startRotation;
        public SmoothPath smoothPathToArena;
        public AnimationCurve flyToArenaAnimCurve;
        public AnimationCurve flyToArenaWobbleCurve;
        private bool explosionActive;
        private float explosionTimer;
        private float eplosionLightStartIntensity;
        /// <summary>
        /// Height recorded on arrival from the fly-in; patrol positions are forced to this y.
        /// </summary>
        private float yWhenIdle;
        /// <summary>
        /// Extra graphics lift that moves the target out of the orb's way, smoothed toward a goal
        /// set from the orb's distance.
        /// </summary>
        private float _currentAvoidHeight;

        public RumbleSettings rumbleAmberDestroy;
        
        [Header("Audio")]
        public AudioSourceController audOrbSmash;
        public AudioBulletBossKeys audKeys;
        public AudioSourceController audAmberTargetMovement;
        private AudioParameter paramAmberTargetSpeed;
        private Vector3 _positionLastFrame;
        
        private void Awake()
        {
            _unBornPosition = unBornPoint.position;
        }

        /// <summary>
        /// Reactivates the object and subscribes the trigger before entering UnBorn, which hides
        /// the key.
        /// </summary>
        public void Init(Vector3 startPosition)
        {
            SetActiveState(true);
            _unBornPosition = unBornPoint.position;
            ChangeState(State.UnBorn);
        }

        private void Start()
        {
            paramAmberTargetSpeed = new AudioParameter(audAmberTargetMovement, "speed", this);
        }

        /// <summary>
        /// Reacts only while the target is flying in or hovering. It requires the player's own
        /// collider, a carried orb with a BossBulletDashOrb parent, and that orb to be dashing.
        /// </summary>
        private void OnTrigger(Collider other)
        {
            if (currentState == State.HoverIdle || currentState == State.GoToIdleTarget)
            {
                if (other != Globals.player.collider)
                {
                    return;
                }
                
                if (Globals.player.GetCarriedOrb() == null)
                {
                    return;
                }
                
                BossBulletDashOrb orb = Globals.player.GetCarriedOrb().GetComponentInParent<BossBulletDashOrb>();
                if (orb == null)
                {
                    return;
                }

                if (!orb.IsDashing)
                {
                    return;
                }
                
                ChangeState(State.KeyToActivationPlatform);
            }
        }

        /// <summary>
        /// Ties the trigger subscription to the active flag, so a deactivated target stops
        /// receiving hits.
        /// </summary>
        public void SetActiveState(bool state)
        {
            gameObject.SetActive(state);
            
            if (state)
            {
                collisionEvents.OnTriggerEnterEvent += OnTrigger;
            }
            else
            {
                collisionEvents.OnTriggerEnterEvent -= OnTrigger;
            }
        }

        /// <summary>
        /// The entry work for each state runs before currentState changes, so callbacks fired from
        /// here still see the previous state.
        /// </summary>
        private void ChangeState(State newState)
        {
            _stateTimer = 0f;
            
            switch (newState)
            {
                case State.UnBorn:
                    key.gameObject.SetActive(false);
                    break;
                
                case State.GoToIdleTarget:
                    // The wobble's starting rotation is saved so Update can slerp it back to
                    // identity during the flight.
                    _startRotation = amberWobble.transform.rotation;
                    
                    Audio.Play(amberWobble.audAmberWobble, amberWobble);
                    
                    break;
                    
                case State.HoverIdle:
                    _onKeyCompletelyWoken?.Invoke(this);
                    
                    Audio.Play(audAmberTargetMovement, this);
                    break;
                
                case State.KeyToActivationPlatform:
                    
                    // The orb is fetched again because OnTrigger kept no reference to it.
                    BossBulletDashOrb orb = Globals.player.GetCarriedOrb().GetComponentInParent<BossBulletDashOrb>();
                    if (orb == null)
                    {
                        break;
                    }
                    
                    RumbleManager.Rumble(rumbleAmberDestroy, gameObject, false);
                    
                    Audio.Play(audOrbSmash, this);
                    Audio.Stop(audAmberTargetMovement, this);

                    key.SetKeyAudio(audKeys);
                    
                    gfxObject.SetActive(false);
                    destroyAnimation.SetActive(true);

                    // Gives the debris a random yaw between 0 and 360 degrees so each smash looks
                    // different.
                    destroyAnimation.transform.localRotation = Quaternion.Euler(0f, 360f * UnityEngine.Random.Range(0f, 1f), 0f);
                    
                    explosionActive = true;
                    // The current light intensity is the value that the explosion in Update fades
                    // down to zero.
                    eplosionLightStartIntensity = explosionPointLight.intensity;
                    
                    OnAmberTargetDestroy?.Invoke(this);
                    
                    // A receiver is taken from the wake-up target for each smashed amber, and the
                    // key is kept for the later move into it.
                    _keyTarget = bossBulletWakeUpTarget.GetNextKeyReceiver();
                    
                    key.gameObject.SetActive(true);
                    key.transform.SetParent(transform);
                    // The key leaves at 90% of the orb's dash velocity and heads for the
                    // receiver's hover point.
                    key.StartMoveToActivationPlatform(orb.DashVelocity * 0.9f, _keyTarget.keyHoverPosition.position);
                    key.StartBlink();

                    break;
                
                case State.KeyIdle:
                    
                    key.StopBlink();
                    key.StartSpeak();
                    key.StartMoveInCircle();
                        
                    break;
                
                case State.DeactivateBossAmor:
                    key.StopMoveInCircle();
                    key.StartMoveToKeyReceiver(_keyTarget);
                    
                    if (!audKeys.hasPlayedSpeakingAud)
                    {
                        audKeys.PlaySpeakingAudio(transform);
                    }
                    
                    key.StopSpeak();
                    key.StartBlink();
                    
                    break;
                
                case State.ActivationFinished:
                    _onKeyActivatedTarget?.Invoke(this);

                    // Runs after the onKeyActivated callback, so listeners are notified before the
                    // key snaps into its hole.
                    key.AttachToKeyHole(_keyTarget.keyHoleObject.transform);
                    
                    break;
            }
            
            currentState = newState;
        }

        public void SetBlinking(bool state)
        {
            if (state)
            {
                key.StartBlink();
            }
            else
            {
                key.StopBlink();
            }
        }

        private void Update()
        {
            // The explosion runs regardless of state. In the first 0.5 s, light and squash follow
            // explosionFrac; between 4 s and 6 s the ground settle follows groundFrac. For
            // example, at 0.25 s explosionFrac is 0.5, which halves the light and gives a y scale
            // of 1 - 0.685 × 0.5 = 0.6575.
            if (explosionActive)
            {
                explosionTimer += Time.deltaTime;

                float explosionFrac = Mathf.InverseLerp(0f, 0.5f, explosionTimer);

                explosionPointLight.intensity = eplosionLightStartIntensity * (1f - explosionFrac);

                destroyAnimation_animator.transform.localScale = new Vector3(1f, 1f - (0.685f * explosionFrac), 1f);

                float groundFrac = Mathf.InverseLerp(4, 6, explosionTimer);

                // The local y target drops from 2.4 to 2.0 as groundFrac goes from 0 to 1. At 50
                // units per second, MoveTowards reaches 2.4 almost at once.
                Vector3 terrainPos = transform.localPosition;
                terrainPos.y = 2.4f - (0.4f * groundFrac);
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, terrainPos, Time.deltaTime * 50f);

                if (groundFrac >= 1f)
                {
                    explosionActive = false;
                    explosionPointLight.enabled = false;
                }
            }
            
            _stateTimer += Time.deltaTime;
            switch (currentState)
            {
                case State.UnBorn:
                    transform.position = _unBornPosition;
                    break;
                
                case State.GoToIdleTarget:
                    {
                        // Subtracting 1 holds the target still for the first second, and
                        // InverseLerp clamps the result. For example, with flyTimeToArena 10 and a
                        // state time of 6 s, t is 0.5 before the curve is applied.
                        float t = Mathf.InverseLerp(0f, flyTimeToArena, _stateTimer - 1f);

                        t = flyToArenaAnimCurve.Evaluate(t);
                        
                        transform.position = smoothPathToArena.GetPosition(t);
                        
                        amberWobble.frac = flyToArenaWobbleCurve.Evaluate(t);
                        amberWobble.transform.rotation = Quaternion.Slerp(_startRotation, Quaternion.identity, amberWobble.frac);

                        // Arrival is checked after flyToArenaAnimCurve, so the state only changes
                        // once that curve's output reaches 1.
                        if (t >= 1f)
                        {
                            // The patrol axis is the flattened direction from the platform to the
                            // arrival point, with a fixed radius of 14.
                            _startDirection = (transform.position - bossBulletWakeUpTarget.activationPlatformTransform.position).Flattened();
                            _startPatrolDistance = 14;
                            
                            yWhenIdle = transform.position.y;
                            
                            ChangeState(State.HoverIdle);
                        }
                        break;
                    }
                    
                case State.HoverIdle:

                    if (isPatrolling)
                    {
                        Vector3 pos = bossBulletWakeUpTarget.activationPlatformTransform.position;
                        pos += Vector3.up * 3f;
                        // PingPong bounces _patrolTimer / patrolDuration between 0 and 1. That
                        // value is shaped by patrolMovementCurve and slerps the offset from the
                        // start direction to its opposite, which swings the target across the
                        // platform.
                        pos += Vector3.Slerp(_startDirection.normalized, _startDirection.normalized * -1f, patrolMovementCurve.Evaluate(Mathf.PingPong(_patrolTimer / patrolDuration, 1f))) * _startPatrolDistance;
                        pos.y = yWhenIdle;
                        // The follow rate ramps from 0 to its full 15 × deltaTime over the first 6
                        // s of patrolling, which avoids a snap when patrolling begins.
                        transform.position = Vector3.Lerp(transform.position, pos, Time.deltaTime * Mathf.InverseLerp(0f, 6f, _patrolTimer) * 15f);

                        _patrolTimer += Time.deltaTime;
                        
                        // Sent to audio as the distance moved this frame × deltaTime × 1000.
                        // _positionLastFrame only updates while patrolling.
                        paramAmberTargetSpeed.Set(Vector3.Distance(transform.position, _positionLastFrame) * Time.deltaTime * 1000f);
                        _positionLastFrame = transform.position;
                    }
                    
                    gfxObject.transform.Rotate(Vector3.up, Time.deltaTime * 20f);

                    // The lift goes from 1.5 when directly over the orb to 0 at 4 units away or
                    // more; 2 units gives 0.75. While the orb dashes, the lift keeps its last
                    // value.
                    if (!bulletDashOrb.IsDashing)
                    {
                        float dist = Vector3.Distance(transform.position.Flattened(), bulletDashOrb.transform.position.Flattened());
                        dist = Mathf.Lerp(1.5f, 0f, dist / 4f);
                        
                        _currentAvoidHeight = Mathf.Lerp(_currentAvoidHeight, dist, Time.deltaTime * 2f);
                    }
                    
                    gfxObject.transform.localPosition = Vector3.up * (Mathf.Sin(_stateTimer * targetBounceSpeed) * targetBounceAmount + _currentAvoidHeight);
                    
                    break;
                
                case State.KeyToActivationPlatform:
                    // Polls the key each frame until it reports arrival, then notifies the wake-up
                    // target and starts idling.
                    if (key.hasMovedToActivationPlatform)
                    {
                        bossBulletWakeUpTarget.OnKeyArrived(this);
                        ChangeState(State.KeyIdle);
                    }
                    
                    break;
                
                case State.DeactivateBossAmor:
                    // Deactivating here also unsubscribes the trigger. ChangeState still runs in
                    // this same call even though the object is now inactive.
                    if (key.hasMovedToKeyReceiver)
                    {
                        SetActiveState(false);
                        ChangeState(State.ActivationFinished);
                    }

                    break;
            }
        }

        /// <summary>
        /// The callback is stored after the state change but is only read when ActivationFinished
        /// is entered later.
        /// </summary>
        public void KeyDeactivateBossAmor(Action<BossBulletAmberTarget> onKeyActivated)
        {
            ChangeState(State.DeactivateBossAmor);
            _onKeyActivatedTarget = onKeyActivated;
        }

        public void WakeUp()
        {
            ChangeState(State.GoToIdleTarget);
        }

        /// <summary>
        /// Editor-only aid that draws a line to the patrol point and a unit sphere at the spawn
        /// point.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Debug.DrawLine(transform.position, patrolPoint1.position);
            
            Gizmos.DrawWireSphere(unBornPoint.position, 1f);
        }

        public enum State
        {
            UnBorn,
            TrackPlayer,
            GoToIdleTarget,
            HoverIdle,
            KeyToActivationPlatform,
            KeyIdle,
            DeactivateBossAmor,
            ActivationFinished
        }
    }
}
