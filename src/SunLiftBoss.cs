/*
 * Drives a boss that travels between authored path stops, plays Animator states with timed side
 * effects, draws a beam between a bullet and its target, and plays a death sequence. Start snaps
 * the boss to the first stop and wires orb, bullet and animation callbacks. Update advances the
 * stop timer, fires each stop's scheduled animations, interpolates a move target and copies the
 * spring-smoothed position onto the boss. LateUpdate runs the death effects while the destroy
 * state plays, and every frame billboards and pulses the orb flares. Counters shared by
 * PlayAnimation and OnOrbDetach decide how long detach effects keep running.
 */
using System;
using System.Linq;
using Gameplay;
using Welbelor.Achievements;
using UnityEngine;
using UnityEngine.Serialization;
using AnimUtils;
using Object = System.Object;

public class SunLiftBoss : MonoBehaviour
{
    public event Action OnHit;
    public event Action OnStartBackgroundTransition;
    [SerializeField] private bool _isAncestorRoom;

    /// <summary>
    /// Pairs a material slot on a renderer with two materials; SetMaterialLerp blends that slot
    /// from material to targetMaterial.
    /// </summary>
    [Serializable]
    public struct MaterialLerp
    {
        public Renderer renderer;
        public int materialIndex;
        public Material material;
        public Material targetMaterial;
    }

    [SerializeField] public MaterialLerp[] materialLerp;

    [SerializeField]
    private Transform _bossTransform;

    [SerializeField]
    private Transform _moveTransform;

    [SerializeField]
    private SpringPosition _springPosition;

    [SerializeField]
    private SpringRotation _springRotation;

    [SerializeField]
    private AnimationCurve _alignRotationToMovementCurve;

    [SerializeField]
    [FormerlySerializedAs("orbContainer")]
    private OrbContainer _orbContainer;

    [SerializeField]
    private LookAt _orbLookAt;

    [SerializeField]
    [FormerlySerializedAs("orb_ref")]
    private GuidReference _orb_ref;

    [SerializeField]
    [FormerlySerializedAs("pathStops")]
    private PathStop[] _pathStops;

    /// <summary>
    /// Each member's name is also the Animator state name passed to CrossFadeInFixedTime, so
    /// renaming a member breaks the lookup. The numbers are explicit and out of order, and
    /// PathAnimation stores this type in serialized data, so keep each existing number when adding
    /// members.
    /// </summary>
    public enum Animations
    {
        None = 0,
        LiftBackgroundMove = 1,
        LiftBackgroundMoveDrained = 9,
        LiftGiveOrb = 2,
        LiftGiveOrbLeave = 3,
        AncestorStealOrbs_Dormant = 4,
        AncestorStealOrbs_Leave = 5,
        BulletHit01 = 6,
        BeamHit01 = 7,
        LiftGiveOrbLeave03 = 8,

        BulletDeflect01 = 10,
        BulletDeflectBreak01 = 11,
        BeamHitIdle_To_LiftBackgroundIdle = 12,
    }

    [SerializeField][ReadOnly]
    private int _currentStopIndex;

    [Header("Bullet")]

    [SerializeField]
    private SunLiftBullet _sunLiftBullet;

    [SerializeField]
    private Transform _beamTransform;

    [SerializeField]
    private Renderer[] _beamRenderers;

    [SerializeField]
    private Transform _beamImpactTransform;

    [SerializeField]
    private ParticleSystem _beamImpactParticles;

    [SerializeField]
    private AnimationCurve _beamWidthScaleCurve;

    [SerializeField]
    private AnimationCurve _beamLengthScaleCurve;

    [Header("Death")]

    [SerializeField]
    private ParticleSystem _deathFadeSphereParticles;

    [SerializeField]
    private Renderer _deathFlareRenderer;

    [SerializeField]
    private CameraShake.CameraShakeAnim cameraShakeAnim;

    [SerializeField]
    private AnimationCurve _deathFadeSphereParticlesScaleCurve;

    [SerializeField]
    private AnimationCurve _deathFadeSphereParticlesEmissionCurve;

    [SerializeField]
    private AnimationCurve _deathExposureCurve;

    [SerializeField]
    private AnimationCurve _deathBodyEmissionCurve;

    [SerializeField]
    private AnimationCurve _deathFlareIntensityCurve;

    [SerializeField]
    private AnimationCurve _deathShakeIntensityCurve;

    [SerializeField]
    private BossOrb _bossOrb;

    [SerializeField]
    private Transform _bossOrbDummy;

    [SerializeField]
    private Animator _fogAndStuffAnimator;
    
    
    
    [Header("Sun Boss")]

    [SerializeField]
    private Animator _animator;

    public Renderer[] _bossRenderers;

    [SerializeField]
    private Renderer[] _flareRenderers;

    [Header(" Sun Boss Arms ")]

    [SerializeField]
    private Renderer _armShieldRenderer;

    [SerializeField]
    private Material _armShieldDefaultMaterial;

    [SerializeField]
    private Material _armShieldMirrorMaterial;

    [SerializeField]
    private ParticleSystem[] _armShieldParticles;

    [SerializeField]
    [ColorUsage(true, true)]
    private Color _armShieldBlinkColor;

    [Space]
    [SerializeField]
    [ColorUsage(true, true)]
    public Color[] _flareColors;

    [SerializeField]
    private ParticleSystem[] _flareDetachParticles;

    [SerializeField]
    private AnimationCurve _flareDetachIntensityCurve;

    [SerializeField]
    private AnimationCurve _orbDetachScaleCurve;

    /// <summary>
    /// Picks which flare, detach particles and rumble are used for the orb exchange, and the
    /// numeric suffix of the LiftGiveOrb state: index 0 plays "LiftGiveOrb01".
    /// </summary>
    [SerializeField]
    private int _orbDetachIndex;

    [SerializeField]
    private CameraShake.CameraShakeSettingsBase _orbDetachShake;

    [SerializeField]
    private CameraShake.CameraShakeSettingsBase _deathShake;

    [SerializeField]
    private CameraShake.CameraShakeSettingsBase _giveOrbGrabPlatformShake;

    [SerializeField]
    private ParticleSystem _hurtParticles1;

    [SerializeField]
    private ParticleSystem _hurtParticles2;

    [SerializeField]
    private ParticleSystem[] _tentacleParticles;

    [SerializeField]
    private BulletAbilityBulletTarget[] bulletTargets;

    /// <summary>
    /// Indexed in parallel with _flareRenderers and _flareParentTransforms, so it must be at least
    /// as long as _flareRenderers. Index 0 gates the mirror shield on BeamHit01, and indexes 1 and
    /// 2 gate the tentacle particles on BulletHit01.
    /// </summary>
    [SerializeField]
    private bool[] _activeOrbs;

    [Header("Rumble")]
    public RumbleSettings liftGiveOrb01Rumble;

    public RumbleSettings liftGiveOrb02Rumble;

    public RumbleSettings liftGiveOrb03Rumble;

    [Space]
    public RumbleSettings liftGiveOrbLeaveRumble;

    public RumbleSettings liftGiveOrbLeave03Rumble;

    [Space]
    public RumbleSettings orbDetachRumble;

    [Header("Achievement")]
    [SerializeField]
    private AchievementType _achievementType;

    [SerializeField]
    private float _achievementDelay = 5f;

    private bool _achievementTriggered = false;

    private Transform[] _flareParentTransforms;
    private MaterialPropertyBlock _flareMaterialBlock;
    private MaterialPropertyBlock _armShieldMaterialBlock;
    public Action OrbDetachFromHeadEvent;

    /// <summary>
    /// Hashes of state names, matching the LiftGiveOrbLeave03 and BulletDeflect01 enum members; the
    /// first one marks the death sequence for LateUpdate.
    /// </summary>
    private int animID_destroy = Animator.StringToHash("LiftGiveOrbLeave03");
    private int animID_bulletDeflect = Animator.StringToHash("BulletDeflect01");

    private Color _armShieldDefaultColor;

    /// <summary>
    /// Runs delayed callbacks scheduled by PlayAnimation and advances in Update by Time.deltaTime.
    /// </summary>
    private AnimUtils.StateEventManager _stateEventManager;
    private bool _orbWasDetached = false;
    private float _animTimer = 0;
    private float _detachTimer = 0;
    /// <summary>
    /// Bumped on every PlayAnimation call; OnOrbDetach saves the current value so detach effects
    /// continue only until another animation is requested.
    /// </summary>
    private int _stateIncrement = 0;
    private int _orbDetachStateIncrement = 0;

    /// <summary>
    /// Outside the ancestor room, snaps the boss transform to stop 0 and settles both springs, so
    /// the first frame does not spring in from the scene origin. In the ancestor room, Update
    /// returns at once, so the path is never followed there.
    /// </summary>
    private void Start()
    {
        paramDeflectCount = new AudioParameter(audDeflected, "boss_deflect_count", this);

        int initialIndex = 0;
        if (!_isAncestorRoom)
        {
            _bossTransform.position = _pathStops[initialIndex].targetTransform.position;
            _bossTransform.rotation = _pathStops[initialIndex].targetTransform.rotation;

            _springPosition.SetCurrentToTarget();
            _springPosition.ManualUpdate();
            _springRotation.SetCurrentToTarget();
            _springRotation.ManualUpdate();

            Reset(initialIndex);

            _orb = _orb_ref.gameObject.GetComponent<Orb>();
            // Picking up the orb advances the boss to the next stop.
            _orbContainer.orbPickUpEvent += OnOrbPickup;

            // SetOrbToFollowBossContainer is added before OnOrbDetach, and a multicast delegate
            // calls handlers in the order they were added. Both must be added before the first
            // LiftGiveOrb, because PlayAnimation captures the delegate's value when it schedules
            // it.
            OrbDetachFromHeadEvent += SetOrbToFollowBossContainer;

            _beamMaterialBlock = new MaterialPropertyBlock();

            // The death-sequence objects are set up only when death particles are assigned;
            // LateUpdate's death branch relies on them.
            if (_deathFadeSphereParticles)
            {
                compositorParams = Globals.cameraScript.GetComponent<CompositorParams>();
                _bossBodyMaterialBlock = new MaterialPropertyBlock();
                _deathFlareMaterialBlock = new MaterialPropertyBlock();
                _deathFlareStartColor = _deathFlareRenderer.sharedMaterial.GetColor("_Color");

                _deathFlareRenderer.enabled = false;

                _bossOrb.Init();
                _bossOrb.flareIsBillboard = true;

                _bossOrb.gameObject.SetActive(false);
            }

            _universe = Universe.GetUniverseInParent(this);

            // The boss starts invisible; GoToStage shows it again on the first move.
            Hide();
        }

        _beamTransform.gameObject.SetActive(false);
        _beamImpactTransform.gameObject.SetActive(false);

        // Keeps the Animator's state when the object is disabled, which LiftGiveOrbLeave does
        // through a scheduled SetActive(false).
        _animator.keepAnimatorStateOnDisable = true;

        // Caches each flare's parent, which LateUpdate turns toward the camera, and disables
        // holders whose orb is not active yet.
        _flareParentTransforms = new Transform[_flareRenderers.Length];
        for (int i = 0; i < _flareRenderers.Length; i++)
        {
            _flareParentTransforms[i] = _flareRenderers[i].transform.parent;

            bool isActive = _activeOrbs[i];
            if (!isActive)
            {
                _flareParentTransforms[i].gameObject.SetActive(false);
            }
        }

        _flareMaterialBlock = new MaterialPropertyBlock();
        _armShieldMaterialBlock = new MaterialPropertyBlock();
        _stateEventManager = new AnimUtils.StateEventManager();


        OrbDetachFromHeadEvent += OnOrbDetach;

        foreach (BulletAbilityBulletTarget item in bulletTargets)
        {
            item.OnBulletImpact += OnBulletHit;
        }

        _animator.keepAnimatorStateOnDisable = true;

        // The mirror material's base color is where the arm-shield blink in LateUpdate ends.
        _armShieldDefaultColor = _armShieldMirrorMaterial.GetColor("_BaseColor");
        _armShieldRenderer.material = _armShieldDefaultMaterial;

        // Works out how long the death curves run before the first frame can need it.
        SetDeathMaxTime();
    }

    private void OnDestroy()
    {
        foreach (BulletAbilityBulletTarget item in bulletTargets)
        {
            item.OnBulletImpact -= OnBulletHit;
        }
    }

    /// <summary>
    /// Resets _animTimer and bumps _stateIncrement for every request, including None and the early
    /// return below. It then runs the side effects for the chosen animation and crossfades to the
    /// state whose name matches the enum member.
    /// </summary>
    public void PlayAnimation(Animations anim, float crossfadeTime)
    {
        _animTimer = 0;
        _stateIncrement++;
        string nextAnim = anim.ToString();
        switch (anim)
        {
            case Animations.LiftGiveOrb:
                // The delay is in the scale used at the background-transition event, which
                // multiplies a seconds value by 60, so 140 is about 2.3 seconds. Because a
                // delegate's value is captured here, handlers added later are not called.
                _stateEventManager.Add(new AnimUtils.StateEventCallFunction(140, OrbDetachFromHeadEvent));

                // Builds the numbered state name, for example "LiftGiveOrb" plus "0" plus 3 gives
                // "LiftGiveOrb03" for index 2.
                nextAnim += "0" + (_orbDetachIndex + 1).ToString();
                switch (_orbDetachIndex)
                {
                    case 0:
                        if (liftGiveOrb01Rumble != null)
                        {
                            RumbleManager.Rumble(liftGiveOrb01Rumble, _animator.gameObject);
                        }

                        break;
                    case 1:
                        if (liftGiveOrb02Rumble != null)
                        {
                            RumbleManager.Rumble(liftGiveOrb02Rumble, _animator.gameObject);
                        }

                        break;
                    case 2:
                        if (liftGiveOrb03Rumble != null)
                        {
                            RumbleManager.Rumble(liftGiveOrb03Rumble, _animator.gameObject);
                        }

                        break;
                }

                Audio.Play(audPullOrb, this);
                _orbLookAt.ActivateLookAt();
                break;
            case Animations.LiftGiveOrbLeave:
                Audio.Play(audTakenOrb, this);
                _orbLookAt.DeactivateLookAt();
                // Restarts the light and fog fade that Update runs while doFade is set.
                fadeTimer = Time.time;
                doFade = true;
                // Deactivates the whole boss object after 720 units, about 12 seconds at 60 per
                // second.
                _stateEventManager.Add(new AnimUtils.StateEventCallFunction(720, () =>
                {
                    gameObject.SetActive(false);
                }));

                // The third orb uses its own leave rumble when one is assigned; otherwise the
                // shared leave rumble plays.
                if (_orbDetachIndex == 2 && liftGiveOrbLeave03Rumble != null)
                {
                    RumbleManager.Rumble(liftGiveOrbLeave03Rumble, _animator.gameObject);
                }
                else if (liftGiveOrbLeaveRumble != null)
                {
                    RumbleManager.Rumble(liftGiveOrbLeaveRumble, _animator.gameObject);
                }

                break;
            case Animations.BulletHit01:
                _hurtParticles1.Play(true);
                Audio.Play(audHurt, this);
                
                Globals.bulletAbility.SetSwitchAudioPlayAllowance(true);
                
                if (audElectric)
                {
                    Audio.Play(audElectric, this);
                }
                
                // Tentacle particles play only when holder 1 is inactive and holder 2 is active.
                if (!_activeOrbs[1] && _activeOrbs[2])
                {
                    for (int i = 0; i < _tentacleParticles.Length; i++)
                    {
                        _tentacleParticles[i].Play(true);
                    }
                }

                break;

            case Animations.LiftGiveOrbLeave03:
                fadeTimer = Time.time;
                doFade = true;
                if (_fogAndStuffAnimator)
                {
                    _fogAndStuffAnimator.Play("SunBossDefeatFogAndStuff");
                }
                CameraShake.CameraShakeManager.Shake(_deathShake);

                // Schedules hiding the renderers and the background transition, which is given in
                // seconds and converted to the manager's units by multiplying by 60.
                _stateEventManager.Add(new AnimUtils.StateEventCallFunction(600, Hide));
                _stateEventManager.Add(new AnimUtils.StateEventCallFunction((int)(backgroundTransitionStartTime * 60), StartBackgroundTransition));

                TriggerAchievement();

                if (liftGiveOrbLeave03Rumble != null)
                {
                    RumbleManager.Rumble(liftGiveOrbLeave03Rumble, _animator.gameObject);
                }

                break;
            case Animations.BeamHit01:
                // Swaps in the mirror shield material only while holder 0 is inactive.
                if (!_activeOrbs[0])
                {
                    _armShieldRenderer.material = _armShieldMirrorMaterial;
                }

                break;

            case Animations.BulletDeflectBreak01:
                for (int i = 0; i < _armShieldParticles.Length; i++)
                {
                    _armShieldParticles[i].Play(true);
                }

                // After the break the shield goes back to its default material; BulletDeflect01
                // leaves it as it is.
                _armShieldRenderer.material = _armShieldDefaultMaterial;
                break;

            case Animations.BeamHitIdle_To_LiftBackgroundIdle:

                // Skips the crossfade so a shield break that is already running is not cut short.
                if (_animator.IsPlayingOrTransitioningToState("BulletDeflectBreak01"))
                {
                    return;
                }

                break;
        }

        if (anim != Animations.None)
        {
            _animator.CrossFadeInFixedTime(nextAnim, crossfadeTime);
        }
    }

    /// <summary>
    /// Called through OrbDetachFromHeadEvent. Records that the orb has left, and saves the
    /// animation counter so the orb-scale and flare-detach curves run only until the next
    /// PlayAnimation. Restarting _detachTimer makes the scale curve start from time zero.
    /// </summary>
    private void OnOrbDetach()
    {
        _orbWasDetached = true;
        _orbDetachStateIncrement = _stateIncrement;
        CameraShake.CameraShakeManager.Shake(_orbDetachShake);
        _flareDetachParticles[_orbDetachIndex].Play(true);

        if (orbDetachRumble != null)
        {
            RumbleManager.Rumble(orbDetachRumble, base.gameObject);
        }

        _detachTimer = 0;
    }

    /// <summary>
    /// Turns on a flare holder with the same shake, particles and rumble used for detaching; index
    /// must be in range for both _activeOrbs and _flareDetachParticles.
    /// </summary>
    public void ActivateOrbHolder(int index)
    {
        _activeOrbs[index] = true;
        _flareParentTransforms[index].gameObject.SetActive(true);

        if (orbDetachRumble != null)
        {
            RumbleManager.Rumble(orbDetachRumble, base.gameObject);
        }

        CameraShake.CameraShakeManager.Shake(_orbDetachShake);
        _flareDetachParticles[index].Play(true);
    }

    /// <summary>
    /// Disables the body renderers and stops hurt and tentacle emission; particles already emitted
    /// can finish.
    /// </summary>
    private void Hide()
    {
        for (int i = 0; i < _bossRenderers.Length; i++)
        {
            _bossRenderers[i].enabled = false;
        }


        _hurtParticles1.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        for (int i = 0; i < _tentacleParticles.Length; i++)
        {
            _tentacleParticles[i].Stop(true);
        }
    }

    private void Show()
    {
        for (int i = 0; i < _bossRenderers.Length; i++)
        {
            _bossRenderers[i].enabled = true;
        }
    }

    private float _timer;
    private float _bulletTimer;

    private int _shootPhase;

    private PathStop _curStop;
    private Vector3 _startPos;
    private Quaternion _startRot;
    private Vector3 _startScale;
    private Vector3 _dirToNext;
    private float _totalDistToNext;

    /// <summary>
    /// Starts the path at the given stop from wherever the boss currently is. It resets the spring
    /// to the default tuning and clears every stop's triggered flags, so scheduled animations can
    /// fire again. _totalDistToNext is left as it was.
    /// </summary>
    public void Reset(int startIndex = 0)
    {
        _currentStopIndex = startIndex;

        _shootPhase = 0;

        _curStop = _pathStops[_currentStopIndex];

        _timer = 0;
        _startPos = _bossTransform.position;
        _startRot = _bossTransform.rotation;
        _startScale = _bossTransform.localScale;

        _springPosition.angularFrequency = 5;
        _springPosition.dampingRatio = 4;

        for (int i = 0; i < _pathStops.Length; i++)
        {
            for (int j = 0; j < _pathStops[i].animations.Length; j++)
            {
                _pathStops[i].animations[j].hasTriggeredAnim = false;
            }
        }
    }

    private void OnOrbPickup()
    {
        MoveToNext();
    }

    /// <summary>
    /// Advances one stop; the intro voice plays only on the first takeoff, and later takeoffs play
    /// the reappear sound.
    /// </summary>
    public void Takeoff()
    {
        MoveToNext();

        if (!_liftIntroVoicePlayed)
        {
            Audio.Play(audMiniGameStart, this);
            _liftIntroVoicePlayed = true;
        }
        else
        {
            Audio.Play(audReAppear, this);
        }
    }

    /// <summary>
    /// The first call only moves into shooting phase 1 without moving; each later call also
    /// advances a stop. For example, phase 0 becomes 1 in place, and the next call moves and makes
    /// it 2.
    /// </summary>
    public void NextShootStage()
    {
        if (_shootPhase > 0)
        {
            MoveToNext();
        }

        _shootPhase++;
        Audio.Play(audSwellMid, this);
    }

    public void NextStage()
    {
        MoveToNext();
        Audio.Play(audAscendToBattle, this);
    }

    /// <summary>
    /// Starts a move toward the stop at index, clamped to the last stop. It takes the start pose
    /// from _moveTransform, so a move that is interrupted carries on from where the interpolation
    /// stands.
    /// </summary>
    public void GoToStage(int index)
    {
        if (!_bossRenderers[0].enabled)
        {
            Show();
        }
        // Read before the index changes, because the distance used for the rotation blend is
        // measured from the previous stop's target, not from the boss.
        Vector3 prevPoint = (_pathStops[_currentStopIndex].targetTransform.position);
        
        _currentStopIndex = Math.Min(_pathStops.Length - 1, index);
        _curStop = _pathStops[_currentStopIndex];

        _timer = 0;
        _startPos = _moveTransform.position;
        _startRot = _moveTransform.rotation;
        _startScale = _bossTransform.localScale;

        // A stop that leaves spring tuning at zero falls back to frequency 5 and damping 4.
        _springPosition.angularFrequency = _curStop.springAngularFrequency != 0 ? _curStop.springAngularFrequency : 5;
        _springPosition.dampingRatio = _curStop.springDampingRatio != 0 ? _curStop.springDampingRatio : 4;

        _totalDistToNext = (_pathStops[_currentStopIndex].targetTransform.position - prevPoint).magnitude;
    }

    private void MoveToNext()
    {
        GoToStage(_currentStopIndex + 1);
    }

    public void StartBulletBeam()
    {
        _beamTransform.gameObject.SetActive(true);
        _beamImpactTransform.gameObject.SetActive(true);

        StartBulletImpact();
        PlayAnimation(Animations.BeamHit01, 0.05f);
        _bulletTimer = 0;
    }

    public bool IsBulletBeamActive()
    {
        return _beamTransform.gameObject.activeSelf;
    }

    public void StopBulletBeam()
    {
        _beamTransform.gameObject.SetActive(false);
        _beamImpactTransform.gameObject.SetActive(false);

        StopBulletImpact();
        PlayAnimation(Animations.BeamHitIdle_To_LiftBackgroundIdle, 0.2f);
        _bulletTimer = 0;
    }

    public void StartBulletImpact()
    {
        _beamImpactParticles.Play(true);
    }

    public void StopBulletImpact()
    {
        _beamImpactParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }

    AudioParameter paramDeflectCount;

    /// <summary>
    /// hitCount is compared with hitGoal minus one, so with a goal of 5 the break plays when
    /// hitCount is 4. The count is also sent to the deflect sound's parameter before that sound
    /// plays.
    /// </summary>
    public void DeflectBullet(int hitCount, int hitGoal)
    {
        paramDeflectCount.Set(hitCount);

        _beamImpactParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        bool isFinalHit = hitCount == hitGoal - 1;
        PlayAnimation(isFinalHit ? Animations.BulletDeflectBreak01 : Animations.BulletDeflect01, 0.05f);

        Audio.Play(audDeflected, this);
        if (isFinalHit)
        {
            Audio.Play(audMirrorBreak, this);
        }
    }

    /// <summary>
    /// Reading renderer.materials gives the renderer its own material instances, so the blend
    /// changes only that renderer. A value of 0 gives material and 1 gives targetMaterial.
    /// </summary>
    public void SetMaterialLerp(float value)
    {
        for(int i = 0; i < materialLerp.Length; ++i)
        {
            materialLerp[i].renderer.materials[materialLerp[i].materialIndex].Lerp(materialLerp[i].material, materialLerp[i].targetMaterial, value);
        }
    }
    private void Update()
    {
        if (_isAncestorRoom)
        {
            return;
        }
        // Auto-advance happens once the move and the wait after it have both passed. For example,
        // a duration of 2 and a wait of 1 advance at _timer 3.
        if (_timer >= _curStop.moveDuration + _curStop.waitAfterMove && _curStop.autoMoveOn)
        {
            MoveToNext();
        }

        if (_currentStopIndex == 5 && !_startedGiveOrbAnim && _timer >= _curStop.moveDuration)
        {
            _startedGiveOrbAnim = true;
        }

        // PathAnimation is a class, so setting hasTriggeredAnim changes the stored stop data and
        // each entry fires once until Reset. The timer grows only later in this method, so an
        // entry with start time 0 fires on the first frame after a stage change.
        for (int i = 0; i < _curStop.animations.Length; i++)
        {
            var anim = _curStop.animations[i];
            if (!anim.hasTriggeredAnim)
            {
                if (!anim.hasTriggeredAnim && _timer >= anim.animationStartTime)
                {
                    PlayAnimation(anim.animation, anim.animationCrossfadeTime);
                    anim.hasTriggeredAnim = true;
                }
            }
        }

        
        // Fades light and fog from full to their minimums over fadeDuration, and only while fogE
        // is unassigned. InverseLerp runs from end to start, so with a duration of 10, 4 seconds
        // in gives 0.6: light at 60 percent, fog alpha 60 percent of the way from minimum to full.
        if (lightD && fogD && doFade && !fogE)
        {
            float tt = Mathf.Clamp01(Mathf.InverseLerp(fadeTimer + fadeDuration, fadeTimer, Time.time));
            lightD.intensity = lightDIntensity * tt;
            fogD.color.a = Mathf.Lerp(fogDIntensityMinimum, fogDIntensity, tt);
        }
        
        _timer += Time.deltaTime;
        _bulletTimer += Time.deltaTime;

        
        // Progress waits for moveDelay before it starts. With a delay of 1, a duration of 2 and
        // _timer at 2, t is 0.5. Lerp and Slerp clamp t, so the target stays at the stop once the
        // move is done.
        float t = Mathf.Max(0, _timer - _curStop.moveDelay) / _curStop.moveDuration;

        _moveTransform.position = Vector3.Lerp(_startPos, _curStop.targetTransform.position, t);
        _moveTransform.rotation = Quaternion.Slerp(_startRot, _curStop.targetTransform.rotation, t);

        // The boss takes the spring-smoothed position rather than the raw interpolated one.
        _bossTransform.position = _springPosition.transform.position;

        {
            // The travel direction is updated only while the target is above the boss, so the last
            // upward direction is kept at or past the stop. LookRotation then points the boss's up
            // axis along travel.
            var toNextStop = _curStop.targetTransform.position - _bossTransform.position;
            if (_curStop.targetTransform.position.y > _bossTransform.position.y && toNextStop.magnitude > 0)
                _dirToNext = toNextStop;

            Quaternion targetRotation = Quaternion.LookRotation(_curStop.targetTransform.forward, _dirToNext);

            // Fraction of the leg covered: with a leg of 10 and 4 left this is 0.6, which the
            // curve maps to a blend weight. With rotateTowards off the weight is 0 and the spring
            // rotation is used as it is.
            float movementAnimTime = 1 - ((toNextStop).magnitude / _totalDistToNext);
            _bossTransform.rotation = Quaternion.Slerp(_springRotation.transform.rotation, targetRotation, _curStop.rotateTowards ? _alignRotationToMovementCurve.Evaluate(movementAnimTime) : 0);

        }

        _bossTransform.localScale = Vector3.Lerp(_startScale, _curStop.targetTransform.localScale, t);

        // While the beam is shown, it is stretched from the bullet to whichever target the bullet
        // is heading for, and the impact effect sits at that target.
        if (_beamTransform.gameObject.activeSelf)
        {
            Vector3 startPosition = _sunLiftBullet.transform.position;

            Vector3 endPosition = _sunLiftBullet.isMovingTowardsSunBoss ? _sunLiftBullet.sunBossTarget.position : _sunLiftBullet.playerTarget.position;

            Vector3 diff = endPosition - startPosition;
            _beamTransform.position = startPosition;
            // LookRotation needs a non-zero direction, so a zero-length beam keeps its last
            // rotation.
            if (!diff.Equals(Vector3.zero))
            {
                _beamTransform.rotation = Quaternion.LookRotation(diff);
            }
            _beamImpactTransform.position = endPosition;

            float width = _beamWidthScaleCurve.Evaluate(_bulletTimer);
            // Width scales x and y equally; z is the distance times the length curve, so the beam
            // mesh spans its full length at a curve value of 1.
            _beamTransform.localScale = new Vector3(_beamWidth * width, _beamWidth * width, diff.magnitude * _beamLengthScaleCurve.Evaluate(_bulletTimer));


            for (int i = 0; i < _beamRenderers.Length; i++)
            {
                //need new scroll uvs target for each mesh
                _beamMaterialBlock.SetVector("_BaseUV", new Vector4(2, 1, -Mathf.Repeat(Time.time * 4, 1), 0));
                // Mathf.Repeat keeps both offsets in the range 0 to 1. The base layer scrolls 4
                // times per second, and the emissive layer about 0.67 times per second, offset by
                // half a cycle.
                _beamMaterialBlock.SetVector("_EmissiveUV", new Vector4(1, 0, -Mathf.Repeat(0.5f + Time.time * 0.67f, 1), 0));
                _beamRenderers[i].SetPropertyBlock(_beamMaterialBlock);
            }
        }

        _animTimer += Time.deltaTime;
        _detachTimer += Time.deltaTime;

        _stateEventManager.Update(Time.deltaTime);


        // The orb follows the detach scale curve only until another animation is requested.
        if (_orbWasDetached && _stateIncrement == _orbDetachStateIncrement)
        {
            _orb.transform.localScale = Vector3.one * _orbDetachScaleCurve.Evaluate(_detachTimer);
        }
    }

    /// <summary>
    /// LateUpdate runs after Update, so the camera shake and death effects here are applied after
    /// this component's Update.
    /// </summary>
    private void LateUpdate()
    {
        // Runs the death effects while the destroy state plays or is being crossfaded in. Once
        // _deathTimer reaches four seconds past the longest death curve, this block is skipped.
        if (IsPlayingDestroyAnimation())
        {
            if (_deathTimer >= _deathMaxTime + 4)
            {
                return;
            }
            _deathTimer += Time.deltaTime;
            if (_deathTimer > _deathMaxTime)
            {
                float exposure = _deathExposureCurve.Evaluate(_timer);
                _universe.lightVolume.postExposure = Mathf.Lerp(exposure, _universe.lightVolume.postExposure, _deathTimer / 4);
            }

            // One-time death setup: keeps the field of view in use before shaking, shows the flare
            // and swaps the electric sound for the death sounds.
            if (!_deathStarted)
            {
                _deathStarted = true;
                cameraShakeAnim.startFov = compositorParams.fieldOfView;

                _deathFlareRenderer.enabled = true;

                Audio.Play(audDeath, this);
                Audio.Play(audDeathSequence, this);

                Audio.Stop(audElectric, this);
            }

            // The death curves are sampled on _timer, the stop timer, which GoToStage sets back to
            // zero, so they are timed from the latest stage change.
            _universe.lightVolume.postExposure = _deathExposureCurve.Evaluate(_timer);
            _deathFadeSphereParticles.transform.localScale =
                Vector3.one * _deathFadeSphereParticlesScaleCurve.Evaluate(_timer);

            _bossBodyMaterialBlock.SetColor("_EmissionColor", Color.white * _deathBodyEmissionCurve.Evaluate(_timer));
            _bossBodyMaterialBlock.SetColor("_EmissiveColor", Color.white * _deathBodyEmissionCurve.Evaluate(_timer));
            _bossBodyMaterialBlock.SetFloat("_Emission", _deathBodyEmissionCurve.Evaluate(_timer));
            
            for (int i = 0; i < _bossRenderers.Length; i++)
            {
                _bossRenderers[i].SetPropertyBlock(_bossBodyMaterialBlock);
            }

            // The fade-sphere particles start once, when the stop timer reaches 10 seconds.
            if (!_deathSphereParticlesPlayed && _timer >= 10)
            {
                _deathSphereParticlesPlayed = true;
                _deathFadeSphereParticles.Play();
            }

            _deathFlareMaterialBlock.SetColor("_Color", _deathFlareStartColor * _deathFlareIntensityCurve.Evaluate(_timer));
            _deathFlareRenderer.SetPropertyBlock(_deathFlareMaterialBlock);

            ParticleSystem.EmissionModule emission = _deathFadeSphereParticles.emission;
            emission.rateOverTime = _deathFadeSphereParticlesEmissionCurve.Evaluate(_timer);

            Quaternion cameraRotationOffset = Quaternion.identity;
            float cameraFovOffset = 0;
            if (cameraShakeAnim != null)
            {
                cameraShakeAnim.allScale = _deathShakeIntensityCurve.Evaluate(_timer);
                cameraShakeAnim.time += Time.deltaTime;
                // The rotation offset is scaled by deltaTime times 60, giving a factor of 1 at 60
                // frames per second and 2 at 30. It is then multiplied onto the camera's rotation.
                cameraRotationOffset =
                    Quaternion.Euler(cameraShakeAnim.GetRotationValues(cameraShakeAnim.time) * (Time.deltaTime * 60));
                cameraFovOffset = cameraShakeAnim.GetFovValues(cameraShakeAnim.time);
            }

            Globals.cameraScript.transform.rotation *= cameraRotationOffset;
            compositorParams.fieldOfView = cameraShakeAnim.startFov + cameraFovOffset;
        }

        for (int i = 0; i < _flareRenderers.Length; i++)
        {
            if (_activeOrbs[i])
            {
                // Turns each active flare holder toward the camera.
                Vector3 dir = Globals.cameraScript.transform.position - _flareParentTransforms[i].position;
                _flareParentTransforms[i].transform.rotation = Quaternion.LookRotation(dir);
                
                // Pulses between 0.85 and 1.15 about every 1.57 seconds; the i/4 phase shift keeps
                // the flares out of step.
                float intensity = 1 + Mathf.Sin((Time.time + i / 4f) * 4f) * 0.15f;
                
                // The detached flare follows the detach curve until the next animation request,
                // and then goes dark.
                if (i == _orbDetachIndex && _orbWasDetached)
                {
                    if (_stateIncrement == _orbDetachStateIncrement)
                    {
                        intensity = _flareDetachIntensityCurve.Evaluate(_animTimer);
                    }
                    else
                    {
                        intensity = 0;
                    }
                }
                
                _flareMaterialBlock.SetColor("_Color", _flareColors[i] * intensity);
                _flareRenderers[i].SetPropertyBlock(_flareMaterialBlock);
            }
        }
        if (_animator.IsPlayingOrTransitioningToState(animID_bulletDeflect))
        {
            // Fades the shield from the blink color back to the mirror color over one second of
            // _animTimer, while the cell amplitude rises from 0.25 to 0.75 in the first third of a
            // second.
            _armShieldMaterialBlock.SetColor("_BaseColor", Color.Lerp(_armShieldBlinkColor, _armShieldDefaultColor, _animTimer));
            _armShieldMaterialBlock.SetFloat("_CellAmplitude", Mathf.Lerp(0.25f,0.75f,_animTimer * 3));
            _armShieldRenderer.SetPropertyBlock(_armShieldMaterialBlock);
        }

        var burstScore1 = _hurtParticles1.emission;
        var burstScore2 = _hurtParticles2.emission;
        // Hurt particle emission rates come from Animator parameters, so the animation clips set
        // them.
        burstScore1.rateOverTime = _animator.GetFloat("HurtParticles1_Emission");
        burstScore2.rateOverTime = _animator.GetFloat("HurtParticles2_Emission");
    }

    /// <summary>
    /// Hands the orb to the boss's container and snaps it to the attach point at scale 1, then has
    /// it follow that point.
    /// </summary>
    public void SetOrbToFollowBossContainer()
    {
        _orbContainer.AttachOrb(_orb);

        _orb.transform.position = _orbContainer.orbAttachPos.position;

        _orb.SetScaleMultiplier(1);
        _orb.SetScale(1);

        _orb.SetTransformToFollow(_orbContainer.orbAttachPos);
    }

    public void SetBeamWidth(float width)
    {
        _beamWidth = width;
    }

    public float GetBeamWidth()
    {
        return _beamWidth;
    }

    public bool IsOrbHolderActive(int index)
    {
        return _activeOrbs[index];
    }

    public bool IsPlayingDestroyAnimation()
    {
        return _animator.IsPlayingOrTransitioningToState(animID_destroy);
    }

    private bool _liftIntroVoicePlayed = false;
    [Header("Audio")]
    public AudioSourceController audDeflected;
    public AudioSourceController audMirrorBreak;
    public AudioSourceController audSwellLow;
    public AudioSourceController audSwellMid;
    public AudioSourceController audMiniGameStart;
    public AudioSourceController audReAppear;
    public AudioSourceController audAscendToBattle;
    public AudioSourceController audHurt;
    public AudioSourceController audPullOrb;
    public AudioSourceController audTakenOrb;
    public AudioSourceController audDeath;
    [Space]
    public AudioSourceController audElectric;
    public AudioSourceController audDeathSequence;

    /// <summary>
    /// Forwards any hit on a bullet target to OnHit; the bullet itself is not used.
    /// </summary>
    private void OnBulletHit(Bullet bullet)
    {
        OnHit?.Invoke();
    }

    private void StartBackgroundTransition()
    {
        OnStartBackgroundTransition?.Invoke();
    }

    /// <summary>
    /// Unlocks the achievement at most once, and not at all when the type is None. A config index
    /// above 0 picks the delay-enum value at that position, cast to an int number of seconds, in
    /// place of the serialized delay. Index 0 keeps the serialized delay.
    /// </summary>
    private void TriggerAchievement()
    {
        if (_achievementTriggered || _achievementType == AchievementType.None)
        {
            return;
        }

        int index = Globals.instance.config.GetValue(GameConfig.Options.BossAchvDelay);
        if (index > 0)
        {
            Array values = Enum.GetValues(typeof(GameConfig.BossAchievementDelayValue));
            int newDelay = (int)values.GetValue(index);
            _achievementDelay = newDelay;
        }

        Globals.instance.achievementsManager.UnlockAchievementDelayed(_achievementType, _achievementDelay);
        _achievementTriggered = true;
    }

    /// <summary>
    /// Sets _deathMaxTime to the last key time of the longest death curve, but never below its
    /// starting value of 10. For example, last keys of 8 and 12.5 give 12.5. Curves without keys
    /// are skipped.
    /// </summary>
    private void SetDeathMaxTime()
    {
        AnimationCurve[] curves = new AnimationCurve[]
        {
            _deathFadeSphereParticlesScaleCurve,
            _deathFadeSphereParticlesEmissionCurve,
            _deathExposureCurve,
            _deathBodyEmissionCurve,
            _deathFlareIntensityCurve,
            _deathShakeIntensityCurve
        };

        for (int i = 0; i < curves.Length; i++)
        {
            if (curves[i].length == 0)
            {
                continue;
            }

            float checkTime = curves[i].keys.Last().time;
            if (checkTime > _deathMaxTime)
            {
                _deathMaxTime = checkTime;
            }
        }
    }

    /// <summary>
    /// One leg of the path: where to go, how long to wait, move and pause, whether to advance by
    /// itself, spring tuning, and animations timed from when the boss starts toward this stop.
    /// </summary>
    [Serializable]
    private class PathStop
    {
        [Serializable]
        public class PathAnimation
        {
            public Animations animation;
            /// <summary>
            /// Seconds of the stop timer at which the animation is requested.
            /// </summary>
            public float animationStartTime;
            [HideInInspector]
            public bool hasTriggeredAnim;
            public float animationCrossfadeTime = 0.1f;
        }

        public Transform targetTransform;
        /// <summary>
        /// Seconds before the move starts; the stop timer still runs during it.
        /// </summary>
        public float moveDelay;
        public float moveDuration;
        public float waitAfterMove;
        /// <summary>
        /// When true, Update advances once moveDuration plus waitAfterMove has passed.
        /// </summary>
        public bool autoMoveOn;
        public PathAnimation[] animations;

        public float springAngularFrequency = 5;
        public float springDampingRatio = 4;
        /// <summary>
        /// When false, the boss keeps the spring rotation instead of aligning to its travel
        /// direction.
        /// </summary>
        public bool rotateTowards = true;
    }

    // orb management
    private Orb _orb;
    private bool _startedGiveOrbAnim;

    // scene
    private Universe _universe;

    // death
    private Color _deathFlareStartColor;
    private bool _deathStarted;
    private bool _deathSphereParticlesPlayed;
    /// <summary>
    /// Lower bound for the death length; SetDeathMaxTime raises it to the longest death curve.
    /// </summary>
    private float _deathMaxTime = 10.0f;
    /// <summary>
    /// Seconds the destroy state has been playing; LateUpdate stops the death effects once this
    /// passes _deathMaxTime plus 4.
    /// </summary>
    private float _deathTimer;

    // bullet
    private MaterialPropertyBlock _beamMaterialBlock;
    private MaterialPropertyBlock _bossBodyMaterialBlock;
    private MaterialPropertyBlock _deathFlareMaterialBlock;
    private float _beamWidth;
    private CompositorParams compositorParams;

    /// <summary>
    /// Seconds after LiftGiveOrbLeave03 before OnStartBackgroundTransition fires; converted to the
    /// event manager's units by multiplying by 60.
    /// </summary>
    public float backgroundTransitionStartTime;

    [SerializeField]
    public bool debug_StraightToEnding = false;


    public Light lightD;
    public FogVolume fogD;
    /// <summary>
    /// While this is assigned, the light and fog fade in Update does not run.
    /// </summary>
    public FogVolume fogE;

    public float fogDIntensityMinimum = 0.01f;
    public float fogEIntensityMinimum = 0.01f;
    
    public float lightDIntensity = 0;
    public float fogDIntensity = 0;
    public float fogEIntensity = 0;
    
    /// <summary>
    /// Seconds the light and fog fade takes to go from full to minimum.
    /// </summary>
    public float fadeDuration = 10f;
    public float fadeDurationE = 10f;
    
    /// <summary>
    /// Time.time when the fade began; set by the leave animations together with doFade.
    /// </summary>
    public float fadeTimer = 0;
    public bool doFade = false;
}
