/*
 * Animates one signal of the unlock sequence. It sits just below its flag pole, rises to a target
 * height, flies onto a tumbling sphere around a shared centre, and can then have that sphere
 * shrink. KeyHiveSuperSecret assigns its owner, pole and angle, sets the target, centre and
 * direction, and calls MoveUp, MoveToSphere and ShrinkSphere at its timeline steps. Update
 * advances the state clock, runs queued actions such as the shrink, and applies the current
 * state's movement; in the spherical state it also grows beam links toward a random subset of the
 * other signals. Negative state or action times act as start delays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Order 12 puts this Start after KeyHiveSuperSecret's (order 10), whose Start assigns the
/// keyHiveSuperSecret, flagPole and flagPoleRotation values read here.
/// </summary>
[DefaultExecutionOrder(12)]
public class KeyHiveSuperSecretSignal : MonoBehaviour
{
    /// <summary>
    /// Hides Component.transform; Reset fills it with this object's own transform, and all
    /// positioning goes through it.
    /// </summary>
    public new Transform transform;
    public Transform sphere;
    public ParticleSystem flareParticles;
    public ParticleSystem trailParticles;

    [Space]
    [SerializeField, Min(float.Epsilon)] private float moveUpDuration = 3;
    [SerializeField] private AnimationCurve moveUpCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Space]
    [SerializeField, Min(0)] private float hoverAmount = 1;
    [SerializeField, Min(float.Epsilon)] private float hoverFrequency = 1.2f;

    [Space]
    public Transform linkTransform;
    public float linkSpeed;
    [SerializeField, Min(float.Epsilon)] private float linkTransitionDuration = 1f;

    [Space]
    [SerializeField, Min(float.Epsilon)] private float sphericalTransitionDuration = 2f;
    [SerializeField] private AnimationCurve sphericalCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private Vector3 sphericalTumbleSpeed = new Vector3(30, 40, 50);
    [SerializeField] private Vector3 sphericalTumbleSpeed2 = new Vector3(-21, 16, -33);


    [NonSerialized] public KeyHiveSuperSecret keyHiveSuperSecret;
    [NonSerialized] public KeyHiveFlagPole flagPole;
    [NonSerialized] public float flagPoleRotation;

    public Vector3 startPosition { get; private set; }
    /// <summary>
    /// Height target of the rise, set by the owner before MoveUp.
    /// </summary>
    public Vector3 targetPosition { get; set; }
    public Vector3 centerPosition { get; set; }
    /// <summary>
    /// Unit direction from centerPosition to this signal's place on the sphere; it is tumbled every
    /// frame while the signal is moving up or spherical.
    /// </summary>
    public Vector3 sphereDirection { get; set; }

    /// <summary>
    /// Timed actions; each returns true when done and is then removed.
    /// </summary>
    private List<Func<bool>> _actions = new List<Func<bool>>();

    /// <summary>
    /// Seconds spent in the current state; negative while a start delay runs.
    /// </summary>
    private float _stateTime;
    private Vector3 _stateStartPosition;
    private bool _isHovering;
    private float _hoverTime;
    /// <summary>
    /// Gives each signal its own hover frequency, so the signals bob out of step.
    /// </summary>
    private float _hoverFrequencyVariant;

    private Vector3 _sphereStartScale;
    private float _sphereRadius;
    /// <summary>
    /// Extra tumble-speed factor; a value of 15 makes the sphere spin 16 times faster.
    /// </summary>
    private float _sphereBoost;

    public enum State
    {
        Idle,
        MovingUp,
        Spherical
    }

    public State state { get; private set; }

    private List<Link> _links;

    private class Link
    {
        public static readonly int BaseMap = Shader.PropertyToID("_BaseMap");
        public Transform transform;
        public Transform destination;
        public MeshRenderer renderer;
        public Material material;
        public float time;
    }

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        // Places the signal 0.4 units from its pole toward flagPoleRotation in the XZ plane, and
        // 0.5 below the pole's origin.
        Vector3 pos = flagPole.transform.position;
        pos.x += Mathf.Cos(flagPoleRotation) * 0.4f;
        pos.z += Mathf.Sin(flagPoleRotation) * 0.4f;
        pos.y -= 0.5f;
        transform.position = startPosition = pos;

        _sphereStartScale = sphere.localScale;

        _hoverFrequencyVariant = hoverFrequency * Random.Range(0.8f, 1.25f);

        _sphereRadius = keyHiveSuperSecret.signalSphereRadius;

        // Each other signal is considered once, and about a quarter of them are skipped at random.
        int signalCount = keyHiveSuperSecret.signals.Count - 1;
        _links = new List<Link>();
        int index1 = keyHiveSuperSecret.signals.IndexOf(this);
        KeyHiveSuperSecretSignal[] links = keyHiveSuperSecret.signals.Where(x => x != this).ToArray();
        for (int i = 0; i < signalCount; i++)
        {
            if (Random.Range(0f, 1f) > 0.75f) continue;

            int index2 = keyHiveSuperSecret.signals.IndexOf(links[i]);

            // Keeps a pair from being linked from both ends: for an even index sum only the lower
            // index creates the link, for an odd sum only the higher one does. Signals 1 and 3
            // link from 1; signals 1 and 2 link from 2.
            bool isFirst = (index1 + index2) % 2 == 0;
            if ((isFirst && index1 > index2) || (!isFirst && index1 < index2)) continue;

            Link link = new Link();

            link.transform = Instantiate(linkTransform, linkTransform.parent, false);
            link.destination = links[i].transform;
            link.renderer = link.transform.GetComponentInChildren<MeshRenderer>();
            // Each link gets its own material copy, so its texture scroll and scale don't affect
            // other links; OnDestroy frees these copies.
            link.material = new Material(link.renderer.sharedMaterial);
            link.renderer.sharedMaterial = link.material;
            // Negative time is a random start delay of up to 0.5 s, counted only once UpdateLink
            // runs in the spherical state.
            link.time = -Random.Range(0f, .5f);

            link.transform.gameObject.SetActive(false);
            _links.Add(link);
        }
        linkTransform.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (_links != null)
        {
            for (int i = _links.Count - 1; i >= 0; i--)
            {
                Link link = _links[i];
                if (link != null && link.material)
                {
                    Destroy(link.material);
                }
            }
        }
    }

    private void Update()
    {
        _stateTime += Time.deltaTime;
        if (_isHovering) _hoverTime += Time.deltaTime;

        for (int i = 0; i < _actions.Count; i++)
        {
            bool complete = _actions[i]();
            if (complete)
            {
                _actions.RemoveAt(i);
                i--;
            }
        }
        
        // Idle has no movement; the spherical state also drives the links.
        switch (state)
        {
            case State.MovingUp:
                UpdateSphereDirection();
                UpdateMovingUp();
                break;
            case State.Spherical:
                UpdateSphereDirection();
                UpdateSpherical();
                UpdateLink();
                break;
        }
    }

    /// <summary>
    /// Unity calls this when the component is added or reset in the Inspector; it fills the hiding
    /// transform field.
    /// </summary>
    private void Reset()
    {
        transform = gameObject.transform;
    }

    /// <summary>
    /// The sphere starts at a quarter of its scale, and the negative clock holds the signal at
    /// startPosition until the delay is over.
    /// </summary>
    private void SetMovingUp(float delay = 0)
    {
        flareParticles.Play();
        trailParticles.Play();
        sphere.localScale = _sphereStartScale * 0.25f;

        _stateTime = -delay;
        _stateStartPosition = startPosition;
        state = State.MovingUp;
    }

    private void UpdateMovingUp()
    {
        float t = Mathf.Clamp01(_stateTime / moveUpDuration);
        // The sphere stays at quarter size for the first half of the rise and grows with an
        // ease-in over the second half. With moveUpDuration 3, at 2.25 s t2 is 0.5 and the scale
        // is 0.4375 of full.
        float t2 = Mathf.InverseLerp(moveUpDuration / 2, moveUpDuration, _stateTime);

        sphere.localScale = Vector3.Lerp(_sphereStartScale * 0.25f, _sphereStartScale, EaseInQuad(t2));
        transform.position = Vector3.LerpUnclamped(startPosition, targetPosition, moveUpCurve.Evaluate(t));

        if (_stateTime >= moveUpDuration)
        {
            trailParticles.Stop();
        }
    }

    private void StartHover()
    {
        if (_isHovering) return;

        _hoverTime = 0;
        _isHovering = true;
    }

    /// <summary>
    /// Only the first call counts, and later calls while spherical are ignored. The flight starts
    /// from wherever the rise has brought the signal.
    /// </summary>
    private void SetSpherical(float delay = 0)
    {
        if (state >= State.Spherical) return;

        trailParticles.Stop();

        StartHover();
        flareParticles.Play();
        sphere.localScale = _sphereStartScale;

        _stateTime = -delay;
        _stateStartPosition = transform.position;
        state = State.Spherical;
    }

    private void UpdateSpherical()
    {
        // While the delay runs, the signal only hovers in place.
        if (_stateTime < 0)
        {
            transform.position = _stateStartPosition + GetHoverVector(_hoverTime, hoverAmount, _hoverFrequencyVariant);
            return;
        }

        // Stops the trail only on the frame the transition time is crossed.
        if (_stateTime - Time.deltaTime < sphericalTransitionDuration && _stateTime >= sphericalTransitionDuration)
        {
            trailParticles.Stop();
        }

        Vector3 spherePosition = GetSpherePosition(centerPosition, sphereDirection, _sphereRadius);

        if (_stateTime < sphericalTransitionDuration)
        {
            float t = Mathf.Clamp01(_stateTime / sphericalTransitionDuration);
            float t2 = sphericalCurve.Evaluate(t);
            // Unclamped, so a curve that overshoots 1 carries the signal past the sphere point.
            spherePosition = Vector3.LerpUnclamped(_stateStartPosition, spherePosition, t2);
            transform.position = spherePosition + GetHoverVector(_hoverTime, hoverAmount, _hoverFrequencyVariant);
        }
        else
        {
            transform.position = spherePosition + GetHoverVector(_hoverTime, hoverAmount, _hoverFrequencyVariant);
        }
    }

    /// <summary>
    /// Each link switches on the frame its own clock crosses 0. Over linkTransitionDuration it then
    /// moves its position halfway toward the destination and stretches its z scale to the full
    /// distance, both eased. Its up vector points at the camera, and its texture tiles by the
    /// link's y scale and scrolls at linkSpeed.
    /// </summary>
    private void UpdateLink()
    {
        Vector3 start = transform.position;
        Vector3 cPos = Globals.cameraScript.transform.position;
        for (int i = 0; i < _links.Count; i++)
        {
            Link link = _links[i];

            link.time += Time.deltaTime;
            if (link.time - Time.deltaTime <= 0 && link.time > 0)
            {
                link.transform.gameObject.SetActive(true);
            }

            if (link.time > 0)
            {
                float t = Mathf.Clamp01(link.time / linkTransitionDuration);
                if (t < 1) t = EaseOutCubic(t);

                Vector3 position = start;
                Vector3 direction = link.destination.position - position;
                position += direction * (0.5f * t);

                link.transform.position = position;
                link.transform.rotation = Quaternion.LookRotation(direction, cPos - position);

                Vector3 scale = link.transform.localScale;
                scale.z = Vector3.Magnitude(direction) * t;
                link.transform.localScale = scale;

                link.material.SetTextureScale(Link.BaseMap, new Vector2(1, scale.y));
                link.material.SetTextureOffset(Link.BaseMap, new Vector2(0, link.time * linkSpeed));
            }
        }
    }

    /// <summary>
    /// Applies two Euler spins scaled by frame time and by (1 + _sphereBoost), so the sphere point
    /// keeps turning around the centre.
    /// </summary>
    private void UpdateSphereDirection()
    {
        sphereDirection = Quaternion.Euler(sphericalTumbleSpeed * ((1 + _sphereBoost) * Time.deltaTime)) * sphereDirection;
        sphereDirection = Quaternion.Euler(sphericalTumbleSpeed2 * ((1 + _sphereBoost) * Time.deltaTime)) * sphereDirection;
    }


    public void MoveUp(float delay)
    {
        SetMovingUp(delay);
    }

    public void MoveToSphere(float delay)
    {
        SetSpherical(delay);
    }

    /// <summary>
    /// Queues a shrink from the current radius to newRadius, with hover amount and flare scale
    /// shrinking by the same ratio; for example, radius 4 to 0.1 scales both by 0.025. While the
    /// delay runs, time is negative, so every value holds its start value and the boost is 15.
    /// </summary>
    public void ShrinkSphere(float newRadius, float transitionTime = 0.1f, float delay = 0)
    {
        float start = _sphereRadius, end = newRadius;
        float duration = transitionTime;
        float time = -delay;

        float startHover = hoverAmount, endHover = hoverAmount * (end / start);

        Vector3 startScale = flareParticles.transform.localScale, endScale = startScale * (end / start);

        Func<bool> action = () =>
        {
            time += Time.deltaTime;
            float t = Mathf.Clamp01(time / duration);
            float t2 = EaseOutCubic(t);

            _sphereRadius = Mathf.LerpUnclamped(start, end, t2);
            hoverAmount = Mathf.LerpUnclamped(startHover, endHover, t2);
            flareParticles.transform.localScale = Vector3.LerpUnclamped(startScale, endScale, t2);

            // The boost eases by absolute seconds, not by duration: at 0.1 s EaseOutExpo gives
            // 0.5, so the boost is 7.5. The action ends only once the boost reaches 0 and the
            // shrink itself is done.
            _sphereBoost = Mathf.Lerp(15, 0, EaseOutExpo(time));

            return t >= 1 && _sphereBoost <= 0;
        };
        _actions.Add(action);
    }

    #region Static Utility

    /// <summary>
    /// Cosine-shaped offset that starts at 0 and swings down to -2 * amount, so hovering never
    /// lifts the signal above its base.
    /// </summary>
    private static Vector3 GetHoverVector(float time, float amount, float freq)
    {
        return Vector3.up * (amount * (Mathf.Sin(time * freq + Mathf.PI / 2) - 1));
    }

    private static Vector3 GetSpherePosition(Vector3 center, Vector3 direction, float radius)
    {
        return center + direction * radius;
    }

    #endregion

    #region Easing Functions
    private static float EaseInQuad(float x) => x * x;
    private static float EaseOutQuad(float x) => 1 - (1 - x) * (1 - x);
    private static float EaseOutCubic(float x) => 1 - (1 - x) * (1 - x) * (1 - x);
    private static float EaseInOutCubic(float x) => x < 0.5f ? 4 * x * x * x : 1 - ((-2 * x + 2) * (-2 * x + 2) * (-2 * x + 2)) / 2;
    private static float EaseInQuart(float x) => x * x * x * x;
    private static float EaseOutQuart(float x) => 1 - ((1 - x) * (1 - x) * (1 - x) * (1 - x));
    /// <summary>
    /// Returns 1 - 2^(-10x): 0 at x = 0 and 0.5 at x = 0.1, rising toward 1.
    /// </summary>
    private static float EaseOutExpo(float x) => 1 - Mathf.Pow(2, -10 * x);
    #endregion
}
