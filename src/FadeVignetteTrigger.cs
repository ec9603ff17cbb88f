/*
 * Blends the from-universe's light volume vignette and gradient toward the target universe's while
 * the player is inside this trigger. The blend follows the player's local x across -0.4 to 0.4, so
 * x = 0 gives an even mix. On exit the colours snap to the target's if the player left on the
 * positive x side, and back to the starting ones otherwise. After any blending, an active warp
 * restores the starting colours.
 */
using UnityEngine;

public class FadeVignetteTrigger : MonoBehaviour {
	public GuidReference targetUniverse_Ref;
	public GuidReference fromUniverse_Ref;

	private Universe targetUniverse;
	private Universe fromUniverse;

	private Color vignetteStartColor;
	private Color gradientStartColor;

	private bool insideTrigger;

	private bool vignetteChanged = false;

	private void Awake ()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start() {
		targetUniverse = targetUniverse_Ref.gameObject.GetComponentNoAlloc<Universe>();
		fromUniverse = fromUniverse_Ref.gameObject.GetComponentNoAlloc<Universe>();

		// The starting colours are captured once and serve as both the blend origin and the reset
		// value.
		vignetteStartColor = fromUniverse.lightVolume.vignette;
		gradientStartColor = fromUniverse.lightVolume.gradient;
	}

	private void OnTriggerEnter(Collider other) {
		if (other == Globals.player.collider) {
			insideTrigger = true;
		}
	}

	private void OnTriggerExit(Collider other) {
		if (other == Globals.player.collider) {
			insideTrigger = false;

			// X is the axis from startColor to endColor.
			Vector3 localPlayerPos = transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
			if (localPlayerPos.x > 0) {
				fromUniverse.lightVolume.vignette = targetUniverse.lightVolume.vignette;
				fromUniverse.lightVolume.gradient = targetUniverse.lightVolume.gradient;
			} else {
				fromUniverse.lightVolume.vignette = vignetteStartColor;
				fromUniverse.lightVolume.gradient = gradientStartColor;
			}
		}
	}

	private void Update() {
		if (insideTrigger) {
			// X is the axis from startColor to endColor.
			Vector3 localPlayerPos = transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
			float t = Mathf.InverseLerp(-0.4f, 0.4f, localPlayerPos.x);

			// Set only while blending inside, so the warp check below leaves the colours alone
			// until the player has entered; while both hold, each frame blends and then resets.
			vignetteChanged = true;
			fromUniverse.lightVolume.vignette = Color.Lerp(vignetteStartColor, targetUniverse.lightVolume.vignette, t);
			fromUniverse.lightVolume.gradient = Color.Lerp(gradientStartColor, targetUniverse.lightVolume.gradient, t);
		}

		if (vignetteChanged && Globals.warpManager.IsWarpActive()) {
			fromUniverse.lightVolume.vignette = vignetteStartColor;
			fromUniverse.lightVolume.gradient = gradientStartColor;
			vignetteChanged = false;
		}
	}
}
