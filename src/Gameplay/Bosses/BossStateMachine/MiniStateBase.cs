using System;

namespace Gameplay.Bosses.BossStateMachine {
	/// <summary>
	/// Serializable so that the inspector can edit stateDuration. The machine itself never reads
	/// stateDuration; subclasses must act on it.
	/// </summary>
	[Serializable]
	// T refers to the type of the parent state machine, the object calling MiniStateMachine.ChangeSubState(this)
	public abstract class MiniStateBase<T> {
		protected T Parent;
		public float stateDuration; // Define how long you want this substate to last
	
		public abstract void OnEnter();

		public abstract void OnUpdate(float stateTime);

		// Initialization with the parent state machine
		public void StateInit(T parent) {
			Parent = parent;
		}
	}
}
