/*
 * Eases this object's facing toward the player every frame at lookSpeed, and when flat is set it
 * ignores height and turns only about the vertical.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
	public class SunBossLook : MonoBehaviour
	{
		public float lookSpeed = 6f;
		public bool flat;

		private void Update()
		{
			Vector3 rot = (Globals.player.transform.position - transform.position).normalized;

			if (flat)
				rot = rot.Flattened().normalized;

			transform.forward = Vector3.Lerp(transform.forward, rot, lookSpeed * Time.deltaTime);
		}
	}
}
