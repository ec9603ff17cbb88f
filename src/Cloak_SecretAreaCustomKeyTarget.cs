/*
 * Moves the key that follows the player over to a custom target when the player enters this
 * trigger, then slides that target between a start point and a goto point according to the
 * player's height. Entering either reset trigger draws the target back to the player over 1.5
 * seconds, after which the key's custom target is cleared.
 */
using UnityEngine;

public class Cloak_SecretAreaCustomKeyTarget : MonoBehaviour
{
	public Transform keyCustomTArget;
	public Transform keyCustomTArget_start;
	public Transform keyCustomTArget_goto;
	public Transform playerLocYTransform;
	public CollisionEvents resetTrigger1;
	public CollisionEvents resetTrigger2;

	private bool targetIsSet;
	private Key keyActive;

	void Start()
	{
		resetTrigger1.OnTriggerEnterEvent += ResetTrigger_OnTriggerEnterEvent;
		resetTrigger2.OnTriggerEnterEvent += ResetTrigger_OnTriggerEnterEvent;
	}

	void ResetTrigger_OnTriggerEnterEvent(Collider coll)
	{
		// Acts only while a target is set and the player has a following key. Clearing targetIsSet
		// stops the height tracking in Update.
		if (coll == Globals.player.collider && Globals.player.GetKeyFollowingPlayer() != null && targetIsSet)
		{
			lerpBackToPlayerActive = true;
			targetIsSet = false;
		}
	}


	void OnTriggerEnter(Collider other)
	{
		if (targetIsSet)
		{
			return;
		}

		if (other == Globals.player.collider)
		{
			Key key = Globals.player.GetKeyFollowingPlayer();

			if (key != null)
			{
				if (keyCustomTArget == null)
				{
					key.SetCustomFollowTarget(null);
				}
				else
				{
					keyActive = key;
					key.SetCustomFollowTarget(keyCustomTArget);
					targetIsSet = true;
					targetKey = key;

					// On a fresh entry the target starts at the player, so the key does not jump.
					// If the player re-enters during a lerp back, the target keeps its current
					// position.
					if (!lerpBackToPlayerActive)
					{
						keyCustomTArget.position = Globals.player.transform.position;
					}

					lerpBackToPlayerActive = false;
				}
			}
		}
	}

	

	void Update()
	{
		if (targetIsSet)
		{
			Vector3 playerInTargetSpace = playerLocYTransform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);

			// Player height 0 to 5.5, in the local space of playerLocYTransform, maps to 0 to 1.
			// For example, y 2.75 gives 0.5, halfway from start to goto, and the target approaches
			// that point at up to 6 units per second.
			float frac = Mathf.InverseLerp(0, 5.5f, playerInTargetSpace.y);

			keyCustomTArget.position = Vector3.MoveTowards(keyCustomTArget.position, Vector3.Lerp(keyCustomTArget_start.position, keyCustomTArget_goto.position, frac), 6f * Time.deltaTime);
		}


		if (lerpBackToPlayerActive)
		{
			// Some other code has changed the key's target, so the lerp back is dropped.
			if (targetKey.GetCustomFollowTarget() != keyCustomTArget)
			{
				lerpBackToPlayerActive = false;
				return;
			}


			lerpBackTimer += Time.deltaTime;

			// The lerp rate grows with the timer, so the target closes in faster the longer it
			// runs. After 1.5 seconds the key's custom target is cleared.
			keyCustomTArget.position = Vector3.Lerp(keyCustomTArget.position, Globals.player.transform.position, 1.1f * Time.deltaTime * (1f + lerpBackTimer));

			if (lerpBackTimer > 1.5f)
			{
				targetKey.SetCustomFollowTarget(null);
				lerpBackToPlayerActive = false;
			}
		}
	}

	private bool lerpBackToPlayerActive;
	private float lerpBackTimer;
	private Key targetKey;
}
