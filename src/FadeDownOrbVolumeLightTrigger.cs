/*
 * Dims the referenced orb's lights while the orb is inside this trigger. Entering ramps a fraction
 * toward 1 at 6 per second. Leaving ramps it back toward 0 at 4 per second, and updates stop once
 * it reaches 0.
 */
using UnityEngine;

public class FadeDownOrbVolumeLightTrigger : MonoBehaviour {
	public GuidReference orb_ref;

	public bool          setCustomStartIntensity;
	public float         customStartIntensity;


	private Orb          orb;
	private float        orbStartLightIntensity;
	private bool         orbIsWithin;
	private bool         isActive;

	private float        scaleLightDownFrac;

	private void Awake ()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}
	
	private void Start () {
		orb = orb_ref.gameObject.GetComponentNoAlloc<Orb>();
		// The base intensity is read once here unless the custom value replaces it.
		orbStartLightIntensity = orb.pointLight.intensity;
		if (setCustomStartIntensity) {
			orbStartLightIntensity = customStartIntensity;
		}
	}

	private void OnTriggerEnter (Collider other) {
		if (other.gameObject == orb.gameObject) {
			orbIsWithin = true;
			isActive    = true;
		}
	}

	private void OnTriggerExit (Collider other) {
		if (other.gameObject == orb.gameObject) {
			orbIsWithin = false;
			isActive    = true;
		}
	}

	private void Update () {
		if (isActive) {
			if (orbIsWithin) {
				scaleLightDownFrac = Mathf.MoveTowards(scaleLightDownFrac, 1, Time.deltaTime * 6);
			} else {
				scaleLightDownFrac = Mathf.MoveTowards(scaleLightDownFrac, 0, Time.deltaTime * 4);
				if (scaleLightDownFrac <= 0) {
					isActive = false;
				}
			}

			orb.GetOrbVisuals().SetVolumeLightFadeOutScale(scaleLightDownFrac);
			// At fraction 1 the point light runs at 60% of the base; with base 10 and fraction 0.5
			// it is 8.
			orb.pointLight.intensity = Mathf.Lerp(orbStartLightIntensity, orbStartLightIntensity * 0.6f, scaleLightDownFrac);
		}
	}
}
