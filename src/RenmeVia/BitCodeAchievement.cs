using System;
using Welbelor.Achievements;

namespace RenmeVia
{
    /// <summary>
    /// One achievement: the game's type and the id the platform (Steam) knows it by.
    /// </summary>
    [Serializable]
    public class BitCodeAchievement
    {
        public AchievementType Type;
        public string SteamId;
    }
}
