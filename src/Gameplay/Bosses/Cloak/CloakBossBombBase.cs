/*
 * Base for a bubble bomb driven by a state machine in Update. From Starting it waits _ascendDelay,
 * detaches the bubble and flies it to _shootPosition over ascendDuration. It then waits burstDelay
 * (ChargeDelay), chargeTime (Charging) and 0.2 s (Shooting) before calling OnShoot, hiding the
 * mesh, shaking the camera and going Idle. This class never enters Starting, never sets isUsed
 * true, and never assigns _shootPosition, bossCloak or the delays; subclasses do that and override
 * OnShoot and the PlayAnim hooks. Reload regrows a used bomb, and DeActivate cancels it.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses.Cloak
{
    public class CloakBossBombBase : MonoBehaviour
    {
        protected float timer;
        public float shootHeight;

        public AudioSourceController audPrePop;
        public AudioSourceController audPop;
        public AudioSourceController audAppear;
        
        protected float _ascendDelay;
        protected States _currentState = States.Idle;

        public float chargeTime = 0.5f;
        public float growDuration = 0.5f;
        public float ascendDuration;

        protected Vector3 _startPosition;
        protected Quaternion _startRotation;
        protected Vector3 _shootPosition;
        protected Vector3 _initialScale;
        Vector3 _releaseVelocity;
        protected Vector3 _prevPosition;
        protected Quaternion _targetRotation;

        public Renderer meshRenderer;
        public AnimationCurve ascendCurve;
        public GameObject bubbleObject;

        protected float burstDelay;
        bool _isSubmerged;

        protected BossCloak bossCloak;

        public bool hiddenFromStart;

        protected bool isUsed;
        
        bool _isActive;
        public CameraShake.CameraShakeSettingsBase shootShakeAsset;
        
        public Animator animator;

        public ParticleSystem explodeParticles;

        protected Vector3 _releaseDirection;
        
        static int ANIM_ID_CANCEL = Animator.StringToHash("Cancel");
        static int ANIM_ID_RESET = Animator.StringToHash("Reset");
        static int ANIM_ID_GROW = Animator.StringToHash("Grow");

        public bool IsActive => _isActive;
        public bool IsUsed => isUsed;

        protected bool _shouldPlayerAppearAudio;

        public virtual void Start()
        {
            // The bubble's authored scale is cached here and restored on release and after each
            // shot.
            _initialScale = bubbleObject.transform.localScale;
            // Every bomb starts in Cancelling, so about a second later its bubble is re-parented
            // and hidden and it settles in Idle.
            DeActivate();
        }

        /// <summary>
        /// Re-attaches the bubble at the bomb's origin and shows it unless hiddenFromStart;
        /// _currentState is left as it is.
        /// </summary>
        public void Activate(bool shouldPlayAppearAudio = false)
        {
            bubbleObject.transform.SetParent(transform);
            bubbleObject.transform.localPosition = Vector3.zero;
            if (!hiddenFromStart)
            {
                meshRenderer.enabled = true;
            }
            
            isUsed = false;
            _isActive = true;
            _shouldPlayerAppearAudio = shouldPlayAppearAudio;
            PlayAnimReset();
        }

        public void DeActivate()
        {
            isUsed = false;
            _isActive = false;
            PlayAnimCancel();
            _currentState = States.Cancelling;
            timer = 0;
        }

        /// <summary>
        /// Only a bomb that is both active and used regrows. The bubble's local transform is reset
        /// before Growing starts.
        /// </summary>
        public void Reload()
        {
            if (!isUsed)
                return;
            if (!_isActive)
                return;
            
            isUsed = false;
            bubbleObject.transform.SetParent(transform);
            bubbleObject.transform.localPosition = Vector3.zero;
            bubbleObject.transform.localScale = Vector3.one;
            bubbleObject.transform.localRotation = Quaternion.identity;
            if (!hiddenFromStart)
            {
                meshRenderer.enabled = true;
            }

            timer = 0;
            _currentState = States.Growing;
            PlayAnimGrow();
        }

        protected virtual void Update()
        {
            // Idle zeroes timer every frame, so in any state entered from Idle, timer counts from
            // the switch.
            timer += Time.deltaTime;
            switch (_currentState)
            {
                case States.Idle:
                    timer = 0;
                    break;
                case States.Starting:
                    if (timer > _ascendDelay)
                    {
                        if (_shouldPlayerAppearAudio)
                        {
                            Audio.Play(audAppear, this);
                        }
                        
                        explodeParticles.transform.SetParent(bossCloak.transform.parent, true);
                        bubbleObject.transform.SetParent(null, true);
                        bubbleObject.transform.localScale = _initialScale;
                        _startPosition = transform.position;
                        _startRotation = transform.rotation;
                        _targetRotation = Quaternion.Euler(new Vector3(0, UnityEngine.Random.Range(0f, 360f), 0));
                        // The release direction is the bomb's movement over the last frame, since
                        // _prevPosition is written at the end of each Update.
                        _releaseDirection = _startPosition - _prevPosition;
                        _currentState = States.Ascending;
                        timer = 0;
                        PlayAnimRelease();
                    }

                    break;
                case States.Ascending:
                    float timeNormalized = ascendCurve.Evaluate(timer / ascendDuration);
                    // The start point is pushed up to 20 units along the release direction by
                    // progress, then blended toward the shoot point. At progress 0.5 the bubble
                    // sits halfway between a point 10 units out and _shootPosition; at 1 it
                    // reaches _shootPosition. A zero release direction normalizes to zero, which
                    // gives a straight path.
                    bubbleObject.transform.position = Vector3.Lerp(_startPosition + _releaseDirection.normalized * (20 * timeNormalized), _shootPosition, timeNormalized);
                    bubbleObject.transform.rotation = Quaternion.Slerp(_startRotation, _targetRotation, timeNormalized);
                    if (timer > ascendDuration)
                    {
                        _currentState = States.ChargeDelay;
                        timer = 0;
                    }

                    break;
                case States.ChargeDelay:
                    if (timer > burstDelay)
                    {
                        Audio.Play(audPrePop, this);
                        _currentState = States.Charging;
                        timer = 0;
                        PlayAnimCharge();
                    }

                    break;
                case States.Shooting:
                    if (timer > 0.2f)
                    {
                        Audio.Play(audPop, this);
                        OnShoot();
                        timer = 0;
                        meshRenderer.enabled = false;
                        bubbleObject.transform.localScale = _initialScale;
                        bubbleObject.transform.localPosition = _startPosition;
                        _currentState = States.Idle;
                        CameraShake.CameraShakeManager.Shake(shootShakeAsset);
                    }

                    break;
                case States.Charging:
                    if (timer > chargeTime)
                    {
                        _currentState = States.Shooting;
                        timer = 0;
                    }

                    break;
                case States.Growing:

                    // Growing ends once growDuration has passed. Timer is not reset here, but Idle
                    // zeroes it on the next frame.
                    if (timer / growDuration >= 1)
                    {
                        _currentState = States.Idle;
                    }
                    break;
                case States.Cancelling:

                    // Cancelling waits one second before re-parenting the bubble and hiding its
                    // mesh.
                    if (timer > 1)
                    {
                        bubbleObject.transform.SetParent(transform);
                        meshRenderer.enabled = false;
                        _currentState = States.Idle;
                    }
                    break;
                default:
                    // Thrown only for values outside the declared States.
                    throw new ArgumentOutOfRangeException();
            }

            _prevPosition = transform.position;
        }

        public virtual void OnShoot()
        {
        }

        public States GetCurrentState()
        {
            return _currentState;
        }

        public virtual void PlayAnimReset()
        {

        }

        public virtual void PlayAnimRelease()
        {

        }

        public virtual void PlayAnimGrow()
        {

        }

        public virtual void PlayAnimCharge()
        {

        }

        public virtual void PlayAnimCancel()
        {
            // Cancel plays only if layer 0 is not in the Reset or Grow state, so those animations
            // are not cut off.
            if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != ANIM_ID_RESET
                && animator.GetCurrentAnimatorStateInfo(0).shortNameHash != ANIM_ID_GROW)
            {

                animator.Play(ANIM_ID_CANCEL);

            }
        }
        
        /// <summary>
        /// Declaration order differs from run order, which is Starting, Ascending, ChargeDelay,
        /// Charging, Shooting, then Idle.
        /// </summary>
        public enum States
        {
            Idle,
            Starting,
            Ascending,
            Charging,
            Shooting,
            Growing,
            ChargeDelay,
            Cancelling
        }
    }
}
