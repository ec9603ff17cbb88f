/*
 * Holds the key slots on the activation platform and hands them out one at a time, in array order.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
    public class BossBulletActivationPlatform : MonoBehaviour
    {
        [Serializable]
        public class KeyReceiver
        {
            public Transform keyHoverPosition;
            public GameObject keyHoleObject;

            public void KeyHoleActivated()
            {
                keyHoleObject.SetActive(false);
            }
        }
        
        public KeyReceiver[] keyHoles;

        /// <summary>
        /// Goes up once for each receiver handed out and is never reset here.
        /// </summary>
        private int _currentKeySpotIndex;
        public KeyReceiver GetNextKeyReceiver()
        {
            KeyReceiver receiver = keyHoles[_currentKeySpotIndex];
            _currentKeySpotIndex++;
            return receiver;
        }
    }
}
