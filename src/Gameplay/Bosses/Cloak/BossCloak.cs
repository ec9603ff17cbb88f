/*
 * Drives the cloak boss fight as a state machine. Start picks its first state, damage moves it on,
 * and it also pools bullets, tracks boss and player motion, plays fight audio and feeds the cloak
 * shader. Triggers call ActivateBoss and DeactivateBoss, and Update does nothing until the boss is
 * active. Each active frame, Update steers the look-at rig from the current state and eases the
 * orb light toward the target set by SetCloaked; after the base state machine runs, it eases the
 * cloak amount the same way. LateUpdate records the player position that GetPlayerVelocity
 * measures from, pins a grabbed player to the hold transform, and pushes cloak parameters to
 * renderers only while the cloak material flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMOD.Studio;
using Gameplay.Bosses.BossStateMachine;
using Gameplay.Bosses.Cloak.States;
using UnityEngine;
using UnityEngine.Serialization;

namespace Gameplay.Bosses.Cloak
{
    public class BossCloak : BossStateMachineBase
    {
        /// <summary>
        /// Height of the arena water surface; GetPositionOnWaterSurface snaps points to it, and
        /// Update compares the model root against it to decide whether the look-at rig stays on
        /// while diving or building walls.
        /// </summary>
        public static float ArenaWaterLevel = -3.13f;

        /// <summary>
        /// Start enters the idle state when bossPhase is 0 and the surface chase state for any
        /// other value.
        /// </summary>
        [Header("Debug")]
        [Range(0, 2)] public int bossPhase = 0;

        #region Cloak

        /// <summary>
        /// Cloak amount sent to the shader; Update eases it toward the 0 or 1 target chosen by
        /// SetCloaked.
        /// </summary>
        [Header("Cloakify Settings")] [Range(0, 1)]
        public float cloakify;

        [Range(0, 1)] public float frequency = 1;

        public Texture3D noise;

        [Range(0.25f, 4)] public float speed = 2;

        [Range(0.25f, 4)] public float amplitude = 2;

        [ColorUsage(true, true, 0, 8, 1f / 8, 3)]
        public Color glow = Color.black;

        /// <summary>
        /// Target for cloakify: 1 while cloaked, 0 otherwise.
        /// </summary>
        private float _cloakTarget;
        /// <summary>
        /// Scrolling time for the cloak noise; it advances by speed per second only while the cloak
        /// material flag is on, because LateUpdate returns before reaching it otherwise.
        /// </summary>
        private float _time;

        public Transform pivot;

        /// <summary>
        /// The pivot position is scaled by one minus this before going to the shader, so a value of
        /// 1 sends a zero vector, the same as having no pivot.
        /// </summary>
        [Range(0, 1)] public float translationSpeed = 1;

        /// <summary>
        /// Filled once in Awake with each child renderer whose shared material is the cloak
        /// material itself; any other material, even one made from it, is excluded, and LateUpdate
        /// writes property blocks only to these renderers.
        /// </summary>
        private readonly List<Renderer> _cloakRenderers = new List<Renderer>();

        #endregion


        [Header("Misc")] public GameObject bossModel;
        public CloakBossBombStandard[] bossBombs;

        /// <summary>
        /// Spherical region around anchor with radius size; every check uses full 3D distance from
        /// the anchor position.
        /// </summary>
        [Serializable]
        public class BossArea
        {
            public Transform anchor;
            public float size;

            /// <summary>
            /// Strict comparison: a point exactly size away counts as outside.
            /// </summary>
            public bool Contains(Vector3 point)
            {
                return Vector3.Distance(anchor.position, point) < size;
            }

            /// <summary>
            /// Positive inside the sphere, zero on its surface, negative outside; for example size
            /// 10 and a point 4 away gives 6.
            /// </summary>
            public float DistanceToEdge(Vector3 position)
            {
                return size - Vector3.Distance(anchor.position, position);
            }

            /// <summary>
            /// Distance along direction from position to the sphere surface, found by solving the
            /// squared length of position plus λd minus anchor equal to size squared, then taking
            /// the larger root. Example: anchor at origin, size 10, position at origin, direction
            /// +x gives f_2 0, c −100, q 20, roots 10 and −10, result 10. If the line misses the
            /// sphere the discriminant is negative and Mathf.Sqrt returns NaN.
            /// </summary>
            public float DistanceToEdge(Vector3 position, Vector3 direction)
            {
                Vector3 ac = position;
                Vector3 bc = anchor.position;
                Vector3 d = direction.normalized;

                // Linear coefficient of the quadratic: twice the dot of d with position minus
                // anchor.
                float f_2 = 2 * (Vector3.Dot(ac, d) - Vector3.Dot(bc, d));
                // Constant term, expanded: squared distance from anchor to position minus size
                // squared, negative whenever position is inside.
                float c = -2 * Vector3.Dot(ac, bc) + ac.sqrMagnitude + bc.sqrMagnitude - size * size;
                float q = Mathf.Sqrt(f_2 * f_2 - 4 * c);

                float l2 = (-f_2 + q) * 0.5f;
                float l1 = (-f_2 - q) * 0.5f;
                float maxLambda = Mathf.Max(l1, l2);

                return maxLambda;
            }

            /// <summary>
            /// Points outside are projected onto the sphere along the ray from the anchor; points
            /// inside are returned unchanged.
            /// </summary>
            public Vector3 ClampToArea(Vector3 position)
            {
                if (Contains(position)) return position;
                Vector3 direction = (position - anchor.position).normalized;
                return anchor.position + direction * size;
            }
        }

        public BossArea bossArea;

        /// <summary>
        /// Player position stored at the start of each LateUpdate; GetPlayerVelocity subtracts it
        /// from the current position.
        /// </summary>
        private Vector3 _oldPlayerPosition;
        public Vector3 BossVelocity => _bossVelocity;


        private bool _useCloakMaterial;
        public Material cloakMaterial;

        /// <summary>
        /// Displacement of the boss since the previous active Update, in units per frame rather
        /// than per second.
        /// </summary>
        private Vector3 _bossVelocity;
        private Vector3 _prevPosition;
        private bool _isCloaked;

        public LookAt lookAt;
        public WaterThruster waterThruster;
        public BossCloakCameraLogic cameraLogic;

        public BossTrigger activateTrigger;
        public BossTrigger deactivateTrigger;
        public bool isBossActive = false;

        public bool isCloaked => _isCloaked;

        private Color _currentColor;

        public GuidReference bossBridgePoweredByOrbs_ref;

        /// <summary>
        /// Resolved in Start from the GUID reference and returned by GetBossBridge.
        /// </summary>
        private BossBridgePoweredByOrbs bossBridgePoweredByOrbs;

        public CloakBossArenaHandler cloakBossArenaHandler;

        public Light orbLight;

        /// <summary>
        /// The orb light moves toward its target at 200 units of intensity per second; SetCloaked
        /// picks 100 when cloaking and 1 when uncloaking, so going from 1 to 100 takes about half a
        /// second.
        /// </summary>
        private float _currentLightIntensity = 0;
        private float _lightIntensityTarget = 0;

        public ParticleSystem rippleParticles;

        /// <summary>
        /// When setFollowTransformToRoot is on and an audio parent is set, every
        /// AudioSourceController under that parent is told to follow the model root taken from the
        /// BossStateCloakSurfaceChase component on this object.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            foreach (var rend in GetComponentsInChildren<Renderer>())
                if (rend.sharedMaterial == cloakMaterial)
                    _cloakRenderers.Add(rend);

            if (bossAudioParentObject != null && setFollowTransformToRoot)
            {
                Transform modelRoot = GetComponent<BossStateCloakSurfaceChase>().modelRootTransform;

                var asc = bossAudioParentObject.GetComponentsInChildren<AudioSourceController>();
                foreach (AudioSourceController source in asc)
                {
                    source.transformToFollow = modelRoot;
                }
            }

            this.SleepUntilScenesLoaded();
        }

        public CloakBossBullet bulletPrefabNormal;
        public CloakBossBullet bulletPrefabCenter;

        /// <summary>
        /// Bullet pools filled in Start with 20 normal and 100 center bullets; the getters hand out
        /// the first one whose graphics holder is inactive.
        /// </summary>
        private readonly List<CloakBossBullet> _normalBullets = new List<CloakBossBullet>();
        private readonly List<CloakBossBullet> _centerBullets = new List<CloakBossBullet>();

        public CloakBossAnimInterface cloakBossAnimInterface;

        [FormerlySerializedAs("jumpInWaterParticles")] public ParticleSystem waterSplashParticles;
        
        /// <summary>
        /// Counts damage sounds played; PlayDamageSound picks its clip by this value and ResetAudio
        /// sets it back to 0.
        /// </summary>
        [Header("AUDIO")] 
        
        int audioPhase;
        public AudioSourceController audGridRetract;
        public AudioSourceController audArmsImpact;
        public AudioSourceController audBossRisen;
        public AudioSourceController audBossCloak;
        public AudioSourceController audBossDeCloak;
        public AudioSourceController audChargePre;
        public AudioSourceController audCharge;
        public AudioSourceController audChargeEnd;
        public AudioSourceController audBossLayOnGround;
        [Space]
        public AudioSourceController audPodHit;
        public AudioSourceController audBlockHit;
        public AudioSourceController audBulletHitsPlayer;
        /// <summary>
        /// Set when the bullet hit sound plays; while set, further hit sounds are skipped, and
        /// Update clears it and plays the water-fall sound once the player is on the ground again.
        /// </summary>
        bool isPlayerFalling = false;
        public AudioSourceController audPlayerFallsIntoWater;
        [Space]
        public AudioSourceController audSideDash;
        public AudioSourceController audCatchPlayer;
        public AudioSourceController audPlungeAscent;
        public AudioSourceController audPlungeDescent;
        public AudioSourceController audSpinStart;
        public AudioSourceController audSpinStop;
        public AudioSourceController audSuck;
        public AudioSourceController audSuckStop;
        [Space]
        public AudioSourceController audCircling;
        public AudioSourceController audPostCircling;
        [Space]
        public AudioSourceController audFirstDamage;
        public AudioSourceController audSecondDamage;
        public AudioSourceController audThirdDamage;
        public AudioSourceController audFinalDamage;
        
        /// <summary>
        /// Its envelope, started by OnDropAudio, drives the global music attenuation parameter from
        /// Update for as long as it runs.
        /// </summary>
        public AudioEnv bobAttenEnvelope;
        [FMODUnity.ParamRef] public string impactMusicAttenParameterName;
        private AudioParameterGlobal paramImpactMusicAtten;
        [Space]
        public bool ignoreMusicAttenSnapshot;
        public AudioSourceController snapshotMusicAtten;
        
        [Space] 
        public bool setFollowTransformToRoot;
        public GameObject bossAudioParentObject;

        public void PlayBossSound(AudioSourceController asc)
        {
            Audio.Play(asc, this);
        }

        /// <summary>
        /// True until the first PlayDamageSound; OnDropAudio plays the music attenuation snapshot
        /// only before then.
        /// </summary>
        private bool isFirstImpact = true;

        /// <summary>
        /// Plays one clip per call, in the order first, second, third, final; a fifth or later call
        /// plays nothing but still advances the counter until ResetAudio.
        /// </summary>
        public void PlayDamageSound()
        {
            switch (audioPhase)
            {
                case 0:
                    Audio.Play(audFirstDamage, this);
                    break;
                case 1:
                    Audio.Play(audSecondDamage, this);
                    break;
                case 2:
                    Audio.Play(audThirdDamage, this);
                    break;
                case 3:
                    // final damage
                    Audio.Play(audFinalDamage, this);
                    break;
            }
            audioPhase++;
            isFirstImpact = false;
        }

        public void OnDropAudio()
        {
            bobAttenEnvelope.StartEnvelope(0);
            if (isFirstImpact)
            {
                if (!ignoreMusicAttenSnapshot)
                    Audio.Play(snapshotMusicAtten, this);
            }
        }
        
        public void OnBulletHitsPlayerAudio()
        {
            if (!isPlayerFalling)
            {
                Audio.Play(audBulletHitsPlayer, this);
                isPlayerFalling = true;
            }
        }

        public void ResetAudio()
        {
            audioPhase = 0;
        }
        
        /// <summary>
        /// Bullets are created here as children of the boss and each gets a back reference through
        /// Init before any state can ask for them.
        /// </summary>
        private void Start()
        {
            cameraLogic.Init();

            for (int i = 0; i < 20; i++)
            {
                _normalBullets.Add(Instantiate(bulletPrefabNormal, transform));
                _normalBullets.Last().Init(this);
            }

            for (int i = 0; i < 100; i++)
            {
                _centerBullets.Add(Instantiate(bulletPrefabCenter, transform));
                _centerBullets.Last().Init(this);
            }

            activateTrigger.onBossTriggerEnter += OnBossTriggerEnter;
            deactivateTrigger.onBossTriggerEnter += OnBossDeactivateTriggerEnter;

            cloakBossAnimInterface.onWaterSplash += OnWaterSplash;

            cloakBossAnimInterface.bossOrb.Init();

            if (bossPhase == 0)
            {
                ChangeState<BossStateCloakIdle>();
            }
            else
            {
                ChangeState<BossStateCloakSurfaceChase>();
            }

            bossBridgePoweredByOrbs = bossBridgePoweredByOrbs_ref.gameObject.GetComponentNoAlloc<BossBridgePoweredByOrbs>();

            // Without the audio globals instance the parameter stays unset, and Update checks for
            // the same instance before setting it.
            if (AudioGlobals.instance != null)
            {
                paramImpactMusicAtten = AudioGlobals.instance.system.GetGlobalParameter(impactMusicAttenParameterName);
            }
        }

        public BossBridgePoweredByOrbs GetBossBridge()
        {
            return bossBridgePoweredByOrbs;
        }

        private void OnWaterSplash()
        {
            waterSplashParticles.Play();
        }

        /// <summary>
        /// Only objects with a Player component in their parents count for either trigger; anything
        /// else entering is ignored.
        /// </summary>
        private void OnBossDeactivateTriggerEnter(GameObject obj)
        {
            if (obj.GetComponentInParent<Player>() == null)
                return;
            DeactivateBoss();
        }

        /// <summary>
        /// Guarded so a repeat call does nothing; disabling the GameObject also stops Update and
        /// LateUpdate until ActivateBoss enables it again.
        /// </summary>
        public void DeactivateBoss()
        {
            if (!isBossActive) return;
            isBossActive = false;
            gameObject.SetActive(false);
            cameraLogic.CompletelyDisableCameraLogic();
        }

        /// <summary>
        /// Unlike DeactivateBoss this has no guard, so a second call runs the camera enable again,
        /// which restarts the initial camera transition.
        /// </summary>
        public void ActivateBoss()
        {
            isBossActive = true;
            gameObject.SetActive(true);
            cameraLogic.EnableBossCamera();
        }

        private void OnBossTriggerEnter(GameObject obj)
        {
            if (isBossActive) return;
            if (obj.GetComponentInParent<Player>() == null)
                return;
            ActivateBoss();
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(bossArea.anchor.position, bossArea.size);
        }

        /// <summary>
        /// Calls Die on every pooled bullet, center bullets first, whether or not it is in flight.
        /// </summary>
        public void ClearBullets()
        {
            foreach (CloakBossBullet bullet in _centerBullets)
            {
                bullet.Die();
            }
            
            foreach (CloakBossBullet bullet in _normalBullets)
            {
                bullet.Die();
            }
        }
        
        /// <summary>
        /// Set once the orb light is off during the death state; after that Update never touches
        /// the look-at rig again.
        /// </summary>
        private bool lookAtDisabledForGood;

        /// <summary>
        /// Look-at and light handling run before base.Update, so they see the state as it was
        /// before this frame's state machine step; cloakify, ripples and velocity are updated after
        /// it.
        /// </summary>
        public override void Update()
        {
            if (!Application.isPlaying) return;
            if (!isBossActive) return;
            
            if (isPlayerFalling && Globals.player.IsOnGround)
            {
                Audio.Play(audPlayerFallsIntoWater, this);
                isPlayerFalling = false;
            }

            // During death the rig is switched on each frame until orbLight is disabled. Otherwise
            // it is switched on, then off again for any state other than idle or take damage.
            // Within surface chase it is switched off only during an underwater dash, during
            // whirlwind creation, or during diving or wall creation with the model root below the
            // water level.
            if (!lookAtDisabledForGood)
            {
                if (GetCurrentState() is BossStateCloakDie)
                {
                    lookAt.ActivateLookAt();

                    if (!orbLight.enabled)
                    {
                        lookAt.DeactivateLookAt();
                        lookAtDisabledForGood = true;
                    }
                }
                else
                {
                    lookAt.ActivateLookAt();
                    if (!(GetCurrentState() is BossStateCloakIdle) && !(GetCurrentState() is BossStateCloakTakeDamage))
                    {
                        if (GetCurrentState() is BossStateCloakSurfaceChase chase)
                        {
                            if (chase.GetCurrentState() == BossStateCloakSurfaceChase.States.UnderWaterDash ||
                                chase.GetCurrentState() == BossStateCloakSurfaceChase.States.CreateWhirlwind)
                            {
                                lookAt.DeactivateLookAt();
                            }
                            else if ((chase.GetCurrentState() == BossStateCloakSurfaceChase.States.Diving
                                      || chase.GetCurrentState() == BossStateCloakSurfaceChase.States.CreateWalls) &&
                                     chase.modelRootTransform.position.y < ArenaWaterLevel)
                            {
                                lookAt.DeactivateLookAt();
                            }
                        }
                        else
                        {
                            lookAt.DeactivateLookAt();
                        }
                    }
                }
            }

            _currentLightIntensity = Mathf.MoveTowards(_currentLightIntensity, _lightIntensityTarget, Time.deltaTime * 200);
            orbLight.intensity = _currentLightIntensity;
            

            base.Update();
            // Frame-rate dependent ease: at 60 fps each frame closes about 5% of the remaining gap
            // to the target.
            cloakify = Mathf.Lerp(cloakify, _cloakTarget, Time.deltaTime * 3);


            // Ripples sit on the water surface directly above or below the boss.
            rippleParticles.transform.position = GetPositionOnWaterSurface(transform.position);
            _bossVelocity = transform.position - _prevPosition;
            _prevPosition = transform.position;

            if (bobAttenEnvelope.IsRunning() && AudioGlobals.instance != null)
            {
                paramImpactMusicAtten.Set(bobAttenEnvelope.EvaluateEnvelope());
            }
        }

        /// <summary>
        /// Only the idle and bomb-launching states receive damage from an orb, but the damage sound
        /// plays and advances its counter in every state.
        /// </summary>
        public void GotHitByWaterOrb()
        {
            if (GetCurrentState() is BossStateCloakIdle state)
                state.TakeDamage();
            if (GetCurrentState() is BossStateCloakBombLaunching shootState)
                shootState.TakeDamage();

            PlayDamageSound();
        }

        public void UpdateIsFragile(bool state)
        {
        }

        public void UpdateIsTakingDamage(bool state)
        {
        }

        public Vector3 GetPositionOnWaterSurface(Vector3 position)
        {
            position.y = ArenaWaterLevel;
            return position;
        }

        public void SetRippleEmitState(bool state)
        {
            if (state)
                rippleParticles.Play();
            else
                rippleParticles.Stop();
        }

        /// <summary>
        /// Returns early when nothing changes, so the animation and sound fire only on a real
        /// switch. _isCloaked still holds the old value when the animation is chosen, so uncloaking
        /// calls DeCloak and cloaking calls Cloak. Ripples stop while cloaked, and the cloak
        /// material flag is set here only when cloaking.
        /// </summary>
        public void SetCloaked(bool state)
        {
            if (_isCloaked == state)
                return;

            _cloakTarget = state ? 1 : 0;
            _lightIntensityTarget = state ? 100 : 1;
            
            if (_isCloaked)
                cloakBossAnimInterface.DeCloak();
            else
                cloakBossAnimInterface.Cloak();

            SetRippleEmitState(!state);
            if (state)
                ChangeMaterial(cloakMaterial);

            _isCloaked = state;
            
            Audio.Play(state ? audBossCloak : audBossDeCloak, this);
        }

        /// <summary>
        /// Normalized horizontal direction between the player and the boss, as given by
        /// DirectionFlat.
        /// </summary>
        public Vector3 GetPlayerDirection2D()
        {
            var position = Globals.player.transform.position;
            return Vector3Extensions.DirectionFlat(position, transform.position).normalized;
        }

        /// <summary>
        /// Signed angle in degrees, from −180 to 180, from world forward to that flat direction
        /// around axis.
        /// </summary>
        public float GetPlayerAngle(Vector3 axis)
        {
            return Vector3.SignedAngle(Vector3.forward, GetPlayerDirection2D(), axis);
        }

        public Vector3 GetPlayerPosition2D()
        {
            var position = Globals.player.transform.position;
            return new Vector3(position.x, 0, position.z);
        }

        /// <summary>
        /// Per-frame displacement since the last LateUpdate, not a per-second velocity.
        /// </summary>
        public Vector3 GetPlayerVelocity()
        {
            return Globals.player.transform.position - _oldPlayerPosition;
        }

        /// <summary>
        /// Horizontal distance; any height difference is flattened out.
        /// </summary>
        public float GetPlayerDistance()
        {
            return Vector3.Distance(transform.position.Flattened(), Globals.player.transform.position.Flattened());
        }

        public float GetArenaCenterDistance()
        {
            return Vector3.Distance(cloakBossArenaHandler.transform.position.Flattened(), transform.position.Flattened());
        }

        /// <summary>
        /// Keeps x and z and takes the height of the boss area anchor.
        /// </summary>
        public Vector3 GetSubmergedPosition(Vector3 position)
        {
            return new Vector3(position.x, bossArea.anchor.position.y, position.z);
        }

        /// <summary>
        /// Horizontal unit vector from the arena anchor toward the boss; zero when the boss is
        /// straight above or below the anchor.
        /// </summary>
        public Vector3 GetArenaCenterDirection()
        {
            var direction = (transform.position - bossArea.anchor.position);
            direction.y = 0;
            return direction.normalized;
        }

        /// <summary>
        /// Returns null when every pooled bullet is busy, so callers must handle that. The chosen
        /// bullet is unparented so it moves in world space apart from the boss.
        /// </summary>
        public CloakBossBullet GetNormalBullet()
        {
            var bullet = _normalBullets.FirstOrDefault(bullet => !bullet.bulletGfxHolder.gameObject.activeInHierarchy);

            if (bullet == null)
            {
                return null;
            }

            bullet.transform.SetParent(null);
            return bullet;
        }

        /// <summary>
        /// Same pool rule as GetNormalBullet, over the 100 center bullets.
        /// </summary>
        public CloakBossBullet GetCenterBullet()
        {
            var bullet = _centerBullets.FirstOrDefault(bullet => !bullet.bulletGfxHolder.gameObject.activeInHierarchy);

            if (bullet == null)
            {
                return null;
            }
            bullet.transform.SetParent(null);
            return bullet;
        }

        public Vector3 ClampToBossArea(Vector3 position)
        {
            return bossArea.ClampToArea(position);
        }

        /// <summary>
        /// Only records whether the given material is the cloak material; no renderer's material is
        /// swapped here, and LateUpdate reads the flag to decide whether to update cloak
        /// properties.
        /// </summary>
        public void ChangeMaterial(Material newMaterial)
        {
            _useCloakMaterial = newMaterial == cloakMaterial;
        }

        private MaterialPropertyBlock propertyBlock;

        public Transform grabTestTransform;
        public bool playerIsGrabbed;

        /// <summary>
        /// Stores the player position first, so next frame's GetPlayerVelocity measures from here,
        /// before a grab moves the player onto the hold transform.
        /// </summary>
        private void LateUpdate()
        {
            _oldPlayerPosition = Globals.player.transform.position;

            if (playerIsGrabbed)
            {
                Globals.player.transform.position = cloakBossAnimInterface.playerHolderTransform.position;
                Globals.player.playerAnimation.transform.rotation = cloakBossAnimInterface.playerHolderTransform.rotation;
            }

            //Just update the other renderers if you are using the cloaking material
            if (!_useCloakMaterial)
                return;

            _time += Time.deltaTime * speed;
            foreach (Renderer rend in _cloakRenderers)
            {
                // max takes the lowest y of the renderer bounds and min the highest, so max minus
                // min is the negative of the bounds height.
                var max = rend.bounds.min.y;
                var min = rend.bounds.max.y;
                
                // One property block is created on first use and reused for every renderer, with
                // each value set again before each SetPropertyBlock call.
                if (propertyBlock == null)
                    propertyBlock = new MaterialPropertyBlock();

                propertyBlock.SetColor("_BaseColor", _currentColor);
                propertyBlock.SetVector("_Cloakification",
                    new Vector4(1 / (max - min), cloakify * (2) - max / (max - min), cloakify));
                propertyBlock.SetTexture("_CloakNoise", noise);
                // Base-2 log of the largest noise dimension: a 64-voxel texture gives 6. The w
                // term is level times one minus frequency, so frequency 1 gives 0 and frequency 0
                // gives 6; xyz are 8 divided by each size, which is 0.125 for 64.
                var level = Mathf.Log(MathUtils.Max(noise.width, noise.height, noise.depth)) / Mathf.Log(2);
                propertyBlock.SetVector("_CloakFrequency", new Vector4(8f / noise.width, 8f / noise.height, 8f / noise.depth,
                    level - frequency * level));
                propertyBlock.SetFloat("_CloakTime", _time);
                propertyBlock.SetFloat("_CloakAmplitude", amplitude);
                propertyBlock.SetColor("_CloakColor", glow);
                
                // Unity object truthiness: a missing or destroyed pivot sends a zero pivot.
                if (pivot)
                {
                    propertyBlock.SetVector("_CloakPivot",
                        new Vector3(pivot.position.x, pivot.position.y, pivot.position.z) *
                        (1 - translationSpeed));
                }
                else
                {
                    propertyBlock.SetVector("_CloakPivot", Vector4.zero);
                }

                rend.SetPropertyBlock(propertyBlock);
            }
        }
        
        

        /// <summary>
        /// False whenever the current state is not bomb launching.
        /// </summary>
        public bool IsReloadingAndHasLanded()
        {
            return (GetCurrentState() as BossStateCloakBombLaunching)?.IsReloadingAndHasLanded() == true;
        }

        public bool IsIdle() => GetCurrentState() as BossStateCloakIdle != null;
    }
}
