/*
 * Scales the fog volume's start alpha by the player's x offset in the pivot's local space. An
 * offset of 0 or less gives fadeMinScaleValue, and blendDistance or more gives full alpha.
 */
using UnityEngine;

public class FadeFogBasedOnPivot : MonoBehaviour { 
	public FogVolume fogVolume;
	public Transform blendPivotX;
	public float fadeMinScaleValue;

	private Color fogVolumeStartColor;
	private Transform playerTransform;
	
	// determines the region for which the fog volume should be at max intensity, outside of it interpolating to fadeMinScaleValue
	public float blendDistance = 20;

	public bool useBlendCurve;
	public AnimationCurve _animationCurve;
	
	private void Start()
	{
		fogVolumeStartColor = fogVolume.color;
		playerTransform = Globals.player.transform;
	}

	private void Update() {
		var localDistanceTopivot = blendPivotX.worldToLocalMatrix.MultiplyPoint(playerTransform.position).x;
		float scaleFrac = Mathf.InverseLerp(0, blendDistance, localDistanceTopivot); 
		if (!useBlendCurve) {
			scaleFrac = Mathf.SmoothStep(0, 1, scaleFrac);
		} else {
			scaleFrac = _animationCurve.Evaluate(scaleFrac);
		}

		// For example, with blendDistance 20, x 10 and a minimum of 0.2, smoothstep gives 0.5, so
		// the alpha is scaled by 0.6.
		scaleFrac = Mathf.Lerp(fadeMinScaleValue, 1f, scaleFrac);

		var newFogVolumeColor = fogVolumeStartColor;
		newFogVolumeColor.a *= scaleFrac;

		fogVolume.color = newFogVolumeColor;
	}

}
