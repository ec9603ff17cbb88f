using UnityEngine;

[ExecuteAlways]
public class WarpPedestalOcclusion : MonoBehaviour
{
	[Range(0f, 1f)]
	public float fade;

	public Light occlusion;

	[Range(0f, 5f)]
	public float intensity;

	[Range(0f, 25f)]
	public float range;

	[Range(0f, 25f)]
	public float distance;

	[Range(0f, 1f)]
	public float falloff;

	[Range(0f, 90f)]
	public float angle;

	[Range(-180f, 180f)]
	public float rotation;

	[Range(0f, 10f)]
	public float radius;

	public Vector3 offset;

	private void LateUpdate()
	{
		if ((bool)occlusion)
		{
			occlusion.transform.rotation = Quaternion.Euler(angle, rotation, 0f);
			occlusion.transform.position = base.transform.position - occlusion.transform.forward * (distance + radius) + offset;
			// Distance from the light to the tangent circle of a sphere of this radius, seen from
			// distance + radius away; tangentRadius is that circle's radius, so the cone just wraps the
			// sphere.
			float tangentDistance = distance + radius - radius * radius / (distance + radius);
			float tangentRadius = radius * Mathf.Sqrt(tangentDistance / (distance + radius));
			occlusion.spotAngle = (occlusion.innerSpotAngle = FOVForHeightAndDistance(tangentRadius, tangentDistance));
			// Falloff and fade shrink only the inner cone, softening the edge while the outer cone
			// stays tangent.
			occlusion.innerSpotAngle *= (1f - falloff) * fade;
			occlusion.range = distance + radius + radius + range * fade;
			// Scaled by the squared distance to the sphere's far side so brightness there does not
			// change with distance.
			occlusion.intensity = intensity * Mathf.Pow(distance + radius + radius, 2f) * fade;
		}
	}

	private float FOVForHeightAndDistance(float height, float distance)
	{
		// Full cone angle in degrees from half-height and distance; 57.29578 converts radians to
		// degrees.
		return 2f * Mathf.Atan(height / distance) * 57.29578f;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(base.transform.position, radius);
	}
}
