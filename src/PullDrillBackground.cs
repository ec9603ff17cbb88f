/*
 * Plays a scripted sequence of idle, walk, drill and shutdown actions on an animated background
 * machine, advancing one action at a time in LateUpdate. An action ends after its duration, on
 * reaching its walk target, or, when it names a CollisionEvents trigger, once the player enters
 * that trigger. The next action is then copied from the array and its timer restarts at zero. A
 * zero timer marks an action's first frame, where the animator crossfade starts and walk distance
 * is measured. A change from the last action switches the distant audio loops, and the drill spin
 * builds up during drill actions.
 */
using UnityEngine;

public class PullDrillBackground : MonoBehaviour
{
    [System.Serializable]
    public struct Action
    {
        public ACTION_TYPE action;
        public float duration;
        /// <summary>
        /// Offset from the object's starting position. Start turns it into walkTargetWorldPos once,
        /// so later moves of this object do not shift the targets.
        /// </summary>
        public Vector3 walkTargetPos;
        public CollisionEvents triggerNext;
        [HideInInspector]
        public Vector3 walkTargetWorldPos;
        [HideInInspector]
        public bool done;
    }


    public enum ACTION_TYPE
    {
        IDLE,
        WALK,
        DRILL,
        SHUTDOWN
    }

    public Transform drillTransform;
    public Transform drillParentTransform;
    public AnimationCurve drillSpeedCurve;//LINEARISH
    public AnimationCurve rotateCurve;//EASESTART
    public AnimationCurve moveSpeedCurve; //FLAT
    public AnimationCurve moveAnimSpeedCurve;//flat
    public bool loop;
    public Action[] actions;

    [Space]
    [Header("Audio")]
    public AudioSourceController audDistantWalk;
    public AudioSourceController audDistantDrill;
    public AudioSourceController audDistantShutdown;

    static readonly int _idleAnimId = Animator.StringToHash("BackgroundIdle");
    static readonly int _walkAnimId = Animator.StringToHash("Walk");
    static readonly int _drillAnimId = Animator.StringToHash("BackgroundDrillIdle");
    static readonly int _shutdownAnimId = Animator.StringToHash("Shutdown");

    static readonly int _speedParamId = Animator.StringToHash("Speed");
    static readonly int _offsetParamId = Animator.StringToHash("Offset");

    /// <summary>
    /// Straight-line distance to the walk target, measured on the walk's first frame and used to
    /// turn remaining distance into progress.
    /// </summary>
    float _totalDistance = -1.0f;

    ACTION_TYPE _lastAction = ACTION_TYPE.IDLE;
    
    float _timer = 0.0f;

    float _drillTotalRotateValue = 0.0f;

    Animator _animator;
    Action _currentAction;
    int _actionIndex = 0;

    /// <summary>
    /// True while the current action waits for its trigger. It is set on the action's first frame
    /// and cleared when the player enters a trigger.
    /// </summary>
    bool _awaitingTrigger = false;

	void Start ()
    {
        _animator = GetComponent<Animator>();
        _animator.keepAnimatorStateOnDisable = true;
        if(actions.Length != 0)
        {
            _currentAction = actions[_actionIndex];
        }

        for(int i = 0;i<actions.Length;++i)
        {
            actions[i].walkTargetWorldPos = transform.position + actions[i].walkTargetPos;
            if(actions[i].triggerNext != null)
            {
                actions[i].triggerNext.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
            }
        }

        // A random offset per instance, passed to the animator, so copies of this machine do not
        // animate in step.
        float offset = Random.Range(0.0f, 1.0f);
        _animator.SetFloat(_offsetParamId, offset);
	}

    void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        // All actions' triggers share this handler, so entering any of them clears the wait.
        // Entries while nothing is awaiting are ignored.
        if(!_awaitingTrigger)
        {
            return;
        }

        if(coll == Globals.player.collider)
        {
            _awaitingTrigger = false;
        }
    }
 
	
	void LateUpdate ()
    {
        if (actions.Length == 0) { return; }

        switch(_currentAction.action)
        {
            case ACTION_TYPE.IDLE:
                // _timer is zero only on an action's first LateUpdate, because it is reset on
                // advance and increased after this switch.
                if(_timer == 0.0f)
                {
                    _animator.CrossFadeInFixedTime(_idleAnimId, 1.0f, 0);
                }
                // _lastAction starts as IDLE, so when the first action is IDLE this audio stop
                // does not run.
                if(_currentAction.action != _lastAction) 
                { 
                    Audio.Stop(audDistantWalk, this);
                    Audio.Stop(audDistantDrill, this);
                    _lastAction = _currentAction.action;
                }
                break;
            case ACTION_TYPE.WALK:
                if(_timer == 0.0f)
                {
                    _animator.CrossFadeInFixedTime(_walkAnimId, 0.5f, 0);
                    _totalDistance = (_currentAction.walkTargetWorldPos - transform.position).magnitude;
                }

                Vector3 direction = (_currentAction.walkTargetWorldPos - transform.position).normalized;
                
                if(direction != Vector3.zero)
                {
                    Quaternion dir = Quaternion.LookRotation(direction);
                    // The rotate curve is sampled by elapsed seconds, and its value is the slerp
                    // weight toward facing the target.
                    transform.localRotation = Quaternion.Slerp(transform.localRotation, dir, rotateCurve.Evaluate(_timer));
                }
                float distance = (_currentAction.walkTargetWorldPos - transform.position).magnitude;
                // Example: with 10 units measured at the start and 4 left, frac is 0.6 for the
                // speed curves.
                float frac = 1.0f - distance / _totalDistance;
                // The machine moves only once it faces within 10 degrees of the target, so it
                // turns in place first. Its speed scales with localScale.x.
                if(Vector3.Angle(transform.forward, direction) < 10)
                {
                    transform.position += direction * Time.deltaTime * moveSpeedCurve.Evaluate(frac) * transform.localScale.x;
                }
                _animator.SetFloat(_speedParamId, moveAnimSpeedCurve.Evaluate(frac));

                // A walk without a trigger finishes only here, since the duration check below
                // skips WALK.
                if(distance < 0.05f)
                {
                    _currentAction.done = true;
                }
                if(_currentAction.action != _lastAction)
                {
                    Audio.Stop(audDistantDrill, this);
                    Audio.Play(audDistantWalk, this);
                    _lastAction = _currentAction.action;
                }
                break;
            case ACTION_TYPE.DRILL:
                if(_timer == 0.0f)
                {
                    _animator.CrossFadeInFixedTime(_drillAnimId, 1.5f, 0);
                }

                // The drill curve is sampled on normalized time, 0 at the start and 1 at duration.
                // The factor 60 makes the curve value degrees per frame at 60 frames per second.
                float drillTurnspeed = drillSpeedCurve.Evaluate(_timer / _currentAction.duration);
                _drillTotalRotateValue += drillTurnspeed * Time.deltaTime * 60.0f;

                if(_currentAction.action != _lastAction )
                {
                    Audio.Stop(audDistantWalk, this);
                    Audio.Play(audDistantDrill, this);
                    _lastAction = _currentAction.action;
                }
                break;
            case ACTION_TYPE.SHUTDOWN:
                if (_timer == 0.0f)
                {
                    _animator.CrossFadeInFixedTime(_shutdownAnimId, 0.3f, 0);
                }
                if (_currentAction.action != _lastAction)
                {
                    Audio.Stop(audDistantDrill, this);
                    Audio.Stop(audDistantWalk, this);
                    Audio.Play(audDistantShutdown, this);
                    _lastAction = _currentAction.action;
                }
                break;
        }

        if(_currentAction.triggerNext == null)
        {
            if (_currentAction.action != ACTION_TYPE.WALK)
            {
                if (_timer >= _currentAction.duration)
                {
                    _currentAction.done = true;
                }
            }
        }
        else
        {
            if(_timer == 0.0f)
            {
                // Actions with a trigger ignore their duration. They end when the player enters
                // the trigger, and walks can also end on arrival.
                _awaitingTrigger = true;
            }
            if(!_awaitingTrigger)
            {
                _currentAction.done = true;
            }

        }

        if(actions.Length > 1)
        {
            // drillTransform and drillParentTransform are needed whenever more than one action
            // exists. The accumulated spin is added on top of the parent's yaw.
            drillTransform.localEulerAngles = new Vector3(0.0f, drillParentTransform.localEulerAngles.y + _drillTotalRotateValue, 0.0f);
        }

        _timer += Time.deltaTime;
        
        if(actions.Length > 1 && _currentAction.done)
        {
            // On the last action without loop, the index stays put. The same action is re-copied
            // with done cleared while _timer keeps running, so its first-frame work does not
            // repeat.
            if(_actionIndex + 1 == actions.Length)
            {
                if (loop)
                {
                    _actionIndex = 0;
                    _timer = 0.0f;
                }
            }
            else
            {
                ++_actionIndex;
                _timer = 0.0f;
            }

            _currentAction = actions[_actionIndex];
        }
	}
}
