/*
 * Keeps a list of states and runs one at a time. AddState initialises and registers a state.
 * ChangeState exits the current state and enters the first registered one of the requested type.
 * Update and FixedUpdate pass each state its elapsed time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.StateMachine
{
    public class MiniStateMachine<T> : UniverseBehaviour
    {
        private List<MiniStateBase<T>> _miniStates = new List<MiniStateBase<T>>(16);

        private MiniStateBase<T> _currentMiniState = null;

        private float _subStateTime = 0f;
        private float _subStateFixedTime = 0f;
        
        public string GetEditorInfo()
        {
            return String.Format("FSM: {0}", GetCurrentState());
        }

        protected void AddState( MiniStateBase<T> newState, T parent )
        {
            _miniStates ??= new List<MiniStateBase<T>>();
            newState.Init( parent );
            _miniStates.Add( newState );
        }

        protected MiniStateBase<T> GetCurrentState()
        {
            return _currentMiniState;
        }

        public void ChangeState<TM>( Action onDone = null ) where TM : MiniStateBase<T>
        {
            _currentMiniState?.OnExit();

            // The first match wins, and subclasses of TM also match, so registration order decides
            // between them.
            foreach (var s in _miniStates)
            {
                if (s is TM)
                {
                    _currentMiniState = s;
                    _currentMiniState.OnEnter();
                    _currentMiniState.OnStateDone = onDone;
                    _subStateTime = 0f;
                    _subStateFixedTime = 0f;

                    return;
                }
            }
        }

        public virtual void Update()
        {
            // The state gets the time before this frame's delta is added, so its first OnUpdate
            // after ChangeState receives 0.
            _currentMiniState?.OnUpdate(_subStateTime);
            _subStateTime += Time.deltaTime;
        }

        public virtual void FixedUpdate()
        {
            _currentMiniState?.OnFixedUpdate(_subStateFixedTime);
            _subStateFixedTime += Time.fixedDeltaTime;
        }
    }
}
