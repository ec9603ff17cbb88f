/*
 * Plays a warp-fluid loop while an orb sits in the pedestal's orb container, and switches the
 * floor and trigger materials between active and inactive. Trigger callbacks track the player.
 * Update sends the charge fraction to the loop each frame. It calls OrbRemoved to play the stop
 * event when the orb is gone or the pedestal is disabled. After the player leaves, it waits for
 * the global fluid_motion parameter to fall to 0.05 before playing the stop event.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;

public class AudioWarpPedestal : MonoBehaviour
{
    [FormerlySerializedAs("warpFluidMotion")]
    public AudioSourceController warpFluidMotionAud;
    [FormerlySerializedAs("warpFluidMotionStop")]
    public AudioSourceController warpFluidMotionStopAud;
    bool warpFluidPlaying;
    bool ringingOut;

    AudioParameterGlobal motionParam;

    AudioParameter chargeFracParam;

    [Space]
    public AudioMaterial floorMaterial;
    public AudioMaterial triggerMaterial;

    [Space]
    public AudioMaterial.Material warpPointInactiveMaterial;
    public AudioMaterial.Material warpPointActiveMaterial;
    [Space]
    public WarpPedestal pedestal;
    
    bool playerIsInside = false;

    // so that it dont plays in the vortimizer and maintenance levels
    bool isAudioSceneDisabled = false;
    void Start()
    {
        if(AudioGlobals.instance != null)
        {
            motionParam = AudioGlobals.instance.system.GetGlobalParameter("fluid_motion");
        }
        else
        {
            // Without AudioGlobals, motionParam stays unset, and this flag makes Update return at
            // once so that parameter is never read.
            isAudioSceneDisabled = true;  
        }

        chargeFracParam = new AudioParameter(warpFluidMotionAud, "charge_frac", this);

    }

    void Update()
    {
        if (isAudioSceneDisabled)
            return;

        // Update returns early only when nothing needs tracking, so a pending ring-out keeps
        // Update running after the player has left.
        if (!playerIsInside && !warpFluidPlaying && !ringingOut)
            return;

        // If the disableUse, for example the warp is activated, then stop the warp sound
        if(pedestal.disableUse)
        {
            // Returning here skips the orb and ring-out checks, so while disableUse is set the
            // materials and ringingOut stay as they were.
            if (warpFluidPlaying)
                OrbRemoved();
            
            return;
        }


        if (pedestal.GetOrbContainer().GetOrb() != null)
        {
            if (!warpFluidPlaying)
            {
                floorMaterial.material = warpPointActiveMaterial;

                Audio.Play(warpFluidMotionAud, this);
                warpFluidPlaying = true;
            }

            chargeFracParam.Set(pedestal.GetChargeFrac());

            // Update this player state like when it enters again and restored the freeze time zone, it need to update to the active material
            UpdatePlayerInside();
        }
        else
        {
            OrbRemoved();

            UpdatePlayerOutside();
        }

        // ringingOut is set on every frame the player is outside and cleared on every frame
        // inside, so the ring-out only completes if the player stays out.
        if (!playerIsInside)
        {
            UpdatePlayerOutside();
            ringingOut = true;
        }
        else
        {
            ringingOut = false;
        }

        if (ringingOut)
        {
            // The ring-out ends once the global fluid_motion value is at or below 0.05. Clearing
            // both flags then lets the early return above stop further updates while the player is
            // out.
            if (motionParam.Get() <= 0.05f)
            {
                Audio.Play(warpFluidMotionStopAud, this);

                warpFluidPlaying = false;
                ringingOut = false;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            playerIsInside = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            playerIsInside = false;
        }
    }

    public void OrbRemoved()
    {
        if (warpFluidPlaying)
        {
            floorMaterial.material = warpPointInactiveMaterial;

            Audio.Play(warpFluidMotionStopAud, this);

            warpFluidPlaying = false;
        }
    }

    public void UpdatePlayerInside()
    {
        floorMaterial.material = warpPointActiveMaterial;
        triggerMaterial.material = warpPointActiveMaterial;
    }

    public void UpdatePlayerOutside()
    {
        floorMaterial.material = warpPointInactiveMaterial;
        triggerMaterial.material = warpPointInactiveMaterial;
    }
}
