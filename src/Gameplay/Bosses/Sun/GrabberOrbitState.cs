/*
 * Drives the orb grabber's hand around the boss in three sub-phases, dispatched from OnUpdate.
 * OnInit caches the hand, the container pivot and the container. OnEnter takes the grabber's orb
 * and starts Align, which swings the hand out from radius 2 to targetOrbitDistance on a randomly
 * chosen high or low ring. Orbit keeps circling at a height relative to the boss until the player
 * carries an orb. Leave keeps circling, and after 3 s it reels the hand in and returns the grabber
 * to IdleState. In every phase, the container is snapped to the pivot after the hand moves.
 */
namespace Gameplay.Bosses.Sun
{
    using UnityEngine;
    using Gameplay.StateMachine;

    [System.Serializable]
    public class GrabberOrbitState : MiniStateBase<SunBossOrbGrabber>
    {
	    /// <summary>
	    /// Unknown is the default value and OnUpdate ignores it, but OnEnter always sets Align
	    /// before the first update.
	    /// </summary>
	    private enum State
	    {
		    Unknown,
		    Align,
		    Orbit,
		    Leave,
	    }

	    [Header("--- Orbit ---")]
	    public float targetOrbitDistance = 31f;
	    [Space]
	    public float orbitSpeedLow = 20f;
	    public float targetOrbitHeightLow = -5.25f;
	    public float containerRadiusLow = 2.5f;
	    [Space]
	    public float orbitSpeedHigh = 10f;
	    public float targetOrbitHeightHigh = 8f;
	    public float containerRadiusHigh = 3.5f;
	    [Space]
	    public float arriveOrbitSpeed = 5f;

	    private Transform hand;
	    private Transform containerPivot;
	    private OrbContainer container;

	    private Orb orb;
	    private float currentOrbitDistance;
	    private Vector3 orbitDirection;
	    private float currentOrbitHeight;
	    private float targetOrbitHeight;
	    private bool orbitHigh;
	    private float currentOrbitSpeed;
	    private float targetOrbitSpeed;

	    private float subStateTimer;
	    private State state;

        public override void OnInit()
        {
	        hand = stateMachine.hand;
	        containerPivot = stateMachine.containerPivot;
	        container = SunBossOrbGrabber.Instance.container;
        }

	    public override void OnEnter()
	    {
		    orb = stateMachine.orb;
		    currentOrbitDistance = 2f;
		    SetAlignState();
	    }

	    public override void OnExit()
	    {
	    }

        private void SetAlignState()
        {
	        hand.gameObject.SetActive(true);
	        hand.forward = Vector3.down;
	        
	        Vector3 bossPos = stateMachine.GetBossPosition();
	        Vector3 playerPos = stateMachine.arenaHandler.player.GetPlayerPosition() + Vector3.up;

	        // The circle starts on the horizontal boss-to-player bearing.
	        Vector3 toPlayer = playerPos - bossPos;
	        toPlayer.y = 0f;
	        // If the player is straight above the boss, the flattened vector is zero, so
	        // normalized gives zero and the hand stays at the boss's horizontal position.
	        orbitDirection = toPlayer.normalized;

	        // This gives roughly even odds of the high or the low ring.
	        orbitHigh = Random.value > 0.5f;
	        currentOrbitSpeed = 0f;

	        if (orbitHigh)
	        {
		        // Heights are offsets from the boss; for example, with the boss at y = 10, the
		        // high ring sits at 18 and the low ring at 4.75.
		        targetOrbitHeight = bossPos.y + targetOrbitHeightHigh;
		        targetOrbitSpeed = orbitSpeedHigh;
	        }
	        else
	        {
		        targetOrbitHeight = bossPos.y + targetOrbitHeightLow;
		        targetOrbitSpeed = orbitSpeedLow;
	        }
	        
	        // Align always uses the low radius; SetOrbitState switches to the high radius when the
	        // high ring was chosen.
	        SunBossOrbGrabber.Instance.container.SetCustomContainerRadius(containerRadiusLow);
	        
	        // The climb starts from where the hand is now, so the hand does not snap to the ring
	        // height.
	        currentOrbitHeight = hand.position.y;
	        currentOrbitDistance = 2f;
	        container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);
	        subStateTimer = 0f;
	        state = State.Align;
        }

        private void AlignState()
        {
	        subStateTimer += Time.deltaTime;

	        currentOrbitHeight = Mathf.MoveTowards(currentOrbitHeight, targetOrbitHeight, 10f * Time.deltaTime);
	        // The radius grows by 15 units/s, so going from 2 to 31 takes about 1.93 s.
	        // MoveTowards lands exactly on the target, which lets the >= check below end Align.
	        currentOrbitDistance = Mathf.MoveTowards(currentOrbitDistance, targetOrbitDistance, 15f * Time.deltaTime);

	        float orbitCircumference = 2 * Mathf.PI * currentOrbitDistance;
	        currentOrbitSpeed = Mathf.Lerp(currentOrbitSpeed, targetOrbitSpeed, 20f * Time.deltaTime);
	        // Converts linear speed to degrees per second; for example, 20 units/s on a radius of
	        // 31 (circumference ≈ 194.8) gives about 37°/s.
	        float angularSpeed = (currentOrbitSpeed / orbitCircumference) * 360f;
	        // A negative angle about up turns the direction counter-clockwise when viewed from
	        // above.
	        orbitDirection = Quaternion.AngleAxis(-angularSpeed * Time.deltaTime, Vector3.up) * orbitDirection;

	        Vector3 bossPosition = stateMachine.GetBossPosition();
	        Vector3 orbitPosition = bossPosition + orbitDirection * currentOrbitDistance;
	        orbitPosition.y = currentOrbitHeight;
	        hand.position = orbitPosition;
	        
	        // The hand's forward points up, and its up axis points outward along the orbit
	        // direction.
	        Quaternion targetRotation = Quaternion.LookRotation(Vector3.up, orbitDirection);
	        hand.rotation = Quaternion.Slerp(hand.rotation, targetRotation, 2f * Time.deltaTime);
	        
	        // Runs after the hand moves, so the container takes the pivot's pose for this frame.
	        container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);

	        if (currentOrbitDistance >= targetOrbitDistance)
	        {
		        SetOrbitState();
	        }
        }
        
        private void SetOrbitState()
        {
	        if (orbitHigh)
	        {
		        SunBossOrbGrabber.Instance.container.SetCustomContainerRadius(containerRadiusHigh);
	        }
	        else
	        {
		        SunBossOrbGrabber.Instance.container.SetCustomContainerRadius(containerRadiusLow);
	        }
	        
	        subStateTimer = 0f;
	        state = State.Orbit;
        }

        private void OrbitState()
        {
	        Vector3 bossPosition = stateMachine.GetBossPosition();

	        // The target height is recomputed each frame so the ring follows the boss vertically.
	        if (orbitHigh)
	        {
		        targetOrbitHeight = bossPosition.y + targetOrbitHeightHigh;
	        }
	        else
	        {
		        targetOrbitHeight = bossPosition.y + targetOrbitHeightLow;
	        }
	        
	        subStateTimer += Time.deltaTime;

	        currentOrbitHeight = Mathf.MoveTowards(currentOrbitHeight, targetOrbitHeight, 10f * Time.deltaTime);
	        // Align already ended at targetOrbitDistance, so this lerp mostly holds the radius
	        // steady.
	        currentOrbitDistance = Mathf.Lerp(currentOrbitDistance, targetOrbitDistance, 15f * Time.deltaTime);

	        float orbitCircumference = 2 * Mathf.PI * currentOrbitDistance;
	        currentOrbitSpeed = Mathf.Lerp(currentOrbitSpeed, targetOrbitSpeed, 20f * Time.deltaTime);
	        float angularSpeed = (currentOrbitSpeed / orbitCircumference) * 360f;
	        orbitDirection = Quaternion.AngleAxis(-angularSpeed * Time.deltaTime, Vector3.up) * orbitDirection;

	        Vector3 orbitPosition = bossPosition + orbitDirection * currentOrbitDistance;
	        orbitPosition.y = currentOrbitHeight;
	        
	        Quaternion targetRotation = Quaternion.LookRotation(Vector3.up, orbitDirection);
	        Quaternion handRotation = Quaternion.Slerp(hand.rotation, targetRotation, 2f * Time.deltaTime);
	        
	        hand.position = orbitPosition;
	        hand.SetPositionAndRotation(orbitPosition, handRotation);
	        container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);

	        // Unity's object truthiness is false for null or destroyed objects, so orbiting
	        // continues until the player holds a live orb.
	        Orb carriedOrb = Globals.player.GetCarriedOrb();
	        
	        if (carriedOrb)
	        {
		        SetLeaveState();
		        return;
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

	        // Leave keeps the speed reached in Orbit and no longer eases it.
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

	        // The hand keeps circling for 3 s, then reels in at 25 units/s, so going from 31 to
	        // below 2 takes about 1.16 s. As the radius shrinks, the angular speed rises; for
	        // example, 10 units/s at a radius of 5 is about 115°/s.
	        if (subStateTimer > 3f)
	        {
		        currentOrbitDistance = Mathf.MoveTowards(currentOrbitDistance, 0f, 25f * Time.deltaTime);

		        if (currentOrbitDistance < 2f)
		        {
			        stateMachine.ChangeState<SunBossOrbGrabber.IdleState>();
		        }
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
    }
}
