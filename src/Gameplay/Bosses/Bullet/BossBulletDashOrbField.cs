/*
 * Drives one circular floor field that the boss dash orb can enter. Init picks a circuit stamp,
 * copies the ground material and sets up particle shapes; Awake and OnEnable both call it, and
 * `_isInit` keeps it to one run. OnEnable and OnDisable add and remove the hole from the level's
 * wormhole controller. Each frame, Update animates the stamp colour, crack blend shape, fade,
 * cutter scale and particle settings from shared state. That state is the targets set by ScaleUp,
 * ScaleDown, SetHidden, SetInitialSize and SetIsSticky, plus the trigger flags set when the orb
 * enters or leaves.
 */
using System;
using System.Collections.Generic;
using static Audio;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Gameplay.Bosses.Bullet
{
    public class BossBulletDashOrbField : MonoBehaviour,IReadableMeshDependency
    {
        public Material isStickyMaterial;
        public Material normalMaterial;
        public MeshRenderer bigCircuit;
        public MeshRenderer[] circuitRenderers;
        public SphereCollider sphereCollider;
        public Transform wormHoleCutterTransform;
        public CollisionEvents triggerEvents;
        public SkinnedMeshRenderer skinnedMeshRenderer;
        public GameObject crackLights;
        public Renderer amber_plane;
        public Transform floorCircuitsParent;
        public Material solidMaterial;
        /// <summary>
        /// When true, Init hides every small circuit renderer and uses `bigCircuit` as the stamp
        /// instead.
        /// </summary>
        public bool isBigStamp;

        [Header("Particle Stuff")]
        public ParticleSystem wormsSplashParticles;
        public ParticleSystem particlesDefault;
        public ParticleSystem particlesCracked;
        public ParticleSystemForceField particleForceField;
        
        [Header("Audio")]
        public AudioSourceController audEnter;
        public AudioSourceController audExit;
        /// <summary>
        /// Set when the enter sound plays and cleared when the exit sound plays, so each sound
        /// plays once per visit.
        /// </summary>
        bool isAudioEnterPlaying = false;

        public float scaleSpeed = 2;
        public bool canBecomeSticky=true;
        /// <summary>
        /// Target diameter used by ScaleUp. UpdateFade maps the cutter's x scale from 0..fieldSize
        /// to alpha 0..1, so a scale of 4 with a fieldSize of 8 gives alpha 0.5.
        /// </summary>
        public float fieldSize = 8;
        public float particleUnlockedSpeed = 0.33f;
        public float particleInsideSpeed = 1f;
        /// <summary>
        /// Multiplied by the charge weight to give the force field's gravity, so full charge pulls
        /// at this strength.
        /// </summary>
        public float particleInsideForceFieldStrength = 16f;
        public float switchParticleMultiplier = 0.5f;

        private Vector3 _startPos;
        private Vector3 _initialScale;
        private Vector3 _targetScale;
        /// <summary>
        /// Units per second at which Update moves the cutter scale toward `_targetScale`. It stays
        /// 0, so there is no scaling, until ScaleUp, ScaleDown or SetInitialSize sets it.
        /// </summary>
        private float _scaleSpeed;
        private bool _isSticky;
        private bool _isDestroyed;
        public bool IsDestroyed => _isDestroyed;

        public bool isSticky => _isSticky;
        private MeshRenderer _currentStampRenderer;
        private BossBulletLevelHandler _levelHandler;
        /// <summary>
        /// Lets Init run once even though both Awake and OnEnable call it; OnDestroy also skips
        /// cleanup when it is false.
        /// </summary>
        private bool _isInit;

        private void Awake()
        {
            Init();
        }

        void Start()
        {
            // Update reads and writes this block every frame, so it must exist before the first
            // Update; Start runs before it.
            _stampMaterialPropertyBlock = new MaterialPropertyBlock();

            _stampMaterialPropertyBlock.SetColor(BaseColor, Color.grey);
            _triggerSymbolColorTarget = Color.grey;
            
            // Only material slot 0 of the stamp renderer gets the colour override.
            _currentStampRenderer.SetPropertyBlock(_stampMaterialPropertyBlock,0);

            triggerEvents.OnTriggerEnterEvent += OnEnterTrigger;
            triggerEvents.OnTriggerExitEvent += OnExitTrigger;
        }
        void OnEnable()
        {
            Init();
            
            // OnDisable removes the hole with the same three arguments, so enabling and disabling
            // must stay paired.
            _levelHandler.wormHoleController.AddHole(wormHoleCutterTransform, _currentStampRenderer, skinnedMeshRenderer);
            StartParticles();
        }

        private void OnDisable()
        {
            _levelHandler.wormHoleController.RemoveHole(wormHoleCutterTransform,_currentStampRenderer,skinnedMeshRenderer);
        }

        void OnDestroy()
        {
            if(_isInit == false)
                return;;
            
            // The material copy is made in Init and belongs to this component, so it is released
            // here.
            if(_groundMatInstance != null)
                Destroy(_groundMatInstance);
        }
        public void Init()
        {
            if(_isInit)
                return;
            
            // Picks one small circuit at random as the stamp; Random.Range with int arguments
            // excludes the upper bound.
            _currentStampRenderer = circuitRenderers[Random.Range(0, circuitRenderers.Length)];
            foreach (MeshRenderer mr in circuitRenderers)
            {
                // Only the chosen circuit stays active, and none of them do when the big stamp is
                // used.
                mr.gameObject.SetActive(mr == _currentStampRenderer && isBigStamp == false);
            }

            if (isBigStamp)
            {
                _currentStampRenderer =bigCircuit;
                bigCircuit.gameObject.SetActive(true);
            }

            _levelHandler = GetComponentInParent<BossBulletLevelHandler>();
            _initialScale = wormHoleCutterTransform.localScale;
            _targetScale = _initialScale;

            _lerpWeight_charge = new AnimUtils.LerpWeight(0);
            _lerpWeight_inside = new AnimUtils.LerpWeight(0);
            _lerpWeight_fire = new AnimUtils.LerpWeight(0);

            _lerpWeights = new List<AnimUtils.LerpWeight>
            {
                _lerpWeight_charge,
                _lerpWeight_inside,
                _lerpWeight_fire
            };

            // One buffer, sized to the cracked system's maximum, is reused for GetParticles on
            // whichever system is active.
            _currentParticles = new ParticleSystem.Particle[particlesCracked.main.maxParticles];

            var particleDefaultShape = particlesDefault.shape;
            // Both particle systems emit from the chosen stamp mesh.
            particleDefaultShape.meshRenderer = _currentStampRenderer;

            var particlesCrackedShape = particlesCracked.shape;
            particlesCrackedShape.meshRenderer = _currentStampRenderer;

            // Copies the shared material so that alpha changes on this field do not affect other
            // renderers using the original.
            _groundMatInstance = new Material(skinnedMeshRenderer.sharedMaterials[0]); // Get the material instance
            skinnedMeshRenderer.sharedMaterial = _groundMatInstance;
            _startColor = _groundMatInstance.GetColor("_BaseColor");
            
            // Base position for the vertical sink applied in UpdateFade.
            _startPos = transform.position;
            
            
            // Starts the field fully transparent and sunk, whatever its current scale.
            UpdateFade(true);
            _isInit = true;
        }

        public void SetIsSticky(bool state)
        {
            _isSticky = state;

            if (_isSticky)
            {
                // Chooses one of four crack blend shapes; Update drives only that index toward the
                // weight of 100.
                _crackIndex = Random.Range(0, 4);

                _crackWeightTarget = 100;
                if (particlesDefault.isPlaying)
                {
                    particlesDefault.Stop();
                }
                particlesCracked.Play();
            }
            else
            {
                // Clears all four blend shapes at once instead of easing them, since `_crackIndex`
                // may have changed.
                _currentCrackWeight = 0;
                for (int i = 0; i < 4; i++)
                {
                    skinnedMeshRenderer.SetBlendShapeWeight(i, _currentCrackWeight);
                }
                _crackWeightTarget = 0;
            }

            amber_plane.enabled = state;
            crackLights.SetActive(state);
            // The crack lights restart at zero scale; while sticky, Update grows them toward 3.
            crackLights.transform.localScale = Vector3.zero;
        }

        int _crackIndex;
        float _crackWeightTarget;
        float _currentCrackWeight;

        MaterialPropertyBlock _stampMaterialPropertyBlock;
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

        bool _playerInTrigger;
        Color _triggerSymbolColorTarget;
        Color _currentSymbolColor;
        float _symbolColorTimer;

        bool _playerTouchedGroundInTrigger;

        Material _groundMatInstance;
        Color _startColor;

        List<AnimUtils.LerpWeight> _lerpWeights;
        AnimUtils.LerpWeight _lerpWeight_charge;
        AnimUtils.LerpWeight _lerpWeight_inside;
        AnimUtils.LerpWeight _lerpWeight_fire;

        ParticleSystem.Particle[] _currentParticles;

        /// <summary>
        /// The previous frame's value lets Update act only on frames where charging starts or
        /// stops.
        /// </summary>
        bool _isChargingOrb, _prevIsChargingOrb;

        void OnEnterTrigger(Collider other)
        {
            if(_isDestroyed == true)
                return;
            
            BossBulletDashOrb orb = other.GetComponent<BossBulletDashOrb>();
            // Reset on every entering collider, including colliders without an orb.
            _playerTouchedGroundInTrigger = false;
            if (orb)
            {
                orb.AddDashField(this);
                _playerInTrigger = true;
            }
        }
        void OnExitTrigger(Collider other)
        {
            if(_isDestroyed == true)
                return;
            // Exit looks up the orb on the collider's parents, while enter checks only the
            // collider itself.
            BossBulletDashOrb orb = other.GetComponentInParent<BossBulletDashOrb>();
            if (orb)
            {
                _triggerSymbolColorTarget = Color.grey;
                _symbolColorTimer = 0;
                orb.RemoveDashField(this);
                _playerInTrigger = false;
            }
        }

        void Update()
        {
            // Charging means the orb is inside the trigger and the player is grounded.
            _isChargingOrb = _playerInTrigger && Globals.player.IsOnGround;
            
            if (_isSticky)
            {
                // Grows at one unit per second, so going from 0 to 3 takes three seconds.
                crackLights.transform.localScale = Vector3.MoveTowards(crackLights.transform.localScale, Vector3.one * 3, Time.deltaTime);
            }
            else if (_isDestroyed)
            {
                crackLights.transform.localScale = Vector3.MoveTowards(crackLights.transform.localScale, Vector3.zero, Time.deltaTime);
            }

            // Runs once per entry, on the first grounded frame, and starts the symbol's fade to
            // white.
            if (_playerInTrigger && Globals.player.IsOnGround && _playerTouchedGroundInTrigger == false)
            {
                _playerTouchedGroundInTrigger = true;
                _triggerSymbolColorTarget = Color.white;
                _symbolColorTimer = 0;
            }

            _symbolColorTimer += Time.deltaTime;
            // Lerps from the colour already in the block, not a fixed start, with the timer as t.
            // This eases out and reaches the target once the timer hits 1 second.
            _currentSymbolColor = Color.Lerp(_stampMaterialPropertyBlock.GetColor(BaseColor), _triggerSymbolColorTarget, _symbolColorTimer);
            
            _stampMaterialPropertyBlock.SetColor(BaseColor, _currentSymbolColor);
            _currentStampRenderer.SetPropertyBlock(_stampMaterialPropertyBlock,0);

            // Moves 3 weight units per second, so a crack goes from 0 to 100 in about 33 seconds.
            _currentCrackWeight = Mathf.MoveTowards(_currentCrackWeight, _crackWeightTarget, Time.deltaTime * 3);
            skinnedMeshRenderer.SetBlendShapeWeight(_crackIndex, _currentCrackWeight);

            UpdateFade(false);
            wormHoleCutterTransform.localScale = Vector3.MoveTowards(wormHoleCutterTransform.localScale, _targetScale, Time.deltaTime * _scaleSpeed);
            // The trigger radius follows half the cutter's x scale, so at scale 8 the radius is 4
            // and matches the visible hole.
            sphereCollider.radius = wormHoleCutterTransform.localScale.x / 2;

            var particleSystem = isSticky ? particlesCracked : particlesDefault;

            // While the grounded orb is inside, the force field follows the player's orb carry
            // point.
            if (_playerInTrigger && _playerTouchedGroundInTrigger)
            {
                particleForceField.transform.position = Globals.player.orbCarryTransform.position;
            }

            if (_prevIsChargingOrb != _isChargingOrb)
            {
                if (_isChargingOrb)
                {
                    _lerpWeight_charge.Start(1, 1);
                }
                else
                {
                    _lerpWeight_charge.Start(0, 0);
                    _lerpWeight_fire.SetCurrentValue(1);
                    _lerpWeight_fire.Start(0, 3);

                    // When charging stops, particles at index 41 and above die at once, and the
                    // first 41 get 0.5 to 1 second left to live.
                    int particleCount = particleSystem.GetParticles(_currentParticles);

                    for (int j = 0; j < particleCount; j++)
                    {
                        ref ParticleSystem.Particle particle = ref _currentParticles[j];
                        particle.remainingLifetime = j > 40 ? 0 : Random.Range(0.5f,1);
                    }

                    particleSystem.SetParticles(_currentParticles, particleCount);
                }
            }
            
            var particleSysEmission = particleSystem.emission;

            // The inside weight scales emission and orbit speed; at weight 0.5 a sticky field
            // emits 45 particles per second and a normal one emits 22.5.
            if (isSticky)
            {
                particleSysEmission.rateOverTime = Mathf.Lerp(30,60, _lerpWeight_inside.value);

                var particleSysVel = particleSystem.velocityOverLifetime;
                particleSysVel.orbitalY = Mathf.Lerp(2,5, _lerpWeight_inside.value);
            }
            else
            {
                particleSysEmission.rateOverTime = Mathf.Lerp(15,30, _lerpWeight_inside.value);
                
                var particleSysVel = particleSystem.velocityOverLifetime;
                particleSysVel.orbitalY = Mathf.Lerp(1,4, _lerpWeight_inside.value);
            }

            var particleSysMain = particleSystem.main;
            // At a fire weight of 1, lifetime drops to a tenth, noise rises to 3 and dampening
            // rises to 0.05; all three ease back as the weight falls.
            particleSysMain.startLifetimeMultiplier = Mathf.Lerp(1,0.1f, _lerpWeight_fire.value);

            var particleSysNoise = particleSystem.noise;
            particleSysNoise.strength = Mathf.Lerp(0.2f,3, _lerpWeight_fire.value);

            var particleSysVelLimited = particleSystem.limitVelocityOverLifetime;
            particleSysVelLimited.dampen = Mathf.Lerp(0,0.05f, _lerpWeight_fire.value);
            
            particleForceField.gravity = particleInsideForceFieldStrength * _lerpWeight_charge.value;
            particleForceField.rotationAttraction = _lerpWeight_charge.value;
            
            // The weights advance after they are read, so changes made this frame take effect on
            // the next frame.
            for (int i = 0; i < _lerpWeights.Count; i++)
            {
                _lerpWeights[i].Update();
            }

            _prevIsChargingOrb = _isChargingOrb;
            
            //Audio
            if (audEnter == null)
                return;
            else
            {
                //Enter
                if (_playerInTrigger && isAudioEnterPlaying == false)
                {
                    Audio.Play(audEnter,this);
                    isAudioEnterPlaying = true;
                }
                //Exit
                else if (_playerInTrigger == false && isAudioEnterPlaying)
                {
                    Audio.Play(audExit, this);
                    isAudioEnterPlaying = false;
                }
            }
        }

        void UpdateFade(bool forceAlpha0)
        {
            Color c = _startColor;
            // The fade alpha comes from the current cutter scale, so fading follows scaling.
            c.a = Mathf.InverseLerp(0,fieldSize,wormHoleCutterTransform.localScale.x);
            
            if(forceAlpha0)
                c.a = 0;
            _groundMatInstance.SetColor("_BaseColor", c);

            //Set the height on the concentric surge plates to be in at alpha 0 and out at alpha 1
            for (int i = 0; i < floorCircuitsParent.childCount; i++)
            {
                Vector3 localPos = floorCircuitsParent.GetChild(i).GetChild(0).localPosition;
                // At alpha 1 the plates sit at the given height; at alpha 0 they sit 0.16 lower.
                localPos.y = 0.0383479f - (0.16f * (1-c.a));
                floorCircuitsParent.GetChild(i).GetChild(0).localPosition = localPos;
            }

            // At alpha 0 the field sinks 0.1 units, and the sink shrinks to nothing by alpha 0.2;
            // at alpha 0.1 it is 0.05.
            float zOffsetVal = Mathf.InverseLerp(0.2f, 0, c.a);
            transform.position = _startPos + (Vector3.down * (0.1f*zOffsetVal));
            
            
            // At full alpha, the solid material replaces the transparent copy.
            if (c.a >= 1)
            {
                skinnedMeshRenderer.sharedMaterial = solidMaterial;
            }
            else
            {
                skinnedMeshRenderer.sharedMaterial = _groundMatInstance;
            }
        }

        public void DestroyField(bool makeNewStickyField=true)
        {
            wormsSplashParticles.Play();

            ScaleDown();
            // Only a sticky field asked for a replacement tells the handler and drops its sticky
            // state.
            if (isSticky & makeNewStickyField)
            {
                _levelHandler.StickyFieldDestroyed(this);
                _crackWeightTarget = 0;
                _isSticky = false;
            }

            SetIsDestroyed(true);
            // Spawns a blast wave from the chase boss's pool, just above the field centre.
            _levelHandler.chaseBoss.GetFreeBlastWave().Init(_levelHandler.chaseBoss.bossBulletDashOrb,
                _levelHandler.chaseBoss, transform.position + Vector3.up * 0.85f);
            StopParticles();

        }

        public void SetHidden()
        {
            _levelHandler.dashOrb.RemoveDashField(this);
            // Snaps to near-zero width at once, unlike ScaleDown, which animates.
            _targetScale = new Vector3(0.001f,_initialScale.y,.001f);
            wormHoleCutterTransform.localScale = _targetScale;

            StopParticles();
        }

        public void SetInitialSize()
        {
            _targetScale = _initialScale;
            // Returns to the initial scale at 10 units per second.
            _scaleSpeed = 10;
            StartParticles();
        }

        public void ScaleUp()
        {
           
            _targetScale = new Vector3(fieldSize,100,fieldSize);
            _scaleSpeed = Random.Range(4f,8f);
            // Restarts from 0.1 and grows at a random 4 to 8 units per second; at 4 per second,
            // reaching 8 takes about 2 seconds.
            wormHoleCutterTransform.localScale = new Vector3(.1f,100,.1f);
            StartParticles();
        }

        public void ScaleDown()
        {
            _targetScale = new Vector3(0.001f,_initialScale.y,.001f);
            // Shrinks at 20 units per second, so a field of width 8 closes in about 0.4 seconds.
            _scaleSpeed = 20;

            StopParticles();
        }

        void StartParticles()
        {
            if (isSticky)
            {
                particlesCracked.Play();
            }
            else
            {
                particlesDefault.Play();
            }
        }

        void StopParticles()
        {
            particlesDefault.Stop();
            particlesCracked.Stop();
        }

        public void SetIsDestroyed(bool isDestroyed)
        {

            if (isDestroyed)
            {
                // The handler and dash orb are notified before the flag is set.
                _levelHandler.FieldDestroyed(this);
                _levelHandler.dashOrb.FieldWasDestroyed(this);
                _levelHandler.dashOrb.RemoveDashField(this);
                _playerInTrigger = false;
                // Marked as already touched so that Update does not turn the symbol white again.
                _playerTouchedGroundInTrigger = true;
                _triggerSymbolColorTarget = Color.grey;
                _symbolColorTimer = 0;
                SetIsSticky(false);
                
            }

            _isDestroyed = isDestroyed;
        }

        /// <summary>
        /// Returns the shared meshes of the big and small circuits, skipping null renderers; on any
        /// exception it logs the error and returns null.
        /// </summary>
        public Mesh[] GetAffectedMeshes()
        {
            try
            {
                List<Mesh> meshList = new List<Mesh>();
                if (bigCircuit != null)
                {
                    meshList.Add(bigCircuit.GetComponent<MeshFilter>().sharedMesh);
                }

                foreach (MeshRenderer circuitRenderer in circuitRenderers)
                {
                    if(circuitRenderer != null)
                    {
                        meshList.Add(circuitRenderer.GetComponent<MeshFilter>().sharedMesh);
                    }
                }

                return meshList.ToArray();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
            
        }
    }
}
