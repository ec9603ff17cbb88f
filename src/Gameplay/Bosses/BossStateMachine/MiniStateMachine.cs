using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.Bosses.BossStateMachine {
	/// <summary>
	/// Sub-state runner with no exit callback. Changing state only swaps the current state, calls
	/// OnEnter and resets the timer.
	/// </summary>
	public class MiniStateMachine<TM> { // TM = the type of the parent state machine.
		private readonly List<MiniStateBase<TM>> _miniStates = new List<MiniStateBase<TM>>();
		private MiniStateBase<TM> _currentMiniState;

		private float _subStateTime;


		// Used to add the states to the list of possible substates along with a pointer to their parent.
		protected void AddSubState(MiniStateBase<TM> newState, TM parent) {
			// Add new _miniState to list of potential substates
			_miniStates.Add(newState);

			// Initialize the state
			newState.StateInit(parent);
		}

		// Manually called to change to a substate.
		public void ChangeSubState(MiniStateBase<TM> newState) {
			// Setting MiniState
			_currentMiniState = newState;

			// Triggers "OnEnter"
			_currentMiniState.OnEnter();

			// Timer reset
			_subStateTime = 0;
		}

		// Called from the parent's Update.
		public virtual void Update() {
			// If the current _miniState is not null, trigger OnUpdate
			if (_currentMiniState != null)
				_currentMiniState.OnUpdate(_subStateTime);

			// Timer increase
			_subStateTime += Time.deltaTime;
		}
	}
}
