/*
 * Shows a decorative egg shell with no orb. A random 1.5 to 3.5 s after the hologram ability is
 * unlocked in its universe, the shell appears, rises as it grows along growCurve and wobbles in
 * scale.
 */
using UnityEngine;

public class OrbEggBackground : MonoBehaviour
{
    public bool startActive;
    public GameObject shellObject;
    public AnimationCurve growCurve;
    public float orbGrowSpeedSCale = 1;
    /// <summary>
    /// 1000 keeps the growth branch off until AbilityUnlocked sets the timer to zero.
    /// </summary>
    private float growEggTimer = 1000;
    private float _wobbleSpeed;
    private float _scaleSpeed;
    private float _eggTargetScale;
    private float _currentEggScale;

    Universe universe;
    Orb hologramOrb;

    bool abilityUnlocked;
    bool delayFirstEggBlowUpActive;
    float firstDelayTarget;
    float firstDelayTimer;

    Vector3 _shellInitialPosition;
    Transform shellObject_Transform;

    void Start()
    {
        universe = Universe.GetUniverseInParent(gameObject);
        hologramOrb = Globals.orbHologramAbility.GetOrb();
        shellObject_Transform = shellObject.transform;
        _shellInitialPosition = shellObject_Transform.localPosition;

        if (Application.isEditor)
        {
            shellObject.gameObject.AddComponent<Annotation>().type = Annotation.Type.Custom;
        }

        shellObject.SetActive(false);

        // Random values per egg, so eggs wobble and grow out of step with each other.
        _wobbleSpeed = UnityEngine.Random.Range(1f, 3f);
        _scaleSpeed = UnityEngine.Random.Range(2f, 3f);
    }

    public void AbilityUnlocked()
    {
        _eggTargetScale = 1f;
        growEggTimer = 0;

        abilityUnlocked = true;
        shellObject.SetActive(true);
    }

    private void Update()
    {
        bool isInSameUniverse = Globals.warpManager.GetCurrentUniverse() == universe;

        if (isInSameUniverse)
        {
            if (!abilityUnlocked && !delayFirstEggBlowUpActive && hologramOrb.IsAbilityUnlocked())
            {
                delayFirstEggBlowUpActive = true;
                firstDelayTarget = UnityEngine.Random.Range(1.5f, 3.5f);
            }

            if (delayFirstEggBlowUpActive)
            {
                firstDelayTimer += Time.deltaTime;
                if (firstDelayTimer > firstDelayTarget)
                {
                    delayFirstEggBlowUpActive = false;

                    AbilityUnlocked();
                }
            }

            if (growEggTimer < 20)
            {
                // The timer advances 0.3 × orbGrowSpeedSCale per second, and the curve is sampled
                // at timer × _scaleSpeed. With a scale of 1 and _scaleSpeed 2, the curve input
                // grows by 0.6 per second, and growth stops once the timer reaches 20 (about 67
                // s).
                growEggTimer += Time.deltaTime * 0.3f * orbGrowSpeedSCale;
                _currentEggScale = growCurve.Evaluate(growEggTimer * _scaleSpeed);
                // 0 at scale 1 or more, and 1 at scale 0.1 or less, so the shell sinks up to one
                // unit while small. At scale 0.55 it sits 0.5 units down.
                float materialValue = Mathf.InverseLerp(1.0f, 0.1f, _currentEggScale);

                shellObject_Transform.localPosition = _shellInitialPosition + (Vector3.down * materialValue);
            }

            if (isInSameUniverse && _currentEggScale > 0)
            {
                // Adds a scale wobble of ±0.066 on top of the grown scale.
                float wobble = Mathf.Sin(Time.time * _wobbleSpeed) * 0.066f;
                shellObject_Transform.localScale = Vector3.one * (_currentEggScale + wobble);
            }
        }
    }
}
