/*
 * While a collider is inside this trigger, the resolved bot's container and otherOrbContainer are
 * linked as each other's neighbours, and both links are cleared on exit. Any collider counts, not
 * only the bot.
 */
using Gameplay;
using UnityEngine;

public class OrbBotNeighborContainerTrigger : MonoBehaviour
{
	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		// The reference is resolved once here. If it resolves to null, both trigger handlers do
		// nothing.
		this._orbBot = this.orbBot_ref.gameObject.GetComponentNoAlloc<OrbBot>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (this._orbBot == null)
		{
			return;
		}
		this.otherOrbContainer.neighborContainer = this._orbBot.orbContainer;
		this._orbBot.orbContainer.neighborContainer = this.otherOrbContainer;
	}

	private void OnTriggerExit(Collider other)
	{
		if (this._orbBot == null)
		{
			return;
		}
		this.otherOrbContainer.neighborContainer = null;
		this._orbBot.orbContainer.neighborContainer = null;
	}

	public OrbContainer otherOrbContainer;

	public GuidReference orbBot_ref;

	private OrbBot _orbBot;
}
