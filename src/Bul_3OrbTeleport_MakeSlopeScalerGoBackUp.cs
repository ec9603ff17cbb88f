/*
 * Pushes the slope scaler back up one time. This happens once the orb bot's lid has been up at
 * least once and the player is inside the trigger.
 */
using Gameplay;
using UnityEngine;

public class Bul_3OrbTeleport_MakeSlopeScalerGoBackUp : MonoBehaviour
{
	public OrbBot orbBot;

	public SlopeScaler slopeScaler;

	public CollisionEvents trigger;

	private bool playerInsideTrigger;

	private bool slopeScalerPushedBackUp;

	private bool orbBotLidHasBeenUp;

	private void Start()
	{
		trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
		trigger.OnTriggerExitEvent += Trigger_OnTriggerExitEvent;
	}

	private void Trigger_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInsideTrigger = true;
		}
	}

	private void Trigger_OnTriggerExitEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInsideTrigger = false;
		}
	}

	private void Update()
	{
		if (slopeScalerPushedBackUp)
		{
			return;
		}
		// The lid state is latched, so the player may reach the trigger after the lid has closed
		// again.
		if (!orbBotLidHasBeenUp && orbBot.GetLidState())
		{
			orbBotLidHasBeenUp = true;
		}
		if (orbBotLidHasBeenUp && !slopeScalerPushedBackUp && playerInsideTrigger)
		{
			slopeScaler.OnMoveBack();
			// Setting this makes every later Update return at once, so OnMoveBack runs only once.
			slopeScalerPushedBackUp = true;
		}
	}
}
