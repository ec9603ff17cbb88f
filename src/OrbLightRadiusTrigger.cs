/*
 * Lights an orb while it is inside this trigger volume. Enter and exit events matched against the
 * referenced orb set orbInside. LateUpdate fades the light from targetIntensity at
 * innerTriggerRadius down to zero at half the object's x scale, and keeps the light hovering above
 * the orb.
 */
using UnityEngine;

public class OrbLightRadiusTrigger : MonoBehaviour
{
	public Light light;

	public float targetLightRadius = 20f;

	public float innerTriggerRadius = 20f;

	public float targetIntensity = 250f;

	public float followOffsetY = 3f;

	public GuidReference orbReference;

	private Orb orb;

	private float triggerRadius;

	private bool orbInside;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		orb = orbReference.gameObject.GetComponentNoAlloc<Orb>();
		triggerRadius = base.transform.localScale.x * 0.5f;
	}

	private void _LateUpdate()
	{
		if (orbInside)
		{
			Vector3 vector = orb.transform.position - base.transform.position;
			// Example: an inner radius of 20, a trigger radius of 30 and an orb 25 units away give
			// t 0.5 and an intensity of 125; anything nearer than 20 clamps to full intensity.
			float t = Mathf.InverseLerp(innerTriggerRadius, triggerRadius, vector.magnitude);
			light.intensity = Mathf.Lerp(targetIntensity, 0f, t);
		}
		else if (light.intensity > 0f)
		{
			light.intensity = 0f;
		}
	}

	private void LateUpdate()
	{
		_LateUpdate();
		// The light follows the orb only while it is within 100 units.
		if (orbInside && (base.transform.position - orb.transform.position).sqrMagnitude < 10000f)
		{
			light.transform.position = orb.transform.position + Vector3.up * followOffsetY;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (orb == null && (bool)orbReference.gameObject)
		{
			orb = orbReference.gameObject.GetComponentNoAlloc<Orb>();
		}
		if ((bool)orb && other.gameObject == orb.gameObject)
		{
			orbInside = true;
			light.enabled = true;
			light.intensity = 0f;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (orb == null && (bool)orbReference.gameObject)
		{
			orb = orbReference.gameObject.GetComponentNoAlloc<Orb>();
		}
		if ((bool)orb && other.gameObject == orb.gameObject)
		{
			orbInside = false;
		}
	}
}
