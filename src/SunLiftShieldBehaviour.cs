/*
 * Drives a shield built from plate objects grouped under parent transforms: it animates them
 * between a hidden and a revealed state, sends a ripple through them when one is struck, and turns
 * the whole shield in fixed steps. Start builds a Plate record with its own cloned material for
 * each child of every group, orders each group's plates by angle, and assigns staggered reveal
 * delays before parking everything hidden. Reveal and Hide, called directly or from the player
 * entering or leaving a trigger, set per-plate transition targets. Update advances those targets
 * each frame through a four-state machine that settles in Ready or Hidden. Plate impacts, bullet
 * switches and fired bullets feed separate timers that Update applies after the state step, so hit
 * animations overwrite that frame's state-driven position, scale and emission.
 */
using System.Collections.Generic;
using UnityEngine;
using Gameplay;

public class SunLiftShieldBehaviour : MonoBehaviour
{
    [SerializeField] private Transform shield = null;
    /// <summary>
    /// Each group's direct children become plates, and a group's index here is its index in
    /// _plateCollections.
    /// </summary>
    [SerializeField] private Transform[] groups = null;

    [Header("TRIGGER")]
    [Space]

    [SerializeField] private bool useTrigger = false;
    /// <summary>
    /// Only its enter and exit events are used, and only when useTrigger is set; with a null
    /// trigger the shield responds to direct Reveal and Hide calls alone.
    /// </summary>
    [SerializeField] private CollisionEvents trigger = null;

    [Header("BULLETS AND SWITCHES")]
    [Space]

    [SerializeField] private bool rotateWhenSwitchIsHit = false;
    /// <summary>
    /// Fired bullets are ignored while the shield is Hidden; switch hits are not gated by state.
    /// </summary>
    [SerializeField] private bool rotateWhenBulletIsFired = false;

    [Space]
    [SerializeField] private BulletSwitch[] bulletSwitches = null;

    [Header("ANIMATION")]
    [Space]

    [SerializeField] private float shieldRotationSpeed = 0f;
    /// <summary>
    /// Degrees added to the shield's Y angle per switch hit or fired bullet, eased over
    /// rotationDuration seconds with rotationCurve.
    /// </summary>
    [SerializeField] private float rotationAmount = 90f;
    [SerializeField] private float rotationDuration = 0.3f;
    [SerializeField] private AnimationCurve rotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    /// <summary>
    /// Degrees per second each plate spins about its local X axis while revealing, ready or hiding.
    /// </summary>
    [SerializeField] private float plateRotationSpeed = 1f;

    [Header("REVEAL")]
    [Space]

    [SerializeField, Min(0.0001f)] private float revealDuration = 0.5f;
    /// <summary>
    /// Seconds of stagger per middle-out rank, scaled by a random 0.6 to 1 factor in
    /// InitializeAndSortPlates.
    /// </summary>
    [SerializeField, Min(0f)] private float revealDelay = 0.005f;
    /// <summary>
    /// Starting plate spin speed during Reveal, blended toward plateRotationSpeed in RotatePlates.
    /// </summary>
    [SerializeField] private float revealPlateRotationSpeed = 1f;
    [SerializeField] private Color revealEmission = Color.white;
    [SerializeField] private AnimationCurve revealMoveCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [SerializeField] private AnimationCurve revealScaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [SerializeField] private AnimationCurve revealEmissionCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    [Header("HIT")]
    [Space]

    [SerializeField] private float hitDuration = 0.2f;
    /// <summary>
    /// Seconds of hit delay per plate of index distance from the struck plate, doubled and scaled
    /// by a random 0.8 to 1.
    /// </summary>
    [SerializeField] private float hitDelay = 0.005f;
    [SerializeField] private Color hitEmission = Color.white;
    [SerializeField] private AnimationCurve hitMoveCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 1f);
    [SerializeField] private AnimationCurve hitScaleCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 1f);
    [SerializeField] private AnimationCurve hitEmissionCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    [Header("Audio")]
    [Space]

    public AudioSourceController audHit;

    [Header("RUMBLE")]
    [Space]

    [SerializeField] private RumbleSettings hitRumble = null;

    /// <summary>
    /// Scale given to hidden plates; LerpScale still floors every axis at float.Epsilon.
    /// </summary>
    private static readonly Vector3 nearZero = Vector3.one * 0.001f;

    /// <summary>
    /// Cached shader property ID so per-frame SetColor calls skip the string lookup.
    /// </summary>
    private static readonly int Emission = Shader.PropertyToID("_EmissionColor");

    /// <summary>
    /// One plate list per entry in groups, at the same index, ordered by the rotation and
    /// middle-out pass in InitializeAndSortPlates.
    /// </summary>
    private List<Plate>[] _plateCollections;

    /// <summary>
    /// Stays Unknown, the enum default, until Start calls SetStateHidden.
    /// </summary>
    private State _state;
    /// <summary>
    /// Seconds since the last state change; RotatePlates reads it to blend spin speed during
    /// Reveal.
    /// </summary>
    private float _stateTimer;
    /// <summary>
    /// Set by OnPlateHit and cleared by UpdateHit once every plate's hit animation has finished.
    /// </summary>
    private bool _wasHit;
    private float _startRotationY;
    private bool _rotationActive;
    /// <summary>
    /// Step rotations requested since Start; the shield's base angle is this count minus one, times
    /// rotationAmount.
    /// </summary>
    private int _rotationCounter;
    private float _rotationTimer;

    void Start()
    {
        if (trigger != null)
        {
            trigger.OnTriggerEnterEvent += OnTriggerEntered;
            trigger.OnTriggerExitEvent += OnTriggerExited;
        }
        foreach (BulletSwitch bulletSwitch in bulletSwitches)
        {
            bulletSwitch.switchActivated += OnBulletSwitchHit;
        }
        Globals.bulletAbility.bulletFired += OnBulletFired;

        // Captured before any step rotation, so every step angle is measured from the authored
        // pose.
        _startRotationY = shield.localRotation.eulerAngles.y;

        // Must run before SetStateHidden, which walks _plateCollections and would throw on a null
        // array.
        InitializeAndSortPlates();
        SetStateHidden();
    }

    void OnDestroy()
    {
        // Each plate owns a material cloned in InitializeAndSortPlates, so it is destroyed here;
        // impactHandler is the same delegate instance that was added, which lets the removal
        // match.
        foreach (List<Plate> plateCollection in _plateCollections)
        {
            foreach (Plate plate in plateCollection)
            {
                if (plate.material != null)
                {
                    Destroy(plate.material);
                }
                if (plate.bulletTarget != null && plate.impactHandler != null)
                {
                    plate.bulletTarget.OnBulletImpact -= plate.impactHandler;
                }
            }
        }
        if (trigger != null)
        {
            trigger.OnTriggerEnterEvent -= OnTriggerEntered;
            trigger.OnTriggerExitEvent -= OnTriggerExited;
        }
        foreach (BulletSwitch bulletSwitch in bulletSwitches)
        {
            bulletSwitch.switchActivated -= OnBulletSwitchHit;
        }
        // Start subscribes without this check, so there it needs bulletAbility to be set.
        if (Globals.bulletAbility != null)
        {
            Globals.bulletAbility.bulletFired -= OnBulletFired;
        }
    }

    private void InitializeAndSortPlates()
    {
        _plateCollections = new List<Plate>[groups.Length];

        for (int g = 0; g < groups.Length; g++)
        {
            List<Plate> plates = new(groups[g].childCount);

            for (int c = 0; c < groups[g].childCount; c++)
            {
                Transform child = groups[g].GetChild(c);
                // Every child needs a Renderer, because the sharedMaterial read below dereferences
                // it.
                Renderer renderer = child.GetComponent<Renderer>();
                Vector3 startPos = child.localPosition;
                // Angle around the group's Y axis measured from +Z toward +X; negative results are
                // shifted by 2π, so all angles lie in [0, 2π). A plate at x = -1, z = 0 gives
                // -π/2, stored as 3π/2.
                float angleInShield = Mathf.Atan2(startPos.x, startPos.z);
                if (angleInShield < 0f)
                {
                    angleInShield = (2f * Mathf.PI) + angleInShield;
                }
                Plate plate = new()
                {
                    transform = child,
                    startPosition = startPos,
                    startRotation = child.localRotation,
                    startScale = child.localScale,
                    material = new Material(renderer.sharedMaterial),
                    angleInShield = angleInShield
                };
                // Assigning the clone as sharedMaterial gives each plate its own emission value
                // without touching the asset other renderers share.
                renderer.sharedMaterial = plate.material;
                plate.defaultEmission = plate.material.GetColor(Emission);
                if (plate.transform.TryGetComponent(out BulletAbilityBulletTarget bulletTarget))
                {
                    plate.bulletTarget = bulletTarget;
                    // The lambda captures this iteration's Plate instance, and it is stored so
                    // OnDestroy can remove the same delegate.
                    plate.impactHandler = (_) => OnPlateHit(plate);
                    plate.bulletTarget.OnBulletImpact += plate.impactHandler;
                }
                plates.Add(plate);
            }

            plates.Sort((x, y) => x.angleInShield.CompareTo(y.angleInShield));

            // Scans each neighbouring pair, including the wrap from the last plate back to the
            // first, and keeps the pair with the largest difference, after π is subtracted from
            // any difference above π.
            float largestDelta = 0;
            int lower = 0;
            int higher = plates.Count - 1;
            int totalCount = plates.Count;
            for (int i = 0; i < totalCount; i++)
            {
                float delta = Mathf.Abs(plates[i].angleInShield - plates[(i + 1) % totalCount].angleInShield);
                if (delta > Mathf.PI)
                {
                    delta -= Mathf.PI;
                }
                if (delta > largestDelta)
                {
                    largestDelta = delta;
                    lower = delta > Mathf.PI ? (i - 1) % totalCount : (i + 1) % totalCount;
                    higher = i;
                }
            }
            // For sorted angles 0.5, 1.0 and 2.0 the differences are 0.5, 1.0 and |2.0 - 0.5| =
            // 1.5. The wrap pair wins with lower = 0 and higher = 2, so rotateTo = 2 and the list
            // becomes 2.0, 0.5, 1.0.
            int rotateTo = lower > higher ? lower : higher;

            // Rotating left by rotateTo keeps the circular order but makes plate rotateTo the
            // first entry; zero leaves the list unchanged.
            if (rotateTo > 0)
            {
                List<Plate> rotatedPlates = new(totalCount);
                for (int i = 0; i < totalCount; i++)
                {
                    rotatedPlates.Add(plates[(i + rotateTo) % totalCount]);
                }
                plates = rotatedPlates;
            }

            // Ranks plates from the middle of the list outward, alternating sides. Rank i gets a
            // delay of i * revealDelay times a random factor, so the middle plate starts at once
            // and the ends start last; with five plates the ranks visit indices 2, 1, 3, 0, 4.
            for (int i = 0; i < totalCount; i++)
            {
                Plate plate = GetPlateMiddleOut(i, plates);
                if (plate != null)
                {
                    plate.revealDelay = i * revealDelay * UnityEngine.Random.Range(0.6f, 1f);
                }
            }

            _plateCollections[g] = plates;
        }
    }

    /// <summary>
    /// Even ranks map to middle + index/2 and odd ranks to middle - index/2 - 1. With four plates
    /// middle = 2, and ranks 0 to 3 give 2, 1, 3, 0; out-of-range results return null.
    /// </summary>
    private Plate GetPlateMiddleOut(int index, List<Plate> plates)
    {
        int middle = plates.Count / 2;
        int halfIndex = index / 2;
        int middleOut = index % 2 == 0 ? middle + halfIndex : middle - halfIndex - 1;
        if (middleOut < 0 || middleOut > plates.Count - 1)
        {
            return null;
        }
        return plates[middleOut];
    }

    private void OnBulletSwitchHit()
    {
        if (rotateWhenSwitchIsHit == false)
        {
            return;
        }
        StartRotateShield();
    }

    private void OnBulletFired()
    {
        if (_state == State.Hidden)
        {
            return;
        }
        if (rotateWhenBulletIsFired == false)
        {
            return;
        }
        StartRotateShield();
    }

    /// <summary>
    /// Each call adds one step and restarts the easing. Because the base angle is (counter - 1) *
    /// rotationAmount, a call during an unfinished step jumps to that step's end: with 90 degrees,
    /// a second call at 45 moves the shield to about 90 and eases on toward 180.
    /// </summary>
    private void StartRotateShield()
    {
        _rotationCounter++;
        _rotationActive = true;
        _rotationTimer = 0f;
    }

    /// <summary>
    /// Only the struck plate's collection is scheduled. Every plate there restarts its hit after a
    /// negative delay proportional to its index distance; with hitDelay 0.005, a plate three places
    /// away waits 3 * 0.005 * 2 * (0.8 to 1), about 0.024 to 0.03 seconds.
    /// </summary>
    private void OnPlateHit(Plate plate)
    {
        foreach (List<Plate> plateCollection in _plateCollections)
        {
            int index = plateCollection.IndexOf(plate);
            if (index != -1)
            {
                for (int i = 0; i < plateCollection.Count; i++)
                {
                    int distance = i < index ? index - i : i - index;
                    plateCollection[i].hitComplete = false;
                    plateCollection[i].hitTime = -(distance * hitDelay * 2f * UnityEngine.Random.Range(0.8f, 1f));
                }
                _wasHit = true;
            }
        }
        // Rumble and audio run on every call; UpdateHit stops the audio when the wave ends.
        if (hitRumble != null)
        {
            RumbleManager.Rumble(hitRumble, gameObject);
        }
        Audio.Play(audHit, this);
    }

    /// <summary>
    /// Snaps every plate back to its authored position and rotation at near-zero scale and restores
    /// its emission. It marks both animations finished and deactivates the groups so the plates are
    /// not shown.
    /// </summary>
    public void SetStateHidden()
    {
        foreach (List<Plate> plateCollection in _plateCollections)
        {
            foreach (Plate plate in plateCollection)
            {
                plate.transform.localPosition = plate.startPosition;
                plate.transform.localRotation = plate.startRotation;
                plate.transform.localScale = nearZero;
                plate.transitionComplete = true;
                plate.hitComplete = true;
                plate.material.SetColor(Emission, plate.defaultEmission);
            }
        }
        foreach (Transform group in groups)
        {
            group.gameObject.SetActive(false);
        }
        _stateTimer = 0f;
        _state = State.Hidden;
    }

    /// <summary>
    /// Starts each plate's hide from its current pose, so a hide can interrupt a reveal midway; the
    /// negative start time reuses the middle-out reveal delays.
    /// </summary>
    public void SetStateHide()
    {
        foreach (List<Plate> plateCollection in _plateCollections)
        {
            foreach (Plate plate in plateCollection)
            {
                plate.transitionPosition = plate.transform.localPosition;
                plate.transitionRotation = plate.transform.localRotation;
                plate.transitionScale = plate.transform.localScale;
                plate.transitionTime = -plate.revealDelay;
                plate.transitionComplete = false;
            }
        }
        _stateTimer = 0f;
        _state = State.Hide;
    }

    public void SetStateReveal()
    {
        foreach (List<Plate> plateCollection in _plateCollections)
        {
            foreach (Plate plate in plateCollection)
            {
                // Coming from Hidden, the plates fly out from the group origin; otherwise, as when
                // reversing a hide, they continue from where they are.
                plate.transitionPosition = _state == State.Hidden ? Vector3.zero : plate.transform.localPosition;
                plate.transitionRotation = plate.transform.localRotation;
                plate.transitionScale = plate.transform.localScale;
                plate.transitionTime = -plate.revealDelay;
                plate.transitionComplete = false;
            }
        }
        foreach (Transform group in groups)
        {
            group.gameObject.SetActive(true);
        }
        _stateTimer = 0f;
        _state = State.Reveal;
    }

    public void SetStateReady()
    {
        _stateTimer = 0f;
        _state = State.Ready;
    }

    void Update()
    {
        // Incremented before dispatch; a SetState call inside the dispatch resets it for the new
        // state.
        _stateTimer += Time.deltaTime;

        switch (_state)
        {
            case State.Hidden:
                UpdateHidden();
                break;

            case State.Hide:
                UpdateHide();
                break;

            case State.Reveal:
                UpdateReveal();
                break;

            case State.Ready:
                UpdateReady();
                break;
        }

        if (shieldRotationSpeed != 0f)
        {
            foreach (Transform group in groups)
            {
                group.localRotation *= Quaternion.AngleAxis(shieldRotationSpeed * Time.deltaTime, Vector3.up);
            }
        }

        if (_rotationActive)
        {
            _rotationTimer += Time.deltaTime;
            // Example: start 0, counter 3, amount 90 and a curve value of 0.5 give 0 + 180 + 45 =
            // 225 degrees. The frame whose timer passes rotationDuration is still applied, and
            // then the flag clears.
            float progress = rotationCurve.Evaluate(_rotationTimer / rotationDuration);
            float rotationY = _startRotationY + ((_rotationCounter - 1) * rotationAmount) + (progress * rotationAmount);
            shield.localRotation = Quaternion.Euler(0f, rotationY, 0f);
            if (_rotationTimer >= rotationDuration)
            {
                _rotationActive = false;
            }
        }

        // Runs after the state update, so a plate mid-hit shows the hit pose and emission instead
        // of the reveal or hide values written this frame.
        UpdateHit();
    }

    /// <summary>
    /// Hidden plates are left untouched; RotatePlates is not called here, so they do not spin.
    /// </summary>
    private void UpdateHidden()
    {
        // NOP.
    }

    /// <summary>
    /// Plates wait while transitionTime is negative, then move toward their authored position and
    /// shrink from the captured scale to nearZero along the reveal curves; emission is not changed.
    /// The state becomes Hidden only once every plate completes.
    /// </summary>
    private void UpdateHide()
    {
        bool complete = true;

        foreach (List<Plate> plateCollection in _plateCollections)
        {
            foreach (Plate plate in plateCollection)
            {
                if (plate.transitionComplete == false)
                {
                    plate.transitionTime += Time.deltaTime;
                    if (plate.transitionTime < 0f)
                    {
                        complete = false;
                        continue;
                    }

                    float progress = Mathf.Min(1f, plate.transitionTime / revealDuration);
                    float moveProgress = revealMoveCurve.Evaluate(progress);
                    plate.transform.localPosition = Vector3.LerpUnclamped(plate.transitionPosition, plate.startPosition, moveProgress);
                    // Negative curve values are floored at zero so overshoot cannot grow a plate
                    // past its captured scale.
                    plate.transform.localScale = LerpScale(plate.transitionScale, nearZero, Mathf.Max(0f, revealScaleCurve.Evaluate(progress)));

                    if (progress >= 1f)
                    {
                        plate.transitionComplete = true;
                    }
                    else
                    {
                        complete = false;
                    }
                }
            }
        }

        RotatePlates();

        if (complete)
        {
            SetStateHidden();
        }
    }

    /// <summary>
    /// Works like UpdateHide but grows toward the authored scale and blends emission toward
    /// revealEmission by revealEmissionCurve. The default curve runs 1 to 0, so plates flash and
    /// fade back; when every plate completes, the state becomes Ready.
    /// </summary>
    private void UpdateReveal()
    {
        bool complete = true;

        foreach (List<Plate> plateCollection in _plateCollections)
        {
            foreach (Plate plate in plateCollection)
            {
                if (plate.transitionComplete == false)
                {
                    plate.transitionTime += Time.deltaTime;
                    if (plate.transitionTime < 0f)
                    {
                        complete = false;
                        continue;
                    }

                    // Clamping to 1 makes the final frame write the curves' end values.
                    float progress = Mathf.Min(1f, plate.transitionTime / revealDuration);
                    float moveProgress = revealMoveCurve.Evaluate(progress);
                    plate.transform.localPosition = Vector3.LerpUnclamped(plate.transitionPosition, plate.startPosition, moveProgress);
                    plate.transform.localScale = LerpScale(plate.transitionScale, plate.startScale, revealScaleCurve.Evaluate(progress));
                    Color newEmission = Color.LerpUnclamped(plate.defaultEmission, revealEmission, revealEmissionCurve.Evaluate(progress));
                    plate.material.SetColor(Emission, newEmission);

                    if (progress >= 1f)
                    {
                        plate.transitionComplete = true;
                    }
                    else
                    {
                        complete = false;
                    }
                }
            }
        }

        RotatePlates();

        if (complete)
        {
            SetStateReady();
        }
    }

    private void UpdateReady()
    {
        RotatePlates();
    }

    /// <summary>
    /// Hit motion runs from the group origin to the authored position and from nearZero to the
    /// authored scale, while emission blends toward hitEmission. Progress is not clamped here, so
    /// the final frame can evaluate the curves past 1.
    /// </summary>
    private void UpdateHit()
    {
        if (_wasHit == false)
        {
            return;
        }

        bool allHit = true;

        foreach (List<Plate> plateCollection in _plateCollections)
        {
            foreach (Plate plate in plateCollection)
            {
                if (plate.hitComplete == false)
                {
                    plate.hitTime += Time.deltaTime;
                    if (plate.hitTime < 0f)
                    {
                        allHit = false;
                        continue;
                    }

                    float progress = plate.hitTime / hitDuration;
                    plate.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero, plate.startPosition, hitMoveCurve.Evaluate(progress));
                    plate.transform.localScale = LerpScale(nearZero, plate.startScale, hitScaleCurve.Evaluate(progress));
                    Color newEmission = Color.LerpUnclamped(plate.defaultEmission, hitEmission, Mathf.Max(0f, hitEmissionCurve.Evaluate(progress)));
                    plate.material.SetColor(Emission, newEmission);

                    if (progress >= 1f)
                    {
                        plate.hitComplete = true;
                    }
                    else
                    {
                        allHit = false;
                    }
                }
            }
        }

        if (allHit)
        {
            // The flag clears only after all plates finish, so overlapping hits share one pass;
            // each new hit reschedules its collection.
            _wasHit = false;
            Audio.Stop(audHit, this);
        }
    }

    /// <summary>
    /// During Reveal, spin speed eases with SmoothStep from revealPlateRotationSpeed to
    /// plateRotationSpeed over revealDuration plus revealDelay per plate, counting only the first
    /// group's plates. With 0.5 s, 0.005 s and 20 plates, that window is 0.6 s.
    /// </summary>
    private void RotatePlates()
    {
        Quaternion plateRotation;
        if (_state == State.Reveal)
        {
            int plateCount = _plateCollections[0].Count;
            float totalRevealDuration = revealDuration + (revealDelay * plateCount);
            float revealPlateRotationProgress = Mathf.SmoothStep(0f, 1f, _stateTimer / totalRevealDuration);
            float rotationSpeed = Mathf.Lerp(revealPlateRotationSpeed, plateRotationSpeed, revealPlateRotationProgress);
            plateRotation = Quaternion.AngleAxis(rotationSpeed * Time.deltaTime, Vector3.right);
        }
        else
        {
            plateRotation = Quaternion.AngleAxis(plateRotationSpeed * Time.deltaTime, Vector3.right);
        }
            
        foreach (List<Plate> plateCollection in _plateCollections)
        {
            foreach (Plate plate in plateCollection)
            {
                // Post-multiplying turns each plate about its own local X axis.
                plate.transform.localRotation *= plateRotation;
            }
        }
    }

    private void OnTriggerEntered(Collider coll)
    {
        if (useTrigger == false)
        {
            return;
        }
        // The layer is resolved by name on each call; colliders on other layers are ignored.
        if (coll.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            Reveal();
        }
    }

    private void OnTriggerExited(Collider coll)
    {
        if (useTrigger == false)
        {
            return;
        }
        if (coll.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            Hide();
        }
    }

    /// <summary>
    /// Ignored when already hidden or hiding, so repeated exits do not restart the transition
    /// timers.
    /// </summary>
    public void Hide()
    {
        if (_state != State.Hidden && _state != State.Hide)
        {
            SetStateHide();
        }
    }

    /// <summary>
    /// Ignored when already revealing or ready, so repeated entries do not restart the transition
    /// timers.
    /// </summary>
    public void Reveal()
    {
        if (_state != State.Reveal && _state != State.Ready)
        {
            SetStateReveal();
        }
    }

    // prevents invalid scales
    public static Vector3 LerpScale(Vector3 a, Vector3 b, float t)
    {
        // The unclamped lerp lets t below 0 or above 1 overshoot. Each axis is then floored at
        // float.Epsilon, so the scale is never zero or negative.
        Vector3 min = Vector3.LerpUnclamped(a, b, t);
        return new Vector3(Mathf.Max(float.Epsilon, min.x), Mathf.Max(float.Epsilon, min.y), Mathf.Max(float.Epsilon, min.z));
    }

    /// <summary>
    /// Per-plate record: authored pose and emission, the pose captured when a transition starts,
    /// and timers whose negative values mean the plate is still waiting out its delay.
    /// </summary>
    private class Plate
    {
        public Transform transform = null;
        public Vector3 startPosition;
        public Quaternion startRotation;
        public Vector3 startScale;
        public Material material;
        public Color defaultEmission;
        public BulletAbilityBulletTarget bulletTarget;

        public float transitionTime;
        public Vector3 transitionPosition;
        public Quaternion transitionRotation;
        public Vector3 transitionScale;
        public float revealDelay;

        public float hitTime;
        /// <summary>
        /// Both start true, so a plate stays idle until a transition or a hit schedules it.
        /// </summary>
        public bool transitionComplete = true;
        public bool hitComplete = true;
        /// <summary>
        /// Radians in [0, 2π) around the group, used only for ordering.
        /// </summary>
        public float angleInShield;
        public System.Action<Bullet> impactHandler;
    }

    /// <summary>
    /// Hidden and Ready are resting states; Hide and Reveal run until every plate finishes, then
    /// switch to Hidden and Ready.
    /// </summary>
    private enum State
    {
        Unknown,
        Hidden,
        Hide,
        Reveal,
        Ready
    }
}
