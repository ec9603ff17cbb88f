/*
 * Makes the bot briefly act as if it holds an orb when the player enters this trigger while the
 * bot's body is inside orbBotZoneTrigger. React sets HasOrb and forceHasOrbBoolToTrue for 0.4 s.
 * Calling React again restarts the timer. After the timer runs out, HasOrb is cleared unless the
 * container has an orb.
 */
using Gameplay;
using UnityEngine;

public class OrbBotReactToJumpTrigger : MonoBehaviour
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
			this.orbBotInsideZone = true;
		}
	}

	private void OrbBotZoneTrigger_OnTriggerExitEvent(Collider coll)
	{
		if (coll == this.orbBot.bodyCollider)
		{
			this.orbBotInsideZone = false;
		}
	}

	private void Update()
	{
		if (this.reactActive)
		{
			this.reactTimer += Time.deltaTime;
			if (this.reactTimer >= 0.4f)
			{
				this.reactActive = false;
				this.orbBot.forceHasOrbBoolToTrue = false;
				// Only reset when the container holds no orb.
				if (this.orbBot.orbContainer.GetOrb() == null)
				{
					this.orbBot.animator.SetBool("HasOrb", false);
				}
			}
		}
	}

	/// <summary>
	/// React is public, so it can be called directly without the trigger conditions.
	/// </summary>
	public void React()
	{
		this.orbBot.animator.SetBool("HasOrb", true);
		this.orbBot.forceHasOrbBoolToTrue = true;
		this.reactActive = true;
		this.reactTimer = 0f;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider && this.orbBotInsideZone)
		{
			this.React();
		}
	}

	public OrbBot orbBot;

	public CollisionEvents orbBotZoneTrigger;

	private bool orbBotInsideZone;

	private bool reactActive;

	private float reactTimer;
}
