/*
 * Pulses the base and emission colours of a group of light bulbs once a universe bridge gate is
 * open, and stops for good when the player enters a stop trigger. Start clones the first bulb's
 * material and gives the clone to every bulb, so one SetColor per frame drives them all without
 * changing the shared asset.
 */
using UnityEngine;

public class Sun_LiftHintLightBulbs : MonoBehaviour
{
    public GuidReference    universeBridge_ref;
    public CollisionEvents  stopPulsingTrigger;
    public float            baseColorScaleAmount = 0.25f;
    public float            emissionColorScaleAmount = 0.4f;
    public float            pulseFreq = 6.0f;
    public Renderer[]       lightbulbs;

    Material                matInstance;
    Color                   startEmissionColor;
    UniverseBridgeGate      universeBridgeGate;
    bool                    pulsingActive = false;
    float                   timer = 0f;
    bool                    terminated = false;


    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        matInstance = new Material(lightbulbs[0].sharedMaterial);
        foreach (var lightbulb in lightbulbs)
            lightbulb.sharedMaterial = matInstance;

        // Captured before any pulsing, this is the full emission that each frame scales down from.
        startEmissionColor = matInstance.GetColor("_EmissionColor");

        // The gate may be unresolved; Update tests the reference before calling IsOpen.
        if (universeBridge_ref.gameObject)
        {
            universeBridgeGate = universeBridge_ref.gameObject.GetComponentNoAlloc<UniverseBridgeGate>();
        }

        stopPulsingTrigger.OnTriggerEnterEvent += StopPulsingTrigger_OnTriggerEnterEvent;
    }

    void StopPulsingTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            pulsingActive = false;
            // Setting terminated makes Update return early even though the gate stays open, so
            // pulsing cannot restart; the bulbs keep the colours of the last frame.
            terminated = true;
        }
    }

    void ActivatePulsing()
    {
        pulsingActive = true;
    }

    void Update()
    {
        if (terminated)
            return;

        if (universeBridgeGate && universeBridgeGate.IsOpen() && !pulsingActive)
            ActivatePulsing();

        if (pulsingActive)
        {
            timer += Time.deltaTime;
            // The sine is mapped to 0..1. For example, a sine of 0 gives weight 0.5, so the base
            // colour becomes white times 1 − 0.25 × 0.5 = 0.875 and emission is scaled by 1 − 0.4
            // × 0.5 = 0.8. With pulseFreq 6 one cycle lasts about 1.05 s.
            float weight = Mathf.InverseLerp(-1f, 1f, Mathf.Sin(timer * pulseFreq));
            matInstance.SetColor("_BaseColor", Color.white * (1 - baseColorScaleAmount * weight));
            matInstance.SetColor("_EmissionColor", startEmissionColor    * (1 - emissionColorScaleAmount * weight));
        }
    }
}
