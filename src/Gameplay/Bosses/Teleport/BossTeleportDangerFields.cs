/*
 * Warns of, and then switches on, two of three ground fields around the arena center in a
 * repeating idle, warning and danger cycle. Entering the warning picks the field the player stands
 * in plus one of the other two. Update toggles those two every 0.2 seconds until warningDuration
 * has passed. The danger state then holds them on until dangerDuration, and the return to idle
 * switches every field off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.Bosses.Teleport
{
    /// <summary>
    /// Component for the teleport boss battle. It blinks danger fields on the ground around the player's
    /// part of the arena as a warning and then turns them on.
    /// </summary>
    public class BossTeleportDangerFields : MonoBehaviour
    {
        private enum DangerState
        {
            Idle,
            Warning,
            Danger
        }

        /// <summary>
        /// Only indices 0 to 2 are ever picked, through GetLoopedIndex.
        /// </summary>
        public GameObject[] dangerFields;
        private float _stateTime;
        public float idleDuration;
        public float warningDuration;
        public float dangerDuration;
        /// <summary>
        /// The fields chosen for the current warning and danger phase, refilled on entry to each
        /// warning.
        /// </summary>
        private List<GameObject> _dangerObjects = new List<GameObject>();
        /// <summary>
        /// Time within the warning state at which the next on/off toggle happens.
        /// </summary>
        private float _nextBlink;
        public Transform arenaCenter;
        private DangerState _currentState;
        
        private void Start()
        {
            // Sets the state directly, so the fields keep whatever active state they have until
            // the first return to Idle.
            _currentState = DangerState.Idle;
        }

        private void ChangeState(DangerState newState)
        {
            _stateTime = 0;
            switch (newState)
            {
                case DangerState.Idle:
                    foreach (var field in dangerFields)
                    {
                        field.SetActive(false);
                    }

                    break;
                case DangerState.Warning:
                    _dangerObjects.Clear();
                    _dangerObjects.Add(dangerFields[GetLoopedIndex(GetPlayerField())]);
                    // The int overload of Random.Range gives 1 or 2, so after wrapping modulo 3
                    // the second field always differs from the player's. For example, a player in
                    // field 2 with offset 2 gives Repeat(4, 3) = 1.
                    _dangerObjects.Add(dangerFields[GetLoopedIndex(GetPlayerField() + UnityEngine.Random.Range(1, 3))]);
                    _nextBlink = 0.2f;
                    break;

                case DangerState.Danger:
                    foreach (var end in _dangerObjects)
                    {
                        end.SetActive(true);
                    }
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
            }
                
            _currentState = newState;
        }

        private void Update()
        {
            _stateTime += Time.deltaTime;
            switch (_currentState)
            {
                case DangerState.Idle:
                    if (_stateTime > idleDuration)
                    {
                        ChangeState(DangerState.Warning);
                    }

                    break;
                case DangerState.Warning:
                    // At most one toggle happens per frame. Starting from switched-off fields, the
                    // first toggle turns them on.
                    if (_stateTime > _nextBlink)
                    {
                        foreach (var end in _dangerObjects)
                        {
                            end.SetActive(!end.activeSelf);
                        }
                        _nextBlink += 0.2f;
                    }
                    if (_stateTime > warningDuration)
                    {
                        ChangeState(DangerState.Danger);
                    }

                    break;
                case DangerState.Danger:
                    if (_stateTime > dangerDuration)
                    {
                        ChangeState(DangerState.Idle);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private int GetPlayerField()
        {
            Vector3 toPlayer = Globals.player.transform.position - arenaCenter.position;
            toPlayer.y = 0;
            // Signed angle around the up axis from the player's direction to world forward. A
            // player along +Z gives 0 and field 2, one along +X gives -90 and field 1, and one
            // along -X gives 90 and field 0.
            float angle = Vector3.SignedAngle(toPlayer.normalized, Vector3.forward, Vector3.up);
            if (angle > -50f && angle < 50f)
            {
                return 2;
            }

            if (angle < -50f && angle > -175f)
            {
                return 1;
            }

            // Also reached at exactly -50 or 50 degrees and at -175 degrees or below.
            return 0;
        }

        private int GetLoopedIndex(int index)
        {
            // Mathf.Repeat wraps both negative and large indices, so 4 becomes 1.
            return (int)Mathf.Repeat(index,3);
        }
    }
}
