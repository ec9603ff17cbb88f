/*
 * Runs a boss wake-up sequence as a state machine that Update advances each frame. Amber targets
 * are woken one every half second, destroyed-target and key reports come back through
 * OnAmberTargetDestroy, OnKeyArrived and OnKeyActivated, and once every key is activated the cage
 * opens. After that, a dashing orb hitting the trigger starts the cocoon explosion that wakes the
 * boss. ChangeState runs one-shot entry effects and resets the shared _stateTime, while Update
 * polls counts and timers to choose the next state. Start caches light intensities and
 * per-key-hole material instances, and OnDestroy frees those materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CameraShake;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace Gameplay.Bosses.Bullet
{
    public class BossBulletWakeUpTarget : MonoBehaviour
    {
        /// <summary>
        /// Its animator transform is squashed to (0.7, 1, 0.7) in Start and restored to Vector3.one
        /// on entering BossWoken.
        /// </summary>
        public BulletBossAnim bulletBossAnim;
        
        [Space] public CollisionEvents collisionEvents;

        /// <summary>
        /// Becomes true only on entering AwaitingDestruction. OnTrigger uses it to choose the crash
        /// flag and to start the explosion.
        /// </summary>
        private bool _isVulnerable;

        /// <summary>
        /// Invoked on entering BossWoken.
        /// </summary>
        public Action OnDestroyTarget;
        /// <summary>
        /// Invoked on entering AmberTargetsActivated, before any target has been woken.
        /// </summary>
        public Action OnActivateAmberTargets;
        /// <summary>
        /// Invoked when the last amber target has been woken, on entering
        /// WaitUntilAllTargetsAreDestroyed.
        /// </summary>
        public Action OnAllAmberTargetsWoken;
        /// <summary>
        /// Invoked in WillDeactivateAmor when key activation starts, which is before the cage
        /// opens.
        /// </summary>
        public Action OnBossWoken;

        /// <summary>
        /// Start stores its constant emission rate in _wormParticlesRate and sets emission to zero.
        /// Update later scales the rate by the cage animation frame.
        /// </summary>
        public ParticleSystem wormParticles;

        /// <summary>
        /// Copied into every KeyReceiver.blinkColor in Start.
        /// </summary>
        public Color keyHoleColor = Color.white;

        [Header("AMBER COCOON EXPLOSION")] [Space]
        public GameObject amberCocoon;

        public Animator amberCocoonExplosion;
        public Light amberLight;
        public Light explosionLight;
        public ParticleSystem explosionParticles;
        public CameraShakeSettingsBase cameraShake;
        /// <summary>
        /// Recreated with delay 0 when the explosion starts and again on BossWoken. It is only
        /// advanced in Update while _isExploding is true.
        /// </summary>
        private AnimUtils.StateEventShake _shakeEvent;
        
        [Space]
        public Transform crashPositionTransform;
        /// <summary>
        /// Indexed in parallel with amberTargets in Start, so it needs at least as many entries.
        /// </summary>
        public Transform[] keyTargetHoverPositions;
        /// <summary>
        /// Set by OnKeyActivated once activations reach amberTargets.Length.
        /// </summary>
        private bool _allKeysActivated;
        private bool _allKeyArrived;
        /// <summary>
        /// Ensures KeyDeactivateBossAmor is requested only once per key.
        /// </summary>
        private bool _activatingKeys;
        private float _activationTimer;
        
        /// <summary>
        /// Filled without a duplicate check, so a target that reports twice is counted twice.
        /// </summary>
        List<BossBulletAmberTarget> _destroyedAmberTargets = new List<BossBulletAmberTarget>();
        /// <summary>
        /// Deduplicated in OnKeyArrived. Its contents are the keys that later receive
        /// KeyDeactivateBossAmor.
        /// </summary>
        List<BossBulletAmberTarget> _arrivedAmberKeys = new List<BossBulletAmberTarget>();
        List<BossBulletAmberTarget> _activatedAmberKeys = new List<BossBulletAmberTarget>();
        public Action OnAllTargetsDestroyed;
        public BossBulletAmberTarget[] amberTargets;

        /// <summary>
        /// Seconds since the last ChangeState. Some states reset it to zero to hold a gate closed.
        /// </summary>
        private float _stateTime;
        public GameObject lightObject;
        /// <summary>
        /// The player must stay within 8 units of this point for 0.5 s before key activation
        /// begins.
        /// </summary>
        public Transform activationPlatformTransform;
        public GameObject shellCollider;

        [Space] 
        public Animator cageAnimator;
        public Collider cageCollider;
        private static readonly int BulletBossPrisonOpenId = Animator.StringToHash("BulletBossPrisonOpen");
        /// <summary>
        /// Handed out in array order by GetNextKeyReceiver.
        /// </summary>
        public KeyReceiver[] keyHoles;
        /// <summary>
        /// Inspector-set references for one key hole. The NonSerialized fields are filled in Start
        /// from material instances.
        /// </summary>
        [Serializable]
        public class KeyReceiver
        {
            public Transform keyHoverPosition;
            public GameObject keyHoleObject;
            public Renderer keyHoleRenderer;
            public Renderer[] lightRods;
            /// <summary>
            /// lightMaterial is the instance at materials[1] of keyHoleRenderer. lightRodMaterial
            /// is the first rod's instance, which all rods of that hole then share.
            /// </summary>
            [NonSerialized] public Material lightMaterial;
            [NonSerialized] public Material lightRodMaterial;
            [NonSerialized] public Color baseColor;
            [NonSerialized] public Color emissionColor;
            [NonSerialized] public Color blinkColor;
            /// <summary>
            /// The rod colours are captured before Start sets the rod material to black.
            /// </summary>
            [NonSerialized] public Color lightRodColor;
            [NonSerialized] public Color lightRodEmissionColor;
        }
        
        private int _currentKeySpotIndex;
        /// <summary>
        /// Returns key holes in order and advances the index. A call made after every hole has been
        /// handed out throws IndexOutOfRangeException.
        /// </summary>
        public KeyReceiver GetNextKeyReceiver()
        {
            KeyReceiver receiver = keyHoles[_currentKeySpotIndex];
            _currentKeySpotIndex++;
            return receiver;
        }

        public AudioSourceController audDestroy;
        public AudioSourceController audCageOpening;
        public UniverseEvent evtShellOpen;
        public AudioBulletBossArenaZone audioBossArenaZone;
        public CameraShakeSettingsBase shakeCageOpen;
        public RumbleSettings rumbleCageOpen;
        
        /// <summary>
        /// Declared in the order the encounter moves through them. Idle waits for
        /// ActivateAmberTargets.
        /// </summary>
        enum States { Idle, AmberTargetsActivated, WaitUntilAllTargetsAreDestroyed, WillDeactivateAmor, WakingUpBoss, AwaitingDestruction, BossWoken }
        private States _currentState;

        /// <summary>
        /// True from Idle until AwaitingDestruction is entered.
        /// </summary>
        private bool _isAmorActive;

        public bool IsAmorActive => _isAmorActive;

        public float radius;

        /// <summary>
        /// Subscribes to the trigger, wires the amber targets, hides the lights and worm emission,
        /// and builds the material instances that OnDestroy frees.
        /// </summary>
        void Start()
        {
            bulletBossAnim.animator.transform.localScale = new Vector3(0.7F, 1F, 0.7F);
            collisionEvents.OnTriggerEnterEvent += OnTrigger;
            _isVulnerable = false;

            // The same index i selects the hover position, so each target is initialised with the
            // matching entry in keyTargetHoverPositions.
            for (var i = 0; i < amberTargets.Length; i++)
            {
                var amberTarget = amberTargets[i];
                amberTarget.OnAmberTargetDestroy += OnAmberTargetDestroy;
                var keyTargetHoverPosition = keyTargetHoverPositions[i];
                amberTarget.Init(keyTargetHoverPosition.position);
            }

            ChangeState(States.Idle);
            // The intensity is cached before it is zeroed because WakingUpBoss fades the light
            // back up from it.
            _amberLightInitialIntensity = amberLight.intensity;
            amberLight.intensity = 0;
            amberLight.enabled = false;
            
            _explosionLightInitialIntensity = explosionLight.intensity;
            explosionLight.enabled = false;
            
            // EmissionModule is a struct proxy. Assigning rateOverTime through it changes the
            // particle system itself.
            var emission = wormParticles.emission;
            _wormParticlesRate = emission.rateOverTime.constant;
            emission.rateOverTime = 0;

            keyHoleLightMaterialInstances = new Material[keyHoles.Length];
            keyHoleRodMaterialInstances = new Material[keyHoles.Length];
            for (int i = 0, l = keyHoles.Length; i < l; i++)
            {
                var keyHole = keyHoles[i];
                // Reading Renderer.materials instantiates copies, which is why each one is
                // recorded for destruction in OnDestroy.
                var keyHoleLight = keyHole.keyHoleRenderer.materials[1];
                keyHoleLightMaterialInstances[i] = keyHoleLight;
                keyHole.lightMaterial = keyHoleLight;
                keyHole.baseColor = keyHole.lightMaterial.GetColor(MatProps.BaseColor);
                keyHole.emissionColor = keyHole.lightMaterial.GetColor(MatProps.EmissionColor);
                keyHole.blinkColor = keyHoleColor;
                // .material instantiates a copy for the first rod. Assigning that copy as
                // sharedMaterial on every rod makes all the rods of one hole share a single
                // blacked-out material.
                var keyHoleRod = keyHole.lightRods[0].material;
                keyHoleRodMaterialInstances[i] = keyHoleRod;
                keyHole.lightRodMaterial = keyHoleRod;
                keyHole.lightRodColor = keyHole.lightRodMaterial.GetColor(MatProps.BaseColor);
                keyHole.lightRodEmissionColor = keyHole.lightRodMaterial.GetColor(MatProps.EmissionColor);
                keyHole.lightRodMaterial.SetColor(MatProps.BaseColor, Color.black);
                keyHole.lightRodMaterial.SetColor(MatProps.EmissionColor, Color.black);
                foreach (var lightRod in keyHole.lightRods)
                {
                    lightRod.sharedMaterial = keyHole.lightRodMaterial;
                }
            }
        }

        /// <summary>
        /// Destroys the material instances created in Start, since Unity does not free them along
        /// with the renderer. The null checks cover an object destroyed before Start ran.
        /// </summary>
        private void OnDestroy()
        {
            if (keyHoleLightMaterialInstances != null)
                for (int i = keyHoleLightMaterialInstances.Length - 1; i >= 0; i--)
                {
                    var keyHoleLightMaterialInstance = keyHoleLightMaterialInstances[i];
                    if (keyHoleLightMaterialInstance)
                        Destroy(keyHoleLightMaterialInstance);
                }

            if (keyHoleRodMaterialInstances != null)
                for (int i = keyHoleRodMaterialInstances.Length - 1; i >= 0; i--)
                {
                    var keyHoleRodMaterialInstance = keyHoleRodMaterialInstances[i];
                    if (keyHoleRodMaterialInstance)
                        Destroy(keyHoleRodMaterialInstance);
                }
        }
        
        /// <summary>
        /// Resets the timer and then applies the entry actions of the new state. When Update calls
        /// it, the rest of that Update already sees the new state.
        /// </summary>
        private void ChangeState(States newState)
        {
            _stateTime = 0;
            _currentState = newState;

            switch (_currentState)
            {
                case States.Idle:
                    lightObject.SetActive(false);
                    _isAmorActive = true;
                    break;
                case States.AmberTargetsActivated:
                    OnActivateAmberTargets?.Invoke();
                    break;
                case States.WaitUntilAllTargetsAreDestroyed:
                    OnAllAmberTargetsWoken?.Invoke();
                    break;
                case States.WillDeactivateAmor:
                    OnAllTargetsDestroyed?.Invoke();
                    UniverseEvent.Trigger(evtShellOpen, this);
                    break;
                // Opens the cage with rumble, shake and audio. The worm particles start playing
                // with a zero rate until Update's frame-driven ramp raises it.
                case States.WakingUpBoss:
                    RumbleManager.Rumble(rumbleCageOpen, gameObject);
                    CameraShakeManager.Shake(shakeCageOpen);
                    Audio.Play(audCageOpening, this);
                    cageAnimator.Play(BulletBossPrisonOpenId);
                    wormParticles.Play();
                    amberLight.enabled = true;
                    break;
                // This is the only state in which OnTrigger proceeds. The light object is shown at
                // zero scale, and the cage collider is disabled so the trigger can be reached.
                case States.AwaitingDestruction:
                    _isAmorActive = false;
                    lightObject.SetActive(true);
                    lightObject.transform.localScale = Vector3.zero;
                    _isVulnerable = true;
                    cageCollider.gameObject.SetActive(false);
                    break;
                // The explosion light is reset to full intensity and its timer restarted.
                // _isExploding is still true from OnTrigger, so Update fades the light again.
                case States.BossWoken:
                    shellCollider.SetActive(false);
                    amberLight.enabled = false;
                    explosionLight.enabled = true;
                    explosionLight.intensity = _explosionLightInitialIntensity;
                    _explosionLightTimer = 0;
                    OnDestroyTarget?.Invoke();
                    explosionParticles.Play(true);
                    _shakeEvent = new AnimUtils.StateEventShake(0, cameraShake);
                    bulletBossAnim.animator.transform.localScale = Vector3.one;
                    break;
            }
        }

        private void OnAmberTargetDestroy(BossBulletAmberTarget target)
        {
            _destroyedAmberTargets.Add(target);
        }
        
        public void SetActiveState(bool state)
        {
        }

        /// <summary>
        /// Responds only in AwaitingDestruction, and only to the player's collider while the player
        /// carries an orb that has a BossBulletDashOrb parent.
        /// </summary>
        void OnTrigger(Collider other)
        {
            if (_currentState != States.AwaitingDestruction) return;
            if (other != Globals.player.collider) return;

            if (Globals.player.GetCarriedOrb() == null)
                return;

            var bossBulletDashOrb = Globals.player.GetCarriedOrb().GetComponentInParent<BossBulletDashOrb>();
            if (bossBulletDashOrb == null)
                return;

            // The crash offset from this object to crashPositionTransform is rotated toward rayDir
            // by up to 90° with its length kept, and then gets its original height back. For
            // example, offset (2,0,0) with rayDir (0,0,-5) becomes (0,0,-2).
            Vector3 position = transform.position;
            var crashPosition = crashPositionTransform.position - position;
            var heightOffset = crashPosition.y;
            // While dashing, rayDir points back along the dash, so the crash point lands on the
            // side the orb came from. Otherwise it points toward the player.
            var rayDir = bossBulletDashOrb.IsDashing ? -bossBulletDashOrb.DashVelocity : Globals.player.transform.position - collisionEvents.transform.position;
            crashPosition = Vector3.RotateTowards(crashPosition, rayDir, Mathf.PI / 2, 0);
            crashPosition.y = heightOffset;

            // Without a dash, only a jumping player causes a crash, and it uses half the
            // horizontal offset. For example, (0,1,-2) becomes (0,1,-1). Either way the method
            // returns here.
            if (bossBulletDashOrb == null || !bossBulletDashOrb.IsDashing)
            {
                if (Globals.player.PlayerIsJumping)
                {
                    var normalJustaposed = new Vector3(crashPosition.x/2F, crashPosition.y, crashPosition.z / 2);
                    bossBulletDashOrb.Crash(position + normalJustaposed, 0.9F, false);
                }
                
                return;
            }

            if (!_isVulnerable)
            {
                bossBulletDashOrb.Crash(position + crashPosition, 1.8f, false);
            }
            else
            {
                // A dash hit while vulnerable breaks the cocoon. Disabling collisionEvents stops
                // further triggers, and _isExploding hands the explosion over to Update, which
                // enters BossWoken.
                bossBulletDashOrb.Crash(position + crashPosition, 1.8f, true);
                Audio.Play(audDestroy, this);
                audioBossArenaZone.SetFightStartedState(true);
                collisionEvents.gameObject.SetActive(false);
                lightObject.SetActive(false);
                amberCocoon.SetActive(false);
                amberCocoonExplosion.gameObject.SetActive(true);
                explosionLight.enabled = true;
                explosionLight.intensity = _explosionLightInitialIntensity/2;
                _explosionLightTimer = 0;
                _shakeEvent = new AnimUtils.StateEventShake(0, cameraShake);
                _isExploding = true;
                if (rumbleCageCrack != null)
                {
                    RumbleManager.Rumble(rumbleCageCrack , gameObject);
                }
            }
        }

        /// <summary>
        /// Duplicate arrivals are ignored. _allKeyArrived turns true once every amber target has
        /// arrived and is never reset.
        /// </summary>
        public void OnKeyArrived(BossBulletAmberTarget amberTarget)
        {
            if (!_arrivedAmberKeys.Contains(amberTarget))
                _arrivedAmberKeys.Add(amberTarget);

            if (_arrivedAmberKeys.Count == amberTargets.Length)
            {
                _allKeyArrived = true;
            }
        }
        
        /// <summary>
        /// Passed as a callback to KeyDeactivateBossAmor.
        /// </summary>
        private void OnKeyActivated(BossBulletAmberTarget amberTarget)
        {
            _activatedAmberKeys.Add(amberTarget);
            if (_activatedAmberKeys.Count == amberTargets.Length)
                _allKeysActivated = true;
        }

        /// <summary>
        /// Entry point that starts the sequence. It does not check the current state.
        /// </summary>
        public void ActivateAmberTargets()
        {
            ChangeState(States.AmberTargetsActivated);
        }

        /// <summary>
        /// Index of the next amber target to wake in AmberTargetsActivated.
        /// </summary>
        private int _currentAmberTargetIndex = 0;

        void Update()
        {
            _stateTime += Time.deltaTime;
            switch (_currentState)
            {
                case States.AmberTargetsActivated:
                    // Wakes one target each time more than 0.5 s has passed. With 4 targets they
                    // wake at about 0.5, 1.0, 1.5 and 2.0 s, and the last one triggers the
                    // transition.
                    if (_stateTime > 0.5)
                    {
                        amberTargets[_currentAmberTargetIndex].WakeUp();
                        _currentAmberTargetIndex++;
                        _stateTime = 0;
                        if (_currentAmberTargetIndex == amberTargets.Length)
                        {
                            ChangeState(States.WaitUntilAllTargetsAreDestroyed);
                        }
                    }

                    break;
                case States.WaitUntilAllTargetsAreDestroyed:
                    // When all but two targets are destroyed, every target is set to patrol. For
                    // example, with 5 targets this happens after 3 are destroyed. It is reapplied
                    // each frame while the count stays there.
                    if (_destroyedAmberTargets.Count == amberTargets.Length - 2)
                    {
                        foreach (var amberTarget in amberTargets)
                        {
                            amberTarget.isPatrolling = true;
                        }
                    }

                    if (_destroyedAmberTargets.Count == amberTargets.Length)
                    {
                        ChangeState(States.WillDeactivateAmor);
                    }

                    break;
                case States.WillDeactivateAmor:
                    // The timer is held at 0 until every key has arrived and the player is within
                    // 8 units of the platform, so 0.5 s of both conditions holding together is
                    // needed.
                    if (!_allKeyArrived)
                    {
                        _stateTime = 0;
                    }

                    if (_allKeyArrived && Vector3.Distance(Globals.player.transform.position,
                                                          activationPlatformTransform.position) > 8)
                    {
                        _stateTime = 0;
                    }

                    if (_activatingKeys == false && _stateTime > 0.5F)
                    {
                        OnBossWoken?.Invoke();
                        foreach (var amberArrivedKey in _arrivedAmberKeys)
                        {
                            amberArrivedKey.KeyDeactivateBossAmor(OnKeyActivated);
                        }

                        _activatingKeys = true;
                    }
                    if (_activatingKeys && _allKeysActivated)
                    {
                        // Besides every activation callback having fired, every target must report
                        // ActivationFinished before the cage opens.
                        if (amberTargets.All(amberTarget => amberTarget.currentState == BossBulletAmberTarget.State.ActivationFinished))
                        {
                            ChangeState(States.WakingUpBoss);
                        }
                    }

                    break;
                case States.WakingUpBoss:
                    // The InverseLerp input is capped by Mathf.Min(1, _stateTime), so it reaches
                    // only 0.5. The light therefore rises to half of the cached intensity over the
                    // first second and then stays there.
                    amberLight.intensity = Mathf.SmoothStep(0, _amberLightInitialIntensity,
                                                            Mathf.InverseLerp(0, 2, Mathf.Min(1, _stateTime)));

                    // The cage-opening state lasts 4.6 s before the cocoon becomes vulnerable.
                    if (_stateTime > 4.6f)
                    {
                        ChangeState(States.AwaitingDestruction);
                    }
                    break;
                case States.BossWoken:
                    // Lerp clamps its parameter, so the light object grows from zero to full scale
                    // over 2 s and then holds.
                    lightObject.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, _stateTime / 2);
                    break;
            }

            // Ties worm emission to the cage-open animation frame for as long as the worm
            // particles are playing.
            if (_currentState is States.WakingUpBoss or States.AwaitingDestruction or States.BossWoken)
            {
                var stateInfo = cageAnimator.GetCurrentAnimatorStateInfo(0);
                if (stateInfo.shortNameHash == BulletBossPrisonOpenId && wormParticles.isPlaying)
                {
                    var clipInfo = cageAnimator.GetCurrentAnimatorClipInfo(0)[0];
                    // The frame is frameRate × normalizedTime × length. For example, 30 fps, a
                    // length of 6 s and normalizedTime 0.5 give frame 90.
                    var currentFrame = clipInfo.clip.frameRate * stateInfo.normalizedTime * stateInfo.length;
                    float wormP = 0;
                    // Emission ramps from 0 to 1 over frames 50–70 and holds at 1 until 130. It is
                    // 0 from 130 to 140. Above 140 it fades: 0.8 at 140, 0.5 at 155 and 0 at 180,
                    // when emitting stops.
                    if (currentFrame > 50 && currentFrame < 130)
                    {
                        wormP = Mathf.InverseLerp(50, 70, currentFrame);
                    }
                    else if (currentFrame > 140)
                    {
                        wormP = Mathf.InverseLerp(180, 130, currentFrame);
                        if (wormP <= 0)
                        {
                            wormParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                        }
                    }

                    ParticleSystem.EmissionModule emission = wormParticles.emission;
                    emission.rateOverTime = wormP * _wormParticlesRate;    
                }
                
            }

            if (_isExploding)
            {
                _explosionLightTimer += Time.deltaTime;
                if (explosionLight.enabled)
                {
                    // t is 1 at a timer of 0 and 0 at 0.5 s, so the half intensity set in
                    // OnTrigger is replaced next frame. The light then fades from full to off
                    // within half a second, for example to half at 0.25 s.
                    var t = Mathf.InverseLerp(0.5F, 0F, _explosionLightTimer);
                    explosionLight.intensity = _explosionLightInitialIntensity * t;
                    if (t <= 0)
                    {
                        explosionLight.enabled = false;
                    }
                }

                var animationProgress = amberCocoonExplosion.GetCurrentAnimatorStateInfo(0);
                // BossWoken is entered once 1.25 s of the explosion animation has elapsed.
                if (_currentState == States.AwaitingDestruction)
                {
                    if (animationProgress.normalizedTime * animationProgress.length >= 1.25F)
                    {
                        ChangeState(States.BossWoken);
                    }
                }
                if (!_shakeEvent.hasHappened)
                {
                    _shakeEvent.Update(Time.deltaTime);
                }

                // The explosion ends, and its object is hidden, when the animation completes one
                // pass.
                if (animationProgress.normalizedTime >= 1)
                {
                    _isExploding = false;
                    amberCocoonExplosion.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Set when a dash breaks the cocoon in OnTrigger, and cleared when the explosion animation
        /// finishes.
        /// </summary>
        private bool _isExploding;
        private float _amberLightInitialIntensity;
        private float _explosionLightInitialIntensity;
        private float _explosionLightTimer;
        private float _wormParticlesRate;
        /// <summary>
        /// Keep the material instances created in Start so OnDestroy can destroy them.
        /// </summary>
        private Material[] keyHoleLightMaterialInstances;
        private Material[] keyHoleRodMaterialInstances;

        /// <summary>
        /// Shader property IDs are cached once so colour reads and writes skip string lookups.
        /// </summary>
        private static class MatProps
        {
            public static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
            public static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        }

        /// <summary>
        /// Optional. When null, the crack rumble is skipped.
        /// </summary>
        public RumbleSettings rumbleCageCrack;
    }
}
