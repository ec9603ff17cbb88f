/*
 * Base for boss attack states; cancelling an attack switches the boss to DefendState by default.
 */
using Gameplay.StateMachine;

namespace Gameplay.Bosses.Sun
{
    [System.Serializable]
    public abstract class SunBossAttackState : MiniStateBase<SunBoss>
    {
        public virtual void CancelAttack()
        {
            stateMachine.arenaHandler.boss.ChangeState<DefendState>();
        }
    }
}
