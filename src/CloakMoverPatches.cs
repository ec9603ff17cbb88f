/*
 * Makes a set of renderers glow while an orb sits fully in an OrbContainer. Start gives every
 * renderer one shared copy of the first renderer's material. Update polls OrbFullyInPlace, eases
 * onFrac toward 1 or 0 after each change, and writes specular and pulsing emission into that copy.
 */
using UnityEngine;

public class CloakMoverPatches : MonoBehaviour
{
    public OrbContainer orbSwitch;
    public Renderer[] myRenderers;
    public Color emissionColor;

    float onFrac = 0;
    bool orbIsOnSwitch = false;
    float timeSinceChange = 100;
    Material matInstance;

    void Start()
    {
        // myRenderers[0] must exist. One copy shared by all renderers makes them change together
        // and leaves the source material untouched.
        matInstance = new Material(myRenderers[0].sharedMaterial);

        for (int i = 0; i < myRenderers.Length; i++)
        {
            myRenderers[i].sharedMaterial = matInstance;
        }
        matInstance.SetFloat("_Specular", 0.9f);
        matInstance.SetColor("_EmissiveColor", emissionColor);
        matInstance.SetFloat("_Emission", onFrac * 0);
    }

    private void OrbSwitch_orbDetached()
    {
        orbIsOnSwitch = false;
        timeSinceChange = 0;
    }

    private void OrbSwitch_orbAttached()
    {
        orbIsOnSwitch = true;
        timeSinceChange = 0;
    }

    private void Update()
    {
        if(!orbIsOnSwitch && orbSwitch.OrbFullyInPlace())
        {
            OrbSwitch_orbAttached();
        }
        else if(orbIsOnSwitch && !orbSwitch.OrbFullyInPlace())
        {
            OrbSwitch_orbDetached();
        }

        if (orbIsOnSwitch)
            timeSinceChange = 0;
        else
            timeSinceChange += Time.deltaTime;

        // While the orb stays in, timeSinceChange is held at 0, so the material keeps updating and
        // pulsing; once it leaves, updates stop after under two seconds.
        if (timeSinceChange < 2)
        {
            timeSinceChange += Time.deltaTime;
            if(orbIsOnSwitch)
                onFrac = Mathf.MoveTowards(onFrac, 1, Time.deltaTime * 2);
            else
                onFrac = Mathf.MoveTowards(onFrac, 0, Time.deltaTime * 3);
            matInstance.SetFloat("_Specular", (1 - onFrac) * 0.9f);
            // Emission pulses between 0.3 and 0.6 times onFrac; the negative half of the sine is
            // clamped to 0.
            matInstance.SetFloat("_Emission", onFrac * (0.3f + 0.3f * Mathf.Max(0, Mathf.Sin(Time.time * 3))));
        }


    }
}
