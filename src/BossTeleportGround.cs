/*
 * After frame 10, registers itself as the player's forced moving ground. From then on, each
 * physics step pushes the player around this object while turning the arena the other way.
 */
using UnityEngine;

public class BossTeleportGround : MovingGround {
	private bool _didAdd;
	public Transform arenaTransform;
	public float rotateSpeed;

	void FixedUpdate() {
		if (_didAdd) {
			// Swings between -4 and 4, with one full cycle taking about 63 seconds (2π / 0.1).
			rotateSpeed = Mathf.Sin(Time.time * 0.1f) * 4f;
			Vector3 dir = Globals.player.transform.position - transform.position;
			// The push is perpendicular to the offset and scales with distance, so it acts like a
			// rotation about this object.
			velocity = Vector3.Cross(dir.normalized, Vector3.up) * dir.magnitude * rotateSpeed;
			arenaTransform.Rotate(Vector3.up, -rotateSpeed);
		}
		else if (Time.frameCount > 10) {
			Globals.player.SetForcedCustomMovingGround(this);
			_didAdd = true;
		}
	}
}
