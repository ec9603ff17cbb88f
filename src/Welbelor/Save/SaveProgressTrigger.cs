/*
 * Trigger volume that records a save point for gameState when the player's collider enters it. It
 * can also require that a key is following the player, or that the player carries one specific
 * orb. Start turns the orb reference into an Orb component once, and a null result means the orb
 * condition is dropped.
 */
using UnityEngine;

namespace Welbelor.Save
{
    public class SaveProgressTrigger : MonoBehaviour
    {
        public LoadGameStateSystem.GameStates gameState;
        public GuidReference requireThatPlayerCarriesThisOrb_ref;
        public bool requirePlayerHasAKey;
        
        private Orb requireThatPlayerCarriesThisOrb;
        
        public bool forceReSave = false;
        
        void Awake()
        {
            SceneActivator.SleepUntilScenesLoaded(this);
        }
        
        void Start()
        {
            // If the reference points at no object, the orb requirement is treated as absent
            // rather than blocking the save.
            if (requireThatPlayerCarriesThisOrb_ref.gameObject)
            {
                requireThatPlayerCarriesThisOrb = requireThatPlayerCarriesThisOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
            }
            else
            {
                requireThatPlayerCarriesThisOrb = null;
            }
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (other == Globals.player.collider)
            {
                // The key check runs first, so a missing key stops the save even when the orb
                // condition would pass.
                if (requirePlayerHasAKey && Globals.player.GetKeyFollowingPlayer() == null)
                {
                    return;
                }
                if (requireThatPlayerCarriesThisOrb == null || Globals.player.GetCarriedOrb() == requireThatPlayerCarriesThisOrb)
                {
                    SaveSystem.Instance.TriggerSavePoint(gameState, forceReSave);
                }
            }
        }
    }
}
