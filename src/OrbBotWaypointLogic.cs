/*
 * While the bot holds an orb, the player is inside the trigger and the bot is on the positive
 * local X side of the reference transform, the bot follows the waypoint. If
 * requireBotToHaveTranversiumOrb is set, the orb must also be Transversium. The follow target is
 * cleared to null when the player leaves or the bot reaches x ≤ 0. While set, the waypoint can
 * copy the player's x or z onto its start position.
 */
using Gameplay;
using UnityEngine;

public class OrbBotWaypointLogic : MonoBehaviour
{
	private void Start()
	{
		this.trigger.OnTriggerEnterEvent += this.OnOtherTriggerEnter;
		this.trigger.OnTriggerExitEvent += this.OnOtherTriggerExit;
		this.wayPointStartPos = this.wayPoint.position;
	}

	private void OnOtherTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.playerInsideTrigger = true;
		}
	}

	private void OnOtherTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.playerInsideTrigger = false;
		}
	}

	private void Update()
	{
		// An empty container skips everything, including the release below, so the follow target
		// stays as it was last set.
		if (this.orbBot.orbContainer.GetOrb() == null)
		{
			return;
		}
		float x = this.botPositiveLocalXOnThisTransform.worldToLocalMatrix.MultiplyPoint(this.orbBot.transform.position).x;
		if (!this.wayPointSet && this.playerInsideTrigger && x > 0f)
		{
			if (!this.requireBotToHaveTranversiumOrb || this.orbBot.orbContainer.GetOrb().orbAbility == OrbAbility.OrbAbilityTypes.Transversium)
			{
				this.wayPointSet = true;
				this.orbBot.customFollowTransform = this.wayPoint;
			}
		}
		else if (this.wayPointSet && (!this.playerInsideTrigger || x <= 0f))
		{
			this.wayPointSet = false;
			this.orbBot.customFollowTransform = null;
		}
		if (!this.wayPointSet)
		{
			return;
		}
		if (this.keepTrackingX)
		{
			Vector3 xTrackedPos = this.wayPointStartPos;
			xTrackedPos.x = Globals.player.transform.position.x;
			this.wayPoint.position = xTrackedPos;
		}
		// If both tracking flags are set, this block runs last and rebuilds from the start
		// position, so the x set above is reset and only z follows the player.
		if (this.keepTrackingZ)
		{
			Vector3 zTrackedPos = this.wayPointStartPos;
			zTrackedPos.z = Globals.player.transform.position.z;
			this.wayPoint.position = zTrackedPos;
		}
	}

	public OrbBot orbBot;

	public CollisionEvents trigger;

	public Transform botPositiveLocalXOnThisTransform;

	public Transform wayPoint;

	public bool keepTrackingX;

	public bool keepTrackingZ;

	public bool requireBotToHaveTranversiumOrb;

	private Vector3 wayPointStartPos;

	private bool playerInsideTrigger;

	private bool wayPointSet;
}
