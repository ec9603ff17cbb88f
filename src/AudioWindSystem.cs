/*
 * Simulates a pool of wind gusts that each slide along a normalized 0 to 1 track spanning
 * worldWidth on either side of this object's x position. Start allocates numberOfGusts gusts and
 * can prewarm half of them at staggered fractions. Update spawns a gust into the first free slot
 * whenever a random interval elapses and advances every active gust. AudioWindDetector instances
 * convert their own positions with GetFracPosition and call DetectWindParams each frame, reading
 * the gust array this object updates.
 */
using UnityEngine;

public class AudioWindSystem : MonoBehaviour
{
    public class WindGust
    {
        float _currentFrac;
        float _dbgCurrentXPos;
        float _currentSpeed;
        float _normalizedSpeed;
        bool _isActive;

        // false - left to right
        // true - right to left
        bool _inOtherDir;

        /// <summary>
        /// scrollSpeed is a fraction of the track per second. A right-to-left gust starts at 1 and
        /// a left-to-right one at 0.
        /// </summary>
        public void SpawnWind(float scrollSpeed, bool inOtherDirection = false)
        {
            _inOtherDir = inOtherDirection;
            _isActive = true;

            _currentSpeed = scrollSpeed;

            if(inOtherDirection)
            {
                _currentFrac = 1f;
            }
            else
            {
                _currentFrac = 0f;
            }
        }

        public void MoveWind(Vector3 start, Vector3 end)
        {
            // camera left to right
            if (!_inOtherDir)
            {
                // Progress is measured in track fractions per second, so a speed of 0.05 crosses
                // in 20 seconds, and the allowed range of 0.001 to 0.1 spans 1000 to 10 seconds.
                _currentFrac = _currentFrac + (_currentSpeed * Time.deltaTime);

                // wind is complete
                if(_currentFrac >= 1f)
                {
                    // Deactivation frees the slot for Update's spawn loop; the next SpawnWind
                    // overwrites the fraction left past the end.
                    _isActive = false;
                }
            }
            else // camera right to left
            {
                _currentFrac = _currentFrac - (_currentSpeed * Time.deltaTime);

                // wind is complete
                if (_currentFrac <= 0f)
                {
                    _isActive = false;
                }
            }
        }

        public float GetDbgXPos()
        {
            return _dbgCurrentXPos;
        }

        public float GetCurrentFrac()
        {
            return _currentFrac;
        }

        public bool IsActive()
        {
            return _isActive;
        }

        public float GetSpeed()
        {
            return _currentSpeed;
        }

        public void SetNormalizedSpeed(float normalizedSpeed)
        {
            _normalizedSpeed = normalizedSpeed;
        }

        public float GetNormalizedSpeed()
        {
            return _normalizedSpeed;
        }

        public void SetFrac(float f)
        {
            _currentFrac = f;
        }
    }

    public class WindParam
    {
        public float windFrac;
        public float windSpeed;

        public void SetValues(float frac, float wspeed)
        {
            windFrac = frac;
            windSpeed = wspeed;
        }
    }

    [Header("World Wind System Width")]
    public AudioWindDetector.Worlds world;
    /// <summary>
    /// Start sets this from world, and Teleport maps to the Hologram orb type.
    /// </summary>
    private OrbAbility.OrbAbilityTypes worldType;

    public float worldWidth;

    [Header("Speed Range")]
    [Range(.001f, .1f)]
    public float minScrollSpeed;
    [Range(.001f, .1f)]
    public float maxScrollSpeed;

    [Header("Wind Gust Generation")]
    public int numberOfGusts;
    WindGust[] windgusts;
    public bool preWarmWinds;


    [Range(0f, 1f)]
    public float startDirectionDistribution; // calculated how the probability occurs

    public float minSpawnInterval;
    public float maxSpawnInterval;

    float _currentSpawnInterval;
    float _currentSpawnCount;

    [Header("Default Detector Settings")]
    public AnimationCurve defaultCurve;

    [Header("Debug")]
    public bool showWindLines;
    public float zLineLength = 450;

    Vector3 _startPos;
    Vector3 _endPos;

    bool isPlaying;

    [Space]
    public bool dbgIsActive;

    private void Start()
    {
        _startPos = GetStartPos();
        _endPos = GetEndPos();

        // Get the orb using this world
        switch (world)
        {
            case AudioWindDetector.Worlds.Transversium:
                worldType = OrbAbility.OrbAbilityTypes.Transversium;
                break;
            case AudioWindDetector.Worlds.Teleport:
                worldType = OrbAbility.OrbAbilityTypes.Hologram;
                break;
        }

        windgusts = new WindGust[numberOfGusts];

        for (int i = 0; i < windgusts.Length; i++)
        {
            windgusts[i] = new WindGust();
        }

        _currentSpawnInterval = GetNewSpawnInterval();

        isPlaying = true;

        if (preWarmWinds)
        {
            // Half of the pool, rounded with Mathf.RoundToInt: 6 gusts give 3, and 5 gusts give
            // 2.5, which rounds to 2.
            int startWinds = Mathf.RoundToInt(numberOfGusts * 0.5f);

            for (int i = 0; i < startWinds; i++)
            {
                bool dir;

                if (Random.Range(0f, 1f) >= startDirectionDistribution)
                    dir = false;
                else
                    dir = true;

                windgusts[i].SpawnWind(Random.Range(minScrollSpeed, maxScrollSpeed), dir);
                windgusts[i].SetNormalizedSpeed(CalculateNormalizedSpeed(windgusts[i]));

                // Staggers the prewarmed gusts over the track regardless of direction; with 3 of
                // them, the fractions are 0, 1/3 and 2/3.
                windgusts[i].SetFrac((float)i / startWinds);
            }
        }
    }



    private void Update()
    {
        // The counter is compared with a random interval between minSpawnInterval and
        // maxSpawnInterval. Reaching it resets both even when no slot is free, in which case that
        // spawn is dropped and at most one gust spawns per interval.
        _currentSpawnCount += Time.deltaTime;

        if(_currentSpawnCount >= _currentSpawnInterval)
        {
            // set a new spawn interval
            _currentSpawnInterval = GetNewSpawnInterval();
            _currentSpawnCount = 0f;

            // spawn a new wind - check if theres any free slot
            for (int i = 0; i < windgusts.Length; i++)
            {
                if (!windgusts[i].IsActive())
                {
                    // determine the direction to spawn the wind either left to right or right to left
                    bool dir;

                    if (Random.Range(0f, 1f) >= startDirectionDistribution)
                        dir = false;
                    else
                        dir = true;

                    windgusts[i].SpawnWind(Random.Range(minScrollSpeed, maxScrollSpeed), dir);
                    windgusts[i].SetNormalizedSpeed(CalculateNormalizedSpeed(windgusts[i]));
                    
                    break;
                }
            }
        }


        // update wind status
        for (int i = 0; i < windgusts.Length; i++)
        {
            // call move wind on that object
            if (windgusts[i].IsActive())
            {
                windgusts[i].MoveWind(_startPos, _endPos);
            }
        }
    }

    #region Functionalities

    private Vector3 GetStartPos()
    {
        return new Vector3(transform.position.x - worldWidth, transform.position.y, transform.position.z);
    }

    private Vector3 GetEndPos()
    {
        return new Vector3(transform.position.x + worldWidth, transform.position.y, transform.position.z);
    }

    private float GetNewSpawnInterval()
    {
        return Random.Range(minSpawnInterval, maxSpawnInterval);
    }

    // convert from a position to a percentage value
    public float GetFracPosition(Vector3 pos, MonoBehaviour context)
    {
        // totalWidth is twice worldWidth. For example, worldWidth 100 with this object at x 0 maps
        // x -100 to 0, x 50 to 0.75 and x 100 to 1, and points outside that span give values below
        // 0 or above 1.
        float totalWidth = GetEndPos().x - GetStartPos().x;
        return (pos.x - GetStartPos().x) / totalWidth;
    }

    public void DetectWindParams(AnimationCurve curve, float start, float end, WindParam _windParam)
    {
        // Using the wind detection objects, detect what is the closest wind object simulating the steam
        int closestIdx = -1;
        float frac = 0f;
        float speed = 0f;
        float largestFrac = 0f;

        for (int i = 0; i < windgusts.Length; i++)
        {
            // check if its active
            if(windgusts[i].IsActive() && windgusts[i].GetCurrentFrac() < end && windgusts[i].GetCurrentFrac() > start)
            {
                // interpolate the animation frac
                float totalDetectionSize = end - start;
                frac += curve.Evaluate((windgusts[i].GetCurrentFrac() - start) / totalDetectionSize);

                // frac is a running total across gusts, so closestIdx ends at the gust whose
                // addition last raised that total to a new high, and that gust's normalized speed
                // becomes the reported speed.
                if(frac > largestFrac)
                {
                    largestFrac = frac;
                    closestIdx = i;
                }
            }
        }

        if (closestIdx > -1)
            speed = windgusts[closestIdx].GetNormalizedSpeed();

        // pass on the frac to the wind parameter setter
        _windParam.SetValues(Mathf.Clamp01(frac), speed);
    }

    private float CalculateNormalizedSpeed(WindGust wind)
    {
        // normalize the speed for the range of maxSpeed - minSpeed
        float diff = maxScrollSpeed - minScrollSpeed;
        // Maps the speed range onto 0 to 1; for example, min 0.01 and max 0.05 turn 0.03 into 0.5,
        // and equal bounds make the divisor zero.
        return (wind.GetSpeed() - minScrollSpeed) / diff;
    }
    #endregion
}
