/*
 * Computes where the boss-fight camera looks, how far it zooms and its angle, by blending between
 * CameraStateSettings presets and feeding the results to a camera target transform and an
 * ExternalCameraBlendBoxModifier. HandleCamTransition makes a preset fade in from whichever preset
 * was current, so position, zoom and angle interpolate over the given duration and are then
 * smoothed frame by frame. While the camera is active, LateUpdate mixes the player position with
 * the preset's track target by the blend box weight and can further ease toward warp offsets.
 * Update advances an optional QueuedTransition and runs its action once its delay passes.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses
{
    public class BossCameraHandlerBase : MonoBehaviour
    {
        /// <summary>
        /// One camera preset: the weights choose a point between player, boss and arena, zoom
        /// scales between min and max with how far that point sits from the player, and the
        /// _current fields hold smoothed values that carry over when another preset fades in from
        /// this one.
        /// </summary>
        [Serializable]
        public class CameraStateSettings
        {
            [Range(0f, 1f)]
            public float trackingIntensity = .75f;
            public float maxZoom;
            public float minZoom;
            [Range(0f, 1f)]
            public float playerWeight;
            [Range(0f, 1f)]
            public float bossWeight;
            [Range(0f, 1f)]
            public float arenaWeight;
            public float angle;
            protected float _currentAngle;
            Transform _cloakBoss;
            protected Transform _arena;
            float _fadeStartTime;
            float _fadeEndTime;
            protected Vector3 _currentPoint;
            public Vector3 playerOffset;
            /// <summary>
            /// Preset this one fades from; read only while IsFadedIn is false.
            /// </summary>
            protected CameraStateSettings _prevSettings;
            protected float _currentZoom;
            private Camera _camera;

            /// <summary>
            /// With either transform left null, BossPosition and ArenaPosition fall back to the
            /// player position.
            /// </summary>
            public void Init(Transform cloakBossTransform, Transform arenaTransform)
            {
                _arena = arenaTransform;
                _cloakBoss = cloakBossTransform;
                _camera = Camera.main;
            }

            public void SetCurrentPoint(Vector3 position)
            {
                _currentPoint = position;
            }

            protected Vector3 PlayerPosition()
            {
                return Globals.player.transform.position + playerOffset;
            }

            /// <summary>
            /// The boss position is moved to the arena's height, so the boss's vertical movement
            /// does not shift the camera point; without a boss it returns the player position
            /// without playerOffset.
            /// </summary>
            protected Vector3 BossPosition()
            {
                if (_cloakBoss == null)
                {
                    return Globals.player.transform.position;
                }

                var position = _cloakBoss.position;
                
                position.y = ArenaPosition().y;
                
                return position;
            }

            protected Vector3 ArenaPosition()
            {
                if (_arena == null)
                {
                    return Globals.player.transform.position;
                }
                return _arena.position;
            }

            /// <summary>
            /// Pulls the position toward the player until it is no farther than trimDistance, which
            /// grows with maxZoom and, along the forward axis, shrinks by the screen's height/width
            /// ratio. Example: maxZoom 4 gives f 0.8 and 32 units sideways; on a 16:9 screen with
            /// the player straight ahead, 32 × 0.5625 = 18, so a point 20 units away moves 2 units
            /// toward the player.
            /// </summary>
            protected Vector3 SaveFramed(Vector3 position)
            {
                var targetPosition = position;
                var playerPosition = Globals.player.transform.position;

                var direction = (playerPosition - targetPosition).normalized;
                var distance = Vector3.Distance(targetPosition, playerPosition);

                var screenRatio = (float)Screen.height / Screen.width;

                var dot = Vector3.Dot(direction, Vector3.forward);

                var f = Mathf.Lerp(1, 0.6f, Mathf.InverseLerp(2, 6, maxZoom));
                var trimDistance = 10 * (maxZoom * f) * Mathf.Lerp(1, screenRatio, Mathf.Abs(dot));

                var finalDistanceCheck = distance - trimDistance;

                if (finalDistanceCheck <= 0)
                {
                    return targetPosition;
                }
                else
                {
                    return targetPosition + direction * finalDistanceCheck;
                }
            }

            /// <summary>
            /// Fraction of the fade elapsed, clamped to 0..1 by InverseLerp and shaped by
            /// Mathfx.Hermite; 1 once the fade is over.
            /// </summary>
            private float GetCameraFadedWeight()
            {
                if (IsFadedIn())
                {
                    return 1;
                }
                else
                {
                    return Mathfx.Hermite(0, 1, Mathf.InverseLerp(_fadeStartTime, _fadeEndTime, Time.time));
                }
            }

            /// <summary>
            /// While fading, targets a point between the previous preset's tracking point and this
            /// one's, then moves _currentPoint part way there. At trackingIntensity 0.75 and 60 fps
            /// the step is 0.75 × (1/60) × 30 = 0.375 of the remaining gap, and each call advances
            /// it one step.
            /// </summary>
            public Vector3 GetTrackTarget()
            {
                var target = TrackingPoint();
                if (_prevSettings != null && !IsFadedIn())
                {
                    target = Vector3.Lerp(_prevSettings.TrackingPoint(), TrackingPoint(), GetCameraFadedWeight());
                }

                _currentPoint = Vector3.Lerp(_currentPoint, target, trackingIntensity * Time.deltaTime * 30);

                return _currentPoint;
            }

            /// <summary>
            /// Same fade and smoothing as GetTrackTarget, applied to the zoom value.
            /// </summary>
            public float GetCameraZoom()
            {
                var zoom = CameraZoom();
                if (_prevSettings != null && !IsFadedIn())
                {
                    zoom = Mathf.Lerp(_prevSettings.CameraZoom(), zoom, GetCameraFadedWeight());
                }

                _currentZoom = Mathf.Lerp(_currentZoom, zoom, trackingIntensity * Time.deltaTime * 30); 

                return _currentZoom;
            }

            /// <summary>
            /// Blends the angle fields of both presets during a fade, then smooths _currentAngle
            /// like the other outputs.
            /// </summary>
            public virtual float GetAngle()
            {
                var angle = Angle();
                if (_prevSettings != null && !IsFadedIn())
                {
                    angle = Mathf.Lerp(_prevSettings.Angle(), Angle(), GetCameraFadedWeight());
                }

                return _currentAngle = Mathf.Lerp(_currentAngle, angle, trackingIntensity * Time.deltaTime * 30);
            }

            /// <summary>
            /// Starts from the average of player, arena and boss, then adds each point's offset
            /// from that average scaled by its weight. Weights of 0 leave the midpoint, and
            /// playerWeight 1 alone lands exactly on the player. All three at 1 also return the
            /// midpoint, because the offsets sum to zero.
            /// </summary>
            public virtual Vector3 TrackingPoint()
            {
                var midPoint = (PlayerPosition() + ArenaPosition() + BossPosition()) / 3;
                var playerPoint = PlayerPosition() - midPoint;
                var bossPoint = BossPosition() - midPoint;
                var arenaPoint = ArenaPosition() - midPoint;

                var targetPoint = midPoint + playerPoint * playerWeight + bossPoint * bossWeight + arenaPoint * arenaWeight;
                return targetPoint;
            }

            /// <summary>
            /// Maps the tracking point's distance from the player, 3 to 16 units, onto minZoom to
            /// maxZoom; InverseLerp clamps m to 0..1, so the unclamped lerp stays in range. A
            /// distance of 9.5 gives m 0.5, halfway between the two zooms.
            /// </summary>
            public virtual float CameraZoom()
            {
                float m = Mathf.InverseLerp(3, 16, Vector3.Distance(TrackingPoint(), PlayerPosition()));
                return Mathf.LerpUnclamped(minZoom, maxZoom, m);
            }

            internal protected float Angle()
            {
                return angle;
            }

            /// <summary>
            /// Starts a fade of this preset from prevSettings, or from itself when none is given.
            /// The current point, zoom and angle are seeded from the previous preset's outputs so
            /// the blend starts where the camera already was; those calls also advance that
            /// preset's smoothing one step.
            /// </summary>
            public virtual void FadeIn(float duration, CameraStateSettings prevSettings)
            {
                if (prevSettings == null)
                {
                    _prevSettings = this;
                }
                else
                {
                    _prevSettings = prevSettings;
                }
                
                _currentPoint = _prevSettings.GetTrackTarget();
                _currentZoom = _prevSettings.GetCameraZoom();
                _currentAngle = _prevSettings.GetAngle();

                _fadeStartTime = Time.time;
                _fadeEndTime = Time.time + duration;
            }

            /// <summary>
            /// True strictly after the fade end time, so a preset that has never faded in counts as
            /// faded in once Time.time exceeds 0.
            /// </summary>
            public bool IsFadedIn()
            {
                return Time.time > _fadeEndTime;
            }
        }

        public CameraBlendBoxTranslateFromPivot blendBoxPivot;
        public Transform arenaCenter;
        public CameraBlendBox cameraBlendBox;
        /// <summary>
        /// Latches to false once the blend box weight first reaches 1, pinning
        /// _currentBlendBoxWeight at 1 until EnableBossCamera or CompletelyDisableCameraLogic
        /// resets it.
        /// </summary>
        bool _blendBoxActive = true;
        bool _transitionToWarpCam;
        /// <summary>
        /// Seconds since TransitionToWarpCam; drives the 1.33 second ease toward the warp offsets
        /// in LateUpdate.
        /// </summary>
        float _stopBossCameraTimer;
        public GuidReference warpPoint_ref;
        protected WarpPoint _warpPoint;
        public Transform customCameraTarget;
        float _currentBlendBoxWeight;

        /// <summary>
        /// Preset that LateUpdate reads from; replaced only through HandleCamTransition and cleared
        /// by EnableBossCamera and CompletelyDisableCameraLogic.
        /// </summary>
        [NonSerialized]
        private CameraStateSettings _currentCamSettings;
        
        bool _isCameraActive;

        public float grabWarpZoomOffset;
        public float grabWarpAngleOffset;
        public Transform bossTransform;
        [Header("Debug")]
        public bool debugCamera;

        public CameraStateSettings finalCameraSettings;
        ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

        protected QueuedTransition _queuedTransition;

        protected CameraStateSettings CurrentCamSettings => _currentCamSettings;
        protected bool _isInit;

        private void Awake()
        {
            SceneActivator.SleepUntilScenesLoaded(this, null);
        }


        protected virtual void Start()
        {
            
        }


        /// <summary>
        /// Runs once, and later calls return early. It creates the modifier that receives zoom and
        /// angle, registers it with the blend box pivot, prepares the final preset and resolves the
        /// warp point component.
        /// </summary>
        public virtual void Init()
        {
            if (_isInit)
            {
                return;
            }

            Start();
            externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();

            blendBoxPivot.AddExternalModifier(externalCameraBlendBoxModifier);
            finalCameraSettings.Init(bossTransform, arenaCenter);
            _warpPoint = warpPoint_ref.gameObject.GetComponent<WarpPoint>();
            _isInit = true;
        }

        /// <summary>
        /// Points the camera script at customCameraTarget after placing that target on the player.
        /// It clears the current preset so the next HandleCamTransition builds a fresh start state
        /// at the player, and it uses the modifier that Init creates.
        /// </summary>
        public virtual void EnableBossCamera()
        {
            _transitionToWarpCam = false;
            
            _currentCamSettings = null;
            customCameraTarget.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget(customCameraTarget);
            _blendBoxActive = true;
            externalCameraBlendBoxModifier.externalAngle = 0;

            _isCameraActive = true;

        }

        /// <summary>
        /// Fades to finalCameraSettings over 10 seconds instead of stopping at once; LateUpdate
        /// switches the logic off after that fade ends while a warp-out is active.
        /// </summary>
        [ContextMenu("Disable cam")]
        public virtual void DisableBossCamera()
        {
            _queuedTransition = null;
            HandleCamTransition(finalCameraSettings, 10f);
        }

        /// <summary>
        /// Stops everything immediately: the camera script gets no target, the queued transition is
        /// dropped, and LateUpdate returns early until EnableBossCamera.
        /// </summary>
        public void CompletelyDisableCameraLogic()
        {
            _queuedTransition = null;

            _currentCamSettings = null;
            _blendBoxActive = true;
            _transitionToWarpCam = false;

            Globals.cameraScript.SetCameraTarget(null);
            _isCameraActive = false;
        }

        /// <summary>
        /// Drops any queued transition and restarts the timer LateUpdate uses to ease toward the
        /// warp zoom, the warp angle and the player position.
        /// </summary>
        public void TransitionToWarpCam()
        {
            _queuedTransition = null;
            _transitionToWarpCam = true;
            _stopBossCameraTimer = 0;
        }

        /// <summary>
        /// Re-requesting the active preset is ignored, so its fade is not restarted. With no active
        /// preset, a default one is built at the player's position to fade from; its weights and
        /// zooms are 0, so it tracks the plain midpoint at zoom 0.
        /// </summary>
        protected void HandleCamTransition(CameraStateSettings newCam, float duration)
        {
            if (_currentCamSettings == newCam)
            {
                return;
            }

            if (_currentCamSettings == null)
            {
                _currentCamSettings = new CameraStateSettings();
                _currentCamSettings.Init(bossTransform, arenaCenter);
                _currentCamSettings.SetCurrentPoint(Globals.player.transform.position);
            }

            newCam.FadeIn(duration, _currentCamSettings);
            
            _currentCamSettings = newCam;
        }

        /// <summary>
        /// The queued action fires once, on the first frame its timer passes the delay, and the
        /// queue is then emptied.
        /// </summary>
        protected virtual void Update()
        {
            if (_queuedTransition == null) return;

            _queuedTransition.Update();

            if (_queuedTransition.IsDone())
            {
                _queuedTransition.DoAction();
                _queuedTransition = null;
            }
        }

        protected virtual void LateUpdate()
        {
            if (!_isCameraActive)
            {
                return;
            }

            if (_currentCamSettings == finalCameraSettings && _currentCamSettings.IsFadedIn() && Globals.warpManager.IsWarpOUTActive())
            {
                CompletelyDisableCameraLogic();
            } 
            else
            {
                // Follows the blend box weight while it rises; once it reaches 1 the weight stays
                // at 1 even if the box later reports less.
                if (cameraBlendBox.GetBlendWeight() < 1 && _blendBoxActive)
                {
                    _currentBlendBoxWeight = cameraBlendBox.GetBlendWeight();
                }
                else
                {
                    _currentBlendBoxWeight = 1;
                    _blendBoxActive = false;
                }

                // Weight 0 keeps the target on the player, and weight 1 puts it fully on the
                // preset's track target.
                customCameraTarget.position = Vector3.Lerp(Globals.player.transform.position, _currentCamSettings.GetTrackTarget(), _currentBlendBoxWeight);

                externalCameraBlendBoxModifier.externalZoom = _currentCamSettings.GetCameraZoom();
                externalCameraBlendBoxModifier.externalAngle = _currentCamSettings.GetAngle();

                if (_transitionToWarpCam)
                {
                    _stopBossCameraTimer += Time.deltaTime;
                    // t goes from 0 to 1 over 1.33 s, so at 0.665 s the zoom, angle and target sit
                    // halfway between the preset values and the warp values.
                    float t = Mathf.InverseLerp(0, 1.33f, _stopBossCameraTimer);
                    externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(externalCameraBlendBoxModifier.externalZoom, grabWarpZoomOffset, t);
                    externalCameraBlendBoxModifier.externalAngle = Mathf.Lerp(externalCameraBlendBoxModifier.externalAngle, grabWarpAngleOffset, t);

                    customCameraTarget.position = Vector3.Lerp(_currentCamSettings.GetTrackTarget(), Globals.player.transform.position, t);
                }

            }
        }

        /// <summary>
        /// Delayed one-shot call: the owner's Update advances the timer, IsDone turns true strictly
        /// after the delay, and DoAction passes the stored speed with 0 as the second argument.
        /// </summary>
        protected class QueuedTransition
        {
            private float _transitionSpeed;
            private Action<float, float> _transition;
            private float _delay;
            private float _timer;

            public QueuedTransition(float transitionSpeed, float delay, Action<float, float> transition)
            {
                _transitionSpeed = transitionSpeed;
                _delay = delay;
                _transition = transition;
            }

            public void Update()
            {
                _timer += Time.deltaTime;
            }

            public bool IsDone() 
            {
                return _timer > _delay;
            }

            public void DoAction()
            {
                _transition.Invoke(_transitionSpeed, 0);
            }
        }
    }
}
