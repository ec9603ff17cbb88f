/*
 * Player contact with any enable trigger arms the obstacle, and contact with any disable trigger
 * disarms it. Update turns the NavMeshObstacle on only while it is armed and the bot is on the
 * positive local X side of the reference transform. Disarming turns it off wherever the bot is.
 */
using Gameplay;
using UnityEngine;
using UnityEngine.AI;

public class OrbBotObstacle : MonoBehaviour
{
	private void Start()
	{
		for (int i = 0; i < this.enableObstacleTriggers.Length; i++)
		{
			this.enableObstacleTriggers[i].OnTriggerEnterEvent += this.OnEnableTrigger;
		}
		for (int j = 0; j < this.disableObstacleTriggers.Length; j++)
		{
			this.disableObstacleTriggers[j].OnTriggerEnterEvent += this.OnDisableTrigger;
		}
		this.navMeshObstacle = base.GetComponent<NavMeshObstacle>();
	}

	private void OnEnableTrigger(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.triggerIsEnabled = true;
		}
	}

	private void OnDisableTrigger(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.triggerIsEnabled = false;
		}
	}

	private void Update()
	{
		// The bot's position is converted into the reference transform's local space, and only its
		// x sign matters.
		float x = this.orbPositiveXRequiredOnThisTransform.worldToLocalMatrix.MultiplyPoint(this.orbBot.transform.position).x;
		if (!this.navMeshObstacle.enabled && this.triggerIsEnabled)
		{
			if (x > 0f)
			{
				this.navMeshObstacle.enabled = true;
				// Once the obstacle is on, it stays on while armed, even if the bot moves back to
				// x ≤ 0.
				return;
			}
		}
		else if (this.navMeshObstacle.enabled && !this.triggerIsEnabled)
		{
			this.navMeshObstacle.enabled = false;
		}
	}

	public OrbBot orbBot;

	public CollisionEvents[] enableObstacleTriggers;

	public CollisionEvents[] disableObstacleTriggers;

	public Transform orbPositiveXRequiredOnThisTransform;

	private NavMeshObstacle navMeshObstacle;

	private bool triggerIsEnabled;
}
