/*
 * Lists achievement identifiers. None is zero and each later entry is numbered by declaration
 * order, so inserting or reordering entries changes every following value.
 */
namespace Welbelor.Achievements
{
    public enum AchievementType
    {
        None,

        Moon_Transversium1,

        Moon_Transversium2,

        Moon_Transversium3,

        Moon_Bullet1,

        Moon_Bullet2,

        Moon_Bullet3,

        Moon_Cloak1,

        Moon_Cloak2,

        Moon_Cloak3,

        Moon_Cloak4,

        Moon_Teleport1,

        Moon_Teleport2,

        Game_Completed,

        Ability_Transversium,

        Ability_Cloak,

        Ability_Teleport,

        Ability_Bullet,

        SunBoss_Completed
    }
}
