/*
 * Runs the rain for one universe as a state machine whose state can only move forward. It eases a
 * rain amount toward each state's target and publishes it to the _RainAmount shader global, the
 * audio rain parameter and the particle emission rate. In heavy rain it first darkens post
 * exposure to -0.5, then plays lightning bursts. StartLightning shuffles the flash curves and
 * picks how many to play, and Update steps through them by writing curve values to an
 * ExternalCameraBlendBoxModifier. That modifier is created in Awake and handed out through
 * GetExternalCameraBlendBoxModifier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RainController : MonoBehaviour
{
	public enum RainState
	{
		idle,
		softRain,
		heavyRain,
		postBossSoftRain,
		stopped,
	}

	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened controller.
	/// </summary>
	public static RainController instance;
	
	//Lightning
    public List<AnimationCurve> lightningCurves;

    public bool trailerMode;
    public bool dayOfTheDevsMode;

    Universe parentUniverse;

    float rainAmount;
    float lightningTimer;
    /// <summary>
    /// Order in which lightning curves are played, reshuffled by each StartLightning.
    /// </summary>
    List<int> shuffledIndices;
    /// <summary>
    /// Playback length for each curve index, refilled by each StartLightning.
    /// </summary>
    List<float> lightningDurations;
    int lightningCount;
    int currentLightningIndex;
    float timeUntilLightning;
    bool lightningActive = false;
    bool hasLightningStormBegun = false;

    /// <summary>
    /// Starts at -1, outside the rain range, so the first Update always pushes the audio parameter.
    /// </summary>
    float previousRainAmount = -1.0f;

    ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    [Header("Audio Parameter")]
	public string rainGlobalParamPath;
	AudioParameterGlobal rainParameter;
	public AnimationCurve rainParameterCurve;
	
	[Header("Audio Thunder")] 
	public AudioSourceController thunderAudio;

    RainState myState = RainState.idle;
	
	void Awake()
    {
		instance = this;
        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
    }

    void Start()
    {
        parentUniverse = Universe.GetUniverseInParent(this);

        shuffledIndices = new List<int>();
        lightningDurations = new List<float>();
        
        if (AudioGlobals.instance)
		{
			rainParameter = AudioGlobals.instance.system.GetGlobalParameter(rainGlobalParamPath);
		}
        for (int i = 0; i < lightningCurves.Count; ++i)
        {
            shuffledIndices.Add(i);
            lightningDurations.Add(1);
        }
	}

    public ExternalCameraBlendBoxModifier GetExternalCameraBlendBoxModifier()
    {
        return externalCameraBlendBoxModifier;
    }
    
    public void SetRainState(RainState s)
    {
        // States advance only forward in declaration order: idle, softRain, heavyRain,
        // postBossSoftRain, stopped. A request equal to or earlier than the current state is
        // ignored.
        if(s <= myState)
        {
            return;
        }

        switch(s)
        {
            case RainState.idle:
                break;
            case RainState.softRain:
                break;
            case RainState.heavyRain:
                break;
            case RainState.postBossSoftRain:
                break;
            case RainState.stopped:
                break;
        }
        myState = s;
    }

    public void StartLightning()
    {
        if (myState != RainState.heavyRain)
        {
            return;
        }
        lightningActive = true;
        Audio.Play(thunderAudio, this);
        // Integer Random.Range excludes its upper bound. With four curves, lightningCount is 1 to
        // 3, and that many plus one flashes play.
        lightningCount = Mathf.Min(UnityEngine.Random.Range(1, shuffledIndices.Count), shuffledIndices.Count - 1);
        for (int i = 0; i < shuffledIndices.Count; ++i)
        {
            // An in-place Fisher-Yates shuffle, where each position also receives the duration for
            // the curve that lands there.
            int temp = shuffledIndices[i];
            int j = UnityEngine.Random.Range(i, shuffledIndices.Count);
            shuffledIndices[i] = shuffledIndices[j];
            shuffledIndices[j] = temp;
            int index = shuffledIndices[i];
            AnimationCurve curve = lightningCurves[index];
            if (i == lightningCount)
            {
                // The flash at position lightningCount, the last one played, runs its curve to the
                // final key. Earlier flashes are cut at a random point.
                lightningDurations[index] = curve.keys[curve.keys.Length - 1].time;
            }
            else
            {
                lightningDurations[index] = UnityEngine.Random.Range(0.0f, curve.keys[curve.keys.Length - 1].time);
            }
        }
        currentLightningIndex = 0;
        lightningTimer = 0;
    }

    public void SetLoad_RainState(RainState s)
    {
        // Unlike SetRainState, this accepts any state, including an earlier one, and snaps the
        // rain amount instead of easing it.
        myState = s;
        rainAmount = GetTargetRainAmount(s);
        if(myState == RainState.heavyRain)
        {
            parentUniverse.lightVolume.postExposure = -0.5f;
        }
    }

    float GetTargetRainAmount(RainState s)
    {
        switch (s)
        {
            case RainState.idle:
                return 0.0f;
            case RainState.softRain:
                return 0.15f;
            case RainState.heavyRain:
                return 1.0f;
            case RainState.postBossSoftRain:
                return 0.1f;
            case RainState.stopped:
                return 0.0f;
        }
        return 0.0f;
    }

    void Update()
    {
        // Forces soft rain and skips the rest of Update, but only on the frame it switches. After
        // that the state is softRain and normal easing continues.
        if(myState != RainState.softRain && dayOfTheDevsMode)
        {
            myState = RainState.softRain;
            rainAmount = GetTargetRainAmount(RainState.softRain);
            return;
        }

        switch (myState)
        {
            case RainState.idle:
                rainAmount = Mathf.MoveTowards(rainAmount, GetTargetRainAmount(myState), Time.deltaTime * 0.1f);
                break;
            case RainState.softRain:
                // Example: easing from 0 to 0.15 at 0.0015 per second takes 100 seconds, while
                // heavy rain at 0.025 per second takes 40 seconds to go from 0 to 1.
                rainAmount = Mathf.MoveTowards(rainAmount, GetTargetRainAmount(myState), Time.deltaTime * 0.0015f);
                break;
            case RainState.heavyRain:
                rainAmount = Mathf.MoveTowards(rainAmount, GetTargetRainAmount(myState), Time.deltaTime * 0.025f);

                if (!lightningActive)
                {
                    if (!hasLightningStormBegun)
                    { 
                        // Each step starts from the light volume's current postExposure and writes
                        // to the modifier. The storm begins once the volume itself reads -0.5 or
                        // lower.
                        externalCameraBlendBoxModifier.postExposure = Mathf.MoveTowards(parentUniverse.lightVolume.postExposure, -0.5f, Time.deltaTime * 0.075f);
                        if (parentUniverse.lightVolume.postExposure <= -0.5f)
                        {
                            hasLightningStormBegun = true;
                            timeUntilLightning = 0.0f;
                        }
                    }
                    else
                    {
                        if (!lightningActive && timeUntilLightning <= 0.0f)
                        {
                            StartLightning();

                        }

                        timeUntilLightning -= Time.deltaTime;
                    }
                }
                else
                {
                    int index = shuffledIndices[currentLightningIndex];
                    AnimationCurve curve = lightningCurves[index];

                    externalCameraBlendBoxModifier.postExposure = curve.Evaluate(lightningTimer);

                    lightningTimer += Time.deltaTime;
                    if (lightningTimer >= lightningDurations[index])
                    {
                        
                        lightningTimer = 0;
                        
                        ++currentLightningIndex;
                        if (currentLightningIndex == lightningCount + 1)
                        {
                            lightningActive = false;
                            // When the burst's last flash ends, the light volume is reset directly
                            // to -0.5.
                            parentUniverse.lightVolume.postExposure = -0.5f;
                            if (!trailerMode)
                            {
                                // Gaps between bursts are 2 to 24 seconds normally and 2.75
                                // seconds in trailer mode.
                                timeUntilLightning = UnityEngine.Random.Range(1.0f, 12.0f) * 2.0f;
                            }
                            else
                            {
                                timeUntilLightning = 2.75f;
                            }
                        }
                    }
                }
                break;
            case RainState.postBossSoftRain:
                rainAmount = Mathf.MoveTowards(rainAmount, GetTargetRainAmount(myState), Time.deltaTime * 0.003f);
                externalCameraBlendBoxModifier.postExposure = Mathf.MoveTowards(parentUniverse.lightVolume.postExposure, 0.0f, Time.deltaTime * 0.025f);
                break;
            case RainState.stopped:
                rainAmount = Mathf.MoveTowards(rainAmount, GetTargetRainAmount(myState), Time.deltaTime * 0.0025f);
                break;
        }

        Shader.SetGlobalFloat("_RainAmount", rainAmount);

        // The audio parameter is updated only on frames where the rain amount changed.
        if (Mathf.Abs(rainAmount - previousRainAmount) > Mathf.Epsilon)
        {
            float rainValue = rainParameterCurve.Evaluate(rainAmount);
            if (AudioGlobals.instance)
            {
                AudioGlobals.instance.system.SetGlobalParameter(rainParameter, rainValue);
            }
        }

        var emission = GetComponent<ParticleSystem>().emission;
        // The clamp saturates at rainAmount 0.5. Soft rain at 0.15 emits about 1229 particles per
        // second.
        emission.rateOverTime = Mathf.Clamp(rainAmount * 8192.0f, 0, 4096);

        if (Globals.warpManager != null)
        {
            if (Globals.warpManager.GetCurrentUniverse() == parentUniverse)
            {
                if (!Globals.warpManager.IsWarpActive())
                {
                    // The rain follows the camera only while its universe is current and no warp
                    // is running.
                    transform.position = Globals.cameraScript.transform.position;
                }
            }
        }


        previousRainAmount = rainAmount;
    }
}
