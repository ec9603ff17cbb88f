/*
 * Runs one projectile through five nested states (Idle, Charging, Flying, Warping and Impacting),
 * which Start registers on the MiniStateMachine base. Each state reads and writes the outer
 * Bullet's fields through stateMachine. Callers charge the bullet with StartCharge, drop it back
 * with CancelCharge, or launch it with Fire, which stores a direction, a universe and an impact
 * callback. Flying sphere-casts on each update to steer toward seek targets, bounce off mirrors,
 * warp through orbs or impact; Warping and Impacting then hand back to Flying and Idle. The states
 * only compute colors, scales, spin and timers, and LateUpdate pushes those into property blocks
 * and the animator transform.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

using FMODUnity;
using BitCode;
using DG.Tweening;
using Gameplay.StateMachine;
using Unity.Mathematics;

namespace Gameplay
{
    public class Bullet : MiniStateMachine<Bullet>
    {
        /// <summary>
        /// Each state instance is serialized, so its inspector fields are authored on the prefab;
        /// Start registers all five with AddState before the first ChangeState.
        /// </summary>
        [Header("State")]
        public Idle idle;
        public Charging charging;
        public Flying flying;
        public Warping warping;
        public Impacting impacting;

        [Header("---- Audio -----")]
        public AudioSourceController bulletChargeAud;
        public AudioSourceController bulletChargeCancelAud;
        public AudioSourceController bulletShootAud;
        /// <summary>
        /// Holds an FMOD global parameter name. Start resolves it into paramBulletShoot, and
        /// OnShootAudio retries the lookup if that first attempt found nothing.
        /// </summary>
        [ParamRef]
        public string paramBulletShootName;
        private AudioParameterGlobal paramBulletShoot;
        /// <summary>
        /// Amount added to the shoot parameter per shot, clamped to 0..1 afterwards; for example
        /// 0.25 takes the parameter from 0 to its top after four shots.
        /// </summary>
        [Range(0, 1)]
        public float paramShootIncrementValue;
        public AudioSourceController bulletShootTailAud;

        [Space]
        public AudioSourceController bulletHitSurfaceAud;
        public AudioSourceController bulletHitTargetAud;
        public AudioSourceController bulletHitTargetRepeatAud;
        public AudioSourceController bulletHitTargetInactiveAud;
        public AudioSourceController bulletHitOrbAud;


        public AudioSourceController bulletExitOrbAud;

        public GameObject gfxObject;

        /// <summary>
        /// Fire copies lifeTime into _currentLifeTime. Flying impacts in place once _flyTimer
        /// exceeds that copy.
        /// </summary>
        public float lifeTime = 6;
        private float _currentLifeTime = 0;
        /// <summary>
        /// Units per second before multiplying by _dynamicFlySpeedScale in Flying.OnUpdate.
        /// </summary>
        public float flySpeed = 15;

        private Rigidbody _rigidBody;
        public ParticleSystem trailParticles;
        /// <summary>
        /// Cleared in Start, set by Fire, and replaced by Warping.SetWarpOrb with the orb's
        /// universe.
        /// </summary>
        private Universe currentUniverse;

        /// <summary>
        /// Replaced by each Fire call and invoked when Impacting is entered; it may be null.
        /// </summary>
        private Action _onImpact;
        private Collider _myCollider;

        /// <summary>
        /// Zeroed on entering Flying, on mirror hits, on warp exit and by ResetFlyTimer. LateUpdate
        /// also uses it to scroll the trail texture.
        /// </summary>
        private float _flyTimer;


        public Animator animator;
        public TrailRenderer[] trailRenderers;
        public Renderer flareRenderer;
        public Renderer coreRenderer;
        public Renderer bulletRenderer;

        /// <summary>
        /// Property blocks change per-instance colors without writing to the shared materials.
        /// _flareColor is the material's base color captured in Start, which the states scale up
        /// and down.
        /// </summary>
        private MaterialPropertyBlock _flareMaterialBlock;
        private MaterialPropertyBlock _trailMaterialBlock;
        private MaterialPropertyBlock _coreMaterialBlock;
        private Color _flareColor;
        private Color _coreColor;

        /// <summary>
        /// Accumulated in degrees by Flying and applied as the animator's local Z rotation in
        /// LateUpdate.
        /// </summary>
        private float _animSpin;

        /// <summary>
        /// LateUpdate eases this toward 1 while flying and toward 0 otherwise, then uses it as the
        /// trail color multiplier.
        /// </summary>
        private float _trailAlpha = 0;

        /// <summary>
        /// Full core scale; states multiply Vector3.one by a 0..1 fraction of this value.
        /// </summary>
        private const float _coreDefaultSize = 0.036f;

        /// <summary>
        /// Stops LateUpdate from touching property blocks before Start has created them.
        /// </summary>
        private bool _hasBeenInitialized;


        /// <summary>
        /// When false, OnAudioImpact returns before playing any switch sound.
        /// </summary>
        private bool allowSwitchSound = true;
        /// <summary>
        /// Multiplies flySpeed. Fire resets it to 1 after switching to Flying.
        /// </summary>
        private float _dynamicFlySpeedScale = 1;


        /////////////// This is to deal with late enabling the particles so they don't show up while the object is disabled
        /////////////// LateUpdate doesn't seem to be called while the script is disabled for some reason
        /////////////// So we spawn the particles, and set their simulation speed to 0, then 2 frames later, play
        /////////////// It's messy but it works!
        private bool _lateActivateParticles;
        /// <summary>
        /// LateUpdate increments this counter while _lateActivateParticles is set and re-enables
        /// the trails once it passes 2, which is on the third LateUpdate.
        /// </summary>
        private int _lateActivateParticlesFrame;



        /// <summary>
        /// Start captures this world position, and Idle parks the bullet there when hiding it.
        /// </summary>
        private Vector3 _orginalPosition;
        /// <summary>
        /// Flying writes the impact normal and position just before switching to Impacting, and
        /// Impacting.OnEnter reads them.
        /// </summary>
        private Vector3 _impactNormal;
        private Vector3 _impactPosition;

        /// <summary>
        /// Parent of the charge audio source. Toggling it enables or silences every audio child
        /// together.
        /// </summary>
        private GameObject audioHolder;
 

       

        /// <summary>
        /// ChangeState&lt;Idle&gt; runs before the collider and property blocks are set up. This
        /// works because Idle entered with cameFromCharge false touches no block, and LateUpdate
        /// waits for _hasBeenInitialized. Unparenting keeps the world position, so the bullet then
        /// moves independently of its former parent.
        /// </summary>
        private void Start()
        {
            currentUniverse = null;
            AddState(idle, this);
            AddState(charging, this);
            AddState(flying, this);
            AddState(warping, this);
            AddState(impacting, this);


            _rigidBody = GetComponent<Rigidbody>();
            _orginalPosition = transform.position;
            audioHolder = bulletChargeAud.transform.parent.gameObject;
            transform.parent = null;
            transform.rotation = Quaternion.identity;
            trailParticles.Stop();
            ChangeState<Idle>();

            _myCollider = GetComponent<Collider>();


            _flareMaterialBlock = new MaterialPropertyBlock();
            // The authored flare color is kept for scaling, while the block starts the flare fully
            // transparent.
            _flareColor = flareRenderer.sharedMaterial.GetColor("_Color");
            _flareMaterialBlock.SetColor("_Color", Color.clear);
            flareRenderer.SetPropertyBlock(_flareMaterialBlock);

            _trailMaterialBlock = new MaterialPropertyBlock();

            _coreMaterialBlock = new MaterialPropertyBlock();

            _hasBeenInitialized = true;

            // If no AudioSystem exists yet, paramBulletShoot stays null, and OnShootAudio looks it
            // up again on the next shot.
            paramBulletShoot = AudioSystem.instance?.GetGlobalParameter(paramBulletShootName);
        }

        public Collider GetCollider()
        {
            return _myCollider;
        }

        public Universe GetCurrentUniverse()
        {
            return currentUniverse;
        }

        public bool IsInIdleState()
        {
            // Also true during the fade after a cancelled charge, because that fade runs inside
            // Idle.
            return GetCurrentState() is Idle;
        }

        /// <summary>
        /// Seconds bullet has been flying since last fired
        /// </summary>
        /// <returns></returns>
        public float GetFlyTime()
        {
            return _flyTimer;
        }

        /// <summary>
        /// World direction bullet has been flying or is about to fly
        /// </summary>
        /// <returns></returns>
        public Vector3 GetCurrentDirection()
        {
            // Delegates to Flying even outside that state. It returns the last direction set by
            // Fire or by a mirror reflection.
            return flying.GetFlyDirection();
        }

        public void SetDynamicFlySpeedScale(float s)
        {
            // Fire resets this scale to 1 after switching to Flying, so a scale only lasts if it
            // is set after Fire.
            _dynamicFlySpeedScale = s;
        }

        /// <summary>
        /// Bullet uses its own internal flight timer, it's reset when the bullet enters the Bullet.Flying state.
        /// This allows us to reset it while in flight incase the bullet needs to live longer 
        /// (For example, still flying after being remapped while holding Forest button)
        /// </summary>
        public void ResetFlyTimer()
        {
            _flyTimer = 0;
        }

        /// <summary>
        /// A turret charge skips the charge sound and makes Charging drive the orb particles. The
        /// trails are cleared so no streak is drawn from the bullet's previous position.
        /// </summary>
        public void StartCharge(bool turretCharge = false)
        {
            audioHolder.SetActive(true);
            if (!turretCharge)
            {
                Audio.Play(bulletChargeAud, this);
            }

            charging.turretCharge = turretCharge;

            for (int i = 0, c = trailRenderers.Length; i < c; i++)
            {
                trailRenderers[i].Clear();
            }

            ChangeState<Charging>();
        }

        public void CancelCharge()
        {
            // Charging.OnExit sets idle.cameFromCharge, so Idle plays the ChargeCancel animation
            // and fades out instead of hiding at once.
            Audio.Play(bulletChargeCancelAud, this);
            ChangeState<Idle>();
        }

        public void SetAllowSwitchSound(bool playSounds) {
            allowSwitchSound = playSounds;
        }

        /// <summary>
        /// Outcomes: not destroyed and SwitchedOff plays the repeat hit; not destroyed and
        /// SwitchedOn plays the inactive hit; destroyed plays the target hit whatever the state.
        /// Any other state value that is not destroyed plays nothing.
        /// </summary>
        public void OnAudioImpact(BulletSwitch.State _state, bool isSwitchDestroyed)
        {
            if (!allowSwitchSound) {
                return;
            }

            // Only play these sounds if the impact was not the final hit
            if (!isSwitchDestroyed)
            {
                if (_state == BulletSwitch.State.SwitchedOff)
                {
                    Audio.PlayAtPos(bulletHitTargetRepeatAud, transform.position, this);
                }

                if (_state == BulletSwitch.State.SwitchedOn)
                {
                    Audio.PlayAtPos(bulletHitTargetInactiveAud, transform.position, this);
                    return;
                }
            }
            // if this had been the final bullet hit, give hit audio
            else
            {
                Audio.PlayAtPos(bulletHitTargetAud, transform.position, this);
            }
        }
        
        public void Fire(Vector3 dir, Action onHit, Universe _universeBulletSpawnedIn)
        {
            audioHolder.SetActive(true);
            // When a shoot sound is assigned, it is placed at the bullet orb's transform and
            // follows it, and the global shoot parameter is stepped up. The tail sound plays
            // either way.
            if (bulletShootAud.HasObjectValue())
            {
                var firePoint = Globals.bulletAbility.bulletOrb.transform;
                bulletShootAud.transformToFollow = firePoint;
                bulletShootAud.transform.position = firePoint.position;
                Audio.Play(bulletShootAud, this);
                OnShootAudio();
            }
          
            Audio.Play(bulletShootTailAud, this);

            currentUniverse = _universeBulletSpawnedIn;
            _onImpact = onHit;

            // The direction must be set before ChangeState<Flying>, because Flying.OnEnter copies
            // _flyDirection into the seek direction.
            flying.SetFlyDirection(dir);
            _currentLifeTime = lifeTime;

            ChangeState<Flying>();

            // This reset comes after the state change, so any scale set before Fire is discarded.
            _dynamicFlySpeedScale = 1;
        }

        /// <summary>
        /// Resting state: the graphics and audio are hidden and the bullet is parked at
        /// _orginalPosition. After a charge, it first plays ChargeCancel and fades out.
        /// </summary>
        [Serializable]
        public class Idle : MiniStateBase<Bullet>
        {
            [HideInInspector]
            public bool cameFromCharge;

            public override void OnInit()
            {
            }

            public override void OnEnter()
            {
                if (cameFromCharge)
                {
                    stateMachine.animator.Play("ChargeCancel");
                }
                else
                {
                    stateMachine.gfxObject.SetActive(false);
                    stateMachine.audioHolder.SetActive(false);
                    transform.position = stateMachine._orginalPosition;
                }

                // Impacting drives the flare scale through a curve, so each Idle entry puts it
                // back to 20.
                stateMachine.flareRenderer.transform.localScale = Vector3.one * 20;
            }

            public override void OnUpdate(float stateTime)
            {
                if (cameFromCharge)
                {
                    // Hiding waits until both charge particle systems have no live particles, so a
                    // cancelled charge's particles can finish first.
                    if (!stateMachine.charging.chargeOrbParticles.IsAlive() &&
                        !stateMachine.charging.chargeBulletParticles.IsAlive())
                    {
                        cameFromCharge = false;
                        stateMachine.gfxObject.SetActive(false);
                        stateMachine.audioHolder.SetActive(false);
                        transform.position = stateMachine._orginalPosition;

                        stateMachine.flareRenderer.transform.localScale = Vector3.one * 20;
                    }

                    // The fade factor is max(0, 1 - stateTime * 5): at stateTime 0.1 it is 0.5,
                    // and from 0.2 on it is 0. The core scale uses the same factor, giving 0.018
                    // at 0.1.
                    stateMachine._flareMaterialBlock.SetColor("_Color",
                        stateMachine._flareColor * Mathf.Max(0, 1 - stateTime * 5));

                    stateMachine.coreRenderer.transform.localScale =
                        Vector3.one * (Mathf.Max(0, 1 - stateTime * 5) * _coreDefaultSize);
                }
            }
        }

        /// <summary>
        /// Grows the core and flare while charging. For turret charges it also spins the orb
        /// particles faster over time.
        /// </summary>
        [Serializable]
        public class Charging : MiniStateBase<Bullet>
        {
            public Gradient coreGrowGradient;
            public AnimationCurve flareStrengthCurve;
            public ParticleSystem chargeOrbParticles;
            public ParticleSystem chargeBulletParticles;
            public AnimationCurve orbParticlesEmissionCurve;

            [HideInInspector]
            public bool turretCharge;

            private ParticleSystem.MinMaxCurve orbitalZMinMax;

            /// <summary>
            /// Caches the authored orbitalZ curve. OnExit overwrites it with 0, so turret charges
            /// can restore and scale it from this copy.
            /// </summary>
            public override void OnInit()
            {
                var velocity = chargeOrbParticles.velocityOverLifetime;
                orbitalZMinMax = velocity.orbitalZ;
            }

            public override void OnEnter()
            {
                stateMachine.gfxObject.SetActive(true);
                stateMachine.animator.Play("Charge");
                stateMachine.bulletRenderer.enabled = true;
                stateMachine.coreRenderer.enabled = true;
                stateMachine.flareRenderer.enabled = true;

                chargeBulletParticles.Play();

                // Only turret charges restore the orbital spin, zero the radial push, lower the
                // noise and play the orb particles.
                if (turretCharge)
                {
                    var velocity = chargeOrbParticles.velocityOverLifetime;
                    velocity.orbitalZ = orbitalZMinMax;
                    velocity.radial = new ParticleSystem.MinMaxCurve(0);

                    var noise = chargeOrbParticles.noise;
                    noise.strength = new ParticleSystem.MinMaxCurve(0.21f);

                    chargeOrbParticles.Play();
                }
            }

            /// <summary>
            /// Sets the orb particles to an outward radial burst of 1..3 with no orbit and noise 1,
            /// then stops both systems. cameFromCharge is set on every exit from Charging and stays
            /// set until Idle.OnUpdate clears it.
            /// </summary>
            public override void OnExit()
            {
                var velocity = chargeOrbParticles.velocityOverLifetime;
                velocity.orbitalZ = new ParticleSystem.MinMaxCurve(0);
                velocity.radial = new ParticleSystem.MinMaxCurve(1, 3);

                var noise = chargeOrbParticles.noise;
                noise.strength = new ParticleSystem.MinMaxCurve(1);

                chargeOrbParticles.Stop();
                chargeBulletParticles.Stop();

                stateMachine.idle.cameFromCharge = true;
            }

            public override void OnUpdate(float stateTime)
            {
                // With g = stateTime / 2, the color is gradient(g) * (1 + 3g). At stateTime 1, g
                // is 0.5 and the gradient sample is multiplied by 2.5. The scale is min(1, 2g) of
                // full size, reaching full size at stateTime 1; at 0.5 it is 0.018.
                float coreGrowTime = stateTime / 2;
                stateMachine._coreColor = coreGrowGradient.Evaluate(coreGrowTime) * (1 + coreGrowTime * 3);

                stateMachine.coreRenderer.transform.localScale = Vector3.one *
                                                                 (Mathf.Min(1, coreGrowTime * 2) * _coreDefaultSize);
                stateMachine._flareMaterialBlock.SetColor("_Color", stateMachine._flareColor * flareStrengthCurve.Evaluate(stateTime));

                if (turretCharge)
                {
                    // The multiplier runs from 0.5 at the start to 2.5 from stateTime 2 on. It
                    // scales both constants of the cached orbitalZ range.
                    var timeMultiplier = 0.5f + Mathf.Min(2, stateTime);
                    var velocity = chargeOrbParticles.velocityOverLifetime;
                    velocity.orbitalZ = new ParticleSystem.MinMaxCurve((orbitalZMinMax.constantMin * timeMultiplier), (orbitalZMinMax.constantMax * timeMultiplier));

                    var orbEmission = chargeOrbParticles.emission;
                    orbEmission.rateOverTime = orbParticlesEmissionCurve.Evaluate(stateTime);
                }

                var emission = chargeBulletParticles.emission;
                // Mathf.Lerp clamps its t, so the rate is 10 at stateTime 0.5 and 20 from 1 on.
                emission.rateOverTime = Mathf.Lerp(0, 20, stateTime);
            }
        }

        [Serializable]
        public class Flying : MiniStateBase<Bullet>
        {
            /// <summary>
            /// _flyDirection is the unit base heading and _seekDirection is a heading bent toward a
            /// target. _seekIntensity, from 0 to 1, blends between them to give the velocity.
            /// </summary>
            private Vector3 _flyDirection;

            public LayerMask layersToHit;

            // Keep these around to not re-allocate every frame :)
            RaycastHit[] _impactHits = new RaycastHit[5];

            public Gradient coreGradient;

            /// <summary>
            /// The drift only offsets the graphics sideways; the physical path and the casts are
            /// unaffected.
            /// </summary>
            public float bulletDriftAmount;
            [SerializeField]
            private float bulletDriftSpeed = 3.3f;

            RaycastHit[] _seekHits = new RaycastHit[5];
            LayerMask _seekLayer;
            LayerMask _groundLayer;

            private Vector3 _seekDirection;
            private float _seekIntensity;

            [Header("Seeking")]
            public float targetSeekRadius = 10;
            [Range(0, 1)]
            public float targetSeekAmount;
            [FormerlySerializedAs("targetSeekPickUpRate")]
            public float targetSeekPickUpSpeed = 2;

            public AnimationCurve flareStrengthCurve;

            public ParticleSystem flyParticles;

            /// <summary>
            /// Radius of the impact sweep, 0.125 units.
            /// </summary>
            private float _bulletRayRadius = (0.5f / 4f);

            public void SetFlyDirection(Vector3 direction)
            {
                // Both are normalized, so any non-zero vector works; the seek heading is reset to
                // straight ahead.
                _seekDirection = direction.normalized;
                _flyDirection = direction.normalized;
            }

            public Vector3 GetFlyDirection()
            {
                return _flyDirection;
            }

            public override void OnInit()
            {
                // Seek targets come from two named layers, and _groundLayer holds the Default
                // layer.
                _seekLayer = LayerMask.GetMask("BulletSeekTarget", "BulletOnly");
                _groundLayer = LayerMask.GetMask("Default");
            }

            /// <summary>
            /// Resets the seek blend and the flight timer, and sets the core to full size after any
            /// charge growth.
            /// </summary>
            public override void OnEnter()
            {
                stateMachine.trailParticles.Play();
                stateMachine.transform.localScale = Vector3.one;
                stateMachine.gfxObject.SetActive(true);
                stateMachine.audioHolder.SetActive(true);
                _seekIntensity = 0;
                _seekDirection = _flyDirection;
                stateMachine._flyTimer = 0;
                flyParticles.Play();
                stateMachine.animator.Play("Fire");
                stateMachine.coreRenderer.transform.localScale = Vector3.one * _coreDefaultSize;
            }

            public override void OnExit()
            {
                flyParticles.Stop();
            }

            public override void OnUpdate(float stateTime)
            {
                stateMachine._flyTimer += UnityEngine.Time.deltaTime;
                // The rigidbody's velocity is zeroed on every update; the bullet moves only by
                // writing transform.position below.
                stateMachine._rigidBody.velocity = Vector3.zero;

                var currentPos = transform.position;

                // lifetime ran out, impact where we are
                if (stateMachine._flyTimer > stateMachine._currentLifeTime)
                {
                    Audio.Stop(stateMachine.bulletShootAud, stateMachine);
                    Audio.Stop(stateMachine.bulletShootTailAud, stateMachine);
                    stateMachine._impactPosition = transform.position;
                    stateMachine._impactNormal = transform.forward * -1;
                    stateMachine.ChangeState<Impacting>();
                    return;
                }

                Debug.DrawRay(currentPos, _flyDirection * 30);
                // The seek cast looks 30 units ahead with radius targetSeekRadius. FilterHits
                // returns the first matching hit in array order, which is not necessarily the
                // nearest, looking on the hit object and its children.
                var seekCount = UnityEngine.Physics.SphereCastNonAlloc(new Ray(currentPos, _flyDirection), targetSeekRadius, _seekHits, 30, _seekLayer);
                if (seekCount > 0)
                { 
                    var bulletTarget = FilterHits<BulletAbilityBulletTarget>(_seekHits, seekCount, out _, false, true);
                    // When no seekable target is found, the seek direction and intensity keep
                    // their previous values.
                    if (bulletTarget != null && bulletTarget.shouldSeek)
                    {
                        var targetDirection = (bulletTarget.transform.position - transform.position).normalized;
                        targetDirection = Vector3.ClampMagnitude(targetDirection, 1);

                        // Cone test: with targetSeekAmount 0.3, the dot product must exceed 0.7,
                        // so the target must lie within about 45.6 degrees. The bent heading uses
                        // the same amount, and intensity rises by targetSeekPickUpSpeed per second
                        // (at 2, full in 0.5 s).
                        if (Vector3.Dot(targetDirection, _flyDirection) > (1 - targetSeekAmount))
                        {
                            _seekDirection =
                                Vector3.Lerp(_flyDirection, targetDirection, targetSeekAmount).normalized;

                            _seekIntensity = Mathf.MoveTowards(_seekIntensity, 1,
                                Time.deltaTime * targetSeekPickUpSpeed);
                        }
                        else
                        {
                            _seekDirection = _flyDirection;
                            _seekIntensity = 0;
                        }
                    }
                }

                // With intensity 0.5 the heading is halfway between the two directions. A lerp of
                // two unit vectors is shorter than 1, so the bullet is slightly slower while
                // turning.
                var velocity = Vector3.Lerp(_flyDirection, _seekDirection, _seekIntensity) *
                               (stateMachine.flySpeed*stateMachine._dynamicFlySpeedScale);
                Debug.DrawLine(currentPos, currentPos + _seekDirection * (_seekIntensity * 10), Color.cyan);


                // Sweeps along _flyDirection, not the blended velocity, for exactly this update's
                // travel distance, and includes triggers.
                var hitCount = UnityEngine.Physics.SphereCastNonAlloc(new Ray(currentPos, _flyDirection), _bulletRayRadius, _impactHits,
                    velocity.magnitude * UnityEngine.Time.deltaTime, layersToHit, QueryTriggerInteraction.Collide);

                // Player colliders are skipped. With no hit left, the result is a default
                // RaycastHit whose transform is null.
                var closestHit = GetClosestHit(_impactHits, hitCount);

                // Collisions are skipped on the first update after entering Flying, so the bullet
                // can leave the firing point or the warp exit.
                if (stateTime > UnityEngine.Time.deltaTime && closestHit.transform != null)
                {
                    // hit mirror
                    var mirror = FilterHit<BulletMirror>(closestHit, out var mirrorHitPoint);
                    // A zero hit point counts as no mirror hit; Unity reports a zero point for
                    // colliders that already overlap the sphere when the sweep starts.
                    if (mirror != null && mirrorHitPoint != Vector3.zero)
                    {
                        // Resetting the timer gives the bullet a full lifetime again after each
                        // bounce.
                        stateMachine._flyTimer = 0;
                        mirror.Hit(stateMachine);
                        
                        // reflect fly direction
                        _flyDirection = mirror.ReflectDirection(_flyDirection);
                        // This also resets _seekDirection to the reflected heading; _seekIntensity
                        // is left unchanged.
                        SetFlyDirection(_flyDirection);
                        mirror.MirrorHit();

                        // offset current position out of collider bounds with remaining distance
                        float distanceThisTick = (mirrorHitPoint - currentPos).magnitude;
                        float remainingDistance = velocity.magnitude * UnityEngine.Time.deltaTime + _bulletRayRadius - distanceThisTick;
                        remainingDistance = Mathf.Max(remainingDistance, _bulletRayRadius * 2f);
                        Vector3 newPosition = mirrorHitPoint + _flyDirection * remainingDistance;
                        Debug.DrawLine(transform.position, mirrorHitPoint, Color.white, 5);
                        Debug.DrawLine(mirrorHitPoint, newPosition, Color.white, 5);
                        Debug.DrawLine(newPosition, newPosition + Vector3.up, Color.red, 5);

                        if (mirror.specialHitAud)
                        {
                            mirror.PlaySpecialHit();
                        }

                        transform.position = newPosition;

                        return;
                    }

                    // hit orb
                    var orb = FilterHit<Orb>(closestHit, out var orbHitPoint);
                    // An orb that fails these checks is neither warped into nor impacted, because
                    // the branch below requires orb == null; the bullet keeps moving through.
                    if (orb != null && stateTime > .1f && orb.OrbIsPlaced && orb.GetUniverse().GetCurrentWarpPoint() != null)
                    {
                        orb.GetOrbGraphicsController().StartBulletBlink();
                        transform.position = orbHitPoint;
                        stateMachine.warping.SetWarpOrb(orb);
                        stateMachine.ChangeState<Warping>();
                        return;
                    }

                    // hit bullet target
                    var bulletTarget = GetBulletTarget(closestHit, out var targetHitPoint, out var targetHitNormal,
                        true);
                    if (bulletTarget != null)
                    {
                        // if bullet shot it, update position and impact info
                        if (bulletTarget.OnImpact(stateMachine))
                        {
                            transform.position = targetHitPoint;
                            Audio.Stop(stateMachine.bulletShootAud, stateMachine);
                            Audio.Stop(stateMachine.bulletShootTailAud, stateMachine);
                            stateMachine._impactNormal = targetHitNormal;
                            stateMachine._impactPosition = targetHitPoint;
                            stateMachine.ChangeState<Impacting>();
                            return;
                        }
                    }
                    // hit of any other type of surface, show contact fx and impact
                    else if (orb == null)
                    {
                        // Surface impacts use the bullet's current position, not the hit point.
                        Audio.Play(stateMachine.bulletHitSurfaceAud, stateMachine);

                        Audio.Stop(stateMachine.bulletShootAud, stateMachine);
                        Audio.Stop(stateMachine.bulletShootTailAud, stateMachine);
                        stateMachine._impactPosition = transform.position;
                        stateMachine._impactNormal = transform.forward * -1;
                        stateMachine.ChangeState<Impacting>();
                        return;
                    }
                }

                // if no collision, move as normal
                transform.rotation = Quaternion.LookRotation(_flyDirection);
                currentPos += velocity * UnityEngine.Time.deltaTime;
                transform.position = currentPos;
                // Sideways drift on the local X axis, bulletDriftAmount at its peak.
                stateMachine.gfxObject.transform.localPosition = Vector3.right * (Mathf.Sin(Time.time * bulletDriftSpeed) * bulletDriftAmount);
                // Samples the gradient through ten full cycles per second and triples it.
                stateMachine._coreColor = coreGradient.Evaluate(Mathf.Repeat(stateTime * 10, 1)) * 3;
                // Spin rate is 200 degrees per second, rising to 400 by stateTime 1/3, then scaled
                // by Clamp01(4 - stateTime): at 3.5 s it is 200, and from 4 s on the spin stops.
                stateMachine._animSpin += (200 + 200 * Mathf.Min(1, stateTime * 3)) * Time.deltaTime *
                                          Mathf.Clamp01(4 - stateTime);

                stateMachine._flareMaterialBlock.SetColor("_Color", stateMachine._flareColor * flareStrengthCurve.Evaluate(stateTime));
            }

            // call when raycast returns array of hits, and you need to search for your desired raycast script.
            // also, one raycast can pass through many objects, so its good to check each hit while filtering through colliders
            private T FilterHits<T>(RaycastHit[] hits, int maxCount, out Vector3 hitPoint, bool checkParent = false, bool checkChildren = false, bool onlyTriggers = false) where T : MonoBehaviour
            {
                for (int i = 0; i < maxCount; i++)
                {
                    var hit = hits[i];
                    if (hit.transform == null)
                    {
                        continue;
                    }

                    if (onlyTriggers && !hit.collider.isTrigger)
                    {
                        continue;
                    }

                    var result = hit.transform.GetComponent<T>();
                    if (result == null && checkParent)
                    {
                        result = hit.transform.GetComponentInParent<T>();
                    }

                    if (result == null && checkChildren)
                    {
                        result = hit.transform.GetComponentInChildren<T>();
                    }
                   

                    if (result != null)
                    {
                        hitPoint = hit.point;
                        return result;
                    }
                }

                hitPoint = Vector3.zero;
                return null;
            }

            /// <summary>
            /// With checkParent set, the GetComponentInParent result replaces the self lookup; that
            /// search also covers the hit object itself. A zero hit point from an overlap at sweep
            /// start is replaced by the bullet's position. The normal defaults to forward.
            /// </summary>
            private BulletAbilityBulletTarget GetBulletTarget(RaycastHit hit, out Vector3 hitPoint,
                out Vector3 hitNormal, bool checkParent = false, bool onlyTriggers = false)
            {
                hitPoint = Vector3.zero;
                hitNormal = Vector3.forward;

                if (hit.transform == null)
                {
                    return null;
                }

                if (onlyTriggers && !hit.collider.isTrigger)
                {
                    return null;
                }

                var result = hit.transform.GetComponent<BulletAbilityBulletTarget>();
                if (checkParent)
                {
                    result = hit.transform.GetComponentInParent<BulletAbilityBulletTarget>();
                }

                if (result != null)
                {
                    hitPoint = hit.point;
                    hitPoint = hitPoint == Vector3.zero ? transform.position : hitPoint;
                    hitNormal = hit.normal;
                    return result;
                }

                return null;
            }

            /// <summary>
            /// Single-hit form of FilterHits, with no children search. When checkParent is set, the
            /// parent lookup replaces the self lookup.
            /// </summary>
            private T FilterHit<T>(RaycastHit hit, out Vector3 hitPoint, bool checkParent = false, bool onlyTriggers = false) where T : MonoBehaviour
            {
                hitPoint = Vector3.zero;
                if (hit.transform == null)
                {
                    return null;
                }

                if (onlyTriggers && !hit.collider.isTrigger)
                {
                    return null;
                }

                var result = hit.transform.GetComponent<T>();
                if (checkParent)
                {
                    result = hit.transform.GetComponentInParent<T>();
                }

                if (result != null)
                {
                    hitPoint = hit.point;
                    return result;
                }

                return null;
            }

            /// <summary>
            /// Returns the hit with the smallest distance, ignoring Globals.player's collider and
            /// orb_collider. Callers detect "no hit" by a null transform on the result.
            /// </summary>
            private RaycastHit GetClosestHit(RaycastHit[] hits, int maxCount)
            {
                float minDist = float.MaxValue;
                RaycastHit hit = new RaycastHit();
                for (int i = 0; i < maxCount; i++)
                {
                    if (Globals.player.collider == hits[i].collider ||
                        Globals.player.orb_collider == hits[i].collider)
                    {
                        continue;
                    }

                    if (hits[i].transform == null)
                    {
                        continue;
                    }

                    if (hits[i].distance < minDist)
                    {
                        minDist = hits[i].distance;
                        hit = hits[i];
                    }
                }

                return hit;
            }
        }

        /// <summary>
        /// Plays a warp-in at the orb hit and a warp-out at the universe's current warp point, then
        /// resumes Flying from there.
        /// </summary>
        [Serializable]
        public class Warping : MiniStateBase<Bullet>
        {
            private Vector3 _warpStartPosition;

            public float warpInDuration;
            public float warpOutDuration;
            public AnimationCurve warpInMoveCurve;

            private Orb _warpOrb;

            private bool _didWarpOut;

            private Vector3 _warpToPosition;

            private BulletWarpFx _warpFx;

            public override void OnInit()
            {
            }

            /// <summary>
            /// Reads _warpOrb, so SetWarpOrb must be called before this state is entered, as Flying
            /// does.
            /// </summary>
            public override void OnEnter()
            {
                Globals.bulletFxManager.CreateWarpFxIn(transform, warpInDuration);

                _warpStartPosition = transform.position;
                stateMachine.trailParticles.Stop();

                _didWarpOut = false;
                stateMachine.bulletHitOrbAud.transform.position = _warpOrb.transform.position;
                stateMachine.bulletHitOrbAud.transformToFollow = _warpOrb.transform;
                Audio.Play(stateMachine.bulletHitOrbAud, stateMachine);
                stateMachine.animator.Play("ChargeCancel");
            }

            /// <summary>
            /// GetCurrentUniverse reports the destination universe from this point on.
            /// </summary>
            public void SetWarpOrb(Orb orb)
            {
                _warpOrb = orb;
                stateMachine.currentUniverse = orb.GetUniverse();
            }

            public override void OnUpdate(float stateTime)
            {
                // During warp-in the bullet moves along its forward axis by the curve, while the
                // flare and core shrink linearly. With a duration of 0.4, at 0.1 the curve is
                // sampled at 0.25 and the flare is at 0.75.
                if (stateTime < warpInDuration)
                {
                    transform.position = _warpStartPosition +
                                         transform.forward * warpInMoveCurve.Evaluate(stateTime / warpInDuration);
                    stateMachine._flareMaterialBlock.SetColor("_Color",
                        stateMachine._flareColor * (1 - stateTime / warpInDuration));
                    stateMachine.coreRenderer.transform.localScale = Vector3.one *
                                                                     (((1 - stateTime / warpInDuration) *
                                                                       _coreDefaultSize));
                }
                else
                {
                    // The target is looked up on every update after warp-in, so the warp-out
                    // follows a warp point that moves. The exit point is one unit above it.
                    _warpToPosition = _warpOrb.GetUniverse().GetCurrentWarpPoint().transform.position + Vector3.up;
                    if (!_didWarpOut)
                    {
                        _warpFx = Globals.bulletFxManager.CreateWarpFxOut(_warpToPosition, transform.forward);
                        _didWarpOut = true;
                    }
                    else if(_warpFx)
                    {
                        _warpFx.transform.position = _warpToPosition;
                    }
                    
                }

                // After both durations the bullet jumps to the exit point and returns to Flying
                // with its pre-warp direction and a reset timer. The trails are cleared so no
                // streak is drawn across the jump.
                if (stateTime > warpInDuration + warpOutDuration)
                {
                    stateMachine.trailParticles.Stop();
                    transform.position = _warpToPosition;
                    stateMachine.audioHolder.SetActive(true);
                    Audio.Play(stateMachine.bulletExitOrbAud, stateMachine);
                    stateMachine._flyTimer = 0;
                    stateMachine.ChangeState<Flying>();
                    _warpFx = null;
                    
                    for (int i = 0; i < stateMachine.trailRenderers.Length; i++) {
                        stateMachine.trailRenderers[i].Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the impact callback, hides the bullet body, plays the flare curves, then returns to
        /// Idle.
        /// </summary>
        [Serializable]
        public class Impacting : MiniStateBase<Bullet>
        {
            public float impactDuration = 0.1f;

            public AnimationCurve flareStrengthCurve;
            public AnimationCurve flareSizeCurve;

            public override void OnInit()
            {
            }

            public override void OnEnter()
            {
                // The effect is placed at the stored impact position, with a rotation made by
                // Quaternion.Euler from the stored normal.
                Globals.bulletFxManager.CreateImpactFx(stateMachine._impactPosition, Quaternion.Euler(stateMachine._impactNormal));

                stateMachine._onImpact?.Invoke();

                stateMachine.bulletRenderer.enabled = false;
                stateMachine.coreRenderer.enabled = false;
            }

            public override void OnUpdate(float stateTime)
            {
                // The flare color and size follow the curves. After impactDuration (0.1 s by
                // default) the state returns to Idle, which resets the flare scale to 20.
                stateMachine._flareMaterialBlock.SetColor("_Color", stateMachine._flareColor * flareStrengthCurve.Evaluate(stateTime));
                stateMachine.flareRenderer.transform.localScale = Vector3.one * flareSizeCurve.Evaluate(stateTime);

                if (stateTime > impactDuration)
                {
                    stateMachine.ChangeState<Idle>();
                }
            }
        }


        private void LateUpdate()
        {
            // This part runs even before Start and while the graphics are hidden. On the third
            // call after LateActivateParticles, it clears and re-enables the trails and trail
            // emission.
            if (_lateActivateParticles)
            {
                _lateActivateParticlesFrame++;
                if (_lateActivateParticlesFrame > 2)
                {
                    foreach (var trail in trailRenderers)
                    {
                        trail.Clear();
                        trail.enabled = true;
                    }

                    var trailEmission = trailParticles.emission;
                    trailEmission.enabled = true;

                    _lateActivateParticles = false;
                }
            }


            if (!_hasBeenInitialized)
            {
                return;
            }

            // Nothing is pushed while the graphics are hidden.
            if (!gfxObject.activeSelf)
            {
                return;
            }

            _coreMaterialBlock.SetColor("_EmissionColor", _coreColor);
            coreRenderer.SetPropertyBlock(_coreMaterialBlock);

            flareRenderer.SetPropertyBlock(_flareMaterialBlock);

            animator.transform.localRotation = Quaternion.Euler(0, 0, _animSpin);

            var isFlying = GetCurrentState() is Flying;
            // While flying, alpha rises at 10 per second (0 to 1 in 0.1 s); otherwise it falls at
            // 2 per second (0.5 s).
            _trailAlpha = Mathf.MoveTowards(_trailAlpha, isFlying ? 1 : 0, Time.deltaTime * (isFlying ? 10 : 2));
            _trailMaterialBlock.SetColor("_BaseColor", Color.white * _trailAlpha);
            // Offsets the texture by -2 units per second of flight, so the scroll jumps back
            // whenever _flyTimer resets.
            _trailMaterialBlock.SetVector("_BaseMap_ST", new Vector4(1, 1, _flyTimer * (-2), 0));
            for (int i = 0; i < trailRenderers.Length; i++)
            {
                trailRenderers[i].SetPropertyBlock(_trailMaterialBlock);
            }
        }

        /// <summary>
        /// Hides the trails and stops trail emission now; LateUpdate turns them back on three
        /// LateUpdates later.
        /// </summary>
        public void LateActivateParticles()
        {
            foreach (var trail in trailRenderers)
            {
                trail.enabled = false;
            }

            var trailEmission = trailParticles.emission;
            trailEmission.enabled = false;

            _lateActivateParticlesFrame = 0;
            _lateActivateParticles = true;
        }

        [RuntimeInfo]
        string EditorInfo()
        {
            // Passes the base machine's editor text through this RuntimeInfo hook.
            return GetEditorInfo();
        }

        // Volume system differs from other switch based params
        // Plays a different tail emitter based on how many orbs have been shot this puzzle iteration.
        void OnShootAudio()
        {
            // Without an audio system, the shot leaves the parameter untouched.
            if (AudioSystem.instance == null) return;
            if (paramBulletShoot == null)
                paramBulletShoot = AudioSystem.instance.GetGlobalParameter(paramBulletShootName);
            // For example, 0.8 plus an increment of 0.25 is clamped to 1.
            float newValue = paramBulletShoot.Get() + paramShootIncrementValue;
            paramBulletShoot.Set(Mathf.Clamp01(newValue));
        }
    }
}
