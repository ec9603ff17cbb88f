/*
 * Turns an orb placed in the container into an automatic gun, but only if the orb has the Bullet
 * ability and it is unlocked. The turret then raises its canons, charges the shared bullet ability
 * and fires it every shootInterval seconds. Update runs a three-state machine (Idle, OrbIdle,
 * OrbShooting) and then UpdateVisuals, which animates everything from fields the states set: canon
 * height and tilt, recoil, shake, an emission blink, and the fade and scroll of the fluid. Taking
 * the orb out raises orbPickUpEvent, which sends the turret back to Idle. The glass and fluid
 * materials are cloned per turret in Start and destroyed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Gameplay.OrbAndAbilities;

public class OrbTurret : MonoBehaviour
{
    public OrbContainer orbContainer;

    [Space]
    public Transform[] canons;
    public float shootInterval = 1f;
    [Space]
    public float recoilDuration;

    [Space]
    public float canonHeight = 0.6f;
    public float canonMoveSpeed = 2f;
    public float canonRotation = 10f;
    
    [Space]
    public AnimationCurve canonMoveCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    public AnimationCurve canonMoveRotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    
    [Space]
    public AnimationCurve canonMoveDownCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    public AnimationCurve canonMoveDownRotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    public AnimationCurve recoilCurve;
    public float recoilFractionCanon = 0.25f;
    public float recoilFractionOrb = 0.25f;
    public float recoilShakeAmount = 0.1f;
    [Min(0)] public float orbRecoilOffset = 0.1f;

    [Space]
    public Renderer[] glassRenderers;
    public Renderer[] fluidRenderers;

    public float fluidScrollSpeed = 0.5f;
    public float fluidAlphaFraction = 0.9f;

    private Material glassMaterialInstance;
    private Material fluidMaterialInstance;
    private Color fluidStartColor;
    private Color orbColor;
    private static readonly int emissionColorId = Shader.PropertyToID("_EmissionColor");

    private BulletAbility _bulletAbility;

    private void Start()
    {
        // All glass renderers share one clone of the first renderer's material, so changes here
        // leave the original asset untouched. Queue 2999 sits just below Unity's Transparent queue
        // (3000), so the glass draws before ordinary transparent objects.
        if (glassRenderers.Length > 0)
        {
            Material sharedMaterial = glassRenderers[0].sharedMaterial;
            glassMaterialInstance = new Material(sharedMaterial);
            for (int i = 0, c = glassRenderers.Length; i < c; i++)
            {
                Renderer glassRenderer = glassRenderers[i];
                glassRenderer.sharedMaterial = glassMaterialInstance;
                glassRenderer.sharedMaterial.renderQueue = 2999;
            }
        }

        if (fluidRenderers.Length > 0)
        {
            Material sharedMaterial = fluidRenderers[0].sharedMaterial;
            fluidMaterialInstance = new Material(sharedMaterial);
            // The original colour is kept as the fade-from colour. Alpha starts at 0 so the fluid
            // is invisible, matching currentFluidAlpha's initial 0.
            fluidStartColor = fluidMaterialInstance.color;
            Color c = fluidStartColor;
            c.a = 0f;
            fluidMaterialInstance.color = c;
            for (int i = 0, count = fluidRenderers.Length; i < count; i++)
            {
                fluidRenderers[i].sharedMaterial = fluidMaterialInstance;
            }
        }

        if (canons.Length > 0)
        {
            // Only the first canon is sampled. Every canon is later driven to this rest z and to
            // the shared height, so all canons are expected to start aligned.
            initialCanonPos = canons[0].transform.localPosition;
            currentCanonHeight = initialCanonPos.y;
        }

        orbContainer.orbPickUpEvent += OnOrbUp;

        SetIdleState();
    }
    
    private void OnDestroy()
    {
        // Both materials were created with new Material, so this component owns them and must
        // destroy them.
        if (glassMaterialInstance) Destroy(glassMaterialInstance);
        if (fluidMaterialInstance) Destroy(fluidMaterialInstance);
    }

    private float fluidTimer;
    private float fluidSpeedFraction;
    private float currentFluidAlpha;
    private float targetFluidAlpha;
    private float previousFluidAlpha;

    private Vector3 initialCanonPos;
    private float currentCanonHeight;
    private float canonRaisedFrac;
    private bool canonIsRaised;
    private bool _useMoveUpCurves;

    private Vector3 orbAttachShootPos;
    private float recoilOffset;
    private float _recoilTimer = -1f;

    [Space] public AudioSourceController audOrbOn;
    public AudioSourceController audOrbRemove;
    public AudioSourceController audFirstCharge;
    private bool isAudFirstChargePlaying;
    public AudioSourceController audShoot;

    private void SetIdleState()
    {
        // Cancels any charge in progress and drops the reference, so OrbShootingState stops
        // driving the shared ability.
        if (_bulletAbility != null)
        {
            _bulletAbility.CancelCharge();
            _bulletAbility = null;
        }

        Audio.Stop(audFirstCharge, this);
        isAudFirstChargePlaying = false;
        Audio.Stop(audShoot, this);

        // Fades the fluid out and lowers the canons through UpdateVisuals. Resetting _timer
        // restarts the 0.4 s fluid-speed ramp in IdleState.
        targetFluidAlpha = 0f;
        
        canonIsRaised = false;

        _timer = 0f;

        state = State.Idle;
    }

    private State state;
    private Orb previousOrb;
    private enum State
    {
        Idle,
        OrbIdle,
        OrbShooting
    }
    
    private void IdleState()
    {
        // Runs only if the fluid has scrolled before. fluidSpeedFraction follows _timer from near
        // 0 up to 1 over 0.4 s. For example, with 0.1 s frames it goes 0.25, 0.5, 0.75, 1, and
        // after that the branch stops.
        if (fluidSpeedFraction > 0 && _timer < 0.4f)
        {
            _timer += Time.deltaTime;
            fluidSpeedFraction = Mathf.InverseLerp(0f, 0.4f, _timer);
        }

        // The orb is recorded even when it cannot shoot, so OnOrbUp can pick the removal sound.
        if (orbContainer.OrbFullyInPlace())
        {
            Orb orb = orbContainer.GetOrb();
            previousOrb = orb;
            if (orb.orbAbility == OrbAbility.OrbAbilityTypes.Bullet && orb.IsAbilityUnlocked())
            {
                fluidMaterialInstance.SetColor(emissionColorId, orb.color);
                
                orbColor = orb.color;
                // The base fluid tint is the orb colour moved 20% toward white. UpdateVisuals
                // blends toward the same value.
                fluidMaterialInstance.color = Color.Lerp(orbColor, Color.white, 0.2f);
                
                // -1 can never match an alpha in 0–1, so this forces UpdateVisuals to rewrite the
                // fluid colour with the new orb colour on the next frame.
                previousFluidAlpha = -1f;

                fluidSpeedFraction = 1f;
                targetFluidAlpha = 1f;
                
                SetOrbShootingState();

                Audio.Play(audOrbOn, this);
            }
            else
            {
                // Non-shooting orbs park the turret in OrbIdle. Only OnOrbUp leaves that state.
                SetOrbIdleState();
            }
        }
    }

    private void SetOrbIdleState()
    {
        state = State.OrbIdle;
    }

    private void OrbIdleState()
    {
        if (fluidSpeedFraction > 0 && _timer < 0.4f)
        {
            _timer += Time.deltaTime;
            fluidSpeedFraction = Mathf.InverseLerp(0f, 0.4f, _timer);
        }
    }

    private void SetOrbShootingState()
    {
        canonIsRaised = true;
        
        // The ability object is global and shared, so the turret borrows it until SetIdleState
        // cancels the charge.
        _bulletAbility = Globals.bulletAbility;
        _bulletAbility.StartCharge(true);

        Audio.Play(audFirstCharge, this);
        isAudFirstChargePlaying = true;

        _timer = 0f;
        // -1 keeps the recoil branch in UpdateVisuals off until the first shot.
        _recoilTimer = -1f;
        
        state = State.OrbShooting;
    }

    private float _timer;

    private void OrbShootingState()
    {
        _timer += Time.deltaTime;
        // Charge rises linearly with time. For example, with shootInterval 1, after 0.5 s the
        // charge is 0.5. Aim follows the turret's local right axis.
        _bulletAbility.SetChargedAmount(_timer / shootInterval);
        _bulletAbility.SetAimDirection(transform.right);
        if (_timer > shootInterval)
        {
            _timer = 0f;
            _recoilTimer = 0f;
            // The orb's position at the moment of firing becomes the base that recoil offsets the
            // orb from. Charging restarts straight away for the next shot.
            orbAttachShootPos = orbContainer.orbAttachPos.position;
            _bulletAbility.Shoot(false);
            _bulletAbility.StartCharge(true);
            
            Audio.Play(audShoot, this);
            // The first-charge sound only covers the wait before the first shot.
            if (isAudFirstChargePlaying)
            {
                Audio.Stop(audFirstCharge, this);
                isAudFirstChargePlaying = false;
            }
        }
    }
    
    private void Update()
    {
        switch (state)
        {
            case State.Idle:
                IdleState();
                break;
            case State.OrbIdle:
                OrbIdleState();
                break;
            case State.OrbShooting:
                OrbShootingState();
                break;
        }

        UpdateVisuals();
    }

    [Space]
    public float blinkDuration = 0.5f;
    public AnimationCurve blinkCurve;
    public float blinkIntensity = 3f;
    
    private void UpdateVisuals()
    {
        // The curve set switches only at the ends: move-up curves once the canons are fully
        // lowered, move-down curves once fully raised. A reversal mid-travel keeps the current
        // set.
        if (Mathf.Approximately(canonRaisedFrac, 0))
        {
            _useMoveUpCurves = true;
        }
        else if (Mathf.Approximately(canonRaisedFrac, 1f))
        {
            _useMoveUpCurves = false;
        }
        
        // Recoil is active while 0 ≤ _recoilTimer < recoilDuration. A value of -1 means off. Once
        // the timer passes recoilDuration it stops advancing until the next shot resets it to 0.
        bool b = _recoilTimer >= 0 && _recoilTimer < recoilDuration;
        if (b)
        {
            _recoilTimer += Time.deltaTime;
            // The canons sample the curve orbRecoilOffset seconds behind the orb. For example,
            // with duration 0.5 and offset 0.1, at t = 0.2 the orb uses curve(0.4) and the canons
            // curve(0.2). The orb is pushed along the first canon's forward axis.
            recoilOffset = recoilCurve.Evaluate((_recoilTimer - orbRecoilOffset) / recoilDuration);

            Vector3 position = orbAttachShootPos + canons[0].forward * (recoilCurve.Evaluate(_recoilTimer / recoilDuration) * recoilFractionOrb);
            orbContainer.orbAttachPos.position = position;
            
            // Blink
            float f = _recoilTimer / blinkDuration;
            float intensity = blinkCurve.Evaluate(f);
            Color blinkColor = Color.Lerp(orbColor, Color.white * blinkIntensity, intensity);
            fluidMaterialInstance.SetColor(emissionColorId, blinkColor);

            for(int i = 0; i < canons.Length; i++)
            {
                Transform canon = canons[i];
                // Shake stays near full for most of the recoil and drops off at the end. At half
                // the duration it is about 0.97, and at 90% it is about 0.41.
                float shakeFrac = 1f - Mathf.Pow(Mathf.Clamp01(_recoilTimer / recoilDuration), 5);

                Vector3 canonPos = canon.localPosition;
                // The two frequencies differ, so the x and y shake do not move in step.
                canonPos.x = Mathf.Sin(Time.time * 53f) * shakeFrac * recoilShakeAmount;
                canonPos.y = Mathf.Sin(Time.time * 57f) * shakeFrac * recoilShakeAmount;
                canonPos.z = initialCanonPos.z + (recoilOffset * recoilFractionCanon);
                canon.localPosition = canonPos;
            }
        }
        
        
        bool hasEffectedCanon = false;
        if (canonIsRaised && canonRaisedFrac < 1f)
        {
            // The step size makes a full raise or lower take canonHeight / canonMoveSpeed seconds.
            // With the defaults that is 0.6 / 2 = 0.3 s. LerpUnclamped lets curves overshoot the
            // end heights.
            canonRaisedFrac = Mathf.MoveTowards(canonRaisedFrac, 1f, Time.deltaTime / (canonHeight / canonMoveSpeed));
            currentCanonHeight = Mathf.LerpUnclamped(initialCanonPos.y, canonHeight,
                _useMoveUpCurves ? canonMoveCurve.Evaluate(canonRaisedFrac) : canonMoveDownCurve.Evaluate(canonRaisedFrac));
            hasEffectedCanon = true;
        }

        if (!canonIsRaised && canonRaisedFrac > 0)
        {
            canonRaisedFrac = Mathf.MoveTowards(canonRaisedFrac, 0f, Time.deltaTime / (canonHeight / canonMoveSpeed));
            currentCanonHeight = Mathf.LerpUnclamped(initialCanonPos.y, canonHeight,
                _useMoveUpCurves ? canonMoveCurve.Evaluate(canonRaisedFrac) : canonMoveDownCurve.Evaluate(canonRaisedFrac));
            hasEffectedCanon = true;
        }

        // The non-short-circuit | acts like || here. Height and tilt are reapplied during recoil
        // too, after the shake loop.
        if (hasEffectedCanon | b)
        {
            foreach (Transform canon in canons)
            {
                var canonPos = canon.localPosition;
                canonPos.y = currentCanonHeight;
                canon.localPosition = canonPos;
                canon.localRotation =
                    Quaternion.SlerpUnclamped(Quaternion.identity, Quaternion.Euler(canonRotation, 0f, 0f),
                        _useMoveUpCurves ? canonMoveRotationCurve.Evaluate(canonRaisedFrac) : canonMoveDownRotationCurve.Evaluate(canonRaisedFrac));
            }
        }

        // The fluid fades out at 8 per second (0.125 s from full) and in at 6 per second (about
        // 0.17 s from empty).
        if (!Mathf.Approximately(currentFluidAlpha, targetFluidAlpha))
        {
            if (currentFluidAlpha > targetFluidAlpha)
            {
                currentFluidAlpha = Mathf.MoveTowards(currentFluidAlpha, 0f, Time.deltaTime * 8);
            }
            else
            {
                currentFluidAlpha = Mathf.MoveTowards(currentFluidAlpha, 1f, Time.deltaTime * 6);
            }
        }

        // The material colour is written only when the alpha changed, so an idle turret does not
        // touch the material each frame. With fluidAlphaFraction 0.9, full fluid has alpha 0.9.
        if (!Mathf.Approximately(currentFluidAlpha, previousFluidAlpha))
        {
            Color fluidColor = Color.Lerp(fluidStartColor, Color.Lerp(orbColor, Color.white, 0.2f), currentFluidAlpha);
            fluidColor.a = currentFluidAlpha * fluidAlphaFraction;
            fluidMaterialInstance.color = fluidColor;

            previousFluidAlpha = currentFluidAlpha;
        }

        if (fluidSpeedFraction > 0)
        {
            // The scroll time accumulates scaled by fluidSpeedFraction. At full speed with
            // fluidScrollSpeed 0.5, after 2 s the offset is (0.1, -0.46).
            fluidTimer += fluidSpeedFraction * Time.deltaTime;

            fluidMaterialInstance.mainTextureOffset = new Vector2(fluidTimer * 0.1f * fluidScrollSpeed, -fluidTimer * 0.46f * fluidScrollSpeed);
        }
    }

    private void OnOrbUp()
    {
        // The sound plays for any Bullet orb, even one whose ability was locked and that never
        // fired.
        if (previousOrb.orbAbility == OrbAbility.OrbAbilityTypes.Bullet)
            Audio.Play(audOrbRemove, this);

        SetIdleState();
    }
}
