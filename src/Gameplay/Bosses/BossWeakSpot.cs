/*
 * Reports each object entering its trigger to the OnTrigger callback, if one is set.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses
{
    public class BossWeakSpot : MonoBehaviour
    {
        public Action<GameObject> OnTrigger;

        private void OnTriggerEnter(Collider other)
        {
            OnTrigger?.Invoke(other.gameObject);
        }
    }
}
