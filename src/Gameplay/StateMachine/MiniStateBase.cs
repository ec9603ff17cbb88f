/*
 * Base class for the states a machine of type T owns. Init stores the owner, caches its transform
 * when the owner is a MonoBehaviour, and then calls OnInit. Every hook is an empty virtual, so a
 * subclass overrides only the ones it needs.
 */
using System;
using UnityEngine;

namespace Gameplay.StateMachine
{
    [Serializable]
    public abstract class MiniStateBase<T>
    {
        [HideInInspector]
        public T stateMachine;

        [HideInInspector]
        public Transform transform;

        protected internal Action OnStateDone;

        public void Init( T thisStateMachine )
        {
            stateMachine = thisStateMachine;
            if (stateMachine is MonoBehaviour casted)
            {
                transform = casted.transform;
            }
            OnInit();
        }

        public virtual void OnInit() { }
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void OnUpdate( float stateTime ) { }
        public virtual void OnFixedUpdate( float stateTime ) { }
    }

}
