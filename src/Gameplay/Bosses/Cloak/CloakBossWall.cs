/*
 * Drives a cloaked wall that fades in and out, can be smashed by the cloak boss, and can hold an
 * orb the player may take once the wall is broken. Activate shows the wall, Hide and DeActivate
 * fade it out, and Break and UnBreak toggle its collider. ChangeWallState records one of four
 * states, which Update reads each frame to steer the cloak values, orb light, colour and collider
 * scale. A break comes from the boss trigger, from a flat-distance check against an assigned boss,
 * or from the player carrying an orb while this wall holds one. After cloakDuration seconds with
 * no orb carried, the wall reforms, and once it is inactive and faded it disables its own
 * GameObject.
 */
using System;
using Gameplay.Bosses.Cloak.States;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Math = System.Math;

namespace Gameplay.Bosses.Cloak
{
    public class CloakBossWall : MonoBehaviour
    {
        public float cloakSpeed = 2f;
        public AudioSourceController audOnSpawn;
        public BossTrigger trigger;
        public CloakifyNew cloakify;
        public Collider thisCollider;
        public Collider extraEndPieceCollider;
        private bool _isBroken;
        public bool IsBroken => _isBroken;
        private bool _isActive;
        public float cloakDuration;
        private float _breakTime;
        /// <summary>
        /// Rate per second at which Update moves the cloak values toward the current state's
        /// target: 1 in most states and 2 when Broken.
        /// </summary>
        private float _currentCloakSpeed;
        /// <summary>
        /// Captured in Setup. Update scales the collider toward this value when unbroken and toward
        /// zero when broken.
        /// </summary>
        private Vector3 _colliderInitialScale;
        private bool _unstable;
        /// <summary>
        /// Counts every entry of a BossCloak into the trigger, whether the wall is broken or not;
        /// DeActivate resets it.
        /// </summary>
        private int _smashCount;
        public int SmashCount => _smashCount;
        public ParticleSystem smashParticles;

        private PullPhysicsOrb _pullPhysicsOrb;

        private OrbContainer _orbContainer;
        /// <summary>
        /// When set, Activate skips the per-instant cloak setup and the _isBroken reset, and starts
        /// the wall in the Broken state.
        /// </summary>
        public bool preBroken;

        private GameObject _orbContainerObject;

        private Color _initialCloakColor;
        private Color _fadedCloakColor;
        private Color _currentCloakColorStart;
        private Color _currentCloakColorTarget;
        /// <summary>
        /// Used by Update as the t of Color.Lerp, so a colour change finishes one second after this
        /// is reset. Hide does not reset it, so if the timer is already past 1 the colour jumps
        /// straight to the new target.
        /// </summary>
        private float _currentColorLerpTimer;
        public ParticleSystem cloakedParticles;

        public Light orbLight;
        private Vector3 orbLightStartLocalPos;
        private float orbLightStartIntensity;
        private bool _isInit;

        public RumbleSettings rumbleBreak;
        private Orb _thisOrb;
        private WaterThruster _waterThruster;
        /// <summary>
        /// Rises from 0 to 1 at 0.1 per second, reaching full after ten seconds. It scales both the
        /// orb light's intensity and the OrbVisible cloak targets.
        /// </summary>
        private float orbLightEnableFrac;
        private BossStateCloakSurfaceChase bossStateCloakSurfaceChase;
        public bool debug;

        private void Awake()
        {
            SceneActivator.SleepUntilScenesLoaded(this);
        }

        public void Setup()
        {
            // The guard makes sure the trigger handler is subscribed only once; Activate calls
            // Setup if it has not run yet.
            if (_isInit) return;
            trigger.onBossTriggerEnter += OnBossTrigger;
            _colliderInitialScale = thisCollider.transform.localScale;
            _initialCloakColor = cloakify.color;
            _currentCloakColorTarget = cloakify.color;
            _fadedCloakColor = _initialCloakColor;
            // The faded colour is the initial colour with zero alpha, used as the start or target
            // of fades.
            _fadedCloakColor.a = 0f;
            if (orbLight)
            {
                orbLightStartLocalPos = orbLight.transform.localPosition;
                orbLightStartIntensity = orbLight.intensity;
                // The light starts dark, and Update brings it up through orbLightEnableFrac.
                orbLight.intensity = 0f;
                orbLightEnableFrac = 0f;
            }

            _isInit = true;
        }
        
        /// <summary>
        /// Turns the light on and restarts its ramp from zero. Intensity is cleared only when the
        /// captured start intensity is positive.
        /// </summary>
        private void EnableOrbLight()
        {
                orbLight.enabled = true;
                if (orbLightStartIntensity > 0f)
                {
                    orbLight.intensity = 0f;
                }

                orbLightEnableFrac = 0f;
        }

        /// <summary>
        /// Takes an orb container and parents it under the wall with pull physics off, pick-up
        /// blocked and the thruster hidden, until Break re-enables them. The following lines
        /// dereference the child PullPhysicsOrb, OrbContainer, Orb, WaterThruster and
        /// PullPhysicsOrbSnap components.
        /// </summary>
        public void AddHiddenOrb(GameObject orbContainer)
        {
            _orbContainerObject = orbContainer;
            _pullPhysicsOrb = _orbContainerObject.GetComponentInChildren<PullPhysicsOrb>();
            _orbContainer = _orbContainerObject.GetComponentInChildren<OrbContainer>();
            _pullPhysicsOrb.enabled = false;
            _orbContainer.disablePickUp = true;
            _thisOrb = _orbContainerObject.GetComponentInChildren<Orb>();
            _thisOrb.transform.localPosition = Vector3.up;
            _waterThruster = _orbContainerObject.GetComponentInChildren<WaterThruster>();
            _waterThruster.SetWaterThrusterIsHidden(true);
            // Parenting makes the orb move and rotate with the wall, including the rotation
            // applied in Update.
            _orbContainerObject.transform.SetParent(transform);
            _orbContainerObject.transform.localPosition = Vector3.up * 0.5f;
            // Pulling the orb free hides the wall. DeActivate removes this subscription.
            _pullPhysicsOrb.GetComponent<PullPhysicsOrbSnap>().OnSnap += OrbPickUpEvent;

            if (orbLight != null)
            {
                EnableOrbLight();
            }
        }

        private void OrbPickUpEvent()
        {
            Hide();
        }
        
        /// <summary>
        /// Only objects under a BossCloak count. An entry while already broken restarts the reform
        /// countdown; otherwise the wall breaks only if the boss is Dashing or CircleDashing.
        /// CircleDashing plays the block-hit sound and a plain dash plays the pod-hit sound.
        /// </summary>
        private void OnBossTrigger(GameObject obj)
        {
            var cloakBoss = obj.GetComponentInParent<BossCloak>();
            if (cloakBoss == null) return;

            _smashCount++;

            if (_isBroken)
            {
                _breakTime = Time.time;
                return;
            }
            // The next line dereferences this, so the BossCloak object is expected to carry
            // BossStateCloakSurfaceChase.
            var cloakSurfaceState = cloakBoss.GetComponent<BossStateCloakSurfaceChase>();
            if (cloakSurfaceState.GetCurrentState() is BossStateCloakSurfaceChase.States.Dashing or BossStateCloakSurfaceChase.States.CircleDashing)
            {
                Break(true);
                smashParticles.transform.rotation = cloakBoss.bossModel.transform.rotation;
                smashParticles.Play();

                if (cloakSurfaceState.GetCurrentState() == BossStateCloakSurfaceChase.States.CircleDashing)
                {
                    Audio.Play(cloakSurfaceState.BossCloak.audBlockHit, this);
                }
                else
                {
                    Audio.Play(cloakSurfaceState.BossCloak.audPodHit, this);
                }
            }
        }
        public bool isRotationWall;
        public bool useDistanceCheckForBreak;
        public BossCloak cloakBossForDistanceCheck;
        float brokenTimer = 0;
        private bool doEnablePickUpWhenBroken = false;
        
        /// <summary>
        /// Break path for walls that use a distance check instead of the trigger. When the assigned
        /// boss is within 3 units on the flat plane while dashing, the wall breaks as in
        /// OnBossTrigger. This path does not count a smash or refresh _breakTime on a wall that is
        /// already broken.
        /// </summary>
        private void ObvalorUpdateBreak()
        {
            if (IsBroken == false)
            {
                // Without an assigned boss this check does nothing.
                if (cloakBossForDistanceCheck)
                {
                    if (bossStateCloakSurfaceChase == null)
                    {
                        bossStateCloakSurfaceChase = cloakBossForDistanceCheck.GetComponent<BossStateCloakSurfaceChase>();
                    }
                    var distance = cloakBossForDistanceCheck.transform.position.DistanceFlat(this.transform.position);
                    if (distance < 3f)
                    {
                        var cloakSurfaceState = bossStateCloakSurfaceChase;
                        if (cloakSurfaceState.GetCurrentState() is BossStateCloakSurfaceChase.States.Dashing or BossStateCloakSurfaceChase.States.CircleDashing)
                        {
                            Break(true);
                            smashParticles.transform.rotation = cloakBossForDistanceCheck.bossModel.transform.rotation;
                            smashParticles.Play();

                            if (cloakSurfaceState.GetCurrentState() == BossStateCloakSurfaceChase.States.CircleDashing)
                            {
                                Audio.Play(cloakSurfaceState.BossCloak.audBlockHit, this);
                            }
                            else
                            {
                                Audio.Play(cloakSurfaceState.BossCloak.audPodHit, this);
                            }
                        }
                    }
                }            
            }
        }

        /// <summary>
        /// Disables the collider at once, and Update then shrinks its scale to zero. It stamps
        /// _breakTime for the reform countdown, turns on the held orb's pull physics and enters the
        /// Broken state.
        /// </summary>
        public void Break(bool brokenByBoss = false)
        {
            RumbleManager.Rumble(rumbleBreak, gameObject, false);
            _isBroken = true;
            thisCollider.enabled = false;
            _breakTime = Time.time;
            if (_orbContainer != null)
            {
                _pullPhysicsOrb.enabled = true;
            }

            if (cloakedParticles != null)
            {
                cloakedParticles.Play();
            }

            ChangeWallState(WallState.Broken);


            if (orbLight != null)
            {
                // A boss break with an orb held sets a flash that Update decays over one second,
                // lifting intensity toward 100 and range toward 10. Any other break turns the
                // light off.
                if (brokenByBoss && _orbContainer != null)
                {
                    _lightFlashValue = 1f;
                }
                else
                {
                    orbLight.enabled = false;
                    orbLight.intensity = 0f;
                    orbLightEnableFrac = 0f;
                }
            }
        }

        /// <summary>
        /// Restores the collider, which Update grows back to its initial scale. It relights the orb
        /// light from zero if an orb is held, then returns to OrbVisible or NormalVisible depending
        /// on whether an orb container is attached.
        /// </summary>
        public void UnBreak()
        {
            _isBroken = false;
            thisCollider.enabled = true;

            if (_orbContainer != null)
            {
                if (orbLight != null)
                {
                    EnableOrbLight();
                }                
            }

            if (cloakedParticles != null)
            {
                cloakedParticles.Stop();
            }

            ChangeWallState(_orbContainerObject != null ? WallState.OrbVisible : WallState.NormalVisible);
        }

        /// <summary>
        /// Does nothing if already active. An instant activation starts the collider at scale one
        /// with cloak values at 0 and the full colour; otherwise the collider starts at scale zero
        /// and the cloak is faded.
        /// </summary>
        public void Activate(bool instant = false)
        {
            if (_isActive) return;
            if (!_isInit) Setup();
            gameObject.SetActive(true);
            if (debug) Debug.Log("ACTIVATE DASH WALL");
            thisCollider.enabled = true;
            
            // Update then moves the scale toward _colliderInitialScale at 10 units per second.
            thisCollider.transform.localScale = instant ? Vector3.one : Vector3.zero;
            _isActive = true;
            if (!preBroken)
            {
                cloakify.cloakify = instant ? 0 : -1;
                cloakify.cloakifyRoots = instant ? 0 : -1;
                cloakify.color = instant ? _initialCloakColor : _fadedCloakColor;
                _isBroken = false;
            }

            if (preBroken)
            {
                ChangeWallState(WallState.Broken);
            }
            else
            {
                ChangeWallState(_orbContainerObject != null ? WallState.OrbVisible : WallState.NormalVisible);
            }
            _currentCloakColorStart = instant ? _initialCloakColor : _fadedCloakColor;
            _currentCloakColorTarget = _initialCloakColor;
            _currentColorLerpTimer = 0f;
            if (cloakify != null)
            {
                // This runs after the instant branch above, so the main cloak value always starts
                // at -1 and Update fades it toward the state target.
                cloakify.cloakify = -1f;
                foreach (var meshFilter in cloakify.meshFilters)
                {
                    meshFilter.gameObject.SetActive(true);
                }
                foreach (var meshFilter in cloakify.roots)
                {
                    meshFilter.gameObject.SetActive(true);
                }
            }
            if (cloakedParticles != null)
            {
                cloakedParticles.Play();
            }
        }

        /// <summary>
        /// Starts a colour fade to transparent and enters Hidden, which blocks orb pick-up. The
        /// wall stays active.
        /// </summary>
        public void Hide()
        {
            _currentCloakColorTarget = _fadedCloakColor;
            _currentCloakColorStart = cloakify.color;
            if (cloakedParticles != null)
            {
                cloakedParticles.Stop();
            }

            ChangeWallState(WallState.Hidden);
        }

        /// <summary>
        /// With instant set, the GameObject and cloak meshes are disabled at once. If the wall was
        /// not active, only that part runs.
        /// </summary>
        public void DeActivate(bool instant = false)
        {
            var wasActive = _isActive;
            if (instant)
            {
                _isActive = false;
                gameObject.SetActive(false);
                if (cloakify != null)
                {
                    foreach (var meshFilter in cloakify.meshFilters)
                    {
                        meshFilter.gameObject.SetActive(false);
                    }

                    foreach (var meshFilter in cloakify.roots)
                    {
                        meshFilter.gameObject.SetActive(false);
                    }
                }
            }
            if (!wasActive) return;
            if (debug) Debug.Log("DeACTIVATE DASH WALL");
            _isActive = false;
            // Marking the wall broken makes Update shrink the collider to zero. Because _isActive
            // is now false, the reform check in Update cannot undo this.
            _isBroken = true;
            _smashCount = 0;
            _unstable = false;
            _currentColorLerpTimer = 0f;
            _currentCloakColorTarget = _fadedCloakColor;
            _currentCloakColorStart = cloakify.color;
            if (_orbContainerObject != null)
            {
                // The orb is handed to the wall's parent so it stays in the scene after the wall
                // goes away.
                _orbContainerObject.transform.SetParent(transform.parent);

                if (_pullPhysicsOrb != null)
                {
                    _pullPhysicsOrb.GetComponent<PullPhysicsOrbSnap>().OnSnap -= OrbPickUpEvent;
                }
            }

            // The references are cleared before ChangeWallState(Hidden), so the Hidden case finds
            // no container and leaves pick-up as it is.
            _pullPhysicsOrb = null;
            _orbContainer = null;
            _orbContainerObject = null;
            _thisOrb = null;
            _waterThruster = null;

            if (cloakedParticles != null)
            {
                cloakedParticles.Stop();
            }

            ChangeWallState(WallState.Hidden);

            if (orbLight != null)
            {
                orbLight.enabled = false;
                orbLight.intensity = 0f;
            }
        }

        /// <summary>
        /// Passing true switches to OrbVisible; passing false only clears the flag.
        /// </summary>
        public void SetUnstable(bool state)
        {
            _unstable = state;
            if (_unstable)
            {
                ChangeWallState(WallState.OrbVisible);
            }
        }

        public enum WallState
        {
            Hidden,
            NormalVisible,
            OrbVisible,
            Broken
        }

        /// <summary>
        /// Applies what each state needs right away and stores the state for Update. In Broken with
        /// an orb held, the final result is that pick-up stays blocked and doEnablePickUpWhenBroken
        /// is set. Update unblocks pick-up after 0.05 seconds, while the thruster is shown and the
        /// orb graphic returns to full scale.
        /// </summary>
        public void ChangeWallState(WallState newState)
        {
            if (debug) Debug.Log("CLOAK WALL CHANGE STATE " + newState);
            switch (newState)
            {
                case WallState.Hidden:
                    if (_orbContainer != null)
                    {
                        _orbContainer.disablePickUp = true;
                        _pullPhysicsOrb.DisablePickUp();
                    }

                    _currentCloakSpeed = 1f;
                    break;
                case WallState.NormalVisible:
                    _currentCloakSpeed = 1f;
                    break;
                case WallState.OrbVisible:
                    _currentCloakSpeed = 1f;
                    if (_orbContainer != null)
                    {
                        _orbContainer.disablePickUp = true;
                        _pullPhysicsOrb.DisablePickUp();
                    }

                    break;
                case WallState.Broken:
                    _isBroken = true;
                    _currentCloakSpeed = 2f;
                    if (_orbContainerObject != null)
                    {
                        _pullPhysicsOrb.EnablePickUp();
                        _orbContainer.disablePickUp = true;
                        _pullPhysicsOrb.DisablePickUp();
                        doEnablePickUpWhenBroken = true;
                        brokenTimer = 0f;
                        _waterThruster.SetWaterThrusterIsHidden(false);
                        _thisOrb.CustomGFX.transform.localScale = Vector3.one;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
            }

            _wallState = newState;
        }

        // Change rotationspeed of boss walls
        public void SetRotateSpeedFactor(float f)
        {
            speedFactor = f;
        }

        /// <summary>
        /// Update rotates the wall about world up at 10 × min(2, f) degrees per second. For
        /// example, 0.5 gives 5°/s, any value of 2 or more gives 20°/s, and zero or below stops the
        /// rotation.
        /// </summary>
        private float speedFactor = 0f;

        private void Update()
        {
            if (extraEndPieceCollider)
            {
                // The end piece mirrors the main collider's enabled flag and scale every frame.
                extraEndPieceCollider.enabled = thisCollider.enabled;
                extraEndPieceCollider.transform.localScale = thisCollider.transform.localScale;
            }

            if (isRotationWall && speedFactor > 0f)
            {
                transform.Rotate(Vector3.up,
                    10 * Math.Min(2, speedFactor) * Time.deltaTime,
                    Space.World);
            }

            if (_isActive && useDistanceCheckForBreak)
            {
                ObvalorUpdateBreak();
            }
            
            //Lerp orb light
            if (orbLight)
            {
                if (orbLight.enabled)
                {
                    orbLightEnableFrac = Mathf.MoveTowards(orbLightEnableFrac, 1f, Time.deltaTime * 0.1f);
                    _lightFlashValue = Mathf.MoveTowards(_lightFlashValue, 0f, Time.deltaTime);
                    orbLight.transform.localPosition = orbLightStartLocalPos;
                    // The light is reset to its local start before the world-space offset is
                    // added, so the offset does not build up from frame to frame.
                    orbLight.transform.position += new Vector3(0.5f, 0f, -0.5f);
                    var value = (orbLightStartIntensity + 2f * Mathf.Sin(Time.time * 4.5f)) * orbLightEnableFrac;
                    // Intensity is (start + 2·sin) × frac × (1 + frac). For example, start 1, sine
                    // 0 and frac 0.5 give 1 × 0.5 × 1.5 = 0.75, and at frac 1 the wave is doubled.
                    value = value * (1f + orbLightEnableFrac);
                    orbLight.intensity = Mathf.Lerp(value, 100f, _lightFlashValue);
                    orbLight.range = Mathf.Lerp(3f, 10f, _lightFlashValue);
                }
                else
                {
                    orbLightEnableFrac = 0f;
                }
            }
            

            var speed = _currentCloakSpeed;

            switch (_wallState)
            {
                case WallState.Hidden:
                    cloakify.cloakify = Mathf.MoveTowards(cloakify.cloakify, -1f,
                        Time.deltaTime * speed);
                    cloakify.cloakifyRoots = Mathf.MoveTowards(cloakify.cloakifyRoots, -1f,
                        Time.deltaTime * speed);
                    break;
                case WallState.NormalVisible:
                    cloakify.cloakify = Mathf.MoveTowards(cloakify.cloakify, 0f,
                        Time.deltaTime * speed);
                    cloakify.cloakifyRoots = Mathf.MoveTowards(cloakify.cloakifyRoots, 0f,
                        Time.deltaTime * speed);
                    break;
                case WallState.OrbVisible:
                    // The visible target sinks with the light ramp, from 0 when the ramp is at 0
                    // to -0.1 for the mesh and -0.25 for the roots at full. Meanwhile the orb
                    // graphic shrinks toward half size at 0.25 per second.
                    cloakify.cloakify = Mathf.MoveTowards(cloakify.cloakify, -0.1f * orbLightEnableFrac,
                        Time.deltaTime * speed);
                    cloakify.cloakifyRoots = Mathf.MoveTowards(cloakify.cloakifyRoots, -0.25f * orbLightEnableFrac,
                        Time.deltaTime * speed);
                    if (_orbContainerObject != null && _thisOrb != null)
                    {
                        _thisOrb.CustomGFX.transform.localScale = Vector3.MoveTowards(_thisOrb.CustomGFX.transform.localScale, Vector3.one * 0.5f, Time.deltaTime / 4f);
                    }
                    break;
                case WallState.Broken:
                    brokenTimer += Time.deltaTime;
                    // This is the delayed unblocking that ChangeWallState(Broken) requested, done
                    // once 0.05 seconds have passed since the break.
                    if (doEnablePickUpWhenBroken && brokenTimer > 0.05f)
                    {
                    _orbContainer.disablePickUp = false;
                    _pullPhysicsOrb.EnablePickUp();
                    doEnablePickUpWhenBroken = false;
                    }
                    cloakify.cloakify = Mathf.MoveTowards(cloakify.cloakify, -1f, Time.deltaTime * speed);
                    cloakify.cloakifyRoots = Mathf.MoveTowards(cloakify.cloakifyRoots, -0.6f, Time.deltaTime * speed);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            //Color editing
            _currentColorLerpTimer += Time.deltaTime;
            // Color.Lerp clamps t, so the colour holds at the target once the timer passes 1.
            cloakify.color = Color.Lerp(_currentCloakColorStart, _currentCloakColorTarget, _currentColorLerpTimer);

            //Collider editing
            thisCollider.transform.localScale = Vector3.MoveTowards(thisCollider.transform.localScale,
                _isBroken ? Vector3.zero : _colliderInitialScale, Time.deltaTime * 10f);

            //Deactivation
            if (!_isActive && cloakify.cloakify < -0.95f &&
                cloakify.color.a < 0.05f)
            {
                gameObject.SetActive(false);
                if (cloakify != null)
                {
                    foreach (var meshFilter in cloakify.meshFilters)
                    {
                        meshFilter.gameObject.SetActive(false);
                    }

                    foreach (var meshFilter in cloakify.roots)
                    {
                        meshFilter.gameObject.SetActive(false);
                    }
                }
            }


            // The wall reforms once cloakDuration has passed since the last break or boss hit, but
            // only while the player carries no orb.
            if (_isBroken && _isActive && Time.time > _breakTime + cloakDuration &&
                Globals.player.GetCarriedOrb() == null)
            {
                UnBreak();
            }

            // While this wall holds an orb, the player carrying any orb breaks it, with no light
            // flash.
            if (_isActive && !_isBroken && _orbContainer != null && Globals.player.GetCarriedOrb() != null)
            {
                Break(false);
            }
        }

        /// <summary>
        /// OrbVisible uses a 0.11 tolerance so that its -0.1 target counts as faded in. Hidden and
        /// Broken always return false.
        /// </summary>
        public bool IsFadedInNormal()
        {
            if (_wallState == WallState.OrbVisible)
            {
                return Mathf.Abs(cloakify.cloakify) <= 0.11f;
            }

            return _wallState == WallState.NormalVisible && Mathf.Abs(cloakify.cloakify) <= 0.05f;
        }

        private float _lightFlashValue;

        private WallState _wallState;

        /// <summary>
        /// Setting this puts the cloak at -1, so the next fade-in starts from fully hidden.
        /// </summary>
        public void PreActivate()
        {
            cloakify.cloakify = -1f;
        }
    }
}
