/*
 * Moves a fog transform up and down so that it mirrors a tracked transform's height. Once a blend
 * is active, either from the player entering the pre-lift trigger or from ActivateFlyUpBlend,
 * every Update maps the tracker's y between blendDown and blendUp onto the fogDown to fogUp range.
 * The fog keeps its starting x and z.
 */
using UnityEngine;

public class Ch1TeleportWorldFogHeightController : MonoBehaviour {
	public Transform moveThisFogUp;
	public GuidReference preFirstLiftTriggerRef;
	public GuidReference firstLift_ref;
	public Transform fogUp;
	public Transform fogDown;

	Vector3 blendUp;
	Vector3 blendDown;
	Vector3 fogStartPos;

	Transform currentTrackingTransform;
	bool blendActive;

	void Awake() {
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	void Start() {
		preFirstLiftTriggerRef.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent += OnPreFirstLiftTriggerEnter;

		fogStartPos = moveThisFogUp.position;
	}

	void OnPreFirstLiftTriggerEnter(Collider coll) {
		if (coll == Globals.player.collider) {
			blendActive = true;

			currentTrackingTransform = firstLift_ref.gameObject.transform;

			var lift = firstLift_ref.gameObject.GetComponentNoAlloc<Ch1TeleportWorldIntroLift>();
			// The lift's fly path points at 0 and 1 serve as the upper and lower heights that the
			// fog blend tracks.
			blendUp = lift.flyPath.GetPosition(0);
			blendDown = lift.flyPath.GetPosition(1);
			UpdateHeight();
		}
	}

	void UpdateHeight() {
		// Example: blendDown y 0, blendUp y 10 and a tracker at y 5 give a fraction of 0.5,
		// putting the fog halfway between fogDown and fogUp; outside that range the fraction
		// clamps.
		float frac = Mathf.InverseLerp(blendDown.y, blendUp.y, currentTrackingTransform.position.y);

		Vector3 fogPos = fogStartPos;
		fogPos.y = Vector3.Lerp(fogDown.position, fogUp.position, frac).y;
		moveThisFogUp.transform.position = fogPos;
	}

	public void ActivateFlyUpBlend(Transform trackerT, Vector3 bUp, Vector3 bDown) {
		blendActive = true;

		currentTrackingTransform = trackerT;
		blendUp = bUp;
		blendDown = bDown;
	}

	void Update() {
		if (blendActive) {
            UpdateHeight();
		}
	}
}
