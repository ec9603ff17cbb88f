/*
 * Declares a player-movement mini state whose lifecycle hooks are all empty; SnatchState's Align
 * phase waits while the player's current state is this one.
 */
namespace Gameplay.Bosses.Sun
{
    using UnityEngine;
    using Gameplay.StateMachine;

    [System.Serializable]
    public class ArriveState : MiniStateBase<SunBossPlayerMovement>
    {
        /// <summary>
        /// Serialized duration in seconds; no code in this class reads it.
        /// </summary>
        public float arriveDuration = 5f;
	    
	    public override void OnInit ()
	    {
		    
	    }

        public override void OnEnter()
        {
	        
        }

        public override void OnExit()
        {
	        
        }

        public override void OnUpdate(float stateTime)
        {
	        
        }

        public override void OnFixedUpdate(float stateTime)
        {
	        
        }
    }
}
