/*
 * Drives a charged projectile that bounces between a player target and a boss target until the
 * boss has been hit enough times or the player runs out of lives. Start caches scales and audio
 * handles. StartCharge grows the bullet at the player, and Shoot launches it toward the boss. From
 * then on, Update advances charge and flight every frame. UpdateShot is the core loop: it moves
 * the bullet, reads the warp button for deflects, counts boss hits and opens a short post-impact
 * window. Outcome methods such as DeflectSunBoss, DeflectPlayer, HitPlayer and DefeatSunBoss
 * update `state`, drive effects and raise events. `state` starts as Destroyed, the enum's zero
 * value, so nothing moves until StartCharge or Shoot is called.
 */
using System;
using CameraShake;
using UnityEngine;
using UnityEngine.Serialization;


/// <summary>
/// Handles all behavior for Sun Lift bullet. 
/// </summary>
public class SunLiftBullet : MonoBehaviour {
    #region Inspector

    [Header("GAMEPLAY")]


    [Space]
    [SerializeField, Min(1)]
    float speed = 30f;

    /// <summary>
    /// Fraction of movement removed at the peak of the first-return slowdown; 0.9 leaves 10% of
    /// normal speed.
    /// </summary>
    [SerializeField, Range(0, 1)]
    float slowdownAmount = 0.9f;

    /// <summary>
    /// Maps closeness to the player within the deflect distance (0 at the edge, 1 at the target) to
    /// slowdown strength; the default is the identity line y = x.
    /// </summary>
    [SerializeField]
    AnimationCurve slowdownCurve = AnimationCurve.Linear(1, 1, 0, 0);

    /// <summary>
    /// Boss hits needed for DefeatSunBoss; the sunBossHitCount setter also clamps to this value.
    /// </summary>
    [SerializeField, Min(1)]
    private int sunBossHitGoal = 1;

    /// <summary>
    /// Z-distance from the player within which a warp press on an incoming bullet counts as a
    /// deflect.
    /// </summary>
    [SerializeField, Min(0)]
    private float deflectDistance = 10f;

    [SerializeField, Min(0)]
    private float deflectDistanceIncreaseBySpeed = 0.1f;

    /// <summary>
    /// Seconds after the bullet reaches the player in which a press still deflects; once it
    /// expires, the player is hit.
    /// </summary>
    [SerializeField, Min(0)]
    private float deflectTimeAfterHit = 0.05f;

    /// <summary>
    /// Minimum seconds between counted warp presses; a failed press also restarts it.
    /// </summary>
    [SerializeField, Min(0)]
    private float deflectCooldown = 0.5f;

    [Space]
    [SerializeField, Tooltip("-1 means infinite"), Min(-1)]
    private int playerLives = -1;

    [Space]
    [SerializeField]
    private Transform _playerTarget;

    [SerializeField]
    private Transform _sunBossTarget;

    public Transform playerTarget => _playerTarget;
    public Transform sunBossTarget => _sunBossTarget;

    [SerializeField]
    private BulletCanonForm bulletCanon;

    /// <summary>
    /// Backing field for chargeDuration; assign through the property so zero or negative values are
    /// replaced.
    /// </summary>
    float _chargeDuration = 2f;
    /// <summary>
    /// Added to speed for each counted boss hit; also widens the deflect distance through
    /// currentDeflectDistance.
    /// </summary>
    [SerializeField, Min(0)]
    private float speedIncreasePerHit;

    [Space]
    [SerializeField]
    bool slowdownBulletOnFirstTry;

    [Space]
    [SerializeField]
    bool increaseSpeedOnFirstHit;

    [Header("GRAPHICS")]
    [Space]
    [SerializeField]
    private GameObject meshes;

    [SerializeField]
    private Transform coreTransform;

    [SerializeField]
    private Transform flare;

    [Header("PARTICLES")]
    [Space]
    [SerializeField]
    private ParticleSystem mainParticles;

    [SerializeField]
    private ParticleSystem forwardParticles;

    [SerializeField]
    private ParticleSystem chargeParticles;

    [SerializeField]
    private ParticleSystem trailParticles;

    [SerializeField]
    private ParticleSystem chargeCompleteParticles;

    [SerializeField]
    private ParticleSystem deflectParticles;

    [SerializeField]
    private ParticleSystem destroyParticles;

    [SerializeField]
    private ParticleSystem playerBeamImpactParticles;

    [Header("CAMERA SHAKES")]
    [Space]
    [SerializeField]
    private CameraShakeSettingsBase shakeDeflect;

    [FormerlySerializedAs("shakeBossDefeat")]
    [SerializeField]
    private CameraShakeSettingsBase shakeSunBossDefeat;

    [SerializeField]
    private CameraShakeSettingsBase shakePlayerDefeat;

    [Header("RUMBLE")]
    [Space]
    [SerializeField]
    private RumbleSettings chargeRumble;

    [SerializeField]
    private RumbleSettings shootRumble;

    [SerializeField]
    private RumbleSettings deflectRumble;

    [SerializeField]
    private RumbleSettings killPlayerRumble;

    [SerializeField]
    private RumbleSettings killBossRumble;

    #endregion

    public BulletCanonForm bulletCanonForm => bulletCanon;
    public bool isChargeComplete => charge >= 1;

    /// <summary>
    /// Count of times the bullet has reached the Sun.
    /// </summary>
    private int _sunBossHitCount;

    private Vector3 _startScale;
    private float _deflectButtonTime;
    private float _playerHitTime;
    private float _flareStartSize;
    private float _volumeStartSize;

    private Renderer _volumeLightRenderer;
    private MaterialPropertyBlock _volumeLightMaterialBlock;

    /// <summary>
    /// Scale used at zero charge instead of Vector3.zero, keeping the transform scale
    /// non-degenerate.
    /// </summary>
    private readonly Vector3 nearZero = Vector3.one * 0.0001f;
    private float _destroyedTimer;

    [Header("Audio")]
    public AudioSourceController audCharge, audShoot;
    private AudioParameter paramPreKillIntensity;
    public AudioSourceController audFlare;
    [Space, FMODUnity.ParamRef]
    public string paramBulletProgress;
    private AudioParameterGlobal globalParamBulletProgress;

    #region Unity

    /// <summary>
    /// Caches start sizes before anything rescales them; ChargeChanged and UpdateFlare scale
    /// relative to these values, so they must be read first.
    /// </summary>
    void Start() {
        _startScale = transform.localScale;

        meshes.SetActive(false);
        volumeLight.gameObject.SetActive(false);
        pointLight.gameObject.SetActive(false);

        _flareStartSize = flare.localScale.x;
        _volumeStartSize = volumeLight.localScale.x;

        // int.MaxValue stands in for infinite lives so livesRemaining stays a plain count.
        livesRemaining = (playerLives == -1) ? int.MaxValue : playerLives;

        if(audFlare) audFlare.transformToFollow = this.flare;
        if(audShoot) audShoot.transformToFollow = this.bulletCanon.transform;

        paramPreKillIntensity = new AudioParameter(bulletCanon.audLaserBeam, "intensity", this);
        // The global audio parameter is only fetched if the audio system exists now; UpdateShot
        // retries lazily.
        if(AudioSystem.instance != null) {
            globalParamBulletProgress = AudioSystem.instance.GetGlobalParameter(paramBulletProgress);
        }

        _volumeLightMaterialBlock = new MaterialPropertyBlock();
        _volumeLightRenderer = volumeLight.GetComponentNoAlloc<Renderer>();
    }

    /// <summary>
    /// Shooting and Shield update identically; Shield only differs in what DeflectSunBoss
    /// triggered. UpdateFlare runs in every state, so the destroyed light fade continues after
    /// flight stops.
    /// </summary>
    void Update() {
        switch(state) {
            case State.Charging:
                UpdateCharge();
                break;
            case State.Shooting:
                UpdateCharge();
                UpdateShot();
                break;
            case State.Shield:
                UpdateCharge();
                UpdateShot();
                break;
            case State.Destroyed:
                break;
        }

        UpdateFlare();
    }

    /// <summary>
    /// Charge rises at 1 / chargeDuration per second. With a 2 s duration and 0.016 s frames it
    /// gains 0.008 per frame and completes after about 125 frames. ChargeComplete fires once, on
    /// the frame it reaches 1.
    /// </summary>
    void UpdateCharge() {
        if(state == State.Charging || state == State.Shooting || state == State.Shield) {
            if(charge < 1) {
                charge = Mathf.Min(1, charge + (Time.deltaTime / chargeDuration));

                ChargeChanged();

                if(charge >= 1) {
                    ChargeComplete();
                }
            }
        }
        else if(charge > 0) {
            // Outside the active states, charge drains twice as fast as it fills, then calls
            // DischargeComplete at zero.
            charge = Mathf.Max(0, charge - (Time.deltaTime / chargeDuration * 2));

            ChargeChanged();

            if(charge <= 0) {
                DischargeComplete();
            }
        }
    }

    void UpdateShot() {
        // Each frame the bullet moves toward whichever target its direction flag picks. Arrival is
        // judged by z-distance alone.
        Transform target = isMovingTowardsSunBoss ? sunBossTarget : _playerTarget;

        Vector3 from = transform.position;
        Vector3 to = target.position;

        var delta = currentSpeed * Time.deltaTime;

        var zDistance = Mathf.Abs(from.z - to.z);

        // Progress compares z-gap to the full 3D distance between targets. With targets 20 apart
        // and zDistance 5, progress is 0.75.
        bulletProgress = 1f - (zDistance / Vector3.Distance(_playerTarget.position, sunBossTarget.position));
        if(AudioSystem.instance != null) {
            // Fetched here if the audio system was not ready when Start ran.
            if(globalParamBulletProgress == null) globalParamBulletProgress = AudioSystem.instance.GetGlobalParameter(paramBulletProgress);
            globalParamBulletProgress.Set(bulletProgress);
        }

        bool sunDeflectCondition = false;
        bool playerDeflectCondition = false;

        // Counts time since the last accepted warp press; Shoot seeds it to deflectCooldown so the
        // first press is accepted.
        _deflectButtonTime += Time.deltaTime;

        // Need to slow down bullet on first try
        if(slowdownBulletOnFirstTry) {
            if(_sunBossHitCount == 1) {
                if(isMovingTowardsPlayer) {
                    if(zDistance <= currentDeflectDistance) {
                        // Example: zDistance 5 of a 10 deflect distance gives curve(0.5) = 0.5 on
                        // the default curve. With slowdownAmount 0.9, delta is multiplied by 0.55.
                        float slowdownT = slowdownCurve.Evaluate(1 - (zDistance / currentDeflectDistance));

                        delta *= 1 - (slowdownT * slowdownAmount);
                    }
                }
            }
        }

        // The first flight is fired by Shoot toward the boss, so input is ignored until the boss
        // has returned the bullet at least once.
        if (_sunBossHitCount > 0) {
            if (_deflectButtonTime > deflectCooldown) {
                if (PlayerInput.GetWarpButtonPressed()) {
                    // Check if Player successfully deflected bullet 
                    if (_playerHitTime > 0) {
                        // Deflect by timing: the press falls inside the window that opened when
                        // the bullet reached the player.
                        playerDeflectCondition = Time.time - _playerHitTime <= deflectTimeAfterHit;
                    }


                    if (isMovingTowardsPlayer) {
                        // Deflect by distance: the incoming bullet is within
                        // currentDeflectDistance on z.
                        sunDeflectCondition = zDistance <= currentDeflectDistance;
                    }

                    // If player pressed deflect and Did Not deflect successfully
                    if (!(sunDeflectCondition || playerDeflectCondition)) {
                        // A press that meets neither condition still consumes the cooldown,
                        // because _deflectButtonTime is reset just below.
                        DeflectPlayerFail();
                    }

                    _deflectButtonTime = 0;
                }
            }
        }

        // Feeds the cannon a 0–1 cooldown fraction. With a 0.5 s cooldown and 0.2 s elapsed it is
        // 1 - 0.4 = 0.6.
        if (_deflectButtonTime >= deflectCooldown) {
            bulletCanon.cooldown = 0;
        }
        else {
            bulletCanon.cooldown = Mathf.Clamp01(1 - (_deflectButtonTime / deflectCooldown));
        }


        // Player Deflects/Hits bullet
        if (sunDeflectCondition || playerDeflectCondition) {
            // Turns the bullet around this frame: the target and `to` are replaced before the
            // MoveTowards call below. Progress and the hit window are cleared, so the
            // expired-window check cannot also hit the player this frame.
            DeflectPlayer();

            isMovingTowardsSunBoss = true;
            target = sunBossTarget;

            to = target.position;

            bulletProgress = 0;

            _playerHitTime = 0;

                // Moves the boss target to one of two fixed local positions, depending on whether
                // the next boss hit will be the last.
                if(sunBossHitCount == sunBossHitGoal - 1) {
                    sunBossTarget.localPosition = new Vector3(-0.073f, -0.047f, 0.4f);
                }
                else {
                sunBossTarget.localPosition = new Vector3(-0.073f, -0.047f, 0.93f);
            }
        }
        // Bullet reached its target
        else if (zDistance < 0.1f) {
            if (isMovingTowardsSunBoss) {
                // A hit is counted only when the bullet arrives while heading to the boss.
                // Reaching the goal destroys the bullet; otherwise the boss sends it back.
                sunBossHitCount++;

                if(sunBossHitCount == sunBossHitGoal) {
                    DefeatSunBoss();
                }
                else {
                    DeflectSunBoss();
                }

                isMovingTowardsSunBoss = false;
                target = _playerTarget;

                to = target.position;

                bulletProgress = 0;

                _playerHitTime = 0;
            }
            // Bullet reached the Player
            else {
                // Start the deflect window if it is not running yet
                if (_playerHitTime <= 0) {
                    // The window starts once; later frames at the player keep the original time,
                    // so the window is not extended.
                    _playerHitTime = Time.time;
                }
            }
        }

        // Player Hit count
        if (_playerHitTime > 0) {
            // Deflect window passed without a deflect
            if (Time.time - _playerHitTime > deflectTimeAfterHit) {
                // HitPlayer and KillPlayer both call DestroyBullet, which sets Destroyed. Update
                // then stops calling UpdateShot, so this fires once per expired window.
                if (playerLives == -1 || livesRemaining > 0) {
                    if(playerLives != -1) livesRemaining--;

                    HitPlayer();
                }
                else {
                    KillPlayer();
                }
            }
        }

        // MoveTowards never overshoots `to`, so arrival lands within the 0.1 threshold instead of
        // passing the target.
        transform.position = Vector3.MoveTowards(from, to, delta);
        forwardParticles.transform.rotation = Quaternion.LookRotation(to - from);
        // Pre-kill intensity tracks progress only on the final approach, when one more boss hit
        // wins.
        if(sunBossHitCount == sunBossHitGoal - 1 && target == sunBossTarget) {
            paramPreKillIntensity.Set(bulletProgress);
        }
    }

    #endregion

    #region Public API

    /// <summary>
    /// 0–1 fill level; it drives scale, charge particle emission and point light brightness.
    /// </summary>
    public float charge { get; set; }

    /// <summary> true if the bullet is heading to the Sun Boss. false if heading to the Player </summary>
    public bool isMovingTowardsSunBoss { get; private set; }
    public bool isMovingTowardsPlayer => !isMovingTowardsSunBoss;
    public bool isBulletActive { get; private set; }
    public State state { get; private set; }

    /// <summary> Speed increments each time player hits the Boss, based on value of speedIncreasePerHit </summary>
    public float currentSpeed => this.speed + (speedIncreasePerHit * ((increaseSpeedOnFirstHit) ? sunBossHitCount : Math.Max(0, sunBossHitCount - 1)));
    public int livesRemaining { get; private set; }
    public int livesMax => (playerLives != -1) ? playerLives : int.MaxValue;
    public float bulletProgress { get; private set; }

    /// <summary>
    /// Uses the same hit term as currentSpeed. With deflectDistance 10, increase 0.1, per-hit 5 and
    /// one counted hit, it is 10 + 0.1 × 5 × 1 = 10.5.
    /// </summary>
    private float currentDeflectDistance => deflectDistance + (deflectDistanceIncreaseBySpeed * speedIncreasePerHit * ((increaseSpeedOnFirstHit) ? sunBossHitCount : Math.Max(0, sunBossHitCount - 1)));

    /// <summary> How many times the player deflected the bullet back to the Sun </summary>
    public int sunBossHitCount {
        get => _sunBossHitCount;
        // Clamps to [0, sunBossHitGoal], so extra increments at the goal have no effect and the
        // equality checks in UpdateShot stay reachable.
        private set => _sunBossHitCount = Math.Min(Math.Max(0, value), sunBossHitGoal);
    }

    /// <summary> Called every time the Player successfully deflects the shot back to the Sun </summary>
    public event Action OnPlayerDeflect;

    public event Action OnPlayerDeflectFail;

    /// <summary> Called every time the Sun deflects the shot back to the Player </summary>
    public event Action OnSunBossDeflect;

    /// <summary> Called when the Sun Boss has been defeated </summary>
    public event Action OnSunBossDefeated;

    /// <summary> Called when the Player hit </summary>
    public event Action OnPlayerHit;

    /// <summary> Called when the Player died </summary>
    public event Action OnPlayerDie;

    /// <summary> How much time it takes (in seconds) for the SunLiftBullet to fully charge </summary>
    public float chargeDuration {
        get {
            return _chargeDuration;
        }
        set {
            // Zero charge duration not supported yet...
            _chargeDuration = value <= 0 ? 0.0001f : value;
        }
    }


    /// <summary>
    /// Restores lives only; hit count and state are reset by StartCharge.
    /// </summary>
    public void Restart() {
        livesRemaining = (playerLives == -1) ? int.MaxValue : playerLives;
    }

    /// <summary>
    /// Begins charging the bullet over duration. Call `Shoot()` to fire it.
    /// </summary>
    public void StartCharge() {
        // Ignored while already charging, so repeated calls do not restart the fill. The bullet
        // snaps to the player target and the boss hit count resets.
        if(state == State.Charging) return;
        transform.position = _playerTarget.position;
        state = State.Charging;
        sunBossHitCount = 0;

        chargeParticles.Play(true);


        if(!meshes.activeSelf) {
            meshes.SetActive(true);
            volumeLight.gameObject.SetActive(true);
            pointLight.gameObject.SetActive(true);
            UpdateCharge();
        }
        // Charge restarts from zero even when the bullet was still visible from an earlier shot.
        charge = 0;

        if(chargeRumble != null) RumbleManager.Rumble(chargeRumble, this.gameObject);
        Audio.Play(audCharge, this);

        bulletCanonForm.StartCharge(chargeDuration);


        UpdateCharge();
        UpdateFlare();

        // The core stays hidden while charging and appears in Shoot.
        coreTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Instantly finishes charging and fires the bullet.
    /// </summary>
    public void Shoot() {
        // Ignored only while in Shooting. From Charging or Shield it relaunches toward the boss;
        // from Shield it keeps the current hit count.
        if(state == State.Shooting) return;
        if(!meshes.activeSelf) {
            meshes.SetActive(true);
            volumeLight.gameObject.SetActive(true);
            pointLight.gameObject.SetActive(true);
        }
        
        isMovingTowardsSunBoss = true;

        // Marks the cooldown as elapsed so an early press is accepted and the cannon shows no
        // cooldown.
        _deflectButtonTime = deflectCooldown;
        
        // Skipping the charge jumps straight to full size and plays the completion effect once.
        if(charge < 1) {
            charge = 1;
            ChargeChanged();
            ChargeComplete();
        }
        
        _playerHitTime = 0;
        
        mainParticles.Play(true);

        chargeParticles.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear);

        trailParticles.Play(true);

        forwardParticles.transform.localRotation = Quaternion.identity;

        coreTransform.gameObject.SetActive(true);
        bulletCanon.Shoot();

        if(chargeRumble != null) RumbleManager.StopRumble(chargeRumble, this.gameObject);
        if(shootRumble != null) RumbleManager.Rumble(shootRumble, this.gameObject);

        Audio.Stop(audCharge, this);
        Audio.Play(audShoot, this);
        Audio.Play(audFlare, this);

        isBulletActive = true;
        // State is set last, so Update treats the bullet as in flight only after every effect has
        // started.
        state = State.Shooting;
    }

    /// <summary>
    /// Light colours are set in every state. Outside Destroyed they use each gradient's start
    /// colour. In Destroyed they fade along the gradients over time, and both lights turn off after
    /// one second.
    /// </summary>
    void UpdateFlare() {
        Color lightColor;
        if(state == State.Destroyed) {
            _destroyedTimer += Time.deltaTime;
            _volumeLightMaterialBlock.SetColor("_Color", volumeLightLastHitGradient.Evaluate(_destroyedTimer));
            lightColor = pointLightLastHitGradient.Evaluate(_destroyedTimer);

            if(volumeLight.gameObject.activeSelf && _destroyedTimer >= 1) {
                volumeLight.gameObject.SetActive(false);
                pointLight.gameObject.SetActive(false);
            }
        }
        else {
            _volumeLightMaterialBlock.SetColor("_Color", volumeLightLastHitGradient.Evaluate(0));
            lightColor = pointLightLastHitGradient.Evaluate(0);
        }

        _volumeLightRenderer.SetPropertyBlock(_volumeLightMaterialBlock);
        // Point light brightness scales with charge, so it is dark at zero charge.
        this.pointLight.color = lightColor * charge;

        // The flare and volume transforms are only animated while the bullet meshes are shown.
        if(!meshes.activeSelf) return;
        // The flare is shown at quarter size while charging.
        float flareSizeCoef = (state == State.Charging) ? 0.25f : 1;

        // billboard flare
        Vector3 flareDir = Vector3.Normalize(Globals.cameraScript.transform.position - flare.position);
        flare.rotation = Quaternion.LookRotation(flareDir);

        // subtle flickering
        float offset = Mathf.PerlinNoise(Mathf.Repeat(Time.time * 9.3f, 1), 0.1354f) * 0.25f + 0.75f;
        flare.localScale = Vector3.one * _flareStartSize * flareSizeCoef * offset;
        volumeLight.localScale = Vector3.one * _volumeStartSize * flareSizeCoef * offset;

        // speedX/Y/Z are degrees per second of the volume light's continuous spin.
        volumeLight.localRotation = Quaternion.Euler(Time.time * speedX, Time.time * speedY, Time.time * speedZ);

        coreTransform.localRotation = Quaternion.Euler(Time.time * 50, 0, Time.time * 900);
    }

    void DischargeComplete() {
        chargeParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    void ChargeChanged() {
        // Scale grows linearly from nearZero to the start scale. Emission reaches 75 per second at
        // full charge and 37.5 at half.
        transform.localScale = Vector3.Lerp(nearZero, _startScale, charge);

        ParticleSystem.EmissionModule emission = chargeParticles.emission;
        emission.rateOverTime = charge * 75;
    }

    void ChargeComplete() {
        chargeCompleteParticles.Play(true);
    }

    void DeflectSunBoss() {
        // No-op after destruction, so a late arrival cannot revive effects. It switches to Shield
        // and raises the cannon shield only if the cannon is still shooting.
        if(state == State.Destroyed) return;

        deflectParticles.transform.position = sunBossTarget.position;
        deflectParticles.Play(true);
        state = State.Shield;

        if(bulletCanon.state == BulletCanonForm.State.Shooting) {
            bulletCanon.ActivateShield();
        }

        if(deflectRumble != null) RumbleManager.Rumble(deflectRumble, this.gameObject);

        CameraShakeManager.Shake(shakeDeflect);

        OnSunBossDeflect?.Invoke();

        bulletCanonForm.LaserBeamDeflectAudio(true);


        playerBeamImpactParticles.Play(true);
    }

    void DeflectPlayer() {
        // The cannon is told about the deflect before OnPlayerDeflect listeners run.
        if(state == State.Destroyed) return;

        deflectParticles.transform.position = _playerTarget.position;
        deflectParticles.Play(true);

        bulletCanon.Deflect();

        CameraShakeManager.Shake(shakeDeflect);

        if(deflectRumble != null) RumbleManager.Rumble(deflectRumble, this.gameObject);

        OnPlayerDeflect?.Invoke();

        bulletCanonForm.LaserBeamDeflectAudio(false);


        forwardParticles.transform.localRotation = Quaternion.identity;

        playerBeamImpactParticles.Stop(true);
    }

    void DeflectPlayerFail() {
        // Only the cannon reaction and event fire; the bullet keeps flying and a later timely
        // press can still deflect it.
        if(state == State.Destroyed) return;

        bulletCanon.DeflectFail();


        OnPlayerDeflectFail?.Invoke();
    }

    /// <summary>
    /// The bullet is destroyed first, so `state` is already Destroyed when the cannon and listeners
    /// react. The cannon is stopped or unshielded depending on its current state.
    /// </summary>
    void DefeatSunBoss() {
        DestroyBullet();

        bulletCanon.PlaySunBossDamageAudio();

        if(killBossRumble != null) RumbleManager.Rumble(killBossRumble, this.gameObject);

        CameraShakeManager.Shake(shakeSunBossDefeat);

        if(bulletCanon.state == BulletCanonForm.State.Shooting) { 
            bulletCanon.StopShoot();
        }else
        if(bulletCanon.state == BulletCanonForm.State.Shield) {
            bulletCanon.DeactivateShield();
        }

        OnSunBossDefeated?.Invoke();
    }

    /// <summary>
    /// Ends the bullet like KillPlayer and raises OnPlayerHit instead of OnPlayerDie; the choice
    /// depends on remaining lives.
    /// </summary>
    void HitPlayer() {
        DestroyBullet();

        if(killPlayerRumble != null) RumbleManager.Rumble(killPlayerRumble, this.gameObject);

        CameraShakeManager.Shake(shakePlayerDefeat);

        if(bulletCanon.state == BulletCanonForm.State.Shield) {
            bulletCanon.Defeat();
        }
        
        OnPlayerHit?.Invoke();
    }

    void KillPlayer() {
        DestroyBullet();

        if(killPlayerRumble != null) RumbleManager.Rumble(killPlayerRumble, this.gameObject);

        CameraShakeManager.Shake(shakePlayerDefeat);

        if(bulletCanon.state == BulletCanonForm.State.Shield) {
            bulletCanon.Defeat();
        }

        OnPlayerDie?.Invoke();
    }

    /// <summary>
    /// The guard makes repeat calls harmless. _destroyedTimer resets so UpdateFlare's fade starts
    /// from the gradient beginning.
    /// </summary>
    void DestroyBullet() {
        if(state == State.Destroyed) return;
        _destroyedTimer = 0;
        meshes.SetActive(false);
        mainParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        chargeParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        trailParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        chargeCompleteParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        playerBeamImpactParticles.Stop(true);
        destroyParticles.Play(true);
        isBulletActive = false;

        state = State.Destroyed;
    }

    #endregion

    /// <summary>
    /// Destroyed is the zero value, so a fresh component starts in it and Update does nothing until
    /// StartCharge or Shoot.
    /// </summary>
    public enum State { Destroyed, Charging, Shooting, Shield }

    #region Global System Function

    public int GetHitGoal() {
        return sunBossHitGoal;
    }
        #endregion

    #region Debug


    /// <summary>
    /// Set in the inspector; Start and UpdateFlare assume these transforms, lights and gradients
    /// are assigned.
    /// </summary>
    public Transform volumeLight;
    public Light pointLight;
    public float speedX, speedY, speedZ;
    public Gradient volumeLightLastHitGradient;
    public Gradient pointLightLastHitGradient;

    #endregion
}
