using UnityEngine;


public class WarpPedestalVfx : MonoBehaviour
{
    public WarpPedestal warpPedestal;
    public OrbContainer orbContainer;

    public Orb orbOnPedestal; // Assigned at runtime. // The current orb on this pedestal.
    public float timeOrbOnPedestal; // Assigned at runtime. // How long the current orb has been on this pedestal.
    public float chargeFrac; // Assigned at runtime. // The amount of charge that the pedestal has.
    public bool isCharging; // Assigned at runtime.


    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {
        // While an orb is present but not fully in place, neither branch runs, so the tracked orb
        // and its timer hold their last values.
        if (orbContainer.GetOrb() != null && orbContainer.OrbFullyInPlace())
        {
            if (orbOnPedestal != orbContainer.GetOrb())
            {
                orbOnPedestal = orbContainer.GetOrb();
                timeOrbOnPedestal = 0.0f;
            }
            else
            {
                timeOrbOnPedestal += Time.deltaTime;
            }
        }
        else if (orbContainer.GetOrb() == null)
        {
            if(orbOnPedestal != null)
            {
                orbOnPedestal = null;
                timeOrbOnPedestal = 0.0f;
            }
            else
            {
                // With no orb and none tracked, the timer keeps falling below zero every frame.
                timeOrbOnPedestal -= Time.deltaTime;
            }
        }

        // Charge is mirrored only while an orb is tracked. Removal resets the timer to zero, which
        // fails the > 0 test, so after removal charge is mirrored only until charging stops.
        if (orbOnPedestal != null || timeOrbOnPedestal > 0 || isCharging)
        {
            if (warpPedestal.IsCharging())
            {
                chargeFrac = warpPedestal.GetChargeFrac();

                isCharging = true;
            }
            else
            {
                chargeFrac = warpPedestal.GetChargeFrac();

                isCharging = false;
            }
        }
    }
}
