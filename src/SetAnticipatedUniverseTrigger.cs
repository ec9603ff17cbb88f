/*
 * While the player's collider is inside this trigger, the culling manager uses the referenced warp
 * point as its fallback, or the warp pedestal when no point is set. On exit, the same kind of
 * fallback is cleared to null. ConditionalHide links the two fields so that only one of them shows
 * in the inspector.
 */
using UnityEngine;

public class SetAnticipatedUniverseTrigger : MonoBehaviour {
	[ConditionalHide("referenceWarpPedestal", Inverse = true)]
	public WarpPoint referenceWarpPoint;

	[ConditionalHide("referenceWarpPoint", Inverse = true)]
	public WarpPedestal referenceWarpPedestal;

	void OnTriggerEnter(Collider coll) {
		if (coll == Globals.player.collider) {
			if (referenceWarpPoint) {
				Globals.cullingManager.SetFallbackWarpPoint(referenceWarpPoint);
			}
			else if (referenceWarpPedestal) {
				Globals.cullingManager.SetFallbackWarpPedestal(referenceWarpPedestal);
			}
		}
	}
	
	void OnTriggerExit(Collider coll) {
		if (coll == Globals.player.collider) {
			if (referenceWarpPoint) {
				Globals.cullingManager.SetFallbackWarpPoint(null);
			} else if (referenceWarpPedestal) {
				Globals.cullingManager.SetFallbackWarpPedestal(null);
			}
		}
	}
}
