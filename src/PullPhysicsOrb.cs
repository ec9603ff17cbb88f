/*
 * A moving ground whose Update steps a five-state machine, then redraws and recolours the tether
 * line. When the player carries the chained orb, it becomes the player's forced moving ground, and
 * its velocity drags them back toward this anchor harder with distance. On release the orb rides a
 * spring-jointed body whose static target slides home, and it is reattached to the container when
 * close enough. Respawn regrows the orb's scale. DefaultExecutionOrder(20) runs it after scripts
 * with a lower order.
 */
using UnityEngine;

[DefaultExecutionOrder(20)]
public class PullPhysicsOrb : MovingGround
{
	public Orb	pullOrb;
	
	public Rigidbody	springTargetDynamic;
	public Rigidbody	springTargetStatic;
	
	LineRenderer		lineRenderer;
	public float		lineColorPullMin = 4f;
	public float		lineColorPullMax = 4.45f;
	public Transform	reparentSpringBodiesToThis;
	Material			lineRendererMaterialInstance;
	Color				lineRendererStartColor;
	
	
	bool				_pickUpDisabled = false;
	
	Vector3				bombOrbStartScale;
	
	
	public bool			disableMovingGround = false;
	public Transform	customLineRendererStart;
	public Transform	baseGfx;
	public OrbContainer	orbContainer;
	
	
	public bool		_putDownDisabled { get; private set; }
	
	public float	_pullBackScale = 0.6f;
	
	public float	minimumDistanceForPull = 1.0f;
	
	enum MyState
	{
		Ready,
		PickedUp,
		Released,
		Disabled,
		Respawn,
	};
	
	
	MyState		myState = MyState.Ready;
	
	float		currentBendFrac = 0;
	float		currentDistanceToPlayer;
	Vector3		shootDir;
	float		timer;
	
	void Awake()
	{
		orbContainer = GetComponent<OrbContainer>();

		lineRenderer = GetComponent<LineRenderer>();
	}
	
	void Start()
	{
		if(reparentSpringBodiesToThis)
		{
			ReParent(reparentSpringBodiesToThis);
		}
		
		if(lineRenderer)
		{
			lineRenderer.useWorldSpace = true;
			
			// A per-instance copy, so the colour changes in UpdateOrbThread do not alter the
			// shared material used by other renderers.
			lineRendererMaterialInstance = new Material(lineRenderer.sharedMaterial);
			lineRenderer.sharedMaterial = lineRendererMaterialInstance;
			
			lineRendererStartColor = lineRendererMaterialInstance.GetColor("_EmissionColor");
			
			SetLineRendererIsActive(false);
		}
		
		myState = MyState.Ready;
		
		bombOrbStartScale = pullOrb.transform.localScale;
		
		pullOrb.SetIsChained(true);
	}
	
	
	void ReParent(Transform t)
	{
		springTargetDynamic.transform.parent = t;
		springTargetStatic.transform.parent = t;
	}
	
	public void DisablePickUp()
	{
		_pickUpDisabled = true;
	}
	
	public void EnablePickUp()
	{
		_pickUpDisabled = false;
	}
	
	public void DisablePutDown()
	{
		_putDownDisabled = true;
	}
	
	public void EnablePutDown()
	{
		_putDownDisabled = false;
	}
	
	public void SetReady()
	{
		myState = MyState.Ready;
		
		pullOrb.transform.position = orbContainer.orbAttachPos.position;
		timer = 0f;
		
		SetLineRendererIsActive(false);
	}
	
	void UpdateReady()
	{
		if(Globals.player.GetCarriedOrb() == pullOrb)
		{
			myState = MyState.PickedUp;
			playerOnMover = true;
			
			SetLineRendererIsActive(true);
			
			if(!disableMovingGround)
				Globals.player.SetForcedCustomMovingGround(this);
		}
		else
		{
			pullOrb.transform.position = orbContainer.orbAttachPos.position;
			
			// Pickup is blocked while the player already carries another orb or while
			// DisablePickUp is in effect.
			if(Globals.player.GetCarriedOrb() != null || _pickUpDisabled)
			{
				orbContainer.disablePickUp = true;
			}
			else
			{
				orbContainer.disablePickUp = false;
			}
			
			return;
		}
	}
	
	public void SetLineRendererIsActive(bool state)
	{
		if(lineRenderer == null)
			return;
		
		lineRenderer.enabled = state;
		
		if(!state)
		{
			// Points are collapsed to the origin when hidden, so re-enabling does not briefly show
			// a stale line.
			for(int i=0; i < lineRenderer.positionCount; i++)
				lineRenderer.SetPosition(i, Vector3.zero);
		}
	}
	
	void UpdatePickedUp()
	{
		Vector3 vecToPlayer = Globals.player.transform.position - transform.position;
		vecToPlayer.y = 0f;
		
		float distToPlayer = vecToPlayer.magnitude;
		currentDistanceToPlayer = distToPlayer;
		
		// The result is 1 at the anchor and falls to 0 at 9 units; e.g. 4.5 units gives 0.5.
		float distToPlayerFrac = 1.0f - Mathf.InverseLerp(0f, 9f, distToPlayer);
		
		float sameDirFrac = GetSameDirFrac();
		sameDirFrac = Mathf.InverseLerp(-0.0f, 1f, sameDirFrac);
		// Maps moving straight away from the anchor (1) to -0.3, and moving sideways or toward it
		// (0 or less) to 1.
		sameDirFrac = Mathf.Lerp(1f, -0.3f, sameDirFrac);
		
		Globals.player.SetRunningVsWalkScale(distToPlayerFrac + sameDirFrac);
		
		// Bending grows as the player pushes away from the anchor and as distance rises from 1 to
		// 5.55 units; targetBendFrac reaches 1 when this value falls to 0.5.
		float sameDirFrac2 = 1.0f - 0.7f * (1.0f - sameDirFrac) * Mathf.InverseLerp(1.0f, 5.55f, distToPlayer);
		
		float targetBendFrac = Mathf.InverseLerp(1.0f, 0.5f, sameDirFrac2);
		currentBendFrac = Mathf.MoveTowards(currentBendFrac, targetBendFrac, Time.deltaTime * 10f);
		
		// This compares squared distance against the thresholds; e.g. distance 2 (squared 4) with
		// minimum 1 gives (4-1)/(6-1) = 0.6.
		float velFrac = Mathf.InverseLerp(minimumDistanceForPull, 6f, vecToPlayer.sqrMagnitude);
		
		// The velocity points from the player back toward the anchor, scaled by the blend and
		// _pullBackScale.
		velocity = velFrac * _pullBackScale * -vecToPlayer;
		
		Globals.player.playerAnimation.SetTargetChainedPullFrac(currentBendFrac);
		
		if(PlayerInput.GetWarpButtonPressed() && !_putDownDisabled)
		{
			OrbReleased();
		}
	}
	
	public float GetSameDirFrac()
	{
		Vector3 moveDir = PlayerInput.GetMoveInput();
		
		Vector3 dirAtPlayer = Globals.player.transform.position - transform.position;
		
		// Negating both the direction and the result makes this the dot of the move input with the
		// direction from the anchor to the player: positive when moving away, negative when moving
		// toward it.
		float dot = Vector3.Dot(moveDir.normalized, -dirAtPlayer.normalized);
		
		return -dot;
	}

	public Vector3 GetGroundVelocity()
	{
		if(myState != MyState.PickedUp)
			return Vector3.zero;
		
		return velocity;
	}
	
	public float GetPullbackForce()
	{
		// A value between 0 and 1 giving how close the pull speed is to half the player's move
		// speed; e.g. moveSpeed 10 and pull 2 give InverseLerp(5, 0, 3) = 0.4.
		return Mathf.InverseLerp(Globals.player.moveSpeed * 0.5f, 0f, Globals.player.moveSpeed * 0.5f - velocity.magnitude);
	}
	
	public Vector3 GetPullDirection()
	{
		return (velocity * -1f).normalized;
	}
	
	public void OrbReleased()
	{
		playerOnMover = false;
		
		if(Globals.player.GetCarriedOrb() != null)
			Globals.player.RemoveOrb();
		
		velocity = Vector3.zero;
		
		if(!disableMovingGround)
			Globals.player.SetForcedCustomMovingGround(null);
		
		pullOrb.SetTransformToFollow(null);
		
		Globals.player.playerAnimation.SetTargetChainedPullFrac(0f);
		
		myState = MyState.Released;
		
		// Both spring bodies restart at the orb, so the return starts with no sudden spring force.
		springTargetStatic.transform.position = pullOrb.transform.position;
		springTargetDynamic.transform.position = pullOrb.transform.position;
		
		timer = 0f;
		
		if(orbContainer.orbPutDownEvent != null)
			orbContainer.orbPutDownEvent.Invoke();
	}
	
	void UpdateReleased()
	{
		currentBendFrac = Mathf.MoveTowards(currentBendFrac, 0f, Time.deltaTime * 5f);
		
		Globals.player.SetRunningVsWalkScale(1f);
		
		Vector3 vecToOrb = orbContainer.orbAttachPos.position - pullOrb.transform.position;
		float distToOrb = vecToOrb.magnitude;
		currentDistanceToPlayer = distToOrb;
		
		// The static target moves toward the attach point at 12 units per second, and the joint
		// drags the dynamic body after it.
		Vector3 targetStaticPos = Vector3.MoveTowards(springTargetStatic.position, orbContainer.orbAttachPos.position, Time.deltaTime * 12f);
		
		springTargetStatic.position = targetStaticPos;
		
		SpringJoint springJoint = springTargetDynamic.GetComponent<SpringJoint>();
		// The spring stiffens with distance; e.g. 3 units gives 50 + 120 * 0.5 = 110.
		springJoint.spring = 50f + 120f * Mathf.InverseLerp(1f, 5f, distToOrb);
		
		float framesBlend = 1f;
		if(distToOrb < 1f)
		{
			timer += Time.deltaTime;
			// Within 1 unit, the orb blends from the spring body onto the attach point over 0.5 s,
			// so the close-range approach does not oscillate.
			framesBlend = Mathf.InverseLerp(0.5f, 0f, timer);
		}
		
		pullOrb.transform.position = Vector3.Lerp(orbContainer.orbAttachPos.position, springTargetDynamic.position, framesBlend);
		
		
		// Within about one centimetre, the orb counts as home and is reattached to the container.
		if((orbContainer.orbAttachPos.position - pullOrb.transform.position).magnitude < 0.010000001f)
		{
			myState = MyState.Ready;
			
			SetLineRendererIsActive(false);
			
			pullOrb.TurnOnCollider();
			
			orbContainer.AttachOrb(pullOrb);
		}
	}
	
	public void DisablePull()
	{
		playerOnMover = false;
		velocity = Vector3.zero;
		myState = MyState.Disabled;
		timer = 0f;
		baseGfx.gameObject.SetActive(false);
		
		Globals.player.SetForcedCustomMovingGround(null);
		
		Globals.player.playerAnimation.SetTargetChainedPullFrac(0f);
	}
	
	public void RespawnOrb()
	{
		pullOrb.transform.position = orbContainer.orbAttachPos.position;
		
		// OrbReleased sets Released; the state is overridden to Respawn right after, so the spring
		// return does not run.
		OrbReleased();
		
		timer = 0f;
		myState = MyState.Respawn;
		
		SetLineRendererIsActive(false);
	}
	
	void UpdateOrbThread()
	{
		if(lineRenderer)
		{
			if(customLineRendererStart == null)
				lineRenderer.SetPosition(0, transform.position);
			else
				lineRenderer.SetPosition(0, customLineRendererStart.position);
			
			lineRenderer.SetPosition(1, pullOrb.transform.position);
		}
		
		Color lineColor = Color.Lerp(lineRendererStartColor, Color.red, Mathf.InverseLerp(lineColorPullMin, lineColorPullMax, currentDistanceToPlayer));
		
		if(lineRenderer != null)
		{
			lineRendererMaterialInstance.SetColor("_EmissionColor", lineColor);
			lineRendererMaterialInstance.color = lineColor;
		}
	}
	
	void UpdateRespawn()
	{
		timer += Time.deltaTime;
		// The state returns to Ready only at timer 2, while the scale below grows with timer
		// itself and reaches full size after the first second.
		float respawnBlend = Mathf.InverseLerp(1f, 2f, timer);
		
		pullOrb.transform.localScale = Vector3.Lerp(Vector3.zero, bombOrbStartScale, timer);

		if(respawnBlend >= 1f)
		{
			myState = MyState.Ready;
			baseGfx.gameObject.SetActive(true);
			
			if(lineRenderer)
				lineRenderer.widthMultiplier = 1f;
		}

		Globals.player.SetRunningVsWalkScale(1f);

		// Picking the orb up during the regrow skips the rest of it and restores full scale at
		// once.
		if(Globals.player.GetCarriedOrb() == pullOrb)
		{
			myState = MyState.PickedUp;
			pullOrb.transform.localScale = bombOrbStartScale;
			baseGfx.gameObject.SetActive(true);
			playerOnMover = true;
			
			SetLineRendererIsActive(true);
			
			if(!disableMovingGround)
				Globals.player.SetForcedCustomMovingGround(this);
		}
	}

	void UpdateDisabled()
	{
		if(lineRenderer)
		{
			if(lineRenderer.enabled)
			{
				SetLineRendererIsActive(false);
			}
		}
	}
	
	void Update()
	{
		switch(myState)
		{
		case MyState.Ready:
			UpdateReady();
			break;
		case MyState.PickedUp:
			UpdatePickedUp();
			break;
		case MyState.Released:
			UpdateReleased();
			break;
		case MyState.Disabled:
			UpdateDisabled();
			break;
		case MyState.Respawn:
			UpdateRespawn();
			break;
		}
		
		UpdateOrbThread();
	}
	
	public bool IsPickedUp()
	{
		if(myState == MyState.PickedUp)
			return true;
		
		return false;
	}
	
	public float GetCurrentBendFrac()
	{
		return currentBendFrac;
	}
}
