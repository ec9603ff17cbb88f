/*
 * Gives the key-target manager a custom target for the player's key. This happens when the player
 * enters the trigger with a suitable key, or the first time one or two orb containers hold orbs.
 * For the localX, localY and localZ blend methods, Update sends a 0 to 1 fraction from the
 * player's position along that local axis every frame while the player is inside. With timed
 * blending the fraction is sent only on enter and exit.
 */
using UnityEngine;

public class SetKeyTargetTrigger : MonoBehaviour
{
	public enum BlendAxis { timed, localX, localY, localZ }

	public GuidReference keyReference;
	public bool triggerWithAnyKey;
	public Transform keyTarget;
	public BlendAxis blendMethod;
	public float blendTime = 2.5f;
	public Transform distanceBlendFromTransform;

	public bool triggerWithoutKey;
	public bool onlyTriggerOnce;
	public bool keyPointerBlink;
	
	public OrbContainer setKeyTargetFirstTimeThisHasOrb;
	public OrbContainer andAlsoThisHasOrb;
	
	private Universe universe;
	private Key key;
	private Key alternative_key1;
	private Key alternative_key2;
	private bool playerInsideTrigger = false;
	private bool hasTriggeredOnce = false;
	
	private bool orbContainerTriggered;
	
	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}
	
	void Start()
	{
		if (keyReference.gameObject)
		{
			key = keyReference.gameObject.GetComponentNoAlloc<Key>();
		}
		
		universe = Universe.GetUniverseInParent(this);
	}
	
	public Universe GetUniverse()
	{
		return universe;
	}

	/// <summary>
	/// When no key follows the player, the referenced key is used instead, so triggerWithoutKey
	/// still passes a key if keyReference has one.
	/// </summary>
	public void SetCustomTarget()
	{
		playerInsideTrigger = true;
		hasTriggeredOnce = true;
		var timed = blendMethod == BlendAxis.timed;
		
		Globals.keyTargetManager.TriggerEntered(this);
		Key keyAttachedToPlayer = Globals.player.GetKeyFollowingPlayer();
		if (keyAttachedToPlayer == null)
		{
			keyAttachedToPlayer = key;
		}

		Globals.keyTargetManager.SetCurrentTarget(distanceBlendFromTransform, keyTarget, keyAttachedToPlayer, timed,
			universe, blendTime, keyPointerBlink);
		
		SetDistanceFrac();
	}

	void OnTriggerEnter(Collider other)
	{
		if(onlyTriggerOnce && hasTriggeredOnce) return;
		// Inside, && binds before ||: the matching key or triggerWithoutKey alone is enough, and
		// triggerWithAnyKey accepts any following key.
		if(other == Globals.player.collider)
		{
			// if have key
			if(key && Globals.player.GetKeyFollowingPlayer() == key || triggerWithoutKey)
			{
				SetCustomTarget();
			}
			else if(triggerWithAnyKey && Globals.player.GetKeyFollowingPlayer() != null)
			{
				SetCustomTarget();
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if(other == Globals.player.collider)
		{
			// The exit counts only while a key follows the player; otherwise playerInsideTrigger
			// stays set and Update keeps sending fractions.
			if(playerInsideTrigger)
			{
				if(Globals.player.GetKeyFollowingPlayer() != null)
				{
					playerInsideTrigger = false;
					Globals.keyTargetManager.TriggerExited(this);
					SetDistanceFrac();
				}
			}
			
		}
	}
	
	private void SetDistanceFrac()
	{
		// Maps the player's local position from -0.5..0.5 to 0..1, clamped, on the chosen axis,
		// and timed falls through to Z. Example: local z 0.25 gives 0.75.
		float frac = 0;
		Vector3 relPos = this.transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
		if(blendMethod == BlendAxis.localX)
		{
			frac = Mathf.InverseLerp(-0.5f, 0.5f, relPos.x);
		}
		else if(blendMethod == BlendAxis.localY)
		{
			frac = Mathf.InverseLerp(-0.5f, 0.5f, relPos.y);
		}
		else
		{
			frac = Mathf.InverseLerp(-0.5f, 0.5f, relPos.z);
		}
		Globals.keyTargetManager.SetDistanceFrac(frac);
	}	

	void Update()
	{
		var orbTriggered = false;
		if (orbContainerTriggered == false && setKeyTargetFirstTimeThisHasOrb != null)
		{
			if (setKeyTargetFirstTimeThisHasOrb.OrbFullyInPlace())
			{
				if (andAlsoThisHasOrb == null)
				{
					orbTriggered = true;
				}
				else
				{
					if (andAlsoThisHasOrb.OrbFullyInPlace())
						orbTriggered = true;
				}
			}
		}

		// Runs at most once because of the orbContainerTriggered latch, and it does not check
		// onlyTriggerOnce; if the key test fails at that moment, it is not retried.
		if (!orbContainerTriggered && orbTriggered)
		{
			orbContainerTriggered = true;
			if (key && Globals.player.GetKeyFollowingPlayer() == key || triggerWithoutKey)
			{
				SetCustomTarget();
			}
			else if (triggerWithAnyKey && Globals.player.GetKeyFollowingPlayer() != null)
			{
				SetCustomTarget();
			}
		}
		
		if(blendMethod == BlendAxis.timed || !playerInsideTrigger) return;
		
		SetDistanceFrac();
	}
}
