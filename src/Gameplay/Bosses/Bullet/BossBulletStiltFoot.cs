/*
 * A boss foot that moves over a timed step or stomp. Each move reaches Idle and marks the foot
 * grounded once the normalized timer reaches 1. Step works in the boss's local space, so the foot
 * follows the moving boss; Stomp moves in world space toward a given point. When the foot is set
 * fragile, shown in yellow, a player dashing into it with a carried dash orb crashes the orb
 * aside, plays the break particles and disables the foot. Colours go to every renderer through one
 * shared MaterialPropertyBlock.
 */
using System;
using AnimationCurveClamped;
using DG.Tweening;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
    public class BossBulletStiltFoot : MonoBehaviour
    {
        private Vector3[] _linePositions;

        [SerializeField]
        private BossBulletStateChase bossBulletStateChase;

        public float legLength;

        /// <summary>
        /// False from the start of a Step or Stomp until that move reaches t ≥ 1.
        /// </summary>
        private bool _isGrounded;

        /// <summary>
        /// Holds a boss-local point for Step and a world point for Stomp. The same holds for
        /// _stepStartPosition.
        /// </summary>
        private Vector3 _stepToPosition;
        private Vector3 _stepStartPosition;

        public float stepLength;

        private float _stepTimer;
        public float stepDuration;
        private float _currentStepDuration;

        public float stepHeight;
        public float stompHeight;

        [ClampedCurve]
        public AnimationCurve moveHeightCurve;

        [ClampedCurve]
        public AnimationCurve stompMoveCurve;

        [ClampedCurve]
        public AnimationCurve stompHeightCurve;

        public bool showRenderers = true;
        /// <summary>
        /// Lets a change to showRenderers at runtime be applied to the renderers once, on the next
        /// Update.
        /// </summary>
        private bool _prevShowRenderers = true;

        private bool _steppingToDashField;
        private MaterialPropertyBlock _materialPropertyBlock;
        public Renderer[] renderers;
        private Color _initialColor;

        public bool IsGrounded => _isGrounded;

        private bool _isFragile;
        public ParticleSystem breakParticles;
        private State _currentState;
        private bool _isDragging;

        private void Start()
        {
            _linePositions = new Vector3[3];

            // Detaches the foot so it no longer moves with its parent; Update places it
            // explicitly.
            transform.SetParent(null);

            _materialPropertyBlock = new MaterialPropertyBlock();
            // The base colour comes from the first renderer's shared material, so at least one
            // renderer is required.
            _initialColor = renderers[0].sharedMaterial.color;

            _prevShowRenderers = showRenderers;
            SetRendererVisibility(showRenderers);
        }

        private void OnTriggerEnter(Collider other)
        {
            if(other != Globals.player.collider)
                return;

            if(Globals.player.GetCarriedOrb() == null)
                return;

            BossBulletDashOrb dashOrb = Globals.player.GetCarriedOrb().GetComponentInParent<BossBulletDashOrb>();
            // The foot only reacts when the player's collider enters while carrying a dash orb
            // that is dashing.
            if(dashOrb == null || dashOrb.IsDashing == false)
                return;

            // We are dashing with the orb!

            if(_isFragile == false)
                return;

            // The level handler's position is the origin; toBossArm points from it to this foot,
            // and perpendicular is horizontal and at right angles to it.
            Vector3 bossForward = bossBulletStateChase.levelHandler.transform.position;
            Vector3 toBossArm = transform.position - bossForward;
            Vector3 perpendicular = Vector3.Cross(toBossArm.normalized, Vector3.up);
            
            // The Slerp at 0.75 turns the outward direction three quarters of the way toward the
            // perpendicular, about 67.5°. The crash point is 10 units from the origin in that
            // direction.
            Vector3 crashPosition = bossForward + Vector3.Slerp(toBossArm.normalized, perpendicular.normalized, 0.75f) * 10.0f;

            dashOrb.Crash(crashPosition, 2.0f, false);
            
            breakParticles.transform.position = transform.position;
            // The particles are unparented before the foot is deactivated; otherwise they would be
            // switched off with it.
            breakParticles.transform.SetParent(null);
            breakParticles.Play();

            gameObject.SetActive(false);
        }

        private void SetRendererVisibility(bool visible)
        {
            for(int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = visible;
            }
        }

        private void SetFootColor(Color color)
        {
            // A property block sets "_BaseColor" on each renderer without creating new material
            // instances.
            _materialPropertyBlock.SetColor("_BaseColor", color);

            foreach(Renderer renderer in renderers)
            {
                renderer.SetPropertyBlock(_materialPropertyBlock);
            }
        }

        public void Step(Vector3 moveVelocity, float duration)
        {
            _isGrounded = false;

            // For a duration of 2 the multiplier is 1; halving the duration doubles the step
            // distance.
            float speedMultiplier = 1.0f / (duration / 2);
            // The target lies straight ahead on the boss's local forward axis. For example,
            // magnitude 0.1 at deltaTime 0.02 gives 5, and duration 1 gives multiplier 2, for a
            // target 10 units ahead. The result depends on this frame's deltaTime.
            _stepToPosition = Vector3.forward * moveVelocity.magnitude / Time.deltaTime * speedMultiplier;

            _stepTimer = 0f;

            // The start is stored in boss-local space, so the interpolation follows the boss while
            // it moves.
            _stepStartPosition = bossBulletStateChase.transform.InverseTransformPoint(transform.position);

            _currentStepDuration = duration;

            // Restores the base colour but leaves _isFragile as it was.
            SetFootColor(_initialColor);
            _currentState = State.Step;
        }

        public void Stomp(Vector3 position, float duration)
        {
            _isGrounded = false;

            _stepToPosition = position;
            _stepTimer = 0f;
            // Unlike Step, the start is a world position, so a stomp does not follow the boss.
            _stepStartPosition = transform.position;
            _currentStepDuration = duration;

            SetFootColor(_initialColor);
            _currentState = State.Stomp;
        }

        private void Update()
        {
            if(showRenderers != _prevShowRenderers)
            {
                _prevShowRenderers = showRenderers;
                SetRendererVisibility(showRenderers);
            }

            // Guards against division by zero; a zero or negative duration finishes the move on
            // the next frame.
            if(_currentStepDuration <= 0)
                _currentStepDuration = 0.01f;

            float t = _stepTimer / _currentStepDuration;
            
            Vector3 targetPosition = Vector3.zero;

            switch(_currentState)
            {
                case State.Step:
                    // Vector3.Lerp clamps t, so the frame where t goes past 1 lands exactly on the
                    // target. The height curve adds the lift of the arc.
                    targetPosition = Vector3.Lerp(_stepStartPosition, _stepToPosition, t) + Vector3.up * moveHeightCurve.Evaluate(t) * stepHeight;
                    transform.position = bossBulletStateChase.transform.TransformPoint(targetPosition);

                    _stepTimer += Time.deltaTime;

                    // t is computed before the timer advances, so the final placement always uses
                    // t ≥ 1.
                    if(t >= 1)
                    {
                        _stepTimer = -1f;
                        _isGrounded = true;
                        if(_steppingToDashField)
                            SetFootColor(Color.yellow);

                        _currentState = State.Idle;
                    }
                    
                    break;
                case State.Stomp:
                    // stompMoveCurve reshapes progress along the path, while stompHeightCurve
                    // scaled by stompHeight gives the vertical lift.
                    targetPosition = Vector3.Lerp(_stepStartPosition, _stepToPosition, stompMoveCurve.Evaluate(t)) + Vector3.up * stompHeightCurve.Evaluate(t) * stompHeight;
                    transform.position = targetPosition;

                    _stepTimer += Time.deltaTime;

                    if(t >= 1)
                    {
                        _stepTimer = -1f;
                        _isGrounded = true;

                        _currentState = State.Idle;
                    }
                    
                    break;
                case State.Drag:
                    targetPosition = Vector3.Lerp(_stepStartPosition, _stepToPosition, t);
                    transform.position = bossBulletStateChase.transform.TransformPoint(targetPosition);

                    _stepTimer += Time.deltaTime;

                    if(t >= 1)
                    {
                        _stepTimer = -1f;
                        _isGrounded = true;

                        _currentState = State.Idle;
                        _isDragging = false;
                    }

                    break;
                case State.Idle:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only a fragile foot can be broken in OnTriggerEnter. A later Step or Stomp resets the
        /// colour but not this flag.
        /// </summary>
        public void SetFragile(bool state)
        {
            _isFragile = state;
            // Set material:
            SetFootColor(state ? Color.yellow : _initialColor);
        }

        private enum State
        {
            Step,
            Stomp,
            Drag,
            Idle,
        }
    }
}
