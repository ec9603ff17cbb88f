/*
 * Schedules one-shot actions against elapsed time counted in 60 fps frames. A StateEventManager
 * owns a list of StateEventBase objects, and its Update passes delta time to each pending event.
 * Each event's own Update adds to a timer and calls InvokeEvent once the frame threshold is
 * reached. Every subclass's InvokeEvent performs its action (a camera shake, an Animator state
 * change, a delegate call or a weight blend) and then calls the base to set hasHappened, after
 * which the manager drops the event on its next Update. Events carry an id so callers can replace
 * or cancel them before they fire.
 */
using System;
using System.Collections.Generic;
using CameraShake;
using JetBrains.Annotations;
using UnityEngine;

namespace AnimUtils
{
    [PublicAPI]
    internal class StateEventManager
    {
        /// <summary>
        /// Add, Cancel, Update and GetStateEvents all work on this list; it keeps insertion order
        /// except where Add overwrites a slot in place.
        /// </summary>
        private readonly List<StateEventBase> _stateEvents = new List<StateEventBase>();

        public void Add(StateEventBase stateEvent, bool overrideExisting = false)
        {
            if (overrideExisting)
            {
                // Only the first event with a matching id is replaced, and it keeps its position;
                // with no match, control falls through to append. Events built with the default id
                // of -1 all share that id, so overriding with -1 replaces whichever -1 event comes
                // first.
                for (int i = 0; i < _stateEvents.Count; i++)
                {
                    if (_stateEvents[i].id == stateEvent.id)
                    {
                        _stateEvents[i] = stateEvent;
                        return;
                    }    
                }
            }
            
            _stateEvents.Add(stateEvent);
        }

        public void Cancel(int id)
        {
            // Only the first match is removed; an unknown id does nothing.
            for (int i = 0; i < _stateEvents.Count; i++)
            {
                if (_stateEvents[i].id == id)
                {
                    _stateEvents.RemoveAt(i);

                    return;
                }
            }
        }

        public void Update(float deltaTime)
        {
            // Walking backwards lets removal shrink the list without skipping the next element. An
            // event that fires during this call is removed on the following call, not this one.
            for (var i = _stateEvents.Count - 1; i >= 0; i--)
            {
                var e = _stateEvents[i];
                
                if (e.hasHappened)
                {
                    _stateEvents.Remove(e);
                }
                else
                {
                    e.Update(deltaTime);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller alter what the manager
        /// updates.
        /// </summary>
        public List<StateEventBase> GetStateEvents()
        {
            return _stateEvents;
        }
    }

    [PublicAPI]
    internal class StateEventBase
    {
        /// <summary>
        /// Threshold in frames of 1/60 s, compared against accumulated time rather than a count of
        /// rendered frames.
        /// </summary>
        public int frame;
        public bool hasHappened;
        public int id;

        protected float _timer;

        public virtual void InvokeEvent()
        {
            hasHappened = true;
        }

        public virtual void Update(float deltaTime)
        {
            // Example: frame 30 fires on the first Update where the summed delta time reaches 0.5
            // s, and frame 0 fires on the first Update. This method does not check hasHappened, so
            // the manager's removal is what stops repeats.
            _timer += deltaTime;
            
            // Assume 60 frames per second
            if (_timer * 60 >= frame)
            {
                InvokeEvent();
            }
        }
    }

    [PublicAPI]
    internal class StateEventShake : StateEventBase
    {
        private readonly CameraShakeSettingsBase _shakeAsset;

        public StateEventShake(int frameTime, CameraShakeSettingsBase shakeAsset, int id = -1)
        {
            _shakeAsset = shakeAsset;
            frame = frameTime;
            hasHappened = false;
            this.id = id;
        }

        public override void InvokeEvent()
        {
            // Adds the shake to the CameraShakeManager instance's list, where it plays from the
            // next LateUpdate.
            CameraShakeManager.Shake(_shakeAsset);
            base.InvokeEvent();
        }
    }

    [PublicAPI]
    internal class StateEventPlayAnimation : StateEventBase
    {
        private Animator _animator;
        private string _stateName;

        public StateEventPlayAnimation(int frameTime, Animator animator, string stateName, int id = -1)
        {
            frame = frameTime;
            _animator = animator;
            _stateName = stateName;
            hasHappened = false;
            this.id = id;
        }

        public override void InvokeEvent()
        {
            _animator.Play(_stateName);
            base.InvokeEvent();
        }
    }

    [PublicAPI]
    internal class StateEventCallFunction : StateEventBase
    {
        private Action _onTrigger;

        public StateEventCallFunction(int frameTime, Action functionToCall, int id = -1)
        {
            _onTrigger = functionToCall;
            frame = frameTime;
            hasHappened = false;
            this.id = id;
        }

        public override void InvokeEvent()
        {
            // A null delegate is skipped, but the event is still marked as happened.
            _onTrigger?.Invoke();
            base.InvokeEvent();
        }
    }

    [PublicAPI]
    internal class StateEventLerpWeight : StateEventBase
    {
        private float _blendDuration;
        private float _weightTarget;
        private LerpWeight _lerpWeight;

        public StateEventLerpWeight(int frameTime, float blendDuration, float weightTarget, LerpWeight lerpWeight, int id = -1)
        {
            _blendDuration = blendDuration;
            _weightTarget = weightTarget;
            _lerpWeight = lerpWeight;
            frame = frameTime;
            hasHappened = false;
            this.id = id;
        }

        public override void InvokeEvent()
        {
            // This only starts the blend on the given LerpWeight; the blend itself runs in that
            // object.
            _lerpWeight.Start(_weightTarget, _blendDuration);
            base.InvokeEvent();
        }
    }
}
