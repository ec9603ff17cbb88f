/*
 * When the player's collider enters this trigger, plays every listed particle system, or stops
 * them all when stopInstead is set; other colliders are ignored.
 */
using UnityEngine;

public class StartParticleSystemsTrigger : MonoBehaviour
{
	public ParticleSystem[] particleSystemsToStart;
	public bool stopInstead = false;

	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider)
		{
			for (int i = 0; i < particleSystemsToStart.Length; i++)
			{
				if (stopInstead)
					particleSystemsToStart[i].Stop();
				else
					particleSystemsToStart[i].Play();
			}
		}
	}
}
