/*
 * Base for boss state components: the owning state machine hands itself in through Init, and each
 * subclass supplies enter, exit and per-frame update hooks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Gameplay.Bosses.BossStateMachine
{
	public abstract class BossStateBase : MonoBehaviour {
		protected BossStateMachineBase StateMachine;

		public abstract void OnStateEnter();

		public abstract void OnStateExit();

		public abstract void OnStateUpdate(float globalStateTime);

		// Initialization
		public void Init(BossStateMachineBase stateMachineBase) {
			StateMachine = stateMachineBase;
		}
	}
}
