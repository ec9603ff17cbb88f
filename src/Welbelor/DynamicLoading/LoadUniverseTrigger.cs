/*
 * Makes one universe available through the dynamic loading system the first time the player's
 * collider enters this trigger.
 */
using UnityEngine;
using ConditionalAttribute = System.Diagnostics.ConditionalAttribute;

namespace Welbelor.DynamicLoading
{
    public class LoadUniverseTrigger : MonoBehaviour
    {
        [SerializeField] private OrbAbility.OrbAbilityTypes WorldType;
        
        [Header("Debug")]
        public bool _triggered;
        
        private void OnTriggerEnter(Collider other)
        {
            if (!_triggered && other == Globals.player.collider)
            {
                _triggered = true;
                Globals.instance.dynamicLoadingSystem.MakeUniverseAvailable(WorldType);
            }
        }
    }
}
