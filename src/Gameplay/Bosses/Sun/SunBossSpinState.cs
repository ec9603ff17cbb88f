/*
 * An attack asset hands itself to the boss's spin state and switches to it; that state then spins
 * and lifts the boss head for spinDuration seconds. Setup must come before ChangeState so OnUpdate
 * has a setting to read. OnEnter takes the spin direction from the sign of the arena orbit speed
 * and stores the boss position. OnUpdate eases spin speed, height offset and visuals on timers
 * measured from spinDuration, and drives the orbit speed from spinCurve. OnExit restores position
 * and visuals and cuts the orbit speed back to a magnitude of 1 with its sign kept.
 */
using UnityEngine;
using Gameplay.StateMachine;

namespace Gameplay.Bosses.Sun
{
	[CreateAssetMenu(fileName = "SunBossSpinAttack", menuName = "Universe/Sun Boss/Spin Attack", order = 1)]
	public class SunBossSpinSetting : SunBossAttackBase {
		public float spinDuration = 5f;
		public AnimationCurve spinCurve;
		public float lowerTime;
		public float aggressiveVisualsTime = 2f;
		public float spinStopTime = 1.5f;
		public float aggressiveStopTime = 1f;

		public override void EnterAttackState(SunBoss boss) {
            boss.spinState.Setup(this);
			boss.ChangeState<SpinState>();
        }
	}

	[System.Serializable]
	public class SpinState : SunBossAttackState {
		public Transform warningVisuals;
		public Transform warningDownTarget;
		public Transform warningUpTarget;

		private SunBossSpinSetting setting;

		/// <summary>
		/// Either 1 or -1, taken from the orbit speed's sign when the state is entered.
		/// </summary>
		private int directionNew;

		private float timer;
		private float currentSpinSpeed;
		private Vector3 bossPosOrignal;

		private Vector3 offset;

        public override void OnInit() {
            warningVisuals.gameObject.SetActive(false);
        }

        public void Setup(SunBossSpinSetting attackSetting) {
			setting = attackSetting;
        }

        public override void OnEnter() {
			timer = 0;
			currentSpinSpeed = 0;
			offset = Vector3.zero;

			directionNew = (int)Mathf.Sign(SunBossArenaHandler.Instance.boss.orbitSpeedFactor);

			// Places the warning 10% of the way from the down target to the up target.
			warningVisuals.position = Vector3.Lerp(warningDownTarget.position, warningUpTarget.position, 0.1f);
			warningVisuals.gameObject.SetActive(true);

			bossPosOrignal = stateMachine.bossTransform.position;

			stateMachine.SetLookAtStareState();
        }
		
        public override void OnExit() {
			stateMachine.bossVisualsAggressive.SetActive(true);
			stateMachine.bossVisualsAttack.SetActive(false);
			warningVisuals.gameObject.SetActive(false);
			stateMachine.bossTransform.position = bossPosOrignal;

			SunBossArenaHandler.Instance.boss.orbitSpeedFactor = Mathf.Sign(SunBossArenaHandler.Instance.boss.orbitSpeedFactor);
        }

        public override void OnUpdate(float stateTime) {
			timer += Time.deltaTime;

			// Animate Spin Speed

			if (timer > setting.spinDuration-setting.spinStopTime) {
				currentSpinSpeed = Mathf.MoveTowards(currentSpinSpeed, 0, 90*Time.deltaTime);
			}
			else {
				currentSpinSpeed = Mathf.MoveTowards(currentSpinSpeed, -270, 120*Time.deltaTime);
			}

			// Animate Position

			if (timer > setting.spinDuration-setting.lowerTime) {
				// The head rises to 4 units at 2 units per second and, in the last lowerTime
				// seconds, sinks back the same way.
				offset = Vector3.MoveTowards(offset, Vector3.up * 0, 2*Time.deltaTime);
			}
			else {
				offset = Vector3.MoveTowards(offset, Vector3.up * 4, 2*Time.deltaTime);
			}

			// Animate Visuals

			if (timer > setting.spinDuration-setting.aggressiveStopTime) {
				stateMachine.bossVisualsAggressive.SetActive(true);
				stateMachine.bossVisualsAttack.SetActive(false);
			}
			else if (timer > setting.aggressiveVisualsTime) {
				stateMachine.bossVisualsAggressive.SetActive(false);
				stateMachine.bossVisualsAttack.SetActive(true);
			}

			// Apply Transform

			Vector3 targetPos = bossPosOrignal + offset;
			stateMachine.bossTransform.position = targetPos;

			// Spin speed is in degrees per second, turned into a per-frame angle about the local
			// up axis.
			Quaternion spinRot = stateMachine.head.rotation * Quaternion.AngleAxis(currentSpinSpeed*directionNew*Time.deltaTime, Vector3.up);
			stateMachine.head.rotation = spinRot;

			Vector3 bossForwardCurrent = stateMachine.head.forward;
			// Eases the forward axis toward its flattened version, which removes tilt from the
			// head.
			stateMachine.head.forward = Vector3.Lerp(bossForwardCurrent, bossForwardCurrent.Flattened(), 3*Time.deltaTime);

			// Orbit Speed

			SunBossArenaHandler.Instance.boss.orbitSpeedFactor = directionNew * setting.spinCurve.Evaluate(timer);

			// End

			if (timer > setting.spinDuration) {
				stateMachine.idleState.PrepareState(-1, -1);
				stateMachine.ChangeState<IdleState>();
			}
        }
	}
}
