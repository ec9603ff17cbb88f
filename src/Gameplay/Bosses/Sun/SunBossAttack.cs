/*
 * Names the sun boss attacks, with zero reserved for an unknown attack.
 */
namespace Gameplay.Bosses.Sun
{
    public enum SunBossAttack
    {
        Unknown = 0,
        Sweep,	
        Beam,    
        Lava,
        Launch,
        Spin
    }
}
