/*
 * Drives the player's particle effects in LateUpdate by watching player and warp state. It
 * switches three groups of particle systems only when that state changes, not every frame. Boolean
 * flags record what is already playing, so Play and Stop run once per change. Wing glow follows
 * hover or charging, and charge particles follow charging but are cut when a warp-out passes 15
 * percent. Stomp dust fires at most once per stomp, after a quarter second of stomping. It reads
 * Globals.player and Globals.warpManager, so both must be set before the first LateUpdate.
 */
using UnityEngine;

public class PlayerFx : MonoBehaviour
{
    public ParticleSystem[] stompDust_systems;
    public ParticleSystem[] stompSpec_systems;
    public ParticleSystem[] wingGlow_systems;

    int defaultLayer;

    // stomping
    bool stompFxActive = false;

    // Charging
    bool chargeFxActive = false;

    /// <summary>
    /// Seconds the current stomp has lasted. It is reset to zero on any frame the player is not
    /// stomping, so the 0.25 s threshold below is measured per stomp.
    /// </summary>
    float stompTimer = 0.0f;

    bool warpParticlesActive = false;

    bool wingGlowActive = false;

	// Use this for initialization
	void Start ()
    {
        LayerMask.NameToLayer("Default");
    }
	
	// Update is called once per frame
	void LateUpdate ()
    {
        // Clearing the flag when the stomp ends re-arms the dust burst for the next stomp.
        if (stompFxActive)
        {
            if (!Globals.player.IsStomping())
            {
                stompFxActive = false;

            }
        }
        if (Globals.player.IsStomping())
        {
            stompTimer += Time.deltaTime;
        }
        else
        {
            stompTimer = 0.0f;
        }

        // Check for wing glow
        if (!wingGlowActive)
        {   
            if (Globals.player.playerAnimation.GetIsInHover() || Globals.player.playerAnimation.IsCharging())
            {
                wingGlowActive = true;
                for (int s = 0; s < wingGlow_systems.Length; ++s)
                {
                    wingGlow_systems[s].Play();
                }
            }
            
        }
        // Either hover or charging keeps the glow, so it stops only once both are off.
        if (wingGlowActive && (!Globals.player.playerAnimation.GetIsInHover() && !Globals.player.playerAnimation.IsCharging()))
        {
            wingGlowActive = false;
            for (int s = 0; s < wingGlow_systems.Length; ++s)
            {
                wingGlow_systems[s].Stop();
            }
        }

        // Check for stomp dust
        if (Globals.player.IsStomping() && !stompFxActive)
        {
            // Particle burst on ground smash
            if (Globals.player.GetStompableCount() == 0 && 
                stompTimer > 0.25f)
            {
                // Dust plays only when no stompables are counted and the stomp has run past 0.25
                // s.
                for (int s = 0; s < stompDust_systems.Length; ++s)
                {
                    stompDust_systems[s].Play();
                }
                stompFxActive = true;
            }
            else if (stompTimer > 0.25f)
            {
                // With stompables present the flag is still set once 0.25 s has passed, so no dust
                // fires later in that same stomp.
                stompFxActive = true;
            }
        }

        // Check for charge dust
        if (!chargeFxActive && Globals.player.playerAnimation.IsCharging())
        {
            chargeFxActive = true;
            for (int s = 0; s < stompSpec_systems.Length; ++s)
            {
                stompSpec_systems[s].Play();
            }
        }
        else if (chargeFxActive && !Globals.player.playerAnimation.IsCharging())
        {
            chargeFxActive = false;
            for (int s = 0; s < stompSpec_systems.Length; ++s)
            {
                stompSpec_systems[s].Stop();
            }
        }

        if (Globals.warpManager.IsWarpOUTActive() && Globals.warpManager.GetWarpFrac() > 0.15f && !warpParticlesActive)
        {
            warpParticlesActive = true;

            // A warp-out past 15 percent of its progress stops the charge particles and clears
            // chargeFxActive. If the player is still charging, the charge block above restarts
            // them on a later frame.
            chargeFxActive = false;
            for (int s = 0; s < stompSpec_systems.Length; ++s)
            {
                stompSpec_systems[s].Stop();
            }
        }
        if (warpParticlesActive && !Globals.warpManager.IsWarpOUTActive())
        {
            // warpParticlesActive re-arms when the warp-out ends, so the cut above happens once
            // per warp-out.
            warpParticlesActive = false;
        }

        if (Globals.warpManager.IsWarpActive())
        {
            for (int s = 0; s < stompSpec_systems.Length; ++s)
            {
                stompSpec_systems[s].gameObject.layer = defaultLayer;
            }
        }
    }

}
