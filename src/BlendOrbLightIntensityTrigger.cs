/*
 * Sets a referenced orb's point light intensity from where the orb sits across this trigger along
 * local x, from fromValue to toValue, while the orb is inside. Either end can instead use the
 * light's intensity as read in Start.
 */
using UnityEngine;

public class BlendOrbLightIntensityTrigger : MonoBehaviour
{
    public GuidReference orb_ref;
    public float fromValue;
    public float toValue;
    public bool fromValueIsStartIntensity;
    public bool toValueIsStartIntensity;

    private Orb orb;
    private bool orbInside;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start()
    {
        orb = orb_ref.gameObject.GetComponentNoAlloc<Orb>();
        if (fromValueIsStartIntensity)
        {
            fromValue = orb.pointLight.intensity;
        }
        if (toValueIsStartIntensity)
        {
            toValue = orb.pointLight.intensity;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (orb == null)
        {
            return;
        }
        if (orb.gameObject == other.gameObject)
        {
            orbInside = true;
            UpdateLightIntensity();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (orb == null)
        {
            return;
        }
        if (orb.gameObject == other.gameObject)
        {
            // One last update at the exit point leaves the intensity near the value of whichever
            // side the orb left by.
            orbInside = false;
            UpdateLightIntensity();
        }
    }

    void UpdateLightIntensity()
    {
        Vector3 localOrbPos = transform.worldToLocalMatrix.MultiplyPoint(orb.transform.position);
        // Local x from -0.5 to 0.5 maps to 0 to 1 and is clamped. For example, x 0.25 gives 0.75,
        // so the intensity is fromValue plus three quarters of the difference to toValue.
        float relativePos = Mathf.InverseLerp(-0.5f, 0.5f, localOrbPos.x);
        orb.pointLight.intensity = Mathf.Lerp(fromValue, toValue, relativePos);
    }

    void Update()
    {
        if (orbInside)
            UpdateLightIntensity();
    }
}
