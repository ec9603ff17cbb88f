/*
 * Unlocks platform achievements either at once or after a delay. Two static tables map
 * game-progress states and collected secrets to achievement types. UnlockAchievementDelayed starts
 * a coroutine that waits and then calls UnlockAchievement. UnlockAchievement forwards to
 * PlatformManager only when the platform is initialised and the type is not None. The coroutine
 * handles are kept so that OnDestroy can stop any that are still pending.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
using Welbelor.Platform;
using RenmeVia;

namespace Welbelor.Achievements
{
    public class AchievementsManager : MonoBehaviour
    {
        /// <summary>
        /// Only the five listed states have an achievement; looking up any other state with the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<LoadGameStateSystem.GameStates, AchievementType> ProgressAchievementMapping = new Dictionary<LoadGameStateSystem.GameStates, AchievementType>
        {
            { LoadGameStateSystem.GameStates.transversiumAbilityUnlock, AchievementType.Ability_Transversium },
            { LoadGameStateSystem.GameStates.cloakAbilityUnlocked, AchievementType.Ability_Cloak },
            { LoadGameStateSystem.GameStates.teleportAbilityUnlocked, AchievementType.Ability_Teleport },
            { LoadGameStateSystem.GameStates.bulletAbilityUnlocked, AchievementType.Ability_Bullet },
            { LoadGameStateSystem.GameStates.sunBossPart3Complete, AchievementType.SunBoss_Completed }
        };
        
        /// <summary>
        /// Each secret maps to the achievement type of the same name.
        /// </summary>
        public static readonly Dictionary<LoadGameStateSystem.GameSecrets, AchievementType> SecretAchievementMapping = new Dictionary<LoadGameStateSystem.GameSecrets, AchievementType>
        {
            { LoadGameStateSystem.GameSecrets.Moon_Transversium1, AchievementType.Moon_Transversium1 },
            { LoadGameStateSystem.GameSecrets.Moon_Transversium2, AchievementType.Moon_Transversium2 },
            { LoadGameStateSystem.GameSecrets.Moon_Transversium3, AchievementType.Moon_Transversium3 },
            { LoadGameStateSystem.GameSecrets.Moon_Bullet1, AchievementType.Moon_Bullet1 },
            { LoadGameStateSystem.GameSecrets.Moon_Bullet2, AchievementType.Moon_Bullet2 },
            { LoadGameStateSystem.GameSecrets.Moon_Cloak1, AchievementType.Moon_Cloak1 },
            { LoadGameStateSystem.GameSecrets.Moon_Cloak2, AchievementType.Moon_Cloak2 },
            { LoadGameStateSystem.GameSecrets.Moon_Cloak3, AchievementType.Moon_Cloak3 },
            { LoadGameStateSystem.GameSecrets.Moon_Cloak4, AchievementType.Moon_Cloak4 },
            { LoadGameStateSystem.GameSecrets.Moon_Teleport1, AchievementType.Moon_Teleport1 },
            { LoadGameStateSystem.GameSecrets.Moon_Teleport2, AchievementType.Moon_Teleport2 }
        };
        
        /// <summary>
        /// Created on the first delayed unlock. Handles of finished coroutines are never removed,
        /// so the list grows with each call.
        /// </summary>
        private List<Coroutine> _delayedUnlocks;
        
        private void OnDestroy()
        {
            if (_delayedUnlocks != null)
            {
                foreach (var coroutine in _delayedUnlocks)
                {
                    if (coroutine != null)
                    {
                        StopCoroutine(coroutine);
                    }
                }
            }
        }

        public void UnlockAchievementDelayed(AchievementType type, float delay)
        {
            if (_delayedUnlocks == null)
            {
                _delayedUnlocks = new List<Coroutine>();
            }
            
            _delayedUnlocks.Add(StartCoroutine(UnlockDelayedRoutine(type, delay)));
        }

        private IEnumerator UnlockDelayedRoutine(AchievementType type, float delay)
        {
            // WaitForSeconds uses scaled time, so with Time.timeScale at 0 the unlock is held
            // back.
            yield return new WaitForSeconds(delay);
            // The platform and None checks run when the wait ends, not when the unlock was
            // scheduled, so a delayed unlock is dropped if the platform is not initialised by
            // then.
            UnlockAchievement(type);
        }

        public void UnlockAchievement(AchievementType type)
        {
            // An unlock attempted before the platform is ready is dropped, not queued.
            if (!PlatformManager.Initialized || type == AchievementType.None)
            {
                return;
            }

            PlatformManager.Instance.TriggerAchievementUnlock(type);
        }
    }
}
