/*
 * Animates one field of pooled blob meshes in one of two modes chosen by Spawn. In the trail mode,
 * blobs are scattered on a strip and their heights follow a fade sweep. In the pattern mode, a
 * spiked crystal spins as if rolling around the manager's center while blobs drip beneath it.
 * TransversiumBlobManager assigns blobManager and lends the blobs, and Spawn places them. After
 * that, the fadeIn and fadeOut setters switch the field on and off as their sum crosses ±2.
 * LateUpdate advances only an exploding or enabled field, and Explode flies the spikes apart and
 * then deactivates the object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Assertions;

[DefaultExecutionOrder(2)]
public class TransversiumBlobField : MonoBehaviour
{
    /// <summary>
    /// Set by TransversiumBlobManager.Awake, and it must be set before Start, which reads it at
    /// once.
    /// </summary>
    public TransversiumBlobManager blobManager { get; set; }

    [Header("PATTERN"), SerializeField]
    private Transform crystal;
    [SerializeField]
    private Renderer crystalRenderer;
    [SerializeField]
    private Transform[] spikes;
    [SerializeField]
    private Renderer[] spikeRenderers;

    [SerializeField, Min(0.0f)]
    private float explosionForce = 5f;
    [SerializeField, Min(0.0f)]
    private float explosionDamp = 0.2f;
    [SerializeField, Min(0.0f)]
    private float explosionDuration = 0.3f;

    private float _fadeIn;
    private float _fadeOut;

    /// <summary>
    /// Fixed 50° tilt about X that Spawn applies to every trail blob, between the field's yaw and
    /// the random tilts.
    /// </summary>
    private readonly Quaternion _rotation = Quaternion.Euler(50f, 0f, 0f);
    /// <summary>
    /// EnableBlobs reveals only blobs within this distance of the manager's center.
    /// </summary>
    private const float radius = 11f;

    private bool _isPattern;
    private bool _hasSpawned;
    private bool _enabled;
    /// <summary>
    /// Seconds since the last EnableBlobs; it drives both the pattern intro and the trail's fluid
    /// phase.
    /// </summary>
    private float _enabledTime;
    private Vector3 _center;
    private Vector3 _patternPrevAngleVector;
    private Vector3 _crystalStartPosition;
    private Vector3 _crystalStartScale;
    /// <summary>
    /// Accumulated roll distance of the crystal; it is never reset.
    /// </summary>
    private float _travelDistance;
    /// <summary>
    /// Spike cycle clock: negative values are a waiting delay, and 0 to 1.5 s is the
    /// extend-and-retract cycle.
    /// </summary>
    private float _spikeTime;
    private float _rollSpeedFactor;
    private TransversiumBlob[] _blobs;
    private Vector3[] _spikePositions;
    private Quaternion[] _spikeRotations;
    private Vector3[] _spikeScales;
    private Vector3[] _spikeVelocity;
    private bool _isExploding;
    /// <summary>
    /// Starts negative, so each spike explosion begins after a short random delay.
    /// </summary>
    private float _explosionTime;
    private int _seed;
    private float[] _spikeWaveRandom;
    private float[] _spikeScaleRandom;
    private bool _extendSpikes;

    /// <summary>
    /// Always true, so pattern fields also place and animate a blob trail.
    /// </summary>
    private bool enablePatternBlobTrail => true;

    /// <summary>
    /// Each setter stores its value and then keeps the rule that the field is on while |fadeIn +
    /// fadeOut| &lt; 2. Spawn sets both to -1, a sum of -2, without using the setters. Raising
    /// fadeIn to -0.5 then gives |-1.5| &lt; 2 and enables the field, and once both reach 1 the sum
    /// of 2 disables it. Before Spawn nothing toggles, since Enable and DisableBlobs return early.
    /// </summary>
    public float fadeIn
    {
        get => _fadeIn;

        set
        {
            _fadeIn = value;

            if (_enabled && Mathf.Abs(_fadeIn + _fadeOut) >= 2f)
            {
                DisableBlobs();
            }
            else if (!_enabled && Mathf.Abs(_fadeIn + _fadeOut) < 2f)
            {
                EnableBlobs();
            }
        }
    }

    /// <summary>
    /// Runs the same sum test as fadeIn, so either value can open or close the field.
    /// </summary>
    public float fadeOut
    {
        get => _fadeOut;

        set
        {
            _fadeOut = value;

            if (_enabled && Mathf.Abs(_fadeIn + _fadeOut) >= 2f)
            {
                DisableBlobs();
            }
            else if (!_enabled && Mathf.Abs(_fadeIn + _fadeOut) < 2f)
            {
                EnableBlobs();
            }
        }
    }

    /// <summary>
    /// Every assignment of true, even when the value is already true, restarts the spike cycle at a
    /// random time in [-5, 0), which is a wait of up to 5 s. Assigning false only stops the clock
    /// advancing in AnimatePattern.
    /// </summary>
    public bool extendSpikes
    {
        get => _extendSpikes;

        set
        {
            if (value)
            {
                _spikeTime = UnityEngine.Random.Range(-5f, 0f);
            }

            _extendSpikes = value;
        }
    }

    /// <summary>
    /// Turns Enable and DisableBlobs into no-ops until the next Spawn, leaving blob renderers as
    /// they are.
    /// </summary>
    public void Restart()
    {
        _hasSpawned = false;
    }

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    private void Start()
    {
        _center = blobManager.transform.position;
        // _seed must be set before the arrays below are filled, because GetPseudoRandom adds it to
        // every seed. The scale values pass _seed + i, so their effective seed is 2·_seed + i.
        _seed = UnityEngine.Random.Range(-1000, 1000);
        _rollSpeedFactor = UnityEngine.Random.Range(1f, 1.5f);
        _blobs = new TransversiumBlob[blobManager.blobsPerField];

        crystal.GetChild(0).rotation = UnityEngine.Random.rotationUniform;
        crystalRenderer.enabled = false;

        foreach (Renderer sr in spikeRenderers)
        {
            sr.enabled = false;
        }

        // Rest pose of the crystal and of every spike, restored by Spawn and at the end of the
        // pattern intro.
        _crystalStartPosition = crystal.localPosition;
        _crystalStartScale = crystal.localScale;

        _spikePositions = new Vector3[spikes.Length];
        _spikeRotations = new Quaternion[spikes.Length];
        _spikeScales = new Vector3[spikes.Length];
        _spikeVelocity = new Vector3[spikes.Length];
        _spikeWaveRandom = new float[spikes.Length];
        _spikeScaleRandom = new float[spikes.Length];
        for (int i = 0; i < spikes.Length; i++)
        {
            _spikePositions[i] = spikes[i].localPosition;
            _spikeRotations[i] = spikes[i].localRotation;
            _spikeScales[i] = spikes[i].localScale;
            _spikeWaveRandom[i] = GetPseudoRandom(i, 0f, 100f);
            _spikeScaleRandom[i] = GetPseudoRandom(_seed + i, blobManager.ballSpikeMinScale, blobManager.ballSpikeLength);
        }
    }

    /// <summary>
    /// An explosion runs even on a disabled field and replaces the normal animation; otherwise
    /// nothing moves while the field is disabled.
    /// </summary>
    private void LateUpdate()
    {
        if (_isExploding)
        {
            AnimateExplosion();
            return;
        }
        else if (!_enabled)
        {
            return;
        }

        _enabledTime += Time.deltaTime;

        if (_isPattern)
        {
            AnimatePattern();
        }
        else
        {
            AnimateTrail();
        }
    }

    private void AnimatePattern()
    {
        Vector3 toCenter = _center - crystal.position;
        toCenter.y = 0f;
        Vector2 toCenter2D = new Vector2(toCenter.x, toCenter.z);
        // A per-frame probability, so each spike or blob is refreshed about 15 times per second on
        // average; at 60 fps it is 0.25. At or above 1 (about 15 fps or slower), every element
        // updates every frame.
        float updateChance = 15f * Time.deltaTime;

        // Takes the angle swept around the center since last frame and turns it into arc length:
        // radians times horizontal distance times this field's random roll factor. For example, 2°
        // at 5 units adds about 0.175 before the factor of 1 to 1.5.
        float sweptAngle = Vector2.SignedAngle(toCenter2D, new Vector2(_patternPrevAngleVector.x, _patternPrevAngleVector.z));
        _patternPrevAngleVector = toCenter;
        _travelDistance += 3.14159274f * (sweptAngle / 180f) * toCenter2D.magnitude * _rollSpeedFactor;
        // Faces the center and spins about that axis by the accumulated distance.
        crystal.rotation = Quaternion.LookRotation(toCenter) * Quaternion.Euler(0f, 0f, _travelDistance * 3.14159274f * blobManager.ballDiameter);

        // True only on the frame that crosses 0.7 s. It snaps the crystal and spikes to their rest
        // pose, because the random per-frame intro updates may have left some spikes unfinished.
        if (_enabledTime - Time.deltaTime < 0.7f && _enabledTime >= 0.7f)
        {
            crystal.localPosition = _crystalStartPosition;
            crystal.localScale = _crystalStartScale;
            Quaternion parentRotation = spikes[0].parent.rotation;
            for (int i = 0; i < spikes.Length; i++)
            {
                Quaternion restRotation = parentRotation * _spikeRotations[i];
                spikes[i].rotation = restRotation;
            }

            extendSpikes = false;
        }
        else if (_enabledTime < 0.7f)
        {
            // During the intro, the crystal grows on even frames only, and each spike, with twice
            // the usual chance, slerps from pointing straight up toward its rest rotation.
            float introFrac = Mathf.InverseLerp(0f, 0.7f, _enabledTime);

            if (Time.frameCount % 2 == 0)
            { 
                float growEase = EaseOutCubic(introFrac);
                Vector3 localPosition = crystal.transform.localPosition;
                localPosition.y = Mathf.Lerp(_crystalStartPosition.y - 1f, _crystalStartPosition.y, growEase);
                crystal.transform.localPosition = localPosition;
                crystal.transform.localScale = Vector3.Lerp(new Vector3(0.001f, 0.001f, 0.001f), _crystalStartScale, growEase);
            }

            Quaternion upRotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
            Quaternion parentRotation = spikes[0].parent.rotation;
            float spikeEase = EaseInOutCubic(introFrac);
            for (int i = 0; i < spikes.Length; i++)
            {
                var rand = UnityEngine.Random.Range(0f, 1f);
                if (rand >= updateChance * 2.0f) continue;

                Quaternion restRotation = parentRotation * _spikeRotations[i];
                spikes[i].rotation = Quaternion.Slerp(upRotation, restRotation, spikeEase);
            }

            // The setter re-randomises _spikeTime, so it is overwritten at once with the elapsed
            // time; the spike cycle therefore continues straight on from the intro.
            extendSpikes = true;
            _spikeTime = _enabledTime;
        }

        if (extendSpikes)
        {
            _spikeTime += Time.deltaTime;
        }

        // After the 1.5 s cycle, the clock restarts between -5 and -1, a pause of 1 to 5 s.
        if (_spikeTime > 1.5f)
        {
            _spikeTime = UnityEngine.Random.Range(-5f, -1f);
        }

        // Extension eases out over 0 to 0.3 s, and retraction eases in and out over 0.4 to 1.5 s;
        // retraction takes over from 1 s on.
        float extendEase = EaseOutCubic(Mathf.InverseLerp(0f, 0.3f, _spikeTime));
        float retractEase = EaseInOutCubic(Mathf.InverseLerp(0.4f, 1.5f, _spikeTime));
        for (int j = 0; j < spikes.Length; j++)
        {
            var rand = UnityEngine.Random.Range(0f, 1f);
            if (rand >= updateChance) continue;

            Vector3 localScale = spikes[j].localScale;
            // Per-spike wobble between 0.8 and 1.2 at 7 rad/s, offset by the spike's own random
            // phase.
            float t = Mathf.Sin(Time.time * 7f + _spikeWaveRandom[j]) * 0.5f + 0.5f;
            t = t * (1.2f - 0.8f) + 0.8f;
            // Maps the spike's world up Y to 0 when it points down, 1 when horizontal and 2 when
            // up. Rest length is EaseOutCubic(upFactor/4) times the spike's random scale, so a
            // horizontal spike rests at about 0.58 of that scale and upward spikes rest longer.
            float upFactor = Mathf.Asin(Mathf.Clamp(spikes[j].up.y, -1f, 1f)) / 1.57079637f + 1f;
            float restLength = EaseOutCubic(upFactor * 0.25f) * _spikeScaleRandom[j];

            // While extending, the length is also scaled by EaseOutCubic(upFactor/2), which is
            // 0.875 for a horizontal spike, so downward spikes stay short.
            if (_spikeTime > 0f && extendSpikes)
            {
                float extendedLength = _spikeTime < 1f ? Mathf.Lerp(restLength, 1f, extendEase) : Mathf.Lerp(1f, restLength, retractEase);
                localScale.y = extendedLength * EaseOutCubic(upFactor * 0.5f);
            }
            else
            {
                localScale.y = restLength;
            }

            localScale.y *= t;
            spikes[j].localScale = localScale;
        }

        if (enablePatternBlobTrail)
        {
            // Drip trail: each refreshed blob loses 0.2222 of height. Starting from 0.75, it drops
            // below 0.001 on its fourth refresh and is respawned under the field with ±0.35 jitter
            // at height 0.75.
            Vector3 position = transform.position;
            for (int k = 0; k < blobManager.blobsPerField; k++)
            {
                var rand = UnityEngine.Random.Range(0f, 1f);
                if (rand >= updateChance) continue;

                Vector3 blobScale = _blobs[k].transform.localScale;
                blobScale.y -= 0.22222222f;
                if (blobScale.y < 0.001f)
                {
                    _blobs[k].transform.position = position + new Vector3(UnityEngine.Random.Range(-0.35f, 0.35f), -0.1f, UnityEngine.Random.Range(-0.35f, 0.35f));
                    blobScale.y = 0.75f;
                }

                _blobs[k].transform.localScale = blobScale;
            }
        }
    }

    /// <summary>
    /// Gives every spike an outward velocity along its local position of 0.75 to 1.25 times
    /// explosionForce, plus a start delay of up to 0.3 s.
    /// </summary>
    public void Explode()
    {
        for (int i = 0; i < spikes.Length; i++)
        {
            _spikeVelocity[i] = Vector3.Normalize(spikes[i].localPosition) * (UnityEngine.Random.Range(0.75f, 1.25f) * explosionForce);
        }

        _isExploding = true;
        _explosionTime = UnityEngine.Random.Range(-0.3f, 0f);
    }

    private void AnimateTrail()
    {
        float fluidFrac = Mathf.Min(1f, _enabledTime / blobManager.fluidDuration);
        // Ease-out of the fluid phase, rising from 0 at enable to 1 after fluidDuration; halfway
        // gives 1 − 0.5³ = 0.875.
        float final_weight = 1.0f - Mathf.Pow(1f - fluidFrac, 3f);
        float updateChance = 15f * Time.deltaTime;

        for (int i = 0; i < blobManager.blobsPerField; i++)
        {
            var rand = UnityEngine.Random.Range(0f, 1f);
            if (rand >= updateChance) continue;

            Vector3 localPosition = transform.InverseTransformPoint(_blobs[i].transform.position);

            // Remaps local z from [-1, 1] to [0, 1], and closeness is 1 minus the distance from
            // the strip's center. Level is max(0, in + out − 1). For example, a blob at the origin
            // has closeness 0.5; with fadeIn 0 and fadeOut -1, in is 0.75 and out is 1, giving a
            // level of 0.75. With both at -1, in is 0 and so is the level.
            float depth = localPosition.z * 0.5f + 0.5f;
            float closeness = 1f - Mathf.Sqrt(localPosition.x * localPosition.x + depth * depth);
            float fadeInLevel = Mathf.InverseLerp(-1f, 1f, closeness + fadeIn * 2f);
            float fadeOutLevel = Mathf.InverseLerp(1f, -1f, 1f - closeness + fadeOut * 2f);
            _blobs[i].level = Mathf.Max(0f, fadeInLevel + fadeOutLevel - 1f);
            localPosition = _blobs[i].transform.localPosition;
            // Sinks a blob by up to 0.15 as its level drops to 0.
            localPosition.y = (_blobs[i].level - 1f) * 0.15f;
            _blobs[i].transform.localPosition = localPosition;
            Vector3 localScale = _blobs[i].transform.localScale;

            // The pulse is recomputed only during the fluid phase, as 1 plus a blend from a 0–3
            // sine toward a fixed pseudo-random 1–2. It therefore ends between 2 and 3 and then
            // stays frozen.
            if (_enabledTime <= blobManager.fluidDuration)
            {
                float pulsePhase = _enabledTime * 7f + _spikeWaveRandom[i];
                _blobs[i].pulse = 3f * (0.5f + 0.5f * Mathf.Sin(pulsePhase));
                _blobs[i].pulse = 1f + Mathf.Lerp(_blobs[i].pulse, GetPseudoRandom(i, 1f, 2f), final_weight);
            }

            // Height is level × pulse × a fixed pseudo-random height, clamped to at least 0.001;
            // blobs at or below 0.005 are hidden, so faded-out blobs disappear.
            localScale.y = _blobs[i].level * _blobs[i].pulse * GetPseudoRandom(i, blobManager.scaleMinMaxHeight.x, blobManager.scaleMinMaxHeight.y);
            localScale.y = Mathf.Max(0.001f, localScale.y);
            _blobs[i].renderer.enabled = localScale.y > 0.005f;
            _blobs[i].transform.localScale = localScale;
        }
    }

    /// <summary>
    /// Waits out the random delay, then on the frame the time crosses 0 it hides the crystal and
    /// blobs. Each spike is pulled upward at 20/s², damped, aimed along its velocity with a fixed
    /// 90° tilt about X, and shrunk toward 0.001 over explosionDuration. After that the field is
    /// deactivated.
    /// </summary>
    private void AnimateExplosion()
    {
        _explosionTime += Time.deltaTime;
        if (_explosionTime < 0f)
        {
            return;
        }
        else if (_explosionTime - Time.deltaTime < 0f && _explosionTime >= 0f)
        {
            crystalRenderer.enabled = false;
            DisableBlobs();
        }

        Vector3 force = new Vector3(0f, 20f * Time.deltaTime, 0f);
        Vector3 v = new Vector3(0.001f, 0.001f, 0.001f);
        Quaternion q = Quaternion.Euler(90f, 0f, 0f);

        for (int i = 0; i < spikes.Length; i++)
        {
            _spikeVelocity[i] += force;
            // The multiplier is clamped at 0, so a long frame can stop a spike but never reverse
            // it; with damping 0.2 at 60 fps it is about 0.9967.
            _spikeVelocity[i] *= Mathf.Max(0f, 1f - explosionDamp * Time.deltaTime);
            spikes[i].localPosition += _spikeVelocity[i] * Time.deltaTime;
            spikes[i].localRotation = Quaternion.LookRotation(_spikeVelocity[i]) * q;
            spikes[i].localScale = Vector3.Lerp(_spikeScales[i], v, _explosionTime / explosionDuration);
        }

        if (_explosionTime > explosionDuration)
        {
            gameObject.SetActive(false);
            _isExploding = false;
        }
    }

    /// <summary>
    /// Reveals only blobs within radius of the center, each starting at height 0.001 so the
    /// animation grows it. It also restarts _enabledTime, and with it the pattern intro and the
    /// fluid phase.
    /// </summary>
    private void EnableBlobs()
    {
        if (!_hasSpawned)
        {
            return;
        }

        if (!_isPattern || enablePatternBlobTrail)
        {
            for (int i = 0; i < blobManager.blobsPerField; i++)
            {
                if (UnityEngine.Vector3.Distance(_blobs[i].transform.position, _center) < radius)
                {
                    _blobs[i].renderer.enabled = true;
                    Vector3 localScale = _blobs[i].transform.localScale;
                    localScale.y = 0.001f;
                    _blobs[i].transform.localScale = localScale;
                }
            }
        }

        _enabledTime = 0f;
        _enabled = true;
    }

    /// <summary>
    /// Hides every blob of this field; the crystal and spikes are left as they are.
    /// </summary>
    private void DisableBlobs()
    {
        if (!_hasSpawned)
        {
            return;
        }

        for (int i = 0; i < blobManager.blobsPerField; i++)
        {
            _blobs[i].renderer.enabled = false;
        }

        _enabled = false;
    }

    /// <summary>
    /// Claims the next batch of pooled blobs, resets both fades to -1 through the backing fields so
    /// the setters do not toggle anything, and turns the field fadeDir degrees about Y.
    /// </summary>
    public void Spawn(bool isPattern, float fadeDir)
    {
        if (!base.gameObject.activeSelf)
        {
            base.gameObject.SetActive(true);
        }

        blobManager.GetBlobs(ref _blobs, isPattern);
        _isPattern = isPattern;
        _fadeIn = _fadeOut = -1f;
        transform.rotation = Quaternion.AngleAxis(fadeDir, Vector3.up);

        if (isPattern)
        {
            crystalRenderer.enabled = true;
            foreach (Renderer sr in spikeRenderers)
            {
                sr.enabled = true;
            }

            crystal.localPosition -= Vector3.down;
            crystal.localScale = Vector3.one * 0.001f;
            // The previous vector equals the current one, so the first roll step sweeps 0°.
            _patternPrevAngleVector = _center - crystal.position;
            _patternPrevAngleVector.y = 0f;
            crystal.rotation = Quaternion.LookRotation(_patternPrevAngleVector);

            _spikeTime = UnityEngine.Random.Range(-1.5f, -0.25f);
            extendSpikes = true;
            // Spikes return to their stored pose with height 0.001, so they grow from nothing.
            for (int i = 0; i < spikes.Length; i++)
            {
                spikes[i].localPosition = _spikePositions[i];
                spikes[i].localRotation = _spikeRotations[i];

                Vector3 localScale = _spikeScales[i];
                localScale.y = 0.001f;
                spikes[i].localScale = localScale;
            }

            Vector3 fieldPosition = transform.position;
            if (enablePatternBlobTrail)
            {
                for (int j = 0; j < blobManager.blobsPerField; j++)
                {
                    // Pattern blobs gather just under the field with random tilts within
                    // rotationVariation, 0.75× widths, and random heights so their drip cycles are
                    // staggered.
                    _blobs[j].transform.position = fieldPosition + new Vector3(0f, -0.05f, 0f);
                    _blobs[j].transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-blobManager.rotationVariation, blobManager.rotationVariation), Vector3.right) * Quaternion.AngleAxis(UnityEngine.Random.Range(-blobManager.rotationVariation, blobManager.rotationVariation), Vector3.back) * Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up);
                    _blobs[j].transform.localScale = new Vector3(UnityEngine.Random.Range(blobManager.scaleMinMaxWidth.x, blobManager.scaleMinMaxWidth.y) * 0.75f, UnityEngine.Random.Range(0.001f, 0.75f), UnityEngine.Random.Range(blobManager.scaleMinMaxWidth.x, blobManager.scaleMinMaxWidth.y) * 0.75f);
                }
            }
        }
        else
        {
            crystalRenderer.enabled = false;

            foreach (Renderer sr in spikeRenderers)
            {
                sr.enabled = false;
            }

            for (int k = 0; k < blobManager.blobsPerField; k++)
            {
                // Trail blobs scatter over local x within ±positionSpread and z within ±1, 0.5
                // below the field. Their lean follows x at rotationSpread/positionSpread degrees
                // per unit, so at x = positionSpread the lean is rotationSpread (30° with
                // defaults).
                var position = new Vector3(UnityEngine.Random.Range(-blobManager.positionSpread, blobManager.positionSpread), -0.5f, UnityEngine.Random.Range(-1f, 1f));
                _blobs[k].transform.position = transform.TransformPoint(position);
                _blobs[k].transform.localRotation = Quaternion.AngleAxis(fadeDir, Vector3.up) * _rotation * Quaternion.AngleAxis(UnityEngine.Random.Range(-blobManager.rotationVariation, blobManager.rotationVariation), Vector3.right) * Quaternion.AngleAxis(UnityEngine.Random.Range(-blobManager.rotationVariation, blobManager.rotationVariation) + position.x * (blobManager.rotationSpread / blobManager.positionSpread), Vector3.back) * Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up);
                _blobs[k].transform.localScale = new Vector3(UnityEngine.Random.Range(blobManager.scaleMinMaxWidth.x, blobManager.scaleMinMaxWidth.y), 0.001f, UnityEngine.Random.Range(blobManager.scaleMinMaxWidth.x, blobManager.scaleMinMaxWidth.y));
                // Reparents under the manager while keeping the world pose just set.
                _blobs[k].transform.SetParent(blobManager.transform, true);
            }
        }

        _hasSpawned = true;

        // A pattern field starts disabled and waits for the fade setters, while a trail field is
        // enabled at once.
        if (isPattern)
        {
            DisableBlobs();
            return;
        }

        EnableBlobs();
    }

    /// <summary>
    /// Cubic ease-in-out clamped to [0, 1]: 4t³ below 0.5 and 1 − (2 − 2t)³/2 above it, so 0.25
    /// gives 0.0625 and 0.75 gives 0.9375.
    /// </summary>
    private float EaseInOutCubic(float t)
    {
        if (t < 0f)
        {
            return 0f;
        }
        else if (t > 1f)
        {
            return 1f;
        }
        else if (!(t < 0.5f))
        {
            return 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
        }
        else
        {
            return 4f * t * t * t;
        }
    }

    /// <summary>
    /// Cubic ease-out clamped to [0, 1]; 0.5 gives 0.875.
    /// </summary>
    private float EaseOutCubic(float t)
    {
        if (t < 0f)
        {
            return 0f;
        }
        else if (t > 1f)
        {
            return 1f;
        }
        else
        {
            return 1f - Mathf.Pow(1f - t, 3f);
        }
    }

    /// <summary>
    /// Adds _seed, inverts and xorshift-scrambles the bits, then takes the low 23 bits over 2²³ as
    /// a fraction of [min, max). The same seed always yields the same value, so heights and lengths
    /// stay stable across frames.
    /// </summary>
    private float GetPseudoRandom(int seed, float min, float max)
    {
        seed += _seed;
        seed = ~seed;
        seed ^= seed << 21;
        seed ^= seed >> 17;
        seed ^= seed << 4;
        return min + ((seed & 0x7FFFFF) / 8388608f * (max - min));
    }

    private void OnDrawGizmos()
    {
        // Green when enabled and red otherwise, drawn in field space: a unit sphere for a pattern
        // field and a unit cube for a trail.
        Gizmos.color = _enabled ? Color.green : Color.red;
        Gizmos.matrix = transform.localToWorldMatrix;
        if (_isPattern)
        {
            Gizmos.DrawWireSphere(Vector3.zero, 1f);
            return;
        }

        Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
    }
}
