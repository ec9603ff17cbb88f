/*
 * Empty attack state for the bullet boss, its own mini state machine.
 */
using Gameplay.StateMachine;

namespace Gameplay.Bosses.Bullet
{
    public class BossBulletStateAttack : MiniStateMachine<BossBulletStateAttack>
    {
        public BossBulletStateAttack()
        {
        }
    }
}
