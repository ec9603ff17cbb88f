/*
 * Contract for a boss sub-state that is initialized with its parent, entered, then updated with a
 * state time.
 */
namespace Gameplay.Bosses.BossStateMachine
{
    public interface IMiniState<in T>
    {
        void StateInit(T parent);
        void OnEnter();
        void OnUpdate(float stateTime);
    }
}
