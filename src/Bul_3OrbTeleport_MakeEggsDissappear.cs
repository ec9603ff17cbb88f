/*
 * When the player enters this trigger, the eggs lose their mist and can no longer be picked up.
 * They then play their disappear animation one at a time and are all deactivated at the end.
 */
using UnityEngine;

public class Bul_3OrbTeleport_MakeEggsDissappear : MonoBehaviour
{
	public OrbEgg[] eggs;

	private bool dissappearStarted;

	private float dissappearTimer;

	private int counter;

	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider)
		{
			dissappearStarted = true;
			dissappearTimer = 0f;
			foreach (OrbEgg orbEgg in eggs)
			{
				orbEgg.eggMistVfx.gameObject.SetActive(false);
				orbEgg.orbContainer.disablePickUp = true;
			}
		}
	}

	private void Update()
	{
		if (!dissappearStarted)
		{
			return;
		}
		dissappearTimer += Time.deltaTime;
		if (counter >= eggs.Length)
		{
			// After the last egg starts, the timer sits near -0.2, so the eggs are hidden about
			// 3.2 s later.
			if (dissappearTimer > 3f)
			{
				int i = 0;
				for (int count = eggs.Length; i < count; i++)
				{
					eggs[i].gameObject.SetActive(false);
				}
				base.enabled = false;
			}
		}
		else if (dissappearTimer > 0.1f)
		{
			eggs[counter].shellAnimator.CrossFade("Dissappear", 0.2f);
			counter++;
			// Subtracting 0.3 leaves the timer near -0.2, so each later egg starts about 0.3 s
			// after the previous one.
			dissappearTimer -= 0.3f;
		}
	}
}
