/*
 * Drives the transversium orb's reveal aura. A ring fraction rises toward 1 while the aura is
 * shown and falls to 0 when it is hidden. Update maps this fraction through expandAnimCurve to the
 * ring's scale, its alpha, the particle emission and orbit momentum, and to the orb's volume light
 * for 2 s after each toggle. LateUpdate moves the ring toward the orb and publishes its position
 * and radius as the global shader vector _TransversiumAbility, whose radius trigger components may
 * change.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

public class OrbRevealAbility : MonoBehaviour
{
    public Orb transversiumOrb;
    public float radius = 1;
    private MyState myState;
    /// <summary>
    /// Starts large, so the volume-light block in Update is skipped until the aura is first shown
    /// or hidden.
    /// </summary>
    private float timeSinceShowOrHideAura = 1000;
    public AudioSourceController expandAudio;
    public AudioSourceController contractAudio;
    public AudioSourceController audTransversiumAbility;

    AudioParameter paramSpeed;

    private Transform target;
    public ParticleSystem vfx;
    private Orbit orbit;

    public ParticleSystem vfx2;
    public MeshRenderer vfx3;
    public PortalClone transversiumOrbClone { get; private set; }
    private float orbit_position_momentum_startValue;
    public float expandRingSpeed = 3;
    public float retractRingSpeed = 3;
    public float obvalorLerpSpeedTest = 50;
    private float dynamicRadiusScale;
    private bool showingAura;
    private bool volumeLightControlEnabled = true;
    public bool teleportedThisFrame;

    private float ringExpandedFrac;
    private float ringExpandedFrac_animCurved;
    public AnimationCurve expandAnimCurve;

    private bool isLerpActive = true;
    public const float volumeLightValueWhenAuraShown = 0.25f;
    private MaterialPropertyBlock propertyBlock;
    private float timeNotShowingAura;

    private enum MyState
    {
        inActive,
        active
    }

    private void Awake()
    {
        if (transversiumOrb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium)
        { Globals.orbRevealAbility = this; }

        myState = MyState.inActive;
        transversiumOrbClone = transversiumOrb.GetComponent<PortalClone>();
    }

    public Orb GetOrb()
    {
        return transversiumOrb;
    }

    void Start()
    {
        Globals.warpManager.warpInStarted += OnWarpStarted;
        Globals.warpManager.warpOutStarted += OnWarpStarted;
        Globals.warpManager.warpedOut += OnWarpFinished;
        Globals.warpManager.warpedIn += OnWarpFinished;

        // Unparented so the ring moves in world space and can trail the orb through the Lerp in
        // SetTransformsForRendering.
        vfx.transform.parent = null;
        orbit = vfx.GetComponentNoAlloc<Orbit>();
        vfx.transform.localRotation = Quaternion.Euler(90, 0, 0);
        // Cached so that orbit momentum can be scaled by the ring fraction.
        orbit_position_momentum_startValue = orbit.positionMomentum;

        paramSpeed = new AudioParameter(audTransversiumAbility, "filtered_speed", this);
    }

    /// <summary>
    /// Used to scale player speed to 0..1 for the audio parameter.
    /// </summary>
    static float maxSpeed = 8.5f;

    public void Unlock(bool cheat)
    {
        myState = MyState.active;

        // A cheat unlock sets the radius scale to 1 directly and does not show the aura.
        if (cheat)
        {
            dynamicRadiusScale = 1;
        }
 
        if (!cheat)
        {
            ShowAura();
        }
    }

    public bool GetShowingAura()
    { return showingAura; }

    /// <summary>
    /// Does nothing if the aura is already shown. Resetting the timer gives the volume light 2 s of
    /// updates.
    /// </summary>
    public void ShowAura()
    {
        if (showingAura)
        { return; }

        showingAura = true;
        timeSinceShowOrHideAura = 0;

        // Both sounds are skipped when expandAudio is not assigned.
        if (expandAudio)
        {
            Audio.Play(expandAudio, this);
            Audio.Play(audTransversiumAbility, this);
        }
    }

    public void HideAura()
    {
        if (!showingAura)
        { return; }

        showingAura = false;
        timeSinceShowOrHideAura = 0;

        if (contractAudio)
        {
            Audio.Play(contractAudio, this);
            Audio.Stop(audTransversiumAbility, this);
        }
    }

    private void OnWarpStarted()
    {
    }

    private void OnWarpFinished()
    {
    }

    public Vector3 GetSpherePosition()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Returns 0.725 when the product is 0 and radius when it is 1. It is unclamped, so a curve
    /// above 1 pushes it further. With radius 7 and a product of 0.5 it returns 3.8625.
    /// </summary>
    public float GetTransversiumRenderRadius()
    {
        return Mathf.LerpUnclamped(0.725f, radius, dynamicRadiusScale * ringExpandedFrac_animCurved);
    }

    public float GetRadiusFrac()
    { return ringExpandedFrac; }

    public float GetRadiusFrac_AnimCurved()
    { return ringExpandedFrac_animCurved; }

    private void UpdateInActive()
    {
        // Ring scale uses the same mapping as GetTransversiumRenderRadius on X and Y, with depth
        // kept at 1.
        vfx.transform.localScale = Vector3.LerpUnclamped(new Vector3(0.725f,0.725f,1), new Vector3(radius, radius, 1),  ringExpandedFrac_animCurved * dynamicRadiusScale);
    }

    public void SetDynamicRadiusScale(float s)
    { dynamicRadiusScale = s; }

    private void UpdateActive()
    {
        vfx.transform.localScale = Vector3.LerpUnclamped(new Vector3(0.725f, 0.725f, 1), new Vector3(radius, radius, 1), ringExpandedFrac_animCurved * dynamicRadiusScale);
    }

    public void DisableVolumeLightControl(bool b)
    { volumeLightControlEnabled = !b; }

    private void Update()
    {
        switch (myState)
        {
            case MyState.inActive:
                UpdateInActive();
                break;
            case MyState.active:
                UpdateActive();
                break;
        }
        
        if (showingAura)
        {
            // With expandRingSpeed 3, the ring opens fully in about 0.33 s.
            ringExpandedFrac += Time.deltaTime * expandRingSpeed;

            float speedToUse = Mathf.Clamp(Globals.player.GetVelocity().magnitude, 0, maxSpeed);
            // Player speed is clamped to 8.5, so the audio parameter lies in 0..1.
            paramSpeed.Set(speedToUse / maxSpeed);

            if (ringExpandedFrac > 1)
            {
                ringExpandedFrac = 1;
            }
        }
        else
        {
            ringExpandedFrac -= Time.deltaTime * retractRingSpeed;

            if (ringExpandedFrac < 0)
            {
                ringExpandedFrac = 0;
            }
        }

        orbit.positionMomentum = orbit_position_momentum_startValue * ringExpandedFrac;

        timeSinceShowOrHideAura += Time.deltaTime;

        // The orb's volume light tracks the ring only for 2 s after a toggle, and only while
        // control is not disabled.
        if (timeSinceShowOrHideAura < 2 && volumeLightControlEnabled)
        {
            transversiumOrb.GetOrbVisuals().SetVolumeLightUnlockAbilityColorLerpValue(volumeLightValueWhenAuraShown * ringExpandedFrac, Color.black);
        }

        var emission = vfx.emission;
        var emission2 = vfx2.emission;

        // Both particle systems emit only while the ring is at least partly open.
        emission.enabled = emission2.enabled = ringExpandedFrac > 0;

        ringExpandedFrac_animCurved = expandAnimCurve.Evaluate(ringExpandedFrac);

        var cols = vfx3.sharedMaterial.GetColor("_Color");

        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        // One property block is reused each frame. It keeps the material's RGB and sets alpha from
        // the curved fraction.
        propertyBlock.Clear();
        propertyBlock.SetColor("_Color", new Color(cols.r,cols.g,cols.b,ringExpandedFrac_animCurved));

        vfx3.SetPropertyBlock(propertyBlock);
    }

    private void LateUpdate()
    {
        // The ring is positioned before orbit.DoUpdate runs on it.
        SetTransformsForRendering();
        orbit.DoUpdate();
    }

    public void EnableLerp()
    {
        isLerpActive = true;
    }

    public void DisableLerp()
    {
        isLerpActive = false;
    }

    public void SetTransformsForRendering()
    {
        Vector3 targetPos = GetOrb().transform.position;
        // This local radius hides the field and is the curved render radius.
        float radius = GetTransversiumRenderRadius();

        if (!showingAura)
        {
            timeNotShowingAura += Time.deltaTime;
        }
        else
        {
            timeNotShowingAura = 0;
        }

        if (isLerpActive)
        {
            // The follow rate climbs from obvalorLerpSpeedTest to 600 over about 0.33 s after the
            // aura hides, so the ring snaps back to the orb.
            float lerpVal = Mathf.Lerp(obvalorLerpSpeedTest, 600, timeNotShowingAura * 3f);

            vfx.transform.position = Vector3.Lerp(vfx.transform.position, targetPos, Time.deltaTime * lerpVal);
        }
        else
        {
            // With lerp disabled, the ring sits exactly on the orb.
            vfx.transform.position = targetPos;
        }

        // XYZ carry the ring position and W carries the render radius.
        Shader.SetGlobalVector("_TransversiumAbility", new Vector4(vfx.transform.position.x, vfx.transform.position.y, vfx.transform.position.z, radius));
    }
}
