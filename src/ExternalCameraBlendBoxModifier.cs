/*
 * Holds offset, zoom, angle and post exposure values that a registered pivot handler adds on each
 * DoUpdate.
 */
using UnityEngine;

public class ExternalCameraBlendBoxModifier : MonoBehaviour
{
	public Vector3 externalOffset;

	public float externalZoom;

	public float externalAngle;

	public float postExposure;
}
