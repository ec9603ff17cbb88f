/*
 * Chooses the camera setup for each moment of the cloak boss fight. Start binds every settings
 * object, including the final one from the base class, to the boss transform and arena center.
 * Each Transition method clears any queued transition, then hands its settings and a blend speed
 * to HandleCamTransition, so any later request drops a pending delayed one. Two nested settings
 * types override zoom and tracking: one zooms by player–boss distance during stomp anticipation,
 * and the other frames player, boss and orb together while idle.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses.Cloak
{
    public class BossCloakCameraLogic : BossCameraHandlerBase
    {
        public CameraStateSettings firstFlightCameraSettings;
        public CameraStateSettings bossWakeUpCameraSettings;
        public CameraStateSettings battleGroundCameraSettings;
        public CameraStateSettings battleAirCameraSettings;
        public CameraStateSettingsStomp stompAnticipationCameraSettings;
        public CameraStateSettings bossDamageCameraSettings;
        public CameraStateSettings idleThrusterCameraSettings;
        public CameraStateSettings bossDeathCameraSettings;
        public CameraStateSettingsIdle initialCameraSettings;

        public CameraStateSettings phase2IntroSettings;
        public CameraStateSettings phase3GroundChaseSettings;

        protected override void Start()
        {
            base.Start();
            battleGroundCameraSettings.Init(bossTransform, arenaCenter);
            battleAirCameraSettings.Init(bossTransform, arenaCenter);
            stompAnticipationCameraSettings.Init(bossTransform, arenaCenter);
            bossDamageCameraSettings.Init(bossTransform, arenaCenter);
            idleThrusterCameraSettings.Init(bossTransform, arenaCenter);
            bossDeathCameraSettings.Init(bossTransform, arenaCenter);
            initialCameraSettings.Init(bossTransform, arenaCenter);
            finalCameraSettings.Init(bossTransform, arenaCenter);
            bossWakeUpCameraSettings.Init(bossTransform, arenaCenter);
            phase2IntroSettings.Init(bossTransform, arenaCenter);
            phase3GroundChaseSettings.Init(bossTransform, arenaCenter);
            firstFlightCameraSettings.Init(bossTransform, arenaCenter);
        }

        /// <summary>
        /// Runs the base enable, then blends to the initial camera at speed 5.
        /// </summary>
        public override void EnableBossCamera()
        {
            base.EnableBossCamera();
            TransitionToInitialCam(5);
        }

        public void TransitionToInitialCam(float transitionSpeed)
        {
            _queuedTransition = null;
            HandleCamTransition(initialCameraSettings, transitionSpeed);
        }
        
        public void TransitionToFirstFlight(float transitionSpeed)
        {
            _queuedTransition = null;
            HandleCamTransition(firstFlightCameraSettings, transitionSpeed);
        }

        public void TransitionToPhase2IntroCam(float transitionSpeed)
        {
            _queuedTransition = null;
            HandleCamTransition(phase2IntroSettings, transitionSpeed);
        }

        public void TransitionToPhase3GroundChaseCam(float transitionSpeed)
        {
            _queuedTransition = null;
            HandleCamTransition(phase3GroundChaseSettings, transitionSpeed);
        }

        public void TransitionToBossWakeUpCam(float transitionSpeed)
        {
            _queuedTransition = null;
            HandleCamTransition(bossWakeUpCameraSettings, transitionSpeed);
        }

        public void TransitionToIdleThrusterCam(float transitionSpeed)
        {
            _queuedTransition = null;
            HandleCamTransition(idleThrusterCameraSettings, transitionSpeed);
        }

        public void TransitionToGroundBattleCam(float transitionSpeed)
        {
            _queuedTransition = null;
            HandleCamTransition(battleGroundCameraSettings, transitionSpeed);
        }

        /// <summary>
        /// Does nothing if the air camera is already current. With a positive delay it stores a
        /// QueuedTransition holding this method as its callback instead of switching now.
        /// </summary>
        public void TransitionToAirBattleCam(float transitionSpeed, float delay)
        {
            if (CurrentCamSettings == battleAirCameraSettings)
                return;
            _queuedTransition = null;
            if (delay <= 0)
            {
                HandleCamTransition(battleAirCameraSettings, transitionSpeed);
            }
            else
            {
                _queuedTransition = new QueuedTransition(transitionSpeed, delay, TransitionToAirBattleCam);
            }
        }

        public void TransitionToTakeDamageCam()
        {
            _queuedTransition = null;
            HandleCamTransition(bossDamageCameraSettings, 3);
        }

        /// <summary>
        /// A delayed request is queued with speed 3, whatever transitionSpeed was passed.
        /// </summary>
        public void TransitionToStompAnticipationCam(float transitionSpeed, float delay = 0)
        {
            _queuedTransition = null;
            if (delay <= 0)
            {
                HandleCamTransition(stompAnticipationCameraSettings, transitionSpeed);
            }
            else
            {
                _queuedTransition = new QueuedTransition(3, delay, TransitionToStompAnticipationCam);
            }
        }

        public void TransitionToBossDeathCam()
        {
            _queuedTransition = null;
            HandleCamTransition(bossDeathCameraSettings, 3);
        }

        /// <summary>
        /// Ends the fight camera by dropping any queued transition and blending to the final
        /// settings at speed 8.
        /// </summary>
        public override void DisableBossCamera()
        {
            _queuedTransition = null;
            HandleCamTransition(finalCameraSettings, 8);
        }

        [Serializable]
        public class CameraStateSettingsStomp : CameraStateSettings
        {
            /// <summary>
            /// Player–boss distance at the moment this camera faded in; CustomCamWeight measures
            /// progress from it.
            /// </summary>
            private float _initialDistance;

            public override void FadeIn(float duration, CameraStateSettings prevSettings)
            {
                base.FadeIn(duration, prevSettings);
                _initialDistance = GetBossDistance();
            }

            /// <summary>
            /// Target zoom maps a distance of 6 to 30 onto minZoom to maxZoom, so 18 gives the
            /// midpoint; the result then blends from the previous settings' zoom by the custom
            /// weight. Example: faded in at 25 and now at 15 gives weight 0.5, halfway between the
            /// old zoom and the target; at 5 or closer the target is used fully.
            /// </summary>
            public override float CameraZoom()
            {
                float normDist = Mathf.InverseLerp(6, 30, GetBossDistance());
                float targetZoom = Mathf.Lerp(minZoom, maxZoom, normDist);
                return Mathf.Lerp(_prevSettings.CameraZoom(), targetZoom, CustomCamWeight());
            }

            private float GetBossDistance()
            {
                return Vector3.Distance(PlayerPosition(), BossPosition());
            }

            private float CustomCamWeight()
            {
                return Mathf.InverseLerp(_initialDistance, 5, GetBossDistance());
            }
        }

        [Serializable]
        public class CameraStateSettingsIdle : CameraStateSettings
        {
            public Transform orbTransform;
            [Range(0,1)] public float orbWeight;

            /// <summary>
            /// Orb position held at the arena's height, so the tracking centre stays on the arena
            /// plane.
            /// </summary>
            private Vector3 OrbPosition()
            {
                var position = orbTransform.position;
                position.y = _arena.position.y;
                return position;
            }

            /// <summary>
            /// Averages player, orb and boss, then adds each one's offset from that centre scaled
            /// by its weight: all weights 0 give the plain average, and playerWeight 1 with the
            /// others 0 lands on the player. The magenta line marks the centre for debugging.
            /// </summary>
            public override Vector3 TrackingPoint()
            {
                Vector3 center = (PlayerPosition() + OrbPosition() + BossPosition()) / 3;
                Debug.DrawLine(center, center + Vector3.up * 5, Color.magenta);

                var playerOffset = PlayerPosition() - center;
                var bossOffset = BossPosition() - center;
                var orbOffset = OrbPosition() - center;

                return center + playerOffset * playerWeight + bossOffset * bossWeight + orbOffset * orbWeight;
            }
        }
    }
}
