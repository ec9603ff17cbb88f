/*
 * Starts the bot's forced ground-normal smoothing when its body collider enters the zone trigger,
 * and stops it when the body collider exits. Other colliders are ignored.
 */
using Gameplay;
using UnityEngine;

public class OrbBotSmoothedNormalTrigger : MonoBehaviour
{
	private void Start()
	{
		this.orbBotZoneTrigger.OnTriggerEnterEvent += this.OrbBotZoneTrigger_OnTriggerEnterEvent;
		this.orbBotZoneTrigger.OnTriggerExitEvent += this.OrbBotZoneTrigger_OnTriggerExitEvent;
	}

	private void OrbBotZoneTrigger_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == this.orbBot.bodyCollider)
		{
			this.orbBot.StartForceGroundNormalSmooth();
		}
	}

	private void OrbBotZoneTrigger_OnTriggerExitEvent(Collider coll)
	{
		if (coll == this.orbBot.bodyCollider)
		{
			this.orbBot.StopForceGroundNormalSmooth();
		}
	}

	public OrbBot orbBot;

	public CollisionEvents orbBotZoneTrigger;

	private bool orbBotInsideZone;
}
