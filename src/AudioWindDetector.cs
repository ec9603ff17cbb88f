/*
 * Turns the shared gust simulation of one AudioWindSystem into audio for a single point. Start
 * picks the Transversium or Teleport system from AudioGlobals, chooses a curve, and converts the
 * detector's x position, plus and minus windDetectionSize, into fractions of the system's width.
 * Each Update asks the system for the wind fraction and speed inside that window. It plays the
 * start and stop one-shots as the fraction crosses their thresholds and writes position, speed and
 * their product to the configured parameters. Positions are recomputed every frame only when
 * isStatic is false.
 */
using UnityEngine;

public class AudioWindDetector : MonoBehaviour
{
    public enum Worlds
    {
        Transversium,
        Teleport
    }

    [Header("Detection")]
    public Worlds worldDetection;
    public float windDetectionSize = 25f;
    public bool isStatic = true;

    [Header("Overrides")]
    public bool useCustomCurve;
    public AnimationCurve customCurve;
    /// <summary>
    /// This curve weights a gust by where it sits inside the detection window. Start takes it from
    /// customCurve or from the system's defaultCurve.
    /// </summary>
    private AnimationCurve _animCurve;

    // animation curve intersection as a fraction
    [Range(0f, 1f)]
    public float startThreshold = .1f;
    [Header("Start Audio")]
    public AudioSourceController startAud;
    bool startAudPlayed = false;
    bool hasAudioStarted;
    [Header("Stop Audio")]
    [Range(0f, 1f)]
    public float stopThreshold = .1f;
    public AudioSourceController stopAud;

    [Header("Set Position Parameter")]
    public string positionParameterName = "wind_frac";
    public AudioSourceController setPositionParamAud;
    AudioParameter positionAudParam;
    bool hasReturnedToZero;

    [Header("Set Speed Parameter")]
    public string speedParameterName = "wind_speed";
    public AudioSourceController setSpeedParamAud;
    AudioParameter speedAudParam;

    [Header("Set Combined Parameter (Intensity)")]
    public string intensityParameterName = "wind_intensity";
    public AudioSourceController setIntensityParamAud;
    AudioParameter intensityAudParam;

    [Header("Debug")]
    [SerializeField]
    bool showValueIn3DSpace;
    [ReadOnly, SerializeField]
    float currentFrac;
    [ReadOnly, SerializeField]
    float currentWindSpeed;
    [ReadOnly, SerializeField]
    AudioWindSystem windSystem;
    public bool showPositionDebug;

    [HideInInspector]
    public float _startWindDetectionFrac;
    [HideInInspector]
    public float _endWindDetectionPosFrac;
    [HideInInspector]
    public float systemFracPositionCenter;

    AudioWindSystem.WindParam _windParams;

    private void Start()
    {
        // Without AudioGlobals, windSystem stays null and Update returns on that check, so the
        // detector stays silent.
        if (AudioGlobals.instance == null)
            return;

        switch (worldDetection)
        {
            case Worlds.Transversium:
                windSystem = AudioGlobals.instance.GetTransversiumWindSystem();
                break;
            case Worlds.Teleport:
                windSystem = AudioGlobals.instance.GetTeleportWindSystem();
                break;
        }

        _windParams = new AudioWindSystem.WindParam();

        if (useCustomCurve)
            _animCurve = customCurve;
        else
            _animCurve = windSystem.defaultCurve;

        // Cache the position to avoid the computation every update
        systemFracPositionCenter = GetFracPosition();
        // Example: with the system's worldWidth 100 centered at x 0, a detector at x 20 with
        // windDetectionSize 25 covers fractions 0.475 to 0.725 around a center of 0.6.
        _startWindDetectionFrac = GetFracPosition(-windDetectionSize);
        _endWindDetectionPosFrac = GetFracPosition(windDetectionSize);

        if (setPositionParamAud)
        {
            positionAudParam = new AudioParameter(setPositionParamAud, positionParameterName, this);
        }

        if (setSpeedParamAud)
        {
            speedAudParam = new AudioParameter(setSpeedParamAud, speedParameterName, this);
        }

        if (setIntensityParamAud)
        {
            intensityAudParam = new AudioParameter(setIntensityParamAud, intensityParameterName, this);
        }
    }

    private void Update()
    {
        if (windSystem == null)
            return;

        // optimization in settings this to only update in non static mode
        if (!isStatic)
        {
            // Cache the position to avoid the computation every update
            systemFracPositionCenter = GetFracPosition();
            _startWindDetectionFrac = GetFracPosition(-windDetectionSize);
            _endWindDetectionPosFrac = GetFracPosition(windDetectionSize);
        }

        // Wind System is static currently
        windSystem.DetectWindParams(_animCurve, _startWindDetectionFrac, _endWindDetectionPosFrac, _windParams);

        currentFrac = _windParams.windFrac;
        currentWindSpeed = _windParams.windSpeed;

        // play audio section
        if(startAud)
        {
            // startAudPlayed rearms once the fraction drops below startThreshold, so the start
            // one-shot plays once per rise. With a threshold of 0.1, going from 0.05 to 0.12 plays
            // it, a further rise to 0.15 does not, and a later fall to 0.08 rearms it.
            if (currentFrac >= startThreshold)
            {
                // threshold has been reached and audio has not been played
                if (!startAudPlayed)
                {
                    Audio.Play(startAud, this);
                    hasAudioStarted = true;
                    startAudPlayed = true;
                }
            }
            else
            {
                // current frac is below audio threshold and hasnt play audio
                if (startAudPlayed)
                {
                    startAudPlayed = false;
                }
            }
        }

        if(stopAud)
        {
            // hasAudioStarted is set only when the start one-shot plays, so the stop one-shot
            // plays once after each start and not repeatedly while the wind stays calm.
            if(currentFrac <= stopThreshold)
            {
                if(hasAudioStarted)
                {
                    Audio.Play(stopAud, this);
                    hasAudioStarted = false;
                }
            }
        }


        if (currentFrac > 0f)
        {
            if(setPositionParamAud)
            {
                positionAudParam.Set(currentFrac);
            }

            if(setSpeedParamAud)
            {
                speedAudParam.Set(currentWindSpeed);
            }

            if(setIntensityParamAud)
            {
                // Intensity is the product of the two values; for example, a fraction of 0.5 with
                // a normalized speed of 0.8 gives 0.4.
                intensityAudParam.Set(currentFrac * currentWindSpeed);
            }

            hasReturnedToZero = false;
        }
        else
        {
            // With no wind, the parameters are written while hasReturnedToZero is false. It is
            // cleared on every frame with wind, so zero values reach the audio after a gust
            // passes.
            if(!hasReturnedToZero)
            {
                if (setPositionParamAud)
                {
                    positionAudParam.Set(currentFrac);
                }

                if (setSpeedParamAud)
                {
                    speedAudParam.Set(currentWindSpeed);
                }

                if (setIntensityParamAud)
                {
                    intensityAudParam.Set(currentFrac * currentWindSpeed);
                }
            }
        }
    }

    private float GetFracPosition(float offset = 0)
    {
        Vector3 pos = new Vector3(transform.position.x + offset, transform.position.y, transform.position.z);
        // windSystem.GetFracPosition reads only pos.x, so the offset shifts the window along x,
        // and y and z play no part.
        return windSystem.GetFracPosition(pos, this);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;

        Vector3 startPos = new Vector3(transform.position.x - windDetectionSize, transform.position.y, transform.position.z);
        Vector3 endPos = new Vector3(transform.position.x + windDetectionSize, transform.position.y, transform.position.z);

        Gizmos.DrawLine(startPos, endPos);
    }
}
