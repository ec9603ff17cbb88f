/*
 * Knocks the player's movement controller back when it is hit. A caller first stores the impulse,
 * spin, stun time, fire time and friction through PrepareState, and entering the state applies
 * them once. While stunned, per-frame updates damp sway and spin, and fixed updates apply friction
 * and gravity. Once stateTime reaches stunDuration, control passes to DefeatedState if the arena
 * reports the player dead, and to MoveState otherwise.
 */
namespace Gameplay.Bosses.Sun
{
    using UnityEngine;
    using Gameplay.StateMachine;

    [System.Serializable]
    public class DamageState : MiniStateBase<SunBossPlayerMovement>
    {
	    public float angularFriction = 1f;
	    
	    private Vector3 force;
	    private float angularForce;
	    private float stunDuration;
	    private float fireDuration;
	    private float frictionHorizontal;

	    /// <summary>
	    /// Must be called before the machine enters this state, because OnEnter and OnFixedUpdate
	    /// read only these stored values.
	    /// </summary>
	    public void PrepareState(Vector3 forceSet, float angularForceSet, float stunDurationSet, float fireDurationSet, float customFrictionHorizontal)
	    {
		    force = forceSet;
		    angularForce = angularForceSet;
		    stunDuration = stunDurationSet;
		    fireDuration = fireDurationSet;
		    frictionHorizontal = customFrictionHorizontal;
	    }
	    
	    public override void OnEnter()
	    {
		    stateMachine.AddVelocityVertical(force.y);
		    stateMachine.AddVelocityHorizontal(force);
		    stateMachine.AddAngularSpeed(angularForce);
		    
		    if (stateMachine.showGizmos == true)
		    {
			    Vector3 playerPosition = stateMachine.GetPlayerPosition();
			    Debug.DrawLine(playerPosition, playerPosition + force * 0.1f, Color.magenta, 3f);
		    }
		    
		    
		    float duration = fireDuration;
		    if (stateMachine.IsWounded() == true)
		    {
			    // Wounded players burn for three quarters as long; for example, a fireDuration of
			    // 4 s becomes 3 s.
			    duration *= 0.75f;
		    }
		    
		    stateMachine.CatchFire(duration);
		    stateMachine.wingFractionTarget = 0f;

		    if (stateMachine.arenaHandler.IsPlayerDead())
		    {
			    // A dead player is turned to face straight down while being knocked back.
			    Quaternion lookRotation = Quaternion.LookRotation(Vector3.down, Vector3.up);
			    stateMachine.SetLookRotation(lookRotation);
		    }
	    }

        public override void OnUpdate(float stateTime)
        {
	        // Eases sway toward zero; at 60 fps each frame removes about a sixth of what remains
	        // (10/60).
	        stateMachine.currentSway = Mathf.Lerp(stateMachine.currentSway, 0f, 10f * Time.deltaTime);
	        stateMachine.ApplyAngularFriction(angularFriction);
        }

        public override void OnFixedUpdate(float stateTime)
        {
	        stateMachine.ApplyFriction(frictionHorizontal, stateMachine.fallFriction, fallFrictionDecreased: false, fallFrictionNearSurface: true);
	        stateMachine.ApplyGravity();
	        
	        // Stun progress from 0 to 1; for example, a stateTime of 0.75 with a stunDuration of
	        // 1.5 gives 0.5.
	        float normalized = Mathf.Clamp01(stateTime / stunDuration);

	        if (normalized >= 1f)
	        {
		        if (stateMachine.arenaHandler.IsPlayerDead())
		        {
			        stateMachine.ChangeState<SunBossPlayerMovement.DefeatedState>();
			        // Returning here keeps the MoveState change below from overriding
			        // DefeatedState.
			        return;
		        }

		        stateMachine.ChangeState<MoveState>();
	        }
        }
    }
}
