/*
 * Keeps this object on the bot and switches the LookAt on while the bot's orb is fully in place,
 * and off when it is not. If specificKeyHoleToTerminateLookAt is empty, attaching the bot to any
 * receiver ends the behaviour. If it is set, that key hole holding a bot ends it. After that, the
 * LookAt stays off and Update does nothing.
 */
using Gameplay;
using UnityEngine;

public class OrbBotLookAtTrigger : MonoBehaviour
{
	private void Start()
	{
		this.lookAt.DeactivateLookAt();
	}

	private void Update()
	{
		if (this.terminated)
		{
			return;
		}
		base.transform.position = this.orbBot.transform.position;
		if (this.specificKeyHoleToTerminateLookAt == null && this.orbBot.OrbBotIsAttachedToReceiver())
		{
			this.isLookAtActive = false;
			this.lookAt.DeactivateLookAt();
			this.terminated = true;
			return;
		}
		if (this.specificKeyHoleToTerminateLookAt != null && this.specificKeyHoleToTerminateLookAt.GetOrbBot() != null)
		{
			this.isLookAtActive = false;
			this.lookAt.DeactivateLookAt();
			this.terminated = true;
			return;
		}
		// The two checks toggle the LookAt only when the orb state changes, so ActivateLookAt and
		// DeactivateLookAt are not called every frame.
		if (!this.isLookAtActive && this.orbBot.orbContainer.OrbFullyInPlace())
		{
			this.isLookAtActive = true;
			this.lookAt.ActivateLookAt();
		}
		if (this.isLookAtActive && !this.orbBot.orbContainer.OrbFullyInPlace())
		{
			this.isLookAtActive = false;
			this.lookAt.DeactivateLookAt();
		}
	}

	public LookAt lookAt;

	public OrbBot orbBot;

	public OrbRobotKeyHole specificKeyHoleToTerminateLookAt;

	private bool isLookAtActive;

	private bool terminated;
}
