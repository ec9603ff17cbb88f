using System.Collections.Generic;
using UnityEngine;
using Welbelor.Achievements;

namespace RenmeVia
{
    /// <summary>
    /// The achievement table, loaded from Resources under "Achievements".
    /// </summary>
    public class BitCodeAchievements : ScriptableObject
    {
        [SerializeField] private List<BitCodeAchievement> achievements = new List<BitCodeAchievement>();

        /// <summary>
        /// The entry for the type, or null when the table has none.
        /// </summary>
        public BitCodeAchievement GetAchievement(AchievementType type)
        {
            foreach (BitCodeAchievement achievement in achievements)
            {
                if (achievement != null && achievement.Type == type)
                {
                    return achievement;
                }
            }
            return null;
        }
    }
}
