/*
 * Moves a waypoint along a SmoothPath ahead of the bot. Progress is paced by how close the bot is,
 * and the bot's top speed can rise when it lags behind the player. Two paths are paired through
 * otherOrbBotPath. Each path decides from the player's z lag whether it wants to sleep, and the
 * bot actually idles only while both paths want to. All of this is skipped while the bot is going
 * to or attached to a receiver.
 */
using Gameplay;
using UnityEngine;

public class OrbBotPath : MonoBehaviour
{
	private void Start()
	{
		if (this.forceSleepTrigger)
		{
			this.forceSleepTrigger.OnTriggerEnterEvent += this.ForceSleepTrigger_OnTriggerEnterEvent;
			this.forceSleepTrigger.OnTriggerExitEvent += this.ForceSleepTrigger_OnTriggerExitEvent;
		}
	}

	private void ForceSleepTrigger_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.forceSleepActive = true;
			this.recentlyForcedSleepActive = true;
		}
	}

	private void ForceSleepTrigger_OnTriggerExitEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.forceSleepActive = false;
		}
	}

	public bool IsPathActive()
	{
		return this.isActive;
	}

	public void SetPathActive()
	{
		// The bot follows the waypoint only after this hands it over. Update then advances the
		// waypoint only while that handover is still in place.
		this.orbBot.customFollowTransform = this.wayPoint;
		this.SetWayPointPosition();
		this.isActive = true;
	}

	private void SetWayPointPosition()
	{
		RaycastHit raycastHit;
		// The ray starts 10 units above the path point and is 30 units long, so it finds ground
		// from 10 above to 20 below the point. On a miss the collider is null and the waypoint
		// stays where it was.
		Physics.Raycast(this.path.GetPosition(this.curveProgress) + Vector3.up * 10f, Vector3.down, out raycastHit, 30f, this.groundPathMask, QueryTriggerInteraction.Ignore);
		if (raycastHit.collider)
		{
			this.wayPoint.position = raycastHit.point;
		}
	}

	public bool IsSleeping()
	{
		return this.sleeping;
	}

	private void UpdateIWantToSleep()
	{
		if (this.orbBot.IsInJumpingState())
		{
			return;
		}
		// A forced sleep overrides the distance rules below.
		if (this.forceSleepActive)
		{
			this.iWantToSleep = true;
			return;
		}
		Vector3 playerPos = Globals.player.transform.position;
		if (this.playerPosMinimum)
		{
			// The player's z is clamped up to the minimum marker before the lag is measured.
			playerPos.z = Mathf.Max(playerPos.z, this.playerPosMinimum.position.z);
		}
		Vector3 botToPlayer = playerPos - this.orbBot.transform.position;
		float wakeDistance = 20f;
		if (this.recentlyForcedSleepActive)
		{
			wakeDistance = 10f;
		}
		// The bot wants to sleep once the player is more than 25 behind in z. It wakes when the
		// gap falls under 20, or under 10 after a forced sleep. For example, a gap of 22 does not
		// start sleep but keeps the bot sleeping if it already is.
		if (!this.iWantToSleep && botToPlayer.z < -25f)
		{
			this.iWantToSleep = true;
			return;
		}
		if (this.iWantToSleep && botToPlayer.z > -wakeDistance)
		{
			this.iWantToSleep = false;
			this.recentlyForcedSleepActive = false;
		}
	}

	public bool GetIWantToSleep()
	{
		return this.iWantToSleep;
	}

	private void UpdateDoSleepToggle()
	{
		// Sleep requires both paired paths to want it, and waking needs only one of them to stop
		// wanting it.
		if (!this.sleeping && this.iWantToSleep && this.otherOrbBotPath.GetIWantToSleep())
		{
			this.sleeping = true;
			// The waypoint is parked on the bot so it does not pull the idle bot forward.
			this.wayPoint.position = this.orbBot.transform.position;
			this.orbBot.SetIdle();
			return;
		}
		if (this.sleeping && !(this.iWantToSleep && this.otherOrbBotPath.GetIWantToSleep()))
		{
			this.sleeping = false;
			this.orbBot.FollowTarget();
		}
	}

	private void Update()
	{
		if (this.orbBot.IsInGoToReceiverState() || this.orbBot.OrbBotIsAttachedToReceiver())
		{
			return;
		}
		if (this.isActive && this.otherOrbBotPath != null)
		{
			this.UpdateIWantToSleep();
			this.UpdateDoSleepToggle();
		}
		if (this.sleeping)
		{
			return;
		}
		if (this.isActive && this.orbBot.customFollowTransform == this.wayPoint)
		{
			Vector3 position = this.path.GetPosition(this.curveProgress);
			Vector3 pathToBot = this.orbBot.transform.position - position;
			pathToBot.y = 0f;
			// Progress rate is 1 per second when the bot is within 5 units of the path point, 0.5
			// at 6.5 units and 0 at 8 units or more. The waypoint therefore stalls until the bot
			// catches up.
			float progressRate = Mathf.InverseLerp(8f, 5f, pathToBot.magnitude);
			this.curveProgress += Time.deltaTime * progressRate;
			this.SetWayPointPosition();
			if (this.applySpeedUpWhenBehindLogic)
			{
				Vector3 botToPathEnd = this.path.GetPosition(1f) - this.orbBot.transform.position;
				botToPathEnd.y = 0f;
				Vector3 playerToPathEnd = this.path.GetPosition(1f) - Globals.player.transform.position;
				playerToPathEnd.y = 0f;
				// This value is positive when the bot is farther from the path end than the
				// player. For example, being 5 behind gives 0.5, so max speed becomes 5.6 + (8 −
				// 5.6) × 0.5 = 6.8.
				float botBehindDistance = botToPathEnd.magnitude - playerToPathEnd.magnitude;
				float speedUpFrac = Mathf.InverseLerp(0f, 10f, botBehindDistance);
				this.orbBot.SetFollowSpeed(this.orbBotMinSpeed, Mathf.Lerp(this.orbBotMaxSpeed, 8f, speedUpFrac));
			}
		}
	}

	public Transform wayPoint;

	public SmoothPath path;

	public OrbBot orbBot;

	public LayerMask groundPathMask;

	public OrbBotPath otherOrbBotPath;

	public CollisionEvents forceSleepTrigger;

	public Transform playerPosMinimum;

	private float curveProgress;

	private bool isActive;

	private bool forceSleepActive;

	private bool recentlyForcedSleepActive;

	private bool sleeping;

	private bool iWantToSleep;

	public bool applySpeedUpWhenBehindLogic = true;

	public float orbBotMinSpeed = 3f;

	public float orbBotMaxSpeed = 5.6f;
}
