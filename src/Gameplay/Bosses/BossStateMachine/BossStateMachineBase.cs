/*
 * Runs boss states held as components: Awake gives each listed state a back reference, ChangeState
 * exits the old state, enters the new one, resets the state timer and raises OnStateChange, and
 * Update passes the seconds spent in the current state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gameplay.Bosses.BossStateMachine {
	public class BossStateMachineBase : MonoBehaviour {
		private BossStateBase _currentState;

		public List<BossStateBase> states;

		private float _stateTimer;

		public Action<BossStateBase> OnStateChange;

		public virtual void Awake() {
			foreach (var state in states) {
				state.Init(this);
			}
		}

		/// <summary>
		/// If several states match T, each is entered in list order and the last one stays current;
		/// with no match nothing changes.
		/// </summary>
		public void ChangeState<T>() where T : BossStateBase {
			foreach (var state in states.OfType<T>()) {
				ChangeState(state);
			}
		}

		private void ChangeState(BossStateBase newState) {
			if (_currentState != null) {
				_currentState.OnStateExit();
			}

			_currentState = newState;
			_currentState.OnStateEnter();

			_stateTimer = 0;

			if (OnStateChange != null) {
				OnStateChange(_currentState);
			}
		}

		public virtual void Update() {
			_currentState.OnStateUpdate(_stateTimer);
			_stateTimer += Time.deltaTime;
		}

		public BossStateBase GetCurrentState() {
			return _currentState;
		}
	}
}
