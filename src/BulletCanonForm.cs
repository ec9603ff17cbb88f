/*
 * Drives the look and sound of a boss cannon form. Public calls such as StartCharge, Shoot,
 * Shield, Deflect and Defeat play an Animator state and set `state`. LateUpdate then combines that
 * state, the Animator's current state and values read from `sunLiftBullet` to spin and shake the
 * pods and barrels, scroll and recolour per-instance pod materials, blink, flash the light and
 * fade the volume light. Each `Speed` field eases one animated quantity toward a target picked by
 * the current state. Start must run before the first LateUpdate, because it creates the copied
 * materials and records the base values that LateUpdate blends toward.
 */
using System;
using UnityEngine;

public class BulletCanonForm : MonoBehaviour
{
    [SerializeField] Animator animator;
    [SerializeField] SunLiftBullet sunLiftBullet;

    [Header("ANIMATION")]
    [Space]
    [SerializeField] Transform orb;
    [SerializeField] Transform podParent;
    [SerializeField] Transform barrelParent;
    [SerializeField] Transform[] pods;
    [SerializeField] Transform[] barrels;
    [SerializeField] float podsShakeFrequency = 30f;
    [Space]
    [SerializeField] Speed podSpinSpeed;
    [SerializeField] Speed podsRotation;
    [SerializeField] Speed barrelSpinSpeed;
    [SerializeField] Speed barrelsMovement;
    [SerializeField] Speed emissionSpeed;
    [SerializeField] Speed podsShake;
    [Space]
    [SerializeField] Transform hitLocator;
    /// <summary>
    /// Sampled with the Deflect animation's normalized time and scaled by `_deflectDistance`. The
    /// default curve runs from 1 down to 0, so the form starts pushed back the full distance along
    /// +z and eases back to `_initialPosition`.
    /// </summary>
    [SerializeField] AnimationCurve deflectAdvanceCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
    /// <summary>
    /// Swapped in only once the charge is complete and shield emission has fully ramped up.
    /// Otherwise the original texture captured in Start is restored.
    /// </summary>
    [SerializeField] Texture emissionFullTexture;

    [Header("GRAPHICS")]
    [Space]
    [SerializeField, ColorUsage(false, true)] Color shieldEmissionColor = Color.white;
    [Space]
    [SerializeField] Light light;
    [SerializeField] Renderer volumeLight;
    [Space]
    [SerializeField] ParticleSystem deflectParticles;
    [SerializeField] ParticleSystem deflectFailParticles;
    [SerializeField] ParticleSystem defeatParticles;

    /// <summary>
    /// Charge progress from 0 to 1. It moves by `deltaTime / _chargeDuration` per frame, so a full
    /// charge or discharge takes `_chargeDuration` seconds.
    /// </summary>
    float _charge;
    /// <summary>
    /// Starts above zero so the division in LateUpdate has a valid divisor before StartCharge runs.
    /// StartCharge clamps to the same minimum.
    /// </summary>
    float _chargeDuration = 0.001f;
    /// <summary>
    /// The pod and barrel spins accumulate here and are written back as the parent's local
    /// rotation.
    /// </summary>
    Quaternion _podRotation = Quaternion.identity;
    Quaternion _barrelRotation = Quaternion.identity;
    /// <summary>
    /// One copied material per pod, so the colour and offset edits never touch the shared asset.
    /// OnDestroy destroys these copies.
    /// </summary>
    Material[] _podMaterials;
    /// <summary>
    /// Reveal progress from 0 to 1. It follows the Reveal and Hide animations and is squared when
    /// it blends the base colours in.
    /// </summary>
    float _materialFrac;
    /// <summary>
    /// Target values read from the first pod's material in Start. All pods are faded toward these
    /// same values.
    /// </summary>
    Color _baseColor;
    Color _specColor;
    float _smoothness;
    Color _emissionColor;
    float _lightIntensity;
    /// <summary>
    /// Ramp from 0 to 1 of the shield colour inside the emission blend.
    /// </summary>
    float _shieldEmissionFrac;
    /// <summary>
    /// Counts down from `flashTime` after a deflect, and drives the emission boost and the light
    /// intensity.
    /// </summary>
    float _flashTimeRemaining;
    const float flashTime = 0.5f;
    /// <summary>
    /// Requests a material rewrite on this frame. State-changing calls set it, and it is cleared at
    /// the end of LateUpdate.
    /// </summary>
    bool _updateMaterials;
    float _nextBlinkTime;
    bool _isBlink;
    /// <summary>
    /// World distance the form is pushed back during the Deflect animation. DeflectFail sets it to
    /// 0, so a failed deflect does not move the form.
    /// </summary>
    float _deflectDistance;
    Vector3 _initialPosition;

    Texture _emissionTexture;
    Material _volumeLightMaterial;
    Color _volumeLightStartColor;
    /// <summary>
    /// Fade from 0 to 1 of the volume light toward its starting colour.
    /// </summary>
    float _volumeLightColorFrac;

    [Header("AUDIO")]
    public AudioSourceController audCannonCharge;

    [Space]
    public AudioSourceController audLaserBeam;
    AudioParameter paramLaserVolume;
    public AudioEnv laserBeamAmpEnvelope;
    public AudioSourceController audBossParticles;

    [Space]
    [FMODUnity.ParamRef]
    public string paramLaserDirection;
    AudioParameterGlobal globalParamLaserDir;
    /// <summary>
    /// Comparing these two flags lets HandleDirAudioParam write the global parameter only on a
    /// change.
    /// </summary>
    bool currentlyMovingTowardsPlayer = false;
    bool previouslyMovingTowardsPlayer = false;

    [Space]
    public AudioSourceController audPlayerDeflect;
    AudioParameter paramDeflectCount;
    public AudioSourceController audPlayerDeflactFinal;

    [Space]
    public AudioSourceController audDeflectFail;
    public AudioSourceController audBulletHitsPlayer;

    [Space]
    public AudioSourceController audBossDefeated;

    public Transform orbTransform => orb;
    public State state { get; private set; }
    /// <summary>
    /// Scales the shield emission by `(1 - cooldown)`. A value of 0 leaves it at full strength and
    /// 1 removes it.
    /// </summary>
    public float cooldown { get; set; }

    /// <summary>
    /// Counts deflects and is sent to the deflect sound's parameter. Defeat resets it.
    /// </summary>
    int deflectCount;

    void Start()
    {
        paramDeflectCount = new AudioParameter(audPlayerDeflect, "boss_deflect_count", this);

        animator.keepAnimatorStateOnDisable = true;
        _initialPosition = transform.position;

        // Each pod gets its own material copy with a random vertical emission offset, so the
        // scrolling patterns do not line up between pods.
        _podMaterials = new Material[pods.Length];
        for (int i = 0; i < _podMaterials.Length; i++)
        {
            var r = pods[i].GetComponent<Renderer>();
            _podMaterials[i] = new Material(r.sharedMaterial);
            _podMaterials[i].SetTextureOffset(Props.Emission, new Vector2(0f, UnityEngine.Random.Range(0f, 1f)));
            r.sharedMaterial = _podMaterials[i];
        }
        _baseColor = _podMaterials[0].GetColor(Props.BaseColor);
        _specColor = _podMaterials[0].GetColor(Props.SpecColor);
        _smoothness = _podMaterials[0].GetFloat(Props.Smoothness);
        _emissionColor = _podMaterials[0].GetColor(Props.EmissionColor);
        _emissionTexture = _podMaterials[0].GetTexture(Props.Emission);
        // Blacks out every pod so the form stays invisible until the Reveal animation raises
        // `_materialFrac`.
        foreach (Material m in _podMaterials)
        {
            m.SetColor(Props.BaseColor, Color.black);
            m.SetColor(Props.SpecColor, Color.black);
            m.SetFloat(Props.Smoothness, 0f);
            m.SetColor(Props.EmissionColor, Color.black);
        }

        //Setup bossfight particle system target
        audBossParticles.transformToFollow = sunLiftBullet.sunBossTarget;

        //Setup bossfight param targets
        if (AudioSystem.instance != null)
        {
            globalParamLaserDir = AudioSystem.instance.GetGlobalParameter(paramLaserDirection);
        }

        // The authored light intensity becomes the peak of the deflect flash, and the light starts
        // dark.
        _lightIntensity = light.intensity;
        light.intensity = 0f;
        paramLaserVolume = new AudioParameter(audLaserBeam, "volume", this);

        // A private copy of the volume light material starts black and fades in through
        // `_volumeLightColorFrac`.
        _volumeLightMaterial = new Material(volumeLight.sharedMaterial);
        volumeLight.sharedMaterial = _volumeLightMaterial;
        _volumeLightStartColor = _volumeLightMaterial.color;
        _volumeLightMaterial.color = Color.black;
    }

    void Update()
    {
        // Copies the laser volume envelope into the FMOD volume parameter only while the envelope
        // is running.
        if (laserBeamAmpEnvelope.IsRunning())
        {
            paramLaserVolume.Set(laserBeamAmpEnvelope.EvaluateEnvelope());
        }

        HandleDirAudioParam();
    }

    void OnDestroy()
    {
        for (int i = 0; i < _podMaterials.Length; i++)
        {
            Destroy(_podMaterials[i]);
        }

        if (_volumeLightMaterial)
        {
            Destroy(_volumeLightMaterial);
        }
    }

    void LateUpdate()
    {
        // LateUpdate runs after the Animator's update, so this reads the animation state for the
        // current frame.
        AnimatorStateInfo currState = animator.GetCurrentAnimatorStateInfo(0);
        // While the Animator sits in Hidden, nothing is animated or recoloured.
        if (currState.shortNameHash == Anims.Hidden)
        {
            return;
        }
        // Defeated falls back to Idle as soon as the Defeat animation is no longer the current
        // state.
        if (state == State.Defeated && currState.shortNameHash != Anims.Defeat)
        {
            state = State.Idle;
        }
        if (state == State.Hidden && currState.shortNameHash == Anims.Hidden)
        {
            animator.gameObject.SetActive(false);
            return;
        }

        // compute charge
        if (state == State.Charging)
        {
            // For example, with a 2 s duration at 60 fps each step is (1/60)/2, about 0.0083. The
            // charge therefore reaches 1 after 120 frames.
            if (_charge < 1f)
            {
                _charge = Mathf.MoveTowards(_charge, 1f, Time.deltaTime / _chargeDuration);
            }
        }
        else
        {
            if (_charge > 0f)
            {
                _charge = Mathf.MoveTowards(_charge, 0f, Time.deltaTime / _chargeDuration);
            }
        }

        // rotate pods
        podSpinSpeed.MoveTowards(state, _charge, 70f * Time.deltaTime);
        if (podSpinSpeed.current != 0f)
        {
            _podRotation *= Quaternion.Euler(0f, 0f, podSpinSpeed.current * Time.deltaTime);
            podParent.localRotation = _podRotation;
        }

        // rotate barrels
        barrelSpinSpeed.MoveTowards(state, _charge, 70f * Time.deltaTime);
        if (barrelSpinSpeed.current != 0f)
        {
            _barrelRotation *= Quaternion.Euler(0f, 0f, barrelSpinSpeed.current * Time.deltaTime);
            barrelParent.localRotation = _barrelRotation;
        }

        // shake pods
        podsShake.MoveTowards(state, _charge, 0.1f * Time.deltaTime);
        if (podsShake.current != 0f)
        {
            for (int i = 0; i < pods.Length; i++)
            {
                // Per-pod and per-axis phase offsets give each pod its own wobble. The offset is
                // added to the local position on each frame while the shake is non-zero.
                pods[i].localPosition +=
                    new Vector3(
                        Mathf.Sin(Time.time * podsShakeFrequency + 1.37f + i * 1.17f),
                        Mathf.Cos(Time.time * podsShakeFrequency + 5.53f + i * 2.23f),
                        Mathf.Sin(Time.time * podsShakeFrequency + 7.83f + i * 2.29f)
                    ) * podsShake.current;
            }
        }

        // animate pod rotations
        podsRotation.MoveTowards(state, _charge, 10f * Time.deltaTime);
        if (podsRotation.current != 0f)
        {
            for (int i = 0; i < pods.Length; i++)
            {
                // GetPseudoRandom gives each pod a fixed frequency between 7 and 10. The pod is
                // tilted about its own right axis, on top of its current rotation.
                float rotationOffset = Mathf.Sin(Time.time * GetPseudoRandom(i, 7f, 10f) + i * 17.73f) * podsRotation.current;
                pods[i].rotation = Quaternion.AngleAxis(rotationOffset, pods[i].right) * pods[i].rotation;
            }
        }

        // animate barrel movement
        barrelsMovement.MoveTowards(state, _charge, 10f * Time.deltaTime);
        if (barrelsMovement.current != 0f)
        {
            for (int i = 0; i < barrels.Length; i++)
            {
                Vector3 p = barrels[i].localPosition;
                // Remapping the sine from -1..1 to 0..1 means the barrels are only ever pushed
                // along +z, by up to `barrelsMovement.current`.
                p.z += (Mathf.Sin(Time.time * GetPseudoRandom(i + 35, 6f, 9f) + i * 35.32f) * 0.5f + 0.5f) * barrelsMovement.current;
                barrels[i].localPosition = p;
            }
        }

        // push bullet form away on deflect
        if (currState.shortNameHash == Anims.Deflect && _deflectDistance > 0f)
        {
            float advanceAmount = deflectAdvanceCurve.Evaluate(currState.normalizedTime) * _deflectDistance;
            transform.position = _initialPosition + new Vector3(0f, 0f, advanceAmount);
        }

        // update emission scrolling
        emissionSpeed.MoveTowards(state, _charge, 1f * Time.deltaTime);
        if (emissionSpeed.current != 0f)
        {
            for (int i = 0; i < _podMaterials.Length; i++)
            {
                Material m = _podMaterials[i];
                Vector2 offset = m.GetTextureOffset(Props.Emission);
                // A fixed per-pod factor between 0.8 and 1.2 keeps the pods scrolling at slightly
                // different rates.
                offset.y += emissionSpeed.current * Time.deltaTime * GetPseudoRandom(i, 0.8f, 1.2f);
                m.SetTextureOffset(Props.Emission, offset);
            }
        }

        // compute materials frac based on animation
        if (currState.shortNameHash == Anims.Reveal)
        {
            _materialFrac = currState.normalizedTime;
            _updateMaterials = true;
        }
        else if (currState.shortNameHash == Anims.Hide)
        {
            _materialFrac = 1f - currState.normalizedTime;
            _updateMaterials = true;
        }
        else if (_materialFrac < 1f)
        {
            _materialFrac = 1f;
            _updateMaterials = true;
        }

        // The shield colour ramps in over 0.1 s while the shield faces an incoming bullet or while
        // a completed charge is held. It ramps out over 0.25 s otherwise.
        if ((state == State.Shield && sunLiftBullet.isMovingTowardsPlayer) || (state == State.Charging && sunLiftBullet.isChargeComplete) )
        {
            if (_shieldEmissionFrac < 1f)
            {
                _shieldEmissionFrac = Mathf.MoveTowards(_shieldEmissionFrac, 1f, Time.deltaTime / 0.1f);
                _updateMaterials = true;
            }
        }
        else
        {
            if (_shieldEmissionFrac > 0f)
            {
                _shieldEmissionFrac = Mathf.MoveTowards(_shieldEmissionFrac, 0f, Time.deltaTime / 0.25f);
                _updateMaterials = true;
            }
        }

        // blink effect when charging and shooting
        if (sunLiftBullet.state == SunLiftBullet.State.Charging && sunLiftBullet.isChargeComplete)
        {
            bool blink = _isBlink;
            if (Time.time > _nextBlinkTime)
            {
                blink = !_isBlink;
                _nextBlinkTime = Time.time + 0.15f;
            }
            if (blink != _isBlink)
            {
                _isBlink = blink;
                _updateMaterials = true;
            }
        }
        else if ((sunLiftBullet.state == SunLiftBullet.State.Shooting || sunLiftBullet.state == SunLiftBullet.State.Shield) && sunLiftBullet.isMovingTowardsPlayer)
        {
            bool blink = _isBlink;
            if (Time.time > _nextBlinkTime)
            {
                blink = !_isBlink;
                // The interval shrinks as the bullet closes in. At progress 0 it is 0.25 s, and at
                // progress 0.6 it is 0.4 × 0.25 = 0.1 s, which is the floor.
                _nextBlinkTime = Time.time + Mathf.Max(0.1f, (1f - sunLiftBullet.bulletProgress) * 0.25f);
            }
            if (blink != _isBlink)
            {
                _isBlink = blink;
                _updateMaterials = true;
            }
        }
        else
        {
            // Leaving the blink forces a rewrite, so the emission is not left black.
            if (_isBlink)
            {
                _updateMaterials = true;
            }
            _isBlink = false;
        }

        // update colors and textures
        if (_updateMaterials || _flashTimeRemaining > 0f)
        {
            // Squaring gives a slow start: a reveal of 0.5 yields 0.25. The shield term is
            // smoothstepped after being scaled by `(1 - cooldown)`.
            float t1 = _materialFrac * _materialFrac;
            float t2 = Mathf.SmoothStep(0f, 1f, _shieldEmissionFrac * (1f - cooldown));
            foreach (Material m in _podMaterials)
            {
                m.SetColor(Props.BaseColor, Color.Lerp(Color.black, _baseColor, t1));
                m.SetColor(Props.SpecColor, Color.Lerp(Color.black, _specColor, t1));
                m.SetFloat(Props.Smoothness, Mathf.Lerp(0f, _smoothness, t1));
                if (_isBlink)
                {
                    m.SetColor(Props.EmissionColor, Color.black);
                }
                else
                {
                    m.SetColor(Props.EmissionColor, ColorTriLerp(Color.black, _emissionColor, shieldEmissionColor, t1, t2));
                }

                // Comparing before SetTexture avoids re-assigning the same texture on every
                // rewrite.
                if (sunLiftBullet.isChargeComplete && _shieldEmissionFrac >= 1f)
                {
                    if (m.GetTexture(Props.Emission) != emissionFullTexture)
                    {
                        m.SetTexture(Props.Emission, emissionFullTexture);
                    }
                }
                else
                {
                    if (m.GetTexture(Props.Emission) != _emissionTexture)
                    {
                        m.SetTexture(Props.Emission, _emissionTexture);
                    }
                }
            }
        }

        // fade out of flash
        if (_flashTimeRemaining > 0f)
        {
            _flashTimeRemaining = Mathf.Max(0f, _flashTimeRemaining - Time.deltaTime);
            // For example, with 0.25 s left the fraction is (0.25/0.5)² = 0.25. The emission is
            // then scaled by 1 + 1.25 = 2.25 and the light sits at a quarter of its stored
            // intensity.
            float frac = Mathf.Pow(_flashTimeRemaining / flashTime, 2f);
            foreach (Material m in _podMaterials)
            {
                Color c = m.GetColor(Props.EmissionColor);
                c.r *= 1f + frac * 5f;
                c.g *= 1f + frac * 5f;
                c.b *= 1f + frac * 5f;
                m.SetColor(Props.EmissionColor, c);
            }
            light.intensity = frac * _lightIntensity;
        }

        // convenience light management, so we don't need to bother toggling
        // it anywhere else in the code
        if (light.intensity <= 0f && light.enabled)
        {
            light.enabled = false;
        }
        else if (light.intensity > 0f && !light.enabled)
        {
            light.enabled = true;
        }

        // While Hidden the volume light fades to black over 0.25 s. In every other state it fades
        // back in over 0.25 s.
        if (state == State.Hidden && _volumeLightColorFrac > 0f)
        {
            _volumeLightColorFrac = Mathf.Max(0f, _volumeLightColorFrac - (Time.deltaTime / 0.25f));
            _volumeLightMaterial.color = Color.Lerp(Color.black, _volumeLightStartColor, _volumeLightColorFrac);
        }
        else if (_volumeLightColorFrac < 1f)
        {
            _volumeLightColorFrac = Mathf.Min(1f, _volumeLightColorFrac + (Time.deltaTime / 0.25f));
            _volumeLightMaterial.color = Color.Lerp(Color.black, _volumeLightStartColor, _volumeLightColorFrac);
        }

        _updateMaterials = false;
    }

    /// <summary>
    /// First blends b toward c by t2, which here is the base emission toward the shield colour. It
    /// then blends from a toward that result by t1, the reveal.
    /// </summary>
    Color ColorTriLerp(Color a, Color b, Color c, float t1, float t2)
    {
        return Color.Lerp(a, Color.Lerp(b, c, t2), t1);
    }

    /// <summary>
    /// A deterministic xorshift-style scramble of the inverted seed. The same seed gives the same
    /// value on every call, which is what keeps the per-pod variations stable between frames.
    /// </summary>
    float GetPseudoRandom(int seed, float min, float max)
    {
        seed = ~seed;
        seed ^= seed << 21;
        seed ^= seed >> 17;
        seed ^= seed << 4;
        // The low 23 bits give a fraction in 0..1, so the result stays within [min, max).
        return min + ((seed & 0x7FFFFF) / 8388608f * (max - min));
    }

    /// <summary>
    /// Restarts the charge from zero. The duration is clamped so the charge rate stays finite.
    /// </summary>
    public void StartCharge(float duration)
    {
        _chargeDuration = Mathf.Max(duration, 0.001f);
        _charge = 0f;
        state = State.Charging;

        Audio.Play(audCannonCharge, this);
    }

    /// <summary>
    /// Restores the original emission texture at once, replacing the full-charge texture, and
    /// starts the laser volume envelope from 0.
    /// </summary>
    public void Shoot()
    {
        animator.Play(Anims.Shoot);
        _updateMaterials = true;
        foreach (Material m in _podMaterials)
        {
            m.SetTexture(Props.Emission, _emissionTexture);
        }
        state = State.Shooting;

        Audio.Stop(audCannonCharge, this);
        Audio.Play(audLaserBeam, this);
        Audio.Play(audBossParticles, this);

        laserBeamAmpEnvelope.StartEnvelope(0f);
    }

    /// <summary>
    /// Idle sends every Speed back toward its charge-low target, since the charge drains to 0 once
    /// the state is no longer Charging.
    /// </summary>
    public void StopShoot()
    {
        animator.Play(Anims.StopShoot);
        state = State.Idle;
        Audio.Stop(audLaserBeam, this);
        Audio.Stop(audBossParticles, this);
    }

    /// <summary>
    /// Activates both this object and the animator's object before playing Reveal, in case either
    /// was disabled.
    /// </summary>
    public void Reveal()
    {
        gameObject.SetActive(true);
        animator.gameObject.SetActive(true);
        animator.Play(Anims.Reveal);
        state = State.Idle;
    }

    /// <summary>
    /// The materials fade out along the Hide animation, and the volume light fades while the state
    /// is Hidden.
    /// </summary>
    public void Hide()
    {
        animator.Play(Anims.Hide);
        state = State.Hidden;
    }

    public void ActivateShield()
    {
        animator.Play(Anims.ActivateShield);
        _updateMaterials = true;
        state = State.Shield;
    }

    public void DeactivateShield()
    {
        animator.Play(Anims.DeactivateShield);
        _updateMaterials = true;
        state = State.Idle;
    }

    /// <summary>
    /// Plays the flash and pushback and counts the deflect. The pushback distance is measured from
    /// the bullet to `hitLocator` at the moment of the call.
    /// </summary>
    public void Deflect()
    {
        deflectCount++;
        paramDeflectCount.Set(deflectCount);

        animator.Play(Anims.Deflect);
        animator.Update(0f); // NOTE: be sure to read current state info *after* updating animator
        if (deflectParticles)
        {
            deflectParticles.Play(true);
        }
        _flashTimeRemaining = flashTime;
        _deflectDistance = Vector3.Distance(sunLiftBullet.transform.position, hitLocator.position);
        _updateMaterials = true;
        state = State.Shield;

        Audio.Play(audPlayerDeflect, this);
    }

    /// <summary>
    /// Leaves the count unchanged, with no flash and no pushback, and switches to Shield like a
    /// successful deflect.
    /// </summary>
    public void DeflectFail()
    {
        animator.Play(Anims.Deflect);
        if (deflectFailParticles)
        {
            deflectFailParticles.Play(true);
        }
        _deflectDistance = 0f;
        _updateMaterials = true;

        Audio.Play(audDeflectFail, this);

        state = State.Shield;

    }

    /// <summary>
    /// State Defeated reverts to Idle in LateUpdate once the Defeat animation ends.
    /// </summary>
    public void Defeat()
    {
        deflectCount = 0;
        animator.Play(Anims.Defeat);
        if (defeatParticles)
        {
            defeatParticles.Play(true);
        }
        _updateMaterials = true;

        Audio.Stop(audLaserBeam, this);
        Audio.Stop(audBossParticles, this);
        Audio.Play(audBulletHitsPlayer, this);
        state = State.Defeated;
    }

    public void PlaySunBossDamageAudio()
    {
        Audio.Stop(audLaserBeam, this);
        Audio.Stop(audBossParticles, this);
        Audio.Play(audBossDefeated, this);
    }

    /// <summary>
    /// Starts the laser volume envelope from 0 unless it is already running.
    /// </summary>
    public void LaserBeamDeflectAudio(bool isBossDeflect)
    {
        if (!laserBeamAmpEnvelope.IsRunning())
        {
            laserBeamAmpEnvelope.StartEnvelope(0f);
        }
    }

    /// <summary>
    /// Writes 0 when the bullet moves toward the player and 1 when it moves away, only on a change.
    /// Both flags start false, so nothing is written until the bullet first moves toward the
    /// player.
    /// </summary>
    public void HandleDirAudioParam()
    {
        currentlyMovingTowardsPlayer = sunLiftBullet.isMovingTowardsPlayer;
        if (previouslyMovingTowardsPlayer != currentlyMovingTowardsPlayer && AudioSystem.instance != null)
        {
            if (globalParamLaserDir == null)
                globalParamLaserDir = AudioSystem.instance.GetGlobalParameter(paramLaserDirection);
            if (currentlyMovingTowardsPlayer)
            {
                globalParamLaserDir.Set(0);
            }
            else
            {
                globalParamLaserDir.Set(1);
            }
        }
        previouslyMovingTowardsPlayer = currentlyMovingTowardsPlayer;
    }

    /// <summary>
    /// In Idle and Charging the target is interpolated by charge: with a low of 10, a high of 100
    /// and a charge of 0.5, the target is 55. In Hidden and Defeated the target is 0.
    /// </summary>
    [Serializable]
    class Speed
    {
        public float chargeLow; // [0, 1]
        public float chargeHigh; // [0, 1]
        public float shoot;
        public float shield;

        public float current { get; private set; }

        public float MoveTowards(State state, float charge, float maxDelta)
        {
            switch (state)
            {
                case State.Idle:
                case State.Charging:
                    current = Mathf.MoveTowards(current, Mathf.Lerp(chargeLow, chargeHigh, charge), maxDelta);
                    break;
                case State.Shooting:
                    current = Mathf.MoveTowards(current, shoot, maxDelta);
                    break;
                case State.Shield:
                    current = Mathf.MoveTowards(current, shield, maxDelta);
                    break;
                default:
                    current = Mathf.MoveTowards(current, 0f, maxDelta);
                    break;
            }
            return current;
        }
    }

    public enum State 
    {
        Hidden,
        Idle,
        Charging,
        Shooting,
        Shield,
        Defeated
    }

    /// <summary>
    /// Hashes of Animator state names, compared against `shortNameHash` or passed to Play.
    /// </summary>
    private static class Anims
    {
        public static readonly int Reveal = Animator.StringToHash("Reveal");
        public static readonly int Revealed = Animator.StringToHash("Revealed");
        public static readonly int Hide = Animator.StringToHash("Hide");
        public static readonly int Hidden = Animator.StringToHash("Hidden");
        public static readonly int Shoot = Animator.StringToHash("Shoot");
        public static readonly int StopShoot = Animator.StringToHash("StopShoot");
        public static readonly int ActivateShield = Animator.StringToHash("ActivateShield");
        public static readonly int ShieldIdle = Animator.StringToHash("ShieldIdle");
        public static readonly int Deflect = Animator.StringToHash("Deflect");
        public static readonly int DeactivateShield = Animator.StringToHash("DeactivateShield");
        public static readonly int Defeat = Animator.StringToHash("Defeat");
    }

    /// <summary>
    /// Shader property IDs for the pod materials' colour, smoothness and emission properties.
    /// </summary>
    private static class Props
    {
        public static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        public static readonly int SpecColor = Shader.PropertyToID("_SpecColor");
        public static readonly int Smoothness = Shader.PropertyToID("_Smoothness");
        public static readonly int Emission = Shader.PropertyToID("_Emission");
        public static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    }
}
