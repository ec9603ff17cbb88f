/*
 * Turns one game state value into per-orb indicators. It relies on the numeric order of the
 * GameStates enum, where >= means a state has been reached. Each indicator array maps by index to
 * the state tables. An orb counts as found from FindStates and its ability as unlocked from
 * UnlockStates. The ability counts as lost from StolenStates[i] up to, but not including,
 * RecoverStates[i]. HideAll deactivates every indicator.
 */
using UnityEngine;

namespace Welbelor.UI
{
    public class UIOrbsStateControl : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _orbFoundIndicators;

        [SerializeField]
        private GameObject[] _abilityUnlockedIndicators;

        [SerializeField]
        private GameObject[] _abilityLostIndicators;

        private readonly LoadGameStateSystem.GameStates[] UnlockStates =
        {
            LoadGameStateSystem.GameStates.transversiumAbilityUnlock,
            LoadGameStateSystem.GameStates.cloakAbilityUnlocked,
            LoadGameStateSystem.GameStates.teleportAbilityUnlocked,
            LoadGameStateSystem.GameStates.bulletAbilityUnlocked
        };

        private readonly LoadGameStateSystem.GameStates[] FindStates =
        {
            LoadGameStateSystem.GameStates.firstWarp,
            LoadGameStateSystem.GameStates.enterCloakOrb,
            LoadGameStateSystem.GameStates.enterTeleportOrb,
            LoadGameStateSystem.GameStates.threeOrbMegaPuzzleSolved,
        };

        /// <summary>
        /// Has only three entries, so the fourth ability is never counted as lost.
        /// </summary>
        private readonly LoadGameStateSystem.GameStates[] StolenStates =
        {
            LoadGameStateSystem.GameStates.threeOrbMegaPuzzleSolved,
            LoadGameStateSystem.GameStates.threeOrbMegaPuzzleSolved,
            LoadGameStateSystem.GameStates.threeOrbMegaPuzzleSolved,
        };

        /// <summary>
        /// Entries pair with StolenStates by index: ability 0 recovers at sunBossPart2Complete and
        /// ability 1 at sunBossPart1Complete.
        /// </summary>
        private readonly LoadGameStateSystem.GameStates[] RecoverStates =
        {
            LoadGameStateSystem.GameStates.sunBossPart2Complete,
            LoadGameStateSystem.GameStates.sunBossPart1Complete,
            LoadGameStateSystem.GameStates.sunBossPart3Complete,
        };
                
        public void HideAll()
        {
            for (var i = 0; i < _orbFoundIndicators.Length; i++)
            {
                _orbFoundIndicators[i].SetActive(false);
            }
            
            for (var i = 0; i < _abilityUnlockedIndicators.Length; i++)
            {
                _abilityUnlockedIndicators[i].SetActive(false);
            }
            
            for (var i = 0; i < _abilityLostIndicators.Length; i++)
            {
                _abilityLostIndicators[i].SetActive(false);
            }
        }

        public void ShowOrbsFor(LoadGameStateSystem.GameStates maxState)
        {
            for (var i = 0; i < _orbFoundIndicators.Length; i++)
            {
                // Found indicators beyond FindStates are left as they are.
                if (i < FindStates.Length)
                {
                    _orbFoundIndicators[i].SetActive(maxState >= FindStates[i]);
                }
            }
        }

        public void ShowIndicatorsFor(LoadGameStateSystem.GameStates state)
        {
            for (var i = 0; i < _abilityUnlockedIndicators.Length; i++)
            {
                // Unlocked indicators beyond UnlockStates are hidden. A lost ability hides its
                // unlocked indicator and shows its lost indicator instead.
                var unlocked = i < UnlockStates.Length && state >= UnlockStates[i];
                var lost = i < StolenStates.Length && state >= StolenStates[i] && state < RecoverStates[i];
                
                _abilityUnlockedIndicators[i].SetActive(unlocked && !lost);
                // Lost indicators are guarded by their own array length.
                if (i < _abilityLostIndicators.Length)
                {
                    _abilityLostIndicators[i].SetActive(lost);
                }
            }
        }
    }
}
