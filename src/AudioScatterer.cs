/*
 * Plays a sound repeatedly at random gaps, either at its own source or at a play point moved to a
 * random spot in a box around this object or to a random listed transform. Awake picks the first
 * gap and starts the timer at a random offset inside it. Update adds time and, once the gap has
 * passed, moves the play point, plays, and picks a new gap. SetIntervalMinMax lets another
 * component change the range while it runs, and the remaining public methods add a source, rename
 * the object or resend the parameter.
 */
using UnityEngine;

public class AudioScatterer : MonoBehaviour
{
    [Header("Audio")]
    public AudioSourceController audioSource;
    public bool allowStealing;

    [Header("Interval")]
    public float minTimeInterval;
    public float maxTimeInterval;
    [ReadOnly]
    public bool isBeingControlled;
    public bool useUnscaledTime;

    public AnimationCurve intervalCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    float currentMinInterval;
    float currentMaxInterval;

    [Header("Follow Transforms")]
    public bool followTransforms;
    public Transform[] transforms;

    [Header("Randomize Position")]
    public bool randomizePosition;
    [HideInInspector]
    public float xSize;
    [HideInInspector]
    public float zSize;
    [HideInInspector]
    public bool visualizeBounds;

    //GENERAL
    private float _currentTimeInterval;
    private float _timer;
    /// <summary>
    /// Child transform used as the play point. It exists only when randomizePosition or
    /// followTransforms was on at Awake.
    /// </summary>
    private Transform _nextPlayPos;

    //For AudioParameter
    [HideInInspector]
    public bool setParameter;
    [HideInInspector]
    public string parameterName;
    [HideInInspector]
    public float parameterValue;
    private AudioParameter audioParam;

    void Awake()
    {
        _currentTimeInterval = GetNewTimeInterval();
        // The offset brings the first sound in sooner than a full gap. With a gap of 5, the timer
        // starts anywhere in 0..4.9, so the first play comes 0.1 to 5 seconds later.
        _timer = Random.Range(0.0f, _currentTimeInterval - 0.1f);

        if (randomizePosition || followTransforms)
        {
            _nextPlayPos = new GameObject().transform;
            _nextPlayPos.transform.parent = transform;
            _nextPlayPos.gameObject.name = "AudioScatterer Play Position";
        }
        currentMinInterval = minTimeInterval;
        currentMaxInterval = maxTimeInterval;
    }

    void Update()
    {
        // Allow use of audio param
        if (setParameter && audioParam == null)
        {
            // Created once, on the first frame setParameter is on, and sent with the current
            // value; later value changes go through UpdateParameter.
            audioParam = new AudioParameter(audioSource, parameterName, this);
            audioParam.Set(parameterValue);
        }

        // Evaluate time
        if (useUnscaledTime)
        {
            _timer += Time.unscaledDeltaTime;
        }
        else
        {
            _timer += Time.deltaTime;
        }

        // Evaluate randomization
        if (_timer >= _currentTimeInterval)
        {
            // With both options on, the random box position wins because it is set last.
            if (followTransforms)
            {
                _nextPlayPos.position = GetNewFollowPos();
            }
            if (randomizePosition)
            {
                _nextPlayPos.position = GetNewRandomPos();
            }

            // Do Audio
            HandleAudio();

            // Setup next
            _currentTimeInterval = GetNewTimeInterval();
            // The timer resets to zero, so time beyond the gap is dropped rather than carried into
            // the next gap.
            _timer = 0.0f;
        }
    }

    Vector3 GetNewRandomPos()
    {
        // The box spans xSize by zSize scaled by the object's local scale, centred on it and at
        // its height. For example, xSize 4 with scale 2 spans x ±4 around the centre.
        float randomX = Random.Range(transform.position.x - xSize * 0.5f * transform.localScale.x, transform.position.x + xSize * 0.5f * transform.localScale.x);
        float randomZ = Random.Range(transform.position.z - zSize * 0.5f * transform.localScale.z, transform.position.z + zSize * 0.5f * transform.localScale.z);

        Vector3 pos = new Vector3(randomX, transform.position.y, randomZ);
        return pos;
    }

    Vector3 GetNewFollowPos()
    {
        int randomIndex = Random.Range(0, transforms.Length);
        // Picks any listed transform with equal chance, and the same one can be picked twice in a
        // row.
        return transforms[randomIndex].position;
    }

    float GetNewTimeInterval()
    {
        // Equal or reversed bounds always give exactly minTimeInterval.
        if (maxTimeInterval > minTimeInterval)
        {
            float randomTimeInterval = Random.Range(0f, 1f);

            randomTimeInterval = Mathf.Lerp(minTimeInterval, maxTimeInterval, randomTimeInterval);
            return randomTimeInterval;
        }
        else
        {
            return minTimeInterval;
        }
    }

    // Do the Actual Audio
    void HandleAudio()
    {
        // With stealing, the play always goes ahead. Without it, the play happens only if an
        // instance is free, at the moved play point or else at the source's own transform.
        if (randomizePosition || followTransforms)
        {
            if (allowStealing)
            {
                Audio.PlayAtTransform(audioSource, _nextPlayPos, this);
            }
            else
            {
                Audio.PlayAtTransformIfInstanceAvailable(audioSource, _nextPlayPos, this);
            }
        }
        else
        {
            if (allowStealing)
            {
                Audio.Play(audioSource, this);
            }
            else
            {
                Audio.PlayAtTransformIfInstanceAvailable(audioSource, audioSource.transform, this);
            }
        }
    }

    // Util
    public void UpdateName(string s)
    {
        gameObject.name = s;
    }

    public void AddASC()
    {
        // Creates a new AudioSourceController child at this object's position and makes it the
        // source.
        audioSource = new GameObject().AddComponent<AudioSourceController>();
        audioSource.transform.parent = transform;
        audioSource.transform.position = transform.position;
        audioSource.gameObject.name = "New ASC";
    }

    public void UpdateParameter()
    {
        if (audioParam != null)
        {
            audioParam.Set(parameterValue);
        }
    }

    //Audio Parameter curve utility
    public void SetIntervalMinMax(float min, float max)
    {
        // Only gaps chosen afterwards use the new range; the gap already being timed keeps its
        // length.
        minTimeInterval = min;
        maxTimeInterval = max;
    }

    void OnDrawGizmos()
    {
        if (visualizeBounds && randomizePosition)
        {
            // Flat box matching the area GetNewRandomPos samples from, shown while the object is
            // not selected as well.
            Gizmos.DrawWireCube(transform.position, new Vector3(xSize * transform.localScale.x, 0, zSize * transform.localScale.z));
            if (_nextPlayPos)
            {
                Gizmos.DrawSphere(_nextPlayPos.position, 0.3f);
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        if (randomizePosition)
        {
            Gizmos.DrawWireCube(transform.position, new Vector3(xSize * transform.localScale.x, 0, zSize * transform.localScale.z));
            if (_nextPlayPos)
            {
                Gizmos.DrawSphere(_nextPlayPos.position, 0.3f);
            }
        }
        else
        {
            // Without a random box, a small sphere marks the scatterer's own position.
            Gizmos.DrawWireSphere(transform.position, 0.3f);
        }
    }
}
