/*
 * When the bot's body collider enters, this sends triggerEnterState, the trigger's y and the
 * trigger's world x edges to SetTwoCloakPitState. With testForPlayerDistance set, it also ends the
 * pit state once the bot is more than zDistCheck ahead of the player in z.
 */
using Gameplay;
using UnityEngine;

public class OrbBotTriggerTwoPillarCloakState : MonoBehaviour
{
	private void Start()
	{
		// The bounds are world-space values read once at Start.
		this._bounds = base.GetComponent<BoxCollider>().bounds;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (this.orbBot.bodyCollider == other)
		{
			// The edges are computed from the transform x and the bounds half-width. For example,
			// x 10 with extents 3 passes 13 and 7.
			this.orbBot.SetTwoCloakPitState(this.triggerEnterState, base.transform.position.y, base.transform.position.x + this._bounds.extents.x, base.transform.position.x - this._bounds.extents.x);
		}
	}

	private void Update()
	{
		if (!this.testForPlayerDistance)
		{
			return;
		}
		if (this.orbBot.transform.position.z - Globals.player.transform.position.z > this.zDistCheck && this.orbBot.IsInTwoPillarPitSequence())
		{
			this.orbBot.EndTwoCloakBlocksPitState();
		}
	}

	public OrbBot orbBot;

	public bool triggerEnterState;

	private Bounds _bounds;

	public bool testForPlayerDistance;

	public float zDistCheck = 25f;
}
