/*
 * Forwards trigger enter and exit events, with the other collider's GameObject, to optional
 * callbacks, and ignores both while SetActiveState has switched it off.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses
{
    public class BossTrigger : MonoBehaviour
    {
        public Action<GameObject> onBossTriggerEnter;
        public Action<GameObject> onBossTriggerExit;

        /// <summary>
        /// Starts true, so events pass through until switched off.
        /// </summary>
        bool _activeState = true;

        void OnTriggerEnter(Collider other)
        {
            if (!_activeState)
            {
                return;
            }

            onBossTriggerEnter?.Invoke(other.gameObject);
        }

        void OnTriggerExit(Collider other)
        {
            if (!_activeState)
            {
                return;
            }

            onBossTriggerExit?.Invoke(other.gameObject);
        }

        public void SetActiveState(bool state)
        {
            _activeState = state;
        }
    }
}
