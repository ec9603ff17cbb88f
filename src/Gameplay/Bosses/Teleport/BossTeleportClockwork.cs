/*
 * Drives a boss body through a repeating timed cycle: wait, appear at a random dash spot with two
 * clones while wiggling sideways, pull back away from the arena center, slide to the spot three
 * slots further along, then pause. ChangeState does each state's one-time setup and resets the
 * shared timer. Update advances that timer, moves the body and calls ChangeState once the current
 * state's duration has passed. The chosen start index is kept across states so the dash end can be
 * derived from it.
 */
using System;
using UnityEngine;
using CameraShake;
using DG.Tweening;
using Gameplay.Bosses.Cloak;

namespace Gameplay.Bosses.Teleport
{
    /// <summary>
    /// A component for the Boss Teleport battle. It moves a body between the dashing spots around the arena
    /// and dashes it across to the opposite side.
    /// </summary>
    public class BossTeleportClockwork : MonoBehaviour
    {
        /// <summary>
        /// The cycle runs Idle, FindingDashPosition, DashCharge, Dashing, DashEnded and back to
        /// Idle, each step lasting its matching duration field.
        /// </summary>
        private enum States
        {
            Idle,
            FindingDashPosition,
            DashCharge,
            Dashing,
            DashEnded
        }

        /// <summary>
        /// Spots are treated as a ring: indices wrap with Mathf.Repeat, so other spots are found by
        /// adding to or subtracting from the current index.
        /// </summary>
        public Transform[] dashPositions;
        private Transform _currentDashStartPosition;
        private Transform _currentDashEndPosition;
        public GameObject bodyObject;
        /// <summary>
        /// Needs at least two entries, since the first two are placed by index.
        /// </summary>
        public GameObject[] bodyClones;
        public Transform arenaCenter;
        private States _currentState;
        /// <summary>
        /// Seconds spent in the current state; every ChangeState resets it to zero, including the
        /// transitions that have no other setup.
        /// </summary>
        private float _stateTime;
        private int _currentDashPositionIndex;
        private Vector3 _currentArenaDirection;

        public float idleDuration;
        public float findDashDuration;
        public float dashChargeDuration;
        public float dashDuration;
        public float dashEndDuration;
        public float wiggleSpeed;
        public float wiggleAmount;
        
        private void Start()
        {
            ChangeState(States.Idle);
        }

        private void ChangeState(States newState)
        {
            switch (newState)
            {
                case States.FindingDashPosition:
                    foreach (var clone in bodyClones)
                    {
                        clone.SetActive(true);
                    }

                    // The int overload of Random.Range excludes the upper bound, so any spot may
                    // be chosen. The clones go two slots to either side: with six spots and index
                    // 1, they land on 3 and on Repeat(-1, 6) = 5.
                    _currentDashPositionIndex = UnityEngine.Random.Range(0, dashPositions.Length);
                    _currentDashStartPosition = dashPositions[_currentDashPositionIndex];
                    bodyObject.transform.position = _currentDashStartPosition.position;
                    bodyClones[0].transform.position =
                        dashPositions[(int) Mathf.Repeat(_currentDashPositionIndex + 2, dashPositions.Length)]
                            .position;
                    bodyClones[1].transform.position =
                        dashPositions[(int) Mathf.Repeat(_currentDashPositionIndex - 2, dashPositions.Length)]
                            .position;
                    // Stored once here, so the wiggle axis stays fixed for the whole state.
                    _currentArenaDirection = GetArenaCenterDirection(_currentDashStartPosition.position);
                    break;
                case States.Dashing:
                    foreach (var clone in bodyClones)
                    {
                        clone.SetActive(false);
                    }

                    // Three slots ahead of the start: with six spots, index 4 gives Repeat(7, 6) =
                    // 1.
                    _currentDashEndPosition =
                        dashPositions[(int) Mathf.Repeat(_currentDashPositionIndex + 3, dashPositions.Length)];
                    break;
                case States.Idle:
                case States.DashCharge:
                case States.DashEnded:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
            }

            _stateTime = 0f;
            _currentState = newState;
        }

        private void Update()
        {
            _stateTime += Time.deltaTime;
            switch (_currentState)
            {
                case States.Idle:
                    if (_stateTime > idleDuration)
                    {
                        ChangeState(States.FindingDashPosition);
                    }

                    break;

                case States.FindingDashPosition:
                    if (_stateTime > findDashDuration)
                    {
                        ChangeState(States.DashCharge);
                    }

                    // The offset runs along the horizontal axis perpendicular to the center
                    // direction, as a sine of amplitude wiggleAmount. It is still written on the
                    // frame the state switches to DashCharge.
                    bodyObject.transform.position = _currentDashStartPosition.position +
                                                    Vector3.Cross(_currentArenaDirection, Vector3.up) *
                                                    (Mathf.Sin(Time.time * wiggleSpeed) * wiggleAmount);
                    break;

                case States.DashCharge:
                    // Backs the body up to two units directly away from the center over
                    // dashChargeDuration. Vector3.Lerp clamps the fraction, so a frame past the
                    // duration still stops at the full two units.
                    bodyObject.transform.position = Vector3.Lerp(_currentDashStartPosition.position,
                        _currentDashStartPosition.position - GetArenaCenterDirection(bodyObject.transform.position) * 2f,
                        _stateTime / dashChargeDuration);
                    if (_stateTime > dashChargeDuration)
                    {
                        ChangeState(States.Dashing);
                    }

                    break;
                case States.Dashing:
                    // The dash starts from the spot itself rather than the pulled-back point, and
                    // reaches the end spot once _stateTime passes dashDuration.
                    bodyObject.transform.position = Vector3.Lerp(_currentDashStartPosition.position,
                        _currentDashEndPosition.position, _stateTime / dashDuration);
                    if (_stateTime > dashDuration)
                    {
                        ChangeState(States.DashEnded);
                    }

                    break;
                case States.DashEnded:
                    if (_stateTime > dashEndDuration)
                    {
                        ChangeState(States.Idle);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Unit vector from the given position toward arenaCenter, including any height difference.
        /// </summary>
        private Vector3 GetArenaCenterDirection(Vector3 position)
        {
            return (arenaCenter.position - position).normalized;
        }
    }
}
