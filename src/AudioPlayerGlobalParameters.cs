/*
 * Feeds player state into global audio parameters: the current world and carried-orb type as
 * labels, the normalized speed, and whether an orb is fully carried. Awake holds the component
 * until the scenes have loaded, and Start resolves every parameter handle. Update writes the
 * labels only when the universe controller or carried orb changes, but writes speed and carry
 * state every frame. UpdateDeltaSpeed is public and measures the change since its own previous
 * call, using the speed Update last stored.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class AudioPlayerGlobalParameters : MonoBehaviour
{    
    [Header("Player Speed")]
    [FMODUnity.ParamRef] // global parameter must be in memory banks
    public string playerSpeedParameter;
    AudioParameterGlobal playerSpeedParam;

    [Header("Delta Speed")]
    [FMODUnity.ParamRef]
    public string playerDeltaSpeedParameter;
    AudioParameterGlobal deltaSpeedParam;

    [Header("Carrying Orb")]
    [FMODUnity.ParamRef]
    public string playerCarryingOrbParameter;
    AudioParameterGlobal carryingOrbParam;

    [FMODUnity.ParamRef]
    public string paramPathCurrentWorld;
    AudioParameterGlobal paramCurrentWorld;
    [FMODUnity.ParamRef]
    public string paramPathCarryingOrb;
    AudioParameterGlobal paramCarryingOrb;

    /// <summary>
    /// Written by Update and read by UpdateDeltaSpeed; previousPlayerSpeed moves only when
    /// UpdateDeltaSpeed runs.
    /// </summary>
    float currentPlayerSpeed;
    float previousPlayerSpeed;

    [Header("Stats")]
    [ReadOnly] public float currentSpeed;
    [ReadOnly] public float currentDeltaSpeed;
    [ReadOnly] public float carryingOrb;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start()
    {
        var audioSystem = AudioGlobals.instance.system;
        deltaSpeedParam =   audioSystem.GetGlobalParameter(playerDeltaSpeedParameter);
        playerSpeedParam =  audioSystem.GetGlobalParameter(playerSpeedParameter);
        carryingOrbParam =  audioSystem.GetGlobalParameter(playerCarryingOrbParameter);

        paramCurrentWorld = audioSystem.GetGlobalParameter(paramPathCurrentWorld);
        paramCarryingOrb =  audioSystem.GetGlobalParameter(paramPathCarryingOrb);
    }

    /// <summary>
    /// Last values sent. Because they start at null, a label is written the first time a result
    /// differs from null and after each later change.
    /// </summary>
    AudioUniverseController lastUniverseController;
    Orb lastCarriedOrb;
    void Update()
    {
        AudioUniverseController currentController = AudioGlobals.instance.GetCurrentAudioUniverseController();
        if(currentController != lastUniverseController)
        {
            paramCurrentWorld.SetLabeled(currentController.paramLabelCurrentWorld);
            lastUniverseController = currentController;
        }

        Orb carriedOrb = Globals.player.GetCarriedOrb();
        if(carriedOrb != lastCarriedOrb)
        {
            string label = GetCarriedOrbLabel(carriedOrb);
            paramCarryingOrb.SetLabeled(label);
            lastCarriedOrb = carriedOrb;
        }



        currentPlayerSpeed = Globals.player.GetVelocity().magnitude;

        // 7.95 is the same full-scale speed used in UpdateDeltaSpeed. A speed of 3.975 gives 0.5,
        // and anything under 0.01 after scaling (speed below about 0.08) is sent as 0.
        float playerSpeedNormalized = currentPlayerSpeed / 7.95f;
        if(playerSpeedNormalized < 0.01f)
        {
            playerSpeedNormalized = 0;
        }

        // NOTE: this is for debug!
        currentSpeed = playerSpeedNormalized;
        
        playerSpeedParam.Set(playerSpeedNormalized);

        // set carrying param as late getting to it as possible for carryStartInstLoadProcessing instances
        carryingOrb = 0;
        if(Globals.player.IsOrbFullyCarried())
        {
            carryingOrb = 1;
        }
        carryingOrbParam.Set(carryingOrb);
    }

    public void UpdateDeltaSpeed()
    {
        // Absolute change in speed, zeroed below 0.01 and scaled against 7.95. Going from 2 to 5
        // gives 3/7.95 ≈ 0.377.
        float currentDeltaSpeed = currentPlayerSpeed - previousPlayerSpeed;
        if(currentDeltaSpeed < 0) currentDeltaSpeed *= -1f; // absolute val
        if(currentDeltaSpeed < 0.01f) currentDeltaSpeed = 0;

        float deltaSpeedNormalized = Mathf.Clamp(currentDeltaSpeed, 0, 7.95f) / 7.95f;
        deltaSpeedParam.Set(deltaSpeedNormalized);

        // NOTE: this is for debug!
        this.currentDeltaSpeed = deltaSpeedNormalized;

        previousPlayerSpeed = currentPlayerSpeed;
    }

    /// <summary>
    /// Returns "none" when nothing is carried and a short code for each listed ability. An
    /// ability-less orb with the Pull style gives "pull", and any other case gives "unknown".
    /// </summary>
    static string GetCarriedOrbLabel(Orb orb)
    {
        string label = "unknown";
        if(orb == null)
        {
            label = "none";
        }
        else 
        {
            switch (orb.orbAbility)
            {
                case OrbAbility.OrbAbilityTypes.None:
                    if (orb.gfxStyle == Orb.GfxStyles.Pull)
                        label = "pull";
                    break;
                case OrbAbility.OrbAbilityTypes.Bullet:         label = "bul"; break;
                case OrbAbility.OrbAbilityTypes.Cloak:          label = "clk"; break;
                case OrbAbility.OrbAbilityTypes.Transversium:   label = "tra"; break;
                case OrbAbility.OrbAbilityTypes.Hologram:       label = "tel"; break;
                case OrbAbility.OrbAbilityTypes.Sun:            label= "sun"; break;
            }
        }
        return label;
    }
}
