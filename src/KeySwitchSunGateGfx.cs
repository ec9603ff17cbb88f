/*
 * Animates the pod lights around a key switch through a three-state sequence. While Idle it waits
 * until the player has a key following them. In WaitingForKey each light blinks on and off,
 * delayed by a random offset, until the key comes within 2 units of the switch horizontally; from
 * then on every light is driven toward off. The switch's keyInPlace event jumps every light to
 * full and sets Complete. Start gives each light its own material clone, and OnDestroy releases
 * them.
 */
using UnityEngine;

public class KeySwitchSunGateGfx : MonoBehaviour
{
    // -------------------------------------------------------
    
    private static readonly int EmissiveColor = Shader.PropertyToID("_EmissiveColor");
    private static readonly int Emission = Shader.PropertyToID("_Emission");

    [SerializeField]
    private KeySwitch keySwitch;
    
    [SerializeField]
    private Renderer[] podLights;
    
    [SerializeField]
    private Color emissionColor = Color.white;
    
    [SerializeField, Range(0, 4)]
    private float emission = 1;

    /// <summary>
    /// Seconds for a light to fade fully on or off; together with gap it also sets the blink
    /// period.
    /// </summary>
    [SerializeField, Min(0)]
    private float transitionTime = 0.1f;
    
    /// <summary>
    /// Upper bound of each light's random start delay, so the lights blink out of step.
    /// </summary>
    [SerializeField, Min(0)]
    private float timeVariance = 0.1f;
    
    /// <summary>
    /// Extra seconds added to each half of the blink period; with transitionTime 0.1 and gap 0.1, a
    /// light is driven on for 0.2 s and then off for 0.2 s.
    /// </summary>
    [SerializeField, Min(0)]
    private float gap = 0.1f;

    // -------------------------------------------------------

    private PodLight[] _podLightCollection;

    private State _state;

    /// <summary>
    /// Seconds spent in the current state; it is reset to 0 whenever a new state is entered.
    /// </summary>
    private float _stateTimer;

    /// <summary>
    /// Set to true once the key is close; nothing clears it, so the blinking stops for good.
    /// </summary>
    private bool _keyIsAboveSwitch;
    private Key _key;
    
    // -------------------------------------------------------
    // CLASSES
    
    private class PodLight
    {
        public Renderer renderer;
        public Material material;
        public float timeOffset;
        /// <summary>
        /// Current fade position, from 0 for off to 1 for full; only MoveToEmit changes it.
        /// </summary>
        public float frac { get; private set; }

        /// <summary>
        /// Moves frac toward target by at most delta and writes the material, and writes nothing
        /// once frac already matches. The 0.4545 power brightens the curve, so a frac of 0.5 gives
        /// about 0.73 of full emission and colour; the ref arguments are only read.
        /// </summary>
        public void MoveToEmit(float target, float delta, ref float emission, ref Color emissionColor)
        {
            if (Mathf.Approximately(frac, target))
                return;

            frac = Mathf.MoveTowards(frac, target, delta);

            var adjustedT = Mathf.Pow(frac, 0.4545f);
            
            material.SetFloat(Emission, Mathf.LerpUnclamped(0, emission, adjustedT));
            material.SetColor(EmissiveColor, Color.LerpUnclamped(Color.black, emissionColor, adjustedT));
        }
    }

    private enum State
    {
        Idle,
        WaitingForKey,
        Complete
    }

    private void Start ()
    {
        _podLightCollection = new PodLight[podLights.Length];
        
        for (var i = 0; i < podLights.Length; i++)
        {
            var podLight = new PodLight();
            _podLightCollection[i] = podLight;
            
            podLight.renderer = podLights[i];
            // Each light gets its own material so the lights can differ in brightness; the clone
            // replaces the shared material.
            podLight.material = new Material(podLight.renderer.sharedMaterial);
            podLight.material.name += " (Instance)";
            podLight.renderer.sharedMaterial = podLight.material;
            podLight.timeOffset = Random.Range(0, timeVariance);
        }
        
        _keyIsAboveSwitch = false;

        // Subscribed here and removed in OnDestroy.
        keySwitch.keyInPlace += OnKeyInPlace;
    }

    private void OnDestroy ()
    {
        foreach (var podLight in _podLightCollection)
            Destroy(podLight.material);

        keySwitch.keyInPlace -= OnKeyInPlace;
    }

    private void Update ()
    {
        _stateTimer += Time.deltaTime;

        // Complete has no case, so once complete Update only advances the timer and the lights
        // keep their last values.
        switch (_state)
        {
            case State.Idle:
                UpdateIdle();
                break;
            
            case State.WaitingForKey:
                UpdateWaitingForKey();
                break;
        }
    }

    private void UpdateIdle ()
    {
        // Stores the key that follows the player and leaves Idle on the first frame such a key
        // exists.
        if (Globals.player.GetKeyFollowingPlayer())
        {
            _key = Globals.player.GetKeyFollowingPlayer();
            SetWaitingForKey();
        }
    }

    private void SetWaitingForKey ()
    {
        _stateTimer = 0;
        _state = State.WaitingForKey;
    }

    private void UpdateWaitingForKey ()
    {
        if (!_keyIsAboveSwitch)
        {
            var p0 = keySwitch.transform.position;
            var p1 = _key.transform.position;
            // The distance uses only x and z, so a key 1.5 units across and 10 units higher still
            // counts as above the switch.
            var v = new Vector2(p0.x - p1.x, p0.z - p1.z);
            if (v.magnitude < 2.0f)
                _keyIsAboveSwitch = true;
        }

        // Fraction of a full fade per frame; the Max avoids dividing by zero when transitionTime
        // is 0, which makes the step effectively instant.
        var delta = Time.deltaTime / Mathf.Max(float.Epsilon, transitionTime);
        
        // Completion along this path needs the key to be above the switch and every light's frac
        // to be at 1; any light that isn't full clears the flag.
        var allLightsAreFull = _keyIsAboveSwitch;
        
        foreach (var podLight in _podLightCollection)
        {
            var time = Mathf.Max(0, _stateTimer - podLight.timeOffset);

            var runtime = (transitionTime + gap) * 2;
            // A light is on for the first half of each period and off for the second; with a
            // period of 0.4, time 0.25 gives 0.625, so the target is off, and time 0.1 gives 0.25,
            // so it is on.
            var intensity = time % runtime / runtime < 0.5f && !_keyIsAboveSwitch ? 1 : 0;

            podLight.MoveToEmit(intensity, delta, ref emission, ref emissionColor);

            if (_keyIsAboveSwitch && podLight.frac < 1)
                allLightsAreFull = false;
        }

        if (allLightsAreFull)
        {
            SetComplete();
        }
    }

    private void SetComplete ()
    {
        _stateTimer = 0;
        _state = State.Complete;
    }

    private void OnKeyInPlace ()
    {
        // Fallback in case something goes wrong
        foreach (var podLight in _podLightCollection)
            podLight.MoveToEmit(1, 1, ref emission, ref emissionColor);

        // Every light is already full by this point, and leaving WaitingForKey stops Update from
        // changing them again.
        if (_state != State.Complete)
            SetComplete();
    }
}
