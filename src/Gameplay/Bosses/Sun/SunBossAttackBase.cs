/*
 * Base for sun boss attack assets: each subclass enters its own attack state on the boss, and
 * AttackAllowed filters out repeats using a circular attack history.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    public abstract class SunBossAttackBase : ScriptableObject
    {
        public SunBossAttack type;
        public float ratio = 1f;
        public bool allowRepeat = true;
        public bool alwaysRepeat;
        public int maximumWait = -1;
        
        public abstract void EnterAttackState(SunBoss boss);
        /// <summary>
        /// attackHistoryIndex points at the latest entry, and the entry before it wraps to the
        /// array end, so index 0 of 4 is compared with index 3. A repeat is refused if the last two
        /// attacks were this type, or straight away when allowRepeat is false.
        /// </summary>
        public virtual bool AttackAllowed(SunBossAttack[] attackHistory, int attackHistoryIndex, float playerHeight)
        {
            SunBossAttack lastAttack = attackHistory[attackHistoryIndex];

            attackHistoryIndex -= 1;

            if (attackHistoryIndex < 0)
            {
                attackHistoryIndex = attackHistory.Length - 1;
            }

            SunBossAttack secondLastAttack = attackHistory[attackHistoryIndex];

            if (lastAttack == type)
            {
                if (secondLastAttack == type || allowRepeat == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
