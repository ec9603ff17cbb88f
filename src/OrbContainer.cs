/*
 * A slot that holds at most one Orb and lets the player pick it up or put one down with the warp
 * button, animating the orb between orbAttachPos and the player's carry transform. Update first
 * advances whichever animation is running. Then, only when the player is in this container's
 * universe and within 30 units on x and z, it turns input, distance and movement into useInitiated
 * and starts a pick-up (StartPickUpOrb) or a put-down (StartAttachOrb). Picking up while already
 * carrying an orb swaps the two. OrbFullyInPlace is true only once a drop animation has ended, and
 * neighbour containers decide which of two nearby slots reacts.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class OrbContainer : MonoBehaviour, IHasSceneViewMenus
{
	public delegate void OrbContainerEvent();

	public AnimationCurve jumpToPlayerAnimCurve;

	public AnimationCurve jumpToContainerAnimCurve;

	public Transform orbAttachPos;

	public bool disablePickUp;

	public bool disablePutDown;

	public bool pickUpOnButtonReleased;

	public bool requireInvisibilityOrb;

	private Orb orbAttached;

	public OrbContainerEvent orbPickUpEvent;

	public OrbContainerEvent orbPutDownEvent;

	public UniverseEvent evtOrbAttached;

	public AudioSourceController audOrbLandHard;

	public bool wasOrbLaunchedFromPad;

	[Space]
	public AudioSlamDunk slamDunkAudio;

	[Space]
	private OrbGrabber recentOrbGrabber;

	private bool playerCollInside;

	private bool playerLogicInside;

	private bool useButtonPressed;

	private Orb startOrb;

	private float animTimer;

	private Orb orbToAnimToPlayer;

	private bool dontAnimateOrb;

	private float cached_jumpToPlayerFrac;

	private Orb orbToAnimToContainer;

	private float animToContainerTimer;

	private Vector3 orbToDropStartPos;

	private float timeSinceUseInitiated;

	/// <summary>
	/// Starting at 10 puts the first frames outside every "pressed recently" window.
	/// </summary>
	private float timeSinceUseButtonPressed = 10f;

	private bool useInitiated;

	private Vector3 velocityAtOrbPickup;

	private Universe universe;

	private OrbHologramAbility teleportEgg;

	/// <summary>
	/// Starting at 10 means the cooldown checks of 0.33 s and 0.43 s are already passed on the
	/// first frame.
	/// </summary>
	private float timeSinceAction = 10f;

	public bool useExtraZGrabDistance = true;

	private float testRotPickupTimer = 1000f;

	[Space]
	public OrbContainer neighborContainer;

	public OrbContainer neighborContainer2;

	public float minimumYDist = 2f;

	private float distWhenPickUp = 100f;

	private float distWhenOrbDropped = 100f;

	private float customContainerRadius;

	private bool attachIsFromSwap;

	public event Action<Orb> onAttachOrb;

	public event Action<Orb> onReleaseOrb;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	public void SetStartOrb(Orb orb)
	{
		startOrb = orb;
	}

	public void SetSelfWarpUniverse(Universe u)
	{
		universe = u;
	}

	private void Start()
	{
		// Containers under a WarpManager get no universe; any value set earlier through
		// SetSelfWarpUniverse is overwritten here.
		if (base.gameObject.GetComponentInParent<WarpManager>() == null)
		{
			universe = Universe.GetUniverseInParent(this);
		}
		else
		{
			universe = null;
		}
		if ((bool)startOrb)
		{
			// The start orb is attached and snapped to orbAttachPos directly, with no drop
			// animation, so it is fully in place from the first frame.
			AttachOrb(startOrb);
			startOrb.transform.position = orbAttachPos.position;
			if (universe != null)
			{
				startOrb.SetParentUniverse(universe);
			}
		}
	}

	/// <summary>
	/// Fires onReleaseOrb with the current orb, which may be null, and clears the slot; unlike
	/// SetOrbToNull it does not unlink the orb's container.
	/// </summary>
	public void ReleaseOrb()
	{
		if (this.onReleaseOrb != null)
		{
			this.onReleaseOrb(orbAttached);
		}
		orbAttached = null;
	}

	/// <summary>
	/// Links the orb both ways and raises the attach event, recentOrbGrabber.OrbLanded and
	/// onAttachOrb in that order; it starts no animation, which StartAttachOrb adds.
	/// </summary>
	public void AttachOrb(Orb orb)
	{
		orbAttached = orb;
		orb.SetCurrentOrbContainer(this);
		if (universe != null)
		{
			orb.SetParentUniverse(universe);
		}
		UniverseEvent.Trigger(evtOrbAttached, this, "evtOrbAttached");
		if ((bool)recentOrbGrabber)
		{
			recentOrbGrabber.OrbLanded(this);
		}
		if (this.onAttachOrb != null)
		{
			this.onAttachOrb(orbAttached);
		}
	}

	public Orb GetOrb()
	{
		return orbAttached;
	}

	public void DontAnimateOrb(bool b)
	{
		dontAnimateOrb = b;
	}

	private void UpdateAnimOrbToPlayer()
	{
		float distToCarry = (orbToAnimToPlayer.transform.position - Globals.player.orbCarryTransform.position).magnitude;
		// The speed scales down with distance: distSpeed is 1 within 1.5 units of the carry point
		// and 0.55 at 3 or more; pickUpSpeed is 0.9 for pick-ups from 1 unit and 0.55 from 2.55.
		// Close on both gives about 3.1 curve units per second.
		float distFrac = Mathf.InverseLerp(1.5f, 3f, distToCarry);
		float distSpeed = Mathf.Lerp(1f, 0.55f, distFrac);
		float pickUpDistFrac = Mathf.InverseLerp(1f, 2.55f, distWhenPickUp);
		float pickUpSpeed = Mathf.Lerp(0.9f, 0.55f, pickUpDistFrac);
		animTimer += Time.deltaTime * 3.45f * distSpeed * pickUpSpeed;
		float jumpFrac = jumpToPlayerAnimCurve.Evaluate(animTimer);
		Vector3 carryPos = Globals.player.orbCarryTransform.position;
		// Vector3.Lerp clamps t, so while jumpFrac ≤ 0.5 the target sits 1.5 above the player and
		// moves to the carry transform over the second half.
		carryPos = Vector3.Lerp(Globals.player.transform.position + Vector3.up * 1.5f, carryPos, -1f + jumpFrac * 2f);
		if (!dontAnimateOrb)
		{
			// The inner lerp runs from 2.5 above the target down to it while the outer lerp leaves
			// the attach point, which gives an arc rather than a straight line.
			orbToAnimToPlayer.transform.position = Vector3.Lerp(orbAttachPos.position, Vector3.Lerp(carryPos + Vector3.up * 2.5f + velocityAtOrbPickup * 0f, carryPos, jumpFrac), jumpFrac);
		}
		// Update reads this to treat the orb as carried from 0.9 onward, before the animation
		// ends.
		cached_jumpToPlayerFrac = jumpFrac;
		// At the end of the curve the orb's scale is restored and the player is told the orb is
		// fully carried.
		if (jumpFrac >= 1f)
		{
			orbToAnimToPlayer.transform.localScale = orbToAnimToPlayer.GetStartSize();
			orbToAnimToPlayer = null;
			Globals.player.SetOrbIsFullyCarried();
		}
	}

	public bool OrbFullyInPlace()
	{
		return ObjectUtils.HasObjectValue(orbAttached) && ObjectUtils.IsNull(orbToAnimToContainer);
	}

	public bool OrbIsClose()
	{
		// Unlike OrbFullyInPlace, this is also true during a drop once its timer passes 1.2.
		return ObjectUtils.HasObjectValue(orbAttached) && (ObjectUtils.IsNull(orbToAnimToContainer) || animToContainerTimer > 1.2f);
	}

	private void UpdateAnimOrbToContainer()
	{
		float distToAttach = (orbToAnimToContainer.transform.position - orbAttachPos.position).magnitude;
		// The drop slows with distance: distSpeed goes from 1 at the attach point to 0.5 at 2.25
		// units; dropSpeed goes from 0.9 for drops from 1 unit to 0.65 from 2.25 units.
		float distFrac = Mathf.InverseLerp(0f, 2.25f, distToAttach);
		float distSpeed = Mathf.Lerp(1f, 0.5f, distFrac);
		float dropDistFrac = Mathf.InverseLerp(1f, 2.25f, distWhenOrbDropped);
		float dropSpeed = Mathf.Lerp(0.9f, 0.65f, dropDistFrac);
		animToContainerTimer += Time.deltaTime * 4.4f * distSpeed * dropSpeed;
		float extraHeight = 0f;
		float heightDistFrac = Mathf.InverseLerp(1f, 2.25f, distWhenOrbDropped);
		// The arc apex is 1.5 × heightScale above the attach point: 1.5 for drops from 1 unit or
		// less, 2.25 for drops from 2.25 or more.
		float heightScale = Mathf.Lerp(1f, 1.5f + extraHeight, heightDistFrac);
		float dropFrac = jumpToContainerAnimCurve.Evaluate(animToContainerTimer);
		// The start point itself rises by up to 0.25 as the curve advances.
		Vector3 liftedStartPos = Vector3.Lerp(orbToDropStartPos, orbToDropStartPos + Vector3.up * 0.25f, dropFrac);
		if (!dontAnimateOrb)
		{
			orbToAnimToContainer.transform.position = Vector3.Lerp(liftedStartPos, Vector3.Lerp(orbAttachPos.position + Vector3.up * 1.5f * heightScale, orbAttachPos.position, dropFrac), dropFrac);
		}
		if (dropFrac >= 1f)
		{
			orbToAnimToContainer.TurnOnCollider();
		}
		// Landing makes the orb follow the attach point and clears the animation, so
		// OrbFullyInPlace turns true; the orb's universe is preloaded if the player stands at this
		// container's pedestal.
		if (dropFrac >= 1f)
		{
			orbToAnimToContainer.SetTransformToFollow(orbAttachPos);
			orbToAnimToContainer = null;
			Globals.player.PlayOrbDroppedImpactSound();
			WarpPedestal atPedestal = Globals.player.GetAtPedestal();
			if (atPedestal != null && atPedestal.GetOrbContainer() == this && orbAttached != null)
			{
				Universe universe = orbAttached.GetUniverse();
				if (universe != null)
				{
					universe.PreloadIndirect(true);
				}
			}
			if ((bool)slamDunkAudio)
			{
				slamDunkAudio.SlamDunkImpactAud();
			}
		}
	}

	public void SetOrbToNull()
	{
		// Requires an attached orb, since it is dereferenced; it also cancels both animations.
		orbAttached.SetCurrentOrbContainer(null);
		orbAttached = null;
		orbToAnimToPlayer = null;
		orbToAnimToContainer = null;
	}

	public void StartPickUpOrb(float distToContainer)
	{
		if (orbPickUpEvent != null)
		{
			orbPickUpEvent();
		}
		Orb carriedOrb = Globals.player.GetCarriedOrb();
		// Saves the pick-up distance that UpdateAnimOrbToPlayer uses for its speed factor.
		distWhenPickUp = (base.transform.position - Globals.player.orbCarryTransform.position).magnitude;
		Globals.player.PickUpOrb(orbAttached);
		velocityAtOrbPickup = Globals.player.GetComponent<Rigidbody>().velocity;
		// The timer starts at -0.1 for pick-ups within 0.5 units and at 0 from 1.5 units, so close
		// pick-ups begin slightly later on the curve.
		animTimer = Mathf.Lerp(-0.1f, 0f, Mathf.InverseLerp(0.5f, 1.5f, distToContainer));
		orbToAnimToPlayer = orbAttached;
		orbToAnimToPlayer.TurnOffCollider();
		orbAttached.SetCurrentOrbContainer(null);
		orbAttached = null;
		// The orb read before PickUpOrb is dropped into this slot as a swap, except when a
		// teleport egg is set.
		if ((bool)carriedOrb && !teleportEgg)
		{
			StartAttachOrb(carriedOrb, isASwap: true);
			carriedOrb.SetOrbIsPlaced();
		}
	}

	public void SetTeleportOrb(OrbHologramAbility orb)
	{
		teleportEgg = orb;
	}

	/// <summary>
	/// When a neighbour exists, only the container nearer the player's predicted position reacts,
	/// which settles presses between adjacent slots.
	/// </summary>
	private bool AllowInteraction()
	{
		if (neighborContainer == null)
		{
			return true;
		}
		OrbContainer orbContainer = neighborContainer;
		if ((bool)neighborContainer2)
		{
			float distToFirst = (Globals.player.transform.position - neighborContainer.transform.position).sqrMagnitude;
			float distToSecond = (Globals.player.transform.position - neighborContainer2.transform.position).sqrMagnitude;
			if (distToSecond < distToFirst)
			{
				orbContainer = neighborContainer2;
			}
		}
		// A plain pick-up with no competition: the neighbour is empty, this slot has an orb and
		// the player carries nothing.
		if (orbContainer.GetOrb() == null && (bool)GetOrb() && Globals.player.GetCarriedOrb() == null)
		{
			return true;
		}
		// The prediction leads along the look direction by up to 0.4 units, reaching full lead at
		// a speed of 6 (36 = 6²).
		Vector3 predictedPos = Globals.player.transform.position + Globals.player.GetLookDir() * 0.4f * Mathf.InverseLerp(0f, 36f, Globals.player.GetVelocity().sqrMagnitude);
		float distToThis = (predictedPos - base.transform.position).sqrMagnitude;
		float distToNeighbor = (predictedPos - orbContainer.transform.position).sqrMagnitude;
		return distToThis < distToNeighbor;
	}

	public Universe GetUniverse()
	{
		return universe;
	}

	public void SetCustomContainerRadius(float r)
	{
		customContainerRadius = r;
	}

	public bool PlayerIsWithinDistance()
	{
		Vector3 pos = base.transform.position;
		Vector3 playerPos = Globals.player.transform.position;
		return GetPlayerDistanceToContainer(pos, playerPos) < GetContainerRadius();
	}

	public float GetPlayerDistanceToContainer(Vector3 pos, Vector3 playerPos)
	{
		Vector3 offset = pos - playerPos;
		// Vertical offset becomes 0 within minimumYDist and 100 otherwise, so a container on
		// another level is out of range; for example a height difference of 1.5 with the default 2
		// is ignored.
		offset.y = ((!(Mathf.Abs(offset.y) < minimumYDist)) ? 100f : 0f);
		Vector3 scaledOffset = offset;
		// A positive z offset is shortened by 20%; for example 3 units in +z counts as 2.4, inside
		// the default 2.5 radius.
		if (scaledOffset.z > 0f && useExtraZGrabDistance)
		{
			scaledOffset.z *= 0.8f;
		}
		return scaledOffset.magnitude;
	}

	public float GetContainerRadius()
	{
		float radius = 2.5f;
		if (customContainerRadius > 0f)
		{
			radius = customContainerRadius;
		}
		return radius;
	}

	private void Update()
	{
		// Animations advance before the universe and distance gates, so they finish even when the
		// player is elsewhere; if the player no longer carries an orb, the pick-up animation is
		// dropped.
		if (ObjectUtils.HasObjectValue(orbToAnimToPlayer))
		{
			if (ObjectUtils.IsNull(Globals.player.GetCarriedOrb()))
			{
				orbToAnimToPlayer = null;
			}
			else
			{
				UpdateAnimOrbToPlayer();
			}
		}
		if (ObjectUtils.HasObjectValue(orbToAnimToContainer))
		{
			UpdateAnimOrbToContainer();
		}
		if (Globals.warpManager.GetCurrentUniverse() != universe)
		{
			return;
		}
		Vector3 playerPos = Globals.player.transform.position;
		Vector3 containerPos = base.transform.position;
		if (Mathf.Abs(playerPos.x - containerPos.x) > 30f || Mathf.Abs(playerPos.z - containerPos.z) > 30f)
		{
			return;
		}
		timeSinceUseButtonPressed += Time.deltaTime;
		timeSinceUseInitiated += Time.deltaTime;
		// Pushing the press timer to 10 fails every button-window check below while an orb was
		// grabbed from a trigger within 0.16 s or a neighbour wins.
		if (OrbGrabTrigger.orbGrabbedFromTrigger || Time.time < OrbGrabTrigger.grabFromTriggerTimeStamp + 0.16f || !AllowInteraction())
		{
			timeSinceUseButtonPressed = 10f;
		}
		useButtonPressed = PlayerInput.GetWarpButtonPressed();
		if (useButtonPressed)
		{
			timeSinceUseButtonPressed = 0f;
		}
		timeSinceAction += Time.deltaTime;
		Vector3 velocity = Globals.player.GetVelocity();
		velocity.y = 0f;
		velocity.Normalize();
		float playerDistanceToContainer = GetPlayerDistanceToContainer(containerPos, playerPos);
		Vector3 dirToContainer = (containerPos - playerPos).normalized;
		float containerRadius = GetContainerRadius();
		// A dot product above 0.5 means the horizontal velocity is within 60° of the direction to
		// the container.
		bool movingTowards = Vector3.Dot(dirToContainer, velocity) > 0.5f;
		bool orbCarriedOrArriving = Globals.player.IsOrbFullyCarried() || ((bool)orbToAnimToPlayer && cached_jumpToPlayerFrac > 0.9f);
		if (wasOrbLaunchedFromPad && (bool)orbAttached)
		{
			Audio.Play(audOrbLandHard, this);
			SetOrbLauched(state: false);
		}
		if ((((bool)orbAttached || (bool)teleportEgg) && !Globals.player.GetCarriedOrb()) || orbCarriedOrArriving)
		{
			// There are three ways in: a release within 0.3 s of a press (release mode); a press
			// inside the radius with 0.33 s since the last action; or a run-in, pressed within
			// 0.15 s while moving toward the container 0.2 inside the radius, with 0.43 s since
			// the last action.
			if (pickUpOnButtonReleased && (bool)orbAttached)
			{
				if (PlayerInput.GetWarpButtonReleased() && timeSinceUseButtonPressed < 0.3f && timeSinceUseInitiated > 0.2f && playerDistanceToContainer < containerRadius && OrbFullyInPlace())
				{
					useInitiated = true;
					timeSinceUseInitiated = 0f;
				}
			}
			else if (playerDistanceToContainer < containerRadius && useButtonPressed && timeSinceAction > 0.33f && !OrbGrabTrigger.orbGrabbedFromTrigger)
			{
				useInitiated = true;
				timeSinceUseInitiated = 0f;
				if ((bool)slamDunkAudio)
				{
					slamDunkAudio.StartSlamDunkAud();
				}
			}
			else if (playerDistanceToContainer < containerRadius - 0.2f && timeSinceUseButtonPressed < 0.15f && movingTowards && timeSinceAction > 0.43f)
			{
				useInitiated = true;
				timeSinceUseInitiated = 0f;
			}
		}
		else
		{
			useInitiated = false;
		}
		if ((bool)orbAttached || teleportEgg != null)
		{
			if (disablePickUp)
			{
				useInitiated = false;
			}
		}
		if (orbAttached == null && teleportEgg == null && disablePutDown)
		{
			useInitiated = false;
		}
		// Each cancel runs after initiation, so disabled pick-up or put-down and a winning
		// neighbour override any input this frame.
		if (useInitiated && !AllowInteraction())
		{
			useInitiated = false;
		}
		// While an orb is moving the method returns before acting, leaving useInitiated as set
		// this frame.
		if (orbToAnimToContainer != null || orbToAnimToPlayer != null)
		{
			return;
		}
		if ((bool)orbAttached || (bool)teleportEgg)
		{
			// When moving toward the slot the player must be 0.35 inside the radius to pick up,
			// and 1.2 inside to put down, so a run-past does not trigger.
			if (!disablePickUp && ((useInitiated && !movingTowards) || (useInitiated && movingTowards && playerDistanceToContainer < containerRadius - 0.35f)))
			{
				if (!orbAttached && (bool)teleportEgg)
				{
					Orb carriedOrb = Globals.player.GetCarriedOrb();
					if (carriedOrb != null)
					{
						AttachOrb(carriedOrb);
						teleportEgg.Teleport();
					}
					else
					{
						// The egg's orb is taken out of any container or pipe system holding it
						// before it is attached here and picked up.
						if ((bool)teleportEgg.GetOrb().GetCurrentOrbContainer())
						{
							teleportEgg.GetOrb().GetCurrentOrbContainer().SetOrbToNull();
						}
						if ((bool)teleportEgg.GetOrb().GetCurrentPipeSystem())
						{
							teleportEgg.GetOrb().GetCurrentPipeSystem().OrbGrabbedFromPipeSystem();
							teleportEgg.GetOrb().SetCurrentPipeSystem(null);
						}
						AttachOrb(teleportEgg.GetOrb());
						teleportEgg.Teleport();
					}
				}
				timeSinceAction = 0f;
				useInitiated = false;
				StartPickUpOrb(playerDistanceToContainer);
			}
		}
		else if (!disablePutDown && Globals.player.GetCarriedOrb() != null && Globals.player.IsOrbFullyCarried() && (!requireInvisibilityOrb || (Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Transversium && Globals.player.GetCarriedOrb().IsAbilityUnlocked())) && ((useInitiated && !movingTowards) || (useInitiated && movingTowards && playerDistanceToContainer < containerRadius - 1.2f)))
		{
			// With requireInvisibilityOrb set, only a carried orb with the Transversium ability,
			// unlocked, can be put down here.
			useInitiated = false;
			StartAttachOrb(Globals.player.GetCarriedOrb(), isASwap: false);
			Globals.player.RemoveOrb();
		}
		useButtonPressed = false;
	}

	public void StartAttachOrb(Orb orb, bool isASwap)
	{
		if (orbPutDownEvent != null)
		{
			orbPutDownEvent();
		}
		timeSinceAction = 0f;
		attachIsFromSwap = isASwap;
		if (universe != null)
		{
			orb.SetParentUniverse(universe);
		}
		AttachOrb(orb);
		orbToAnimToContainer = orbAttached;
		orbToDropStartPos = orbAttached.transform.position;
		distWhenOrbDropped = (orb.transform.position - orbAttachPos.position).magnitude;
		orbToAnimToContainer.TurnOffCollider();
		animToContainerTimer = 0f;
		orb.SetTransformToFollow(null);
	}

	private void OnTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerCollInside = true;
		}
	}

	private void OnTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerCollInside = false;
		}
	}

	public void SetOrbGrabber(OrbGrabber grabber)
	{
		recentOrbGrabber = grabber;
	}

	public int menuItemCount
	{
		get
		{
			return 4;
		}
	}

	public void SetOrbLauched(bool state)
	{
		wasOrbLaunchedFromPad = state;
	}

	/// <summary>
	/// Indices outside 0 to 3 return "unknown item".
	/// </summary>
	public string GetMenuItemName(int itemIdx)
	{
		return itemIdx switch
		{
			0 => "Place Transversium Orb", 
			1 => "Place Cloak Orb", 
			2 => "Place Hologram Orb", 
			3 => "Place Bullet Orb", 
			_ => "unknown item", 
		};
	}

	public void ExecuteMenuItem(int itemIdx)
	{
	}
}
