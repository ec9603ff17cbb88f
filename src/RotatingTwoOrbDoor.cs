/*
 * Drives a door through Idle, Raising, Rotating, Lowering and back to Idle on a MiniStateMachine,
 * whose four serialized states Start registers before entering Idle. Idle waits until both orb
 * containers report their orb fully in place, then closes both covers and starts Raising, which
 * lifts the door by height along a curve. Rotating turns it half a turn about its own Y axis, and
 * Lowering brings it back to the position Lowering recorded in OnInit and marks the door opened.
 * colliderWhileRotating is on during the three moving states and off in Idle.
 */
using System;
using Gameplay.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;

public class RotatingTwoOrbDoor : MiniStateMachine<RotatingTwoOrbDoor>
{
    public MovingGround movingGround;
    private Rigidbody _rigidbody;
    /// <summary>
    /// Set only when Lowering finishes. From then on Idle opens both covers on entry and skips its
    /// orb checks, so the cycle runs once per lifetime.
    /// </summary>
    private bool _isOpened;

    [Header("States")]
    [SerializeField]
    protected Idle idle;
    [SerializeField]
    protected Rotating rotating;
    [SerializeField]
    protected Raising raising;
    [SerializeField]
    protected Lowering lowering;

    public GameObject colliderWhileRotating;

    void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        // Hands the door's Rigidbody to movingGround, whose velocity Rotating keeps at zero while
        // turning.
        movingGround.SetRigidBody(_rigidbody);
        AddState(idle, this);
        AddState(rotating, this);
        AddState(lowering, this);
        AddState(raising, this);
        // Entering Idle needs the states registered by the AddState calls above, so this call must
        // come after them.
        ChangeState<Idle>();
    }

    [Serializable]
    protected class Idle : MiniStateBase<RotatingTwoOrbDoor>
    {
        [FormerlySerializedAs("orbContainer1")]
        public OrbSwitchForLiftAnimation orbCover1;
        [FormerlySerializedAs("orbContainer2")]
        public OrbSwitchForLiftAnimation orbCover2;

        public override void OnEnter()
        {
            if (stateMachine._isOpened)
            {
                orbCover1.Open();
                orbCover2.Open();
            }

            stateMachine.colliderWhileRotating.SetActive(false);
        }

        public override void OnUpdate(float stateTime)
        {
            if (stateMachine._isOpened) return;

            // Both covers close in the same update in which the check below starts Raising.
            if (orbCover1.orbContainer.OrbFullyInPlace() & orbCover2.orbContainer.OrbFullyInPlace())
            {
                orbCover1.Close();
                orbCover2.Close();
            }

            // if both orbs are placed onto the switch, rotate the door
            if (orbCover1.orbContainer.OrbFullyInPlace() && orbCover2.orbContainer.OrbFullyInPlace())
            {
                stateMachine.ChangeState<Raising>();
            }
        }
    }

    [Serializable]
    protected class Rotating : MiniStateBase<RotatingTwoOrbDoor>
    {
        public float duration;

        private Quaternion _startRotation;
        private Quaternion _endRotation;
        public override void OnInit()
        {
            _startRotation = transform.rotation;
            // Multiplying on the right turns by 180 degrees about the door's own Y axis, starting
            // from the rotation held when OnInit runs.
            _endRotation = _startRotation * Quaternion.Euler(new Vector3(0, 180, 0));
        }

        public override void OnEnter()
        {
            stateMachine.colliderWhileRotating.SetActive(true);
        }

        public override void OnUpdate(float stateTime)
        {
        }

        public override void OnFixedUpdate(float stateTime)
        {
            // stateTime / duration runs from 0 toward 1 and is eased by Mathfx.Hermite. For
            // example, duration 2 and stateTime 1 give the eased value at 0.5.
            transform.rotation = Quaternion.Lerp(_startRotation, _endRotation, Mathfx.Hermite(0, 1, stateTime / duration));
            stateMachine.movingGround.velocity = Vector3.zero;

            // The last step can pass 1, so the rotation is snapped to the exact end before
            // Lowering starts.
            if (stateTime / duration >= 1)
            {
                transform.rotation = _endRotation;
                stateMachine.ChangeState<Lowering>();
            }
        }
    }

    [Serializable]
    protected class Raising : MiniStateBase<RotatingTwoOrbDoor>
    {
        public float duration;
        public float height;

        private Vector3 _startPosition;
        public AnimationCurve curve;

        public override void OnInit()
        {
            _startPosition = transform.position;
        }

        public override void OnEnter()
        {
            stateMachine.colliderWhileRotating.SetActive(true);
        }

        public override void OnUpdate(float stateTime)
        {
            // This state moves in OnUpdate, while Rotating and Lowering move in OnFixedUpdate.
            // With duration 2 and height 3, stateTime 1 puts the door curve(0.5) of the way to 3
            // units above its start.
            transform.position = Vector3.Lerp(_startPosition, _startPosition + Vector3.up * height, curve.Evaluate(stateTime / duration));

            // The position for this time is set first, then the first update at or past duration
            // hands over to Rotating.
            if (stateTime >= duration)
            {
                stateMachine.ChangeState<Rotating>();
            }
        }
    }

    [Serializable]
    protected class Lowering : MiniStateBase<RotatingTwoOrbDoor>
    {
        public float duration;

        private Vector3 _endPosition;
        private Vector3 _startPosition;

        public override void OnInit()
        {
            // Target of the descent: the position held when OnInit ran.
            _endPosition = transform.position;
        }

        public override void OnEnter()
        {
            stateMachine.colliderWhileRotating.SetActive(true);
            
            // The descent starts from wherever the door is on entry, which is where Raising and
            // Rotating left it.
            _startPosition = transform.position;
        }

        public override void OnFixedUpdate(float stateTime)
        {
            // Vector3.Lerp clamps its factor to 0..1, so a late step cannot carry the door past
            // _endPosition.
            transform.position = Vector3.Lerp(_startPosition, _endPosition, stateTime / duration);

            if (stateTime >= duration)
            {
                // Marking the door opened before returning to Idle lets Idle.OnEnter open the
                // covers.
                stateMachine._isOpened = true;
                stateMachine.ChangeState<Idle>();
            }
        }
    }
}
