/*
 * Drives a water-ripple particle system that follows the player, or orbBotTransforn when it is
 * set, across the water plane. It plays only while the player is below the water height. The
 * instance flagged isTheGlobalCloakWaterParticles registers itself in Globals so that disable
 * triggers can change its counter. Each Update first moves the emitter, then decides whether
 * ripples are wanted, and calls Play or Stop only when that decision changes.
 */
using UnityEngine;

public class WaterRipplesFx : MonoBehaviour
{
	public ParticleSystem particleSys;

	public Transform waterHeight;

	public CollisionEvents optionalTriggerArea;

	private Universe myUniverse;

	private bool playerInsideOptionalTrigger;

	/// <summary>
	/// Counts the disable triggers the player is inside. Any value above zero suppresses ripples,
	/// so enter and exit calls must stay paired.
	/// </summary>
	private int insideDisableTriggerCounter;

	private bool particlesOn;

	public Transform orbBotTransforn;

	public bool isTheGlobalCloakWaterParticles = true;

	public bool areParticlesOn => particlesOn;

	private void Awake()
	{
		if (isTheGlobalCloakWaterParticles)
		{
			Globals.waterRipplesFx = this;
		}
		if ((bool)optionalTriggerArea)
		{
			optionalTriggerArea.OnTriggerEnterEvent += OptionalTriggerArea_OnTriggerEnterEvent;
			optionalTriggerArea.OnTriggerExitEvent += OptionalTriggerArea_OnTriggerExitEvent;
		}
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		myUniverse = Universe.GetUniverseInParent(this);
	}

	private void OnDestroy()
	{
		if ((bool)optionalTriggerArea)
		{
			optionalTriggerArea.OnTriggerEnterEvent -= OptionalTriggerArea_OnTriggerEnterEvent;
			optionalTriggerArea.OnTriggerExitEvent -= OptionalTriggerArea_OnTriggerExitEvent;
		}
	}

	/// <summary>
	/// Because the flag is cleared here, a re-enabled effect under a trigger area needs a fresh
	/// enter event before it can play.
	/// </summary>
	private void OnDisable()
	{
		playerInsideOptionalTrigger = false;
	}

	private void OptionalTriggerArea_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInsideOptionalTrigger = true;
		}
	}

	private void OptionalTriggerArea_OnTriggerExitEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInsideOptionalTrigger = false;
		}
	}

	public void AddInsideDisableTrigger()
	{
		insideDisableTriggerCounter++;
	}

	public void RemoveInsideDisableTrigger()
	{
		insideDisableTriggerCounter--;
		_ = insideDisableTriggerCounter;
	}

	private void Update()
	{
		// The emitter follows only while this universe is current and no warp is running.
		// Otherwise it stays where it was last placed.
		if (Globals.warpManager.GetCurrentUniverse() == myUniverse && !Globals.warpManager.IsWarpActive())
		{
			Vector3 followPosition = Globals.player.transform.position;
			if ((bool)orbBotTransforn)
			{
				followPosition = orbBotTransforn.position;
			}
			followPosition.y = waterHeight.position.y;
			particleSys.transform.position = followPosition;
		}
		// The player must be more than 0.1 below the water marker. For example, water at 10 needs
		// the player's y to be under 9.9.
		float rippleStartHeight = waterHeight.position.y - 0.1f;
		bool ripplesWanted = Globals.player.transform.position.y < rippleStartHeight && !Globals.warpManager.IsWarpActive() && Globals.warpManager.GetCurrentUniverse() == myUniverse;
		if (insideDisableTriggerCounter > 0)
		{
			ripplesWanted = false;
		}
		// With a trigger area assigned, ripples also require the player to be inside it.
		if (optionalTriggerArea != null && !playerInsideOptionalTrigger)
		{
			ripplesWanted = false;
		}
		// particlesOn records the last command, so Play and Stop are sent only on transitions.
		if (!particlesOn && ripplesWanted)
		{
			particlesOn = true;
			particleSys.Play();
		}
		else if (particlesOn && !ripplesWanted)
		{
			particlesOn = false;
			particleSys.Stop();
		}
	}

	public float GetWaterLevelY()
	{
		return waterHeight.position.y;
	}
}
