/*
 * Holds the boss fight's camera settings and switches between them through the base class's
 * HandleCamTransition. Init prepares every settings object here with the boss transform and arena
 * centre, guarded by _isInit, and then runs the base Init and Start. Each public transition clears
 * _queuedTransition and then starts its own transition at a fixed or given speed. The sticky
 * settings variant eases an extra aim point toward a chosen field or the arena. The stomp variant
 * records the player-to-boss distance when it fades in.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
	public class BossBulletCameraHandler : BossCameraHandlerBase
	{
		[Serializable]
		public class CameraStateSettingsStomp : CameraStateSettings
		{
			/// <summary>
			/// Player-to-boss distance captured on FadeIn. CustomCamWeight maps that distance to 0
			/// and a distance of 2 to 1; starting at 10, a distance of 6 gives 0.5.
			/// </summary>
			private float _initialDistance;
			public Vector3 zoomedOffset;

			public override void FadeIn(float duration, CameraStateSettings prevSettings)
			{
				base.FadeIn(duration, prevSettings);
				_initialDistance = GetBossDistance();
			}

			private float GetBossDistance()
			{
				return Vector3.Distance(PlayerPosition(), BossPosition());
			}

			private float CustomCamWeight()
			{
				return Mathf.InverseLerp(_initialDistance, 2f, GetBossDistance());
			}
		}

		[Serializable]
		public class CameraStateSettingsSticky : CameraStateSettings
		{
			/// <summary>
			/// The field that the extra aim point moves toward; null means the arena position is
			/// used instead.
			/// </summary>
			private Transform _stickyField;

			[Range(0f, 1f)]
			public float stickyFieldWeight;

			private float _currentStickyFieldWeight;

			private float _weightTimer;
			private float _transitionStartTime;
			private Vector3 _transitionStartPosition;
			private Vector3 _transitionTargetPosition;
			private Vector3 _currentStickyAimPosition;

			public override void FadeIn(float duration, CameraStateSettings prevSettings)
			{
				base.FadeIn(duration, prevSettings);
				SetStickyField(null);
			}

			/// <summary>
			/// Starts a new 6-second move from the current sticky aim point, or from the base
			/// tracking point while that point is still Vector3.zero. The target is the new field's
			/// position taken at this moment, or the arena position when the field is null.
			/// </summary>
			public void SetStickyField(Transform newField)
			{
				_transitionStartPosition = _currentStickyAimPosition == Vector3.zero ? base.TrackingPoint() : _currentStickyAimPosition;
				_stickyField = newField;
				_transitionTargetPosition = _stickyField != null ? _stickyField.position : ArenaPosition();
				_weightTimer = 0f;
				_transitionStartTime = Time.time;
			}

			private Vector3 StickyPosition()
			{
				// Progress is the time since the transition started divided by 6 seconds, clamped
				// and then eased by Mathfx.Hermite; at 3 seconds the raw fraction is 0.5.
				_weightTimer = Time.time - _transitionStartTime;
				_currentStickyFieldWeight = Mathfx.Hermite(0f, 1f, Mathf.Clamp01(_weightTimer / 6f));
				_currentStickyAimPosition = Vector3.Lerp(_transitionStartPosition, _transitionTargetPosition, _currentStickyFieldWeight);
				return _currentStickyAimPosition;
			}

			public override Vector3 TrackingPoint()
			{
				// M is the average of the player, arena, sticky and boss points, and each weight
				// pulls the result from M toward its own point. With all weights at 0 the result
				// is M; with playerWeight 1 alone it is the player position.
				Vector3 M = (PlayerPosition() + ArenaPosition() + StickyPosition() + BossPosition()) / 4;
				Vector3 pVec = PlayerPosition() - M;
				Vector3 bVec = BossPosition() - M;
				Vector3 aVec = ArenaPosition() - M;
				Vector3 sVec = StickyPosition() - M;

				return M + (pVec * playerWeight) + (bVec * bossWeight) + (aVec * arenaWeight) + (sVec * stickyFieldWeight);
			}
		}

		public CameraStateSettings idleCameraSettings;
		public CameraStateSettingsSticky battleCameraSettings;
		public CameraStateSettingsSticky battleCameraSTILTSettings;
		public CameraStateSettings bossWakeUpCameraSettings;
		public CameraStateSettings bossWakeUpAnticipationCameraSettings;
		public CameraStateSettings wakeUpTargetWillActivateCameraSettings;
		public CameraStateSettings spawnAmberTargetsCameraSettings;
		public CameraStateSettings wakeUpTargetAnticipationCameraSettings;
		public CameraStateSettings bossDefeatedCameraSettings;
		public CameraStateSettings chargeLauncherCameraSettings;
		public CameraStateSettings launchLauncherCameraSettings;
		public CameraStateSettings initialCameraSettings;
		public CameraStateSettingsStomp bossDamageCameraSettings;
		public CameraStateSettingsStomp bossDamageCameraSettings_stilt;
		public CameraStateSettings bossDeathCameraSettings;
		public BulletBossCameraHelper bulletBossCameraHelper_obvalor;

		private bool jeppesCustomAmberTargetHack_Active;
		
		public override void Init()
		{
			// Returns early when _isInit is already true.
			if (_isInit) return;
			
			idleCameraSettings.Init(bossTransform, this.arenaCenter);
			battleCameraSettings.Init(bossTransform, this.arenaCenter);
			battleCameraSTILTSettings.Init(bossTransform, this.arenaCenter);
			bossWakeUpCameraSettings.Init(bossTransform, this.arenaCenter);
			wakeUpTargetWillActivateCameraSettings.Init(bossTransform, this.arenaCenter);
			bossWakeUpAnticipationCameraSettings.Init(bossTransform, this.arenaCenter);
			spawnAmberTargetsCameraSettings.Init(bossTransform, this.arenaCenter);
			wakeUpTargetAnticipationCameraSettings.Init(bossTransform, this.arenaCenter);
			bossDefeatedCameraSettings.Init(bossTransform, this.arenaCenter);
			chargeLauncherCameraSettings.Init(bossTransform, this.arenaCenter);
			launchLauncherCameraSettings.Init(bossTransform, this.arenaCenter);
			initialCameraSettings.Init(bossTransform, this.arenaCenter);
			bossDamageCameraSettings.Init(bossTransform, this.arenaCenter);
			bossDamageCameraSettings_stilt.Init(bossTransform, this.arenaCenter);
			bossDeathCameraSettings.Init(bossTransform, this.arenaCenter);

			base.Init();
			base.Start();
		}

		public void TransitionToIdleCam(float transitionSpeed)
		{
			_queuedTransition = null;
			HandleCamTransition(idleCameraSettings, transitionSpeed);
		}

		public void TransitionToAmberAnticipationCam(float transitionSpeed)
		{
			_queuedTransition = null;
			HandleCamTransition(wakeUpTargetAnticipationCameraSettings, transitionSpeed);
		}

		public void TransitionToAmberActivationCam(float transitionSpeed)
		{
			_queuedTransition = null;
			HandleCamTransition(idleCameraSettings, transitionSpeed);
		}

		public void TransitionToBattleCamera(float transitionSpeed = 5f)
		{
			_queuedTransition = null;
			HandleCamTransition(battleCameraSettings, transitionSpeed);

			bulletBossCameraHelper_obvalor.FadeOutHelper();
		}

		public void TransitionToBattleSTILTCamera(float transitionSpeed = 5f)
		{
			_queuedTransition = null;
			HandleCamTransition(battleCameraSTILTSettings, transitionSpeed);
		}

		public void TransitionToWakeUpCamera(float transitionSpeed)
		{
			_queuedTransition = null;
			HandleCamTransition(bossWakeUpCameraSettings, transitionSpeed);
		}

		public void TransitionToWakeUpTargetWillActivate()
		{
			// Starts no camera transition itself; it only sets the flag that Update reads to shift
			// the spawn-amber-targets weights.
			_queuedTransition = null;
			jeppesCustomAmberTargetHack_Active = true;
		}
		protected override void Update()
		{
			base.Update();

			// While the flag is set, arenaWeight moves toward 1 and playerWeight toward 0.55 at
			// 0.15 per second, so arenaWeight takes 4 seconds to go from 0.4 to 1. No method in
			// this class clears the flag.
			if (jeppesCustomAmberTargetHack_Active)
			{
				spawnAmberTargetsCameraSettings.arenaWeight = Mathf.MoveTowards(spawnAmberTargetsCameraSettings.arenaWeight, 1f, Time.deltaTime * 0.15f);
				spawnAmberTargetsCameraSettings.playerWeight = Mathf.MoveTowards(spawnAmberTargetsCameraSettings.playerWeight, 0.55f, Time.deltaTime * 0.15f);
			}
		}

		public void TransitionToBossWakeUpAnticipation()
		{
			_queuedTransition = null;
			HandleCamTransition(bossWakeUpAnticipationCameraSettings, 5f);
		}

		public void TransitionToSpawnAmberTargets()
		{
			_queuedTransition = null;
			HandleCamTransition(spawnAmberTargetsCameraSettings, 0.5f);
		}

		public void TransitionToBossDefeated()
		{
			_queuedTransition = null;
			HandleCamTransition(bossDefeatedCameraSettings, 3f);
		}

		public void TransitionToLauncherCharge()
		{
			_queuedTransition = null;
			HandleCamTransition(chargeLauncherCameraSettings, 2f);
		}

		public void TransitionToLauncherLaunch()
		{
			_queuedTransition = null;
			HandleCamTransition(launchLauncherCameraSettings, 3f);
		}

		public void DisableBossCamera()
		{
			_queuedTransition = null;
			HandleCamTransition(finalCameraSettings, 6f);
		}

		public void TransitionToInitialCam()
		{
			_queuedTransition = null;
			HandleCamTransition(initialCameraSettings, 10f);
		}

		public void TransitionToBossDamageCamera()
		{
			_queuedTransition = null;
			HandleCamTransition(bossDamageCameraSettings, 2f);
		}

		public void TransitionToBossDamageCamera_stilt()
		{
			_queuedTransition = null;
			HandleCamTransition(bossDamageCameraSettings_stilt, 2f);
		}

		public void TransitionToBossDyingCamera()
		{
			_queuedTransition = null;
			HandleCamTransition(bossDeathCameraSettings, 5f);
		}
	}
}
