/*
 * Makes the grabber take the orb from the player. While the player is in its arrive state or
 * higher than 30, the hidden hand waits. The hand then sweeps from the boss to the orb over
 * alignDuration, bowing sideways along a curve, and afterwards brakes the player's horizontal
 * speed until alignDuration plus snatchDelay has passed. SetOrbitState moves the orb into the
 * container, takes it from the player and deals knockback that cancels the player's current
 * horizontal speed. Orbit carries the orb around the boss for 2 s, then Leave reels the hand in
 * and switches to IdleState. The hand is hidden at init and again on exit.
 */
namespace Gameplay.Bosses.Sun
{
    using UnityEngine;
    using Gameplay.StateMachine;

    [System.Serializable]
    public class SnatchState : MiniStateBase<SunBossOrbGrabber>
    {
	    /// <summary>
	    /// Unknown is the default value and OnUpdate ignores it, but OnEnter always sets Align.
	    /// </summary>
	    private enum State
	    {
		    Unknown,
		    Align,
		    Orbit,
		    Leave,
	    }
	    
	    [Header("--- Align ---")]
	    public float alignDuration = 2f;
	    public float handFloatHeight = 4f;
	    public float alignRightOffset = 20f;
	    public AnimationCurve alignRightOffseCurve;

	    [Header("--- Grab ---")]
	    public float grabDuration = 0.75f;
	    [Space]
	    public float snatchDelay = 0.85f;
	    public float snatchFriction = 15f;
	    [Space]
	    public float playerImpactForceHorizontal = 10f;
	    /// <summary>
	    /// Defaults to zero, so the knockback has no vertical part unless a value is set in the
	    /// inspector.
	    /// </summary>
	    public float playerImpactForceVertical;
	    public float playerImpactAngularForce = 1300f;

	    [Header("--- Orbit ---")]
	    public float targetOrbitDistance = 31f;
	    [Space]
	    public float orbitSpeedLow = 20f;
	    /// <summary>
	    /// Used as an absolute world height, not an offset from the boss.
	    /// </summary>
	    public float targetOrbitHeightLow = 63f;
	    public float containerRadiusLow = 2.5f;

	    private float currentOrbitHeight;
	    private float targetOrbitHeight;
	    private float currentOrbitDistance;
	    private Vector3 orbitDirection;
	    private float currentOrbitSpeed;
	    
	    private Transform hand;
	    private Transform containerPivot;
	    private OrbContainer container;
	    private Orb orb;
	    
	    private float subStateTimer;
	    private State state;

        public override void OnInit()
        {
	        hand = stateMachine.hand;
	        containerPivot = stateMachine.containerPivot;
	        container = SunBossOrbGrabber.Instance.container;
	        
	        // The hand stays hidden until AlignState first finds the player in range.
	        hand.gameObject.SetActive(false);
        }

	    public override void OnEnter()
	    {
		    orb = stateMachine.orb;
		    SetAlignState();
	    }

	    public override void OnExit()
	    {
		    hand.gameObject.SetActive(false);
	    }

	    private void SetAlignState()
	    {
		    subStateTimer = 0f;

		    hand.forward = Vector3.down;
		    
		    // The hand starts 10 units above the boss.
		    Vector3 bossPosition = stateMachine.GetBossPosition() + Vector3.up * 10f;
		    hand.position = bossPosition;
		    container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);
		    state = State.Align;
	    }

	    private void AlignState()
	    {
		    float playerHeight = stateMachine.player.GetPlayerHeight();
		    MiniStateBase<SunBossPlayerMovement> playerState = stateMachine.player.GetState();
		    
		    // While waiting, the timer is frozen and the hand stays hidden. The check compares the
		    // player's current state object with arriveState by reference.
		    if (playerState == stateMachine.player.arriveState || playerHeight > 30f)
		    {
			    return;
		    }
		    
		    if (!hand.gameObject.activeSelf)
		    {
			    hand.gameObject.SetActive(true);
		    }
		    subStateTimer += Time.deltaTime;

		    // This value is not clamped and passes 1 once alignDuration has elapsed.
		    float normalized = subStateTimer / alignDuration;
		    
		    Vector3 bossPosition = stateMachine.GetBossPosition();
		    Vector3 playerPosition = orb.transform.position;

		    Vector3 playerSpecialDirection = orb.transform.position - bossPosition;
		    // The cross product with up gives a horizontal vector perpendicular to the boss-to-orb
		    // bearing, on its left when seen from above. It becomes zero if the orb is straight
		    // above the boss.
		    playerSpecialDirection = Vector3.Cross(playerSpecialDirection.normalized, Vector3.up);
		    Vector3 playerDir = playerSpecialDirection.normalized;
		    
		    Vector3 desiredPosition = Vector3.Lerp(bossPosition, playerPosition, normalized);
		    // For example, at normalized 0.5 the hand sits halfway from the boss to the orb,
		    // shifted sideways by curve(0.5) × 20.
		    desiredPosition += alignRightOffseCurve.Evaluate(normalized) * playerDir * alignRightOffset;

		    // The hand turns toward its own motion only during the sweep; afterwards, it turns
		    // toward -playerDir.
		    if (normalized < 1f)
		    {
			    Vector3 toDesiredPos = desiredPosition - hand.position;
			    Vector3 toDesiredDir = toDesiredPos.normalized;
			    hand.forward = Vector3.Lerp(hand.forward, toDesiredDir, 4f * Time.deltaTime);
		    }
		    
		    // The position is set directly from the curve each frame, so the hand tracks the orb
		    // as it moves.
		    hand.position = desiredPosition;
		    
		    container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);

		    if (normalized >= 1f)
		    {
			    // With alignDuration 2 and snatchDelay 0.85, this is about 0.70 when the sweep
			    // ends and reaches 1 at 2.85 s.
			    float normalized2 = subStateTimer / (alignDuration + snatchDelay);
			    
			    hand.forward = Vector3.Lerp(hand.forward, -playerDir, 4f * Time.deltaTime);
			    // Adds a braking impulse against the current horizontal velocity; for example, at
			    // normalized2 0.70 and 60 fps, each frame removes about 17.5% (15 × 0.70 / 60).
			    stateMachine.player.AddVelocityHorizontal(stateMachine.player.GetVelocityHorizontal() * snatchFriction * normalized2 * -1f * Time.deltaTime);
			    
			    if (normalized2 >= 1f)
			    {
				    SetOrbitState();
			    }
		    }
	    }

	    private void SetOrbitState()
	    {
		    // The orb is handed to the container before the player is damaged.
		    container.StartAttachOrb(orb, false);
		    Globals.player.RemoveOrb();
		    
		    // By now the hand has been turning toward -playerDir, so -hand.forward pushes the
		    // player roughly along playerDir.
		    Vector3 forceHorizontal = (-hand.forward * playerImpactForceHorizontal);
		    Vector3 boosterVelocity = stateMachine.player.GetVelocityHorizontal();
		    forceHorizontal += -boosterVelocity; // neutralise current booster speed

		    Vector3 force = forceHorizontal;
		    force.y = playerImpactForceVertical;
		    
		    stateMachine.arenaHandler.DamagePlayer(hand.gameObject, force, playerImpactAngularForce, 1.5f, 0f, false, false, 4f, SunBossDanger.Type.Stun);

		    Vector3 bossPosition = stateMachine.GetBossPosition();
		    Vector3 playerPosition = orb.transform.position;

		    Vector3 playerOrbitDirection = playerPosition - bossPosition;
		    currentOrbitHeight = hand.position.y;
		    playerOrbitDirection = playerOrbitDirection.Flattened();
		    // The orbit starts at the orb's current distance from the boss, so the hand does not
		    // jump when carrying begins.
		    currentOrbitDistance = Vector3.Distance(bossPosition, playerPosition);
		    orbitDirection = playerOrbitDirection.normalized;
		    targetOrbitHeight = targetOrbitHeightLow;
		    // The speed is set at once, without easing, and stays constant through Orbit and
		    // Leave.
		    currentOrbitSpeed = orbitSpeedLow;
		    SunBossOrbGrabber.Instance.container.SetCustomContainerRadius(containerRadiusLow);
		    
		    subStateTimer = 0f;
		    state = State.Orbit;
	    }

	    private void OrbitState()
	    {
		    subStateTimer += Time.deltaTime;

		    // At 3 units/s over the 2 s Orbit phase, the hand climbs at most about 6 units toward
		    // height 63. Leave keeps whatever height was reached.
		    currentOrbitHeight = Mathf.MoveTowards(currentOrbitHeight, targetOrbitHeight, 3f * Time.deltaTime);
		    currentOrbitDistance = Mathf.Lerp(currentOrbitDistance, targetOrbitDistance, 1f * Time.deltaTime);

		    float orbitCircumference = 2 * Mathf.PI * currentOrbitDistance;
		    float angularSpeed = (currentOrbitSpeed / orbitCircumference) * 360f;
		    orbitDirection = Quaternion.AngleAxis(-angularSpeed * Time.deltaTime, Vector3.up) * orbitDirection;

		    Vector3 bossPosition = stateMachine.GetBossPosition();

		    Vector3 playerSpecialDirection = orb.transform.position - bossPosition;
		    playerSpecialDirection = Vector3.Cross(playerSpecialDirection.normalized, Vector3.up);
	        Vector3 playerDir = playerSpecialDirection.normalized;
		    
		    Vector3 orbitPosition = bossPosition + orbitDirection * currentOrbitDistance;
		    orbitPosition.y = currentOrbitHeight;
		    
		    // The turn toward the orbit direction happens only on the frame that also switches to
		    // Leave; before that, the hand faces away from playerDir.
		    if (subStateTimer > 2f)
		    {
			    Quaternion targetRotation = Quaternion.LookRotation(Vector3.up, orbitDirection);
			    hand.rotation = Quaternion.Slerp(hand.rotation, targetRotation, 2f * Time.deltaTime);
		    }
		    else
		    {
			    Quaternion targetRotation = Quaternion.LookRotation(-playerDir);
			    hand.rotation = Quaternion.Slerp(hand.rotation, targetRotation, 4f * Time.deltaTime);
		    }
		    
		    hand.position = orbitPosition;
		    container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);

		    if (subStateTimer > 2f)
		    {
			    SetLeaveState();
		    }
	    }

	    private void SetLeaveState()
	    {
		    subStateTimer = 0f;
		    state = State.Leave;
	    }

	    private void LeaveState()
	    {
		    subStateTimer += Time.deltaTime;

		    float orbitCircumference = 2 * Mathf.PI * currentOrbitDistance;
		    float angularSpeed = (currentOrbitSpeed / orbitCircumference) * 360f;
		    orbitDirection = Quaternion.AngleAxis(-angularSpeed * Time.deltaTime, Vector3.up) * orbitDirection;

		    Vector3 bossPosition = stateMachine.GetBossPosition();

		    Vector3 playerSpecialDirection = orb.transform.position - bossPosition;
		    playerSpecialDirection = Vector3.Cross(playerSpecialDirection.normalized, Vector3.up);
		    Vector3 playerDir = playerSpecialDirection.normalized;
		    
		    Vector3 orbitPosition = bossPosition + orbitDirection * currentOrbitDistance;
		    orbitPosition.y = currentOrbitHeight;
		    hand.position = orbitPosition;
		    
		    Quaternion targetRotation = Quaternion.LookRotation(Vector3.up, orbitDirection);
		    hand.rotation = Quaternion.Slerp(hand.rotation, targetRotation, 2f * Time.deltaTime);
		    container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);

		    // Unlike the grabber's orbit state, reeling in starts at once; for example, from a
		    // radius of 31 it falls below 2 in about 1.16 s.
		    currentOrbitDistance = Mathf.MoveTowards(currentOrbitDistance, 0f, 25f * Time.deltaTime);

		    if (currentOrbitDistance < 2f)
		    {
			    stateMachine.ChangeState<SunBossOrbGrabber.IdleState>();
		    }
	    }

        /// <summary>
        /// Runs the current sub-phase's per-frame step.
        /// </summary>
        public override void OnUpdate(float stateTime)
        {
	        switch (state)
	        {
		        case State.Align:
		        {
			        AlignState();
			        break;
		        }
		        
		        case State.Orbit:
		        {
			        OrbitState();
			        break;
		        }
		        
		        case State.Leave:
		        {
			        LeaveState();
			        break;
		        }
	        }
        }

        public override void OnFixedUpdate(float stateTime)
        {
	        
        }

    }
}
