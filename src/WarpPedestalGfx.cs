/*
 * Drives the look of a warp pedestal in one of two modes picked by whether mirrorParent is set.
 * Without it, Start gives each plate and ring its own material copy; overlay colors then switch on
 * one by one while an orb sits fully in the container, and texture offsets scroll at speeds set by
 * the charge state. With it, a reflection object and light fade in, and every renderer gets its
 * values through one shared MaterialPropertyBlock. Either way, the cover light strips get fluid
 * copies that fade in one after another when activated. Start must run before the Activate and
 * DeActive strip calls, and OnDestroy frees every material Start made.
 */
using UnityEngine;
using System.Collections.Generic;

public class WarpPedestalGfx : MonoBehaviour {

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    public Light mirrorLight;
    public Renderer mirrorMask;
    public Transform mirrorParent;

    public WarpPedestal warpPedestal;
    public OrbContainer orbContainer;
    public List<Renderer> plates; 
    public List<Renderer> rings;
    public List<Renderer> bars;

    /// <summary>
    /// chargeScaleCurve reshapes colorInFrac, and chargeUvStrollScaleCurve reshapes the charge
    /// fraction that sets the scroll target while charging.
    /// </summary>
    public AnimationCurve chargeScaleCurve;
    public AnimationCurve chargeUvStrollScaleCurve;

    /// <summary>
    /// Per-pedestal material copies, built in Start only when mirrorParent is unset. SetColor and
    /// SetTexture on them leave the shared asset untouched. ringsMatInstances stays null when the
    /// rings list is empty.
    /// </summary>
    Material[] platesMatInstances;
    Material[] ringsMatInstances;

    /// <summary>
    /// Inactive colors are written to _Overlay and _Mask when an orb arrives. Active colors replace
    /// _Overlay step by step as the orb stays in place.
    /// </summary>
    public Color ring_inactive_Color;
    public Color ring_active_Color;
    public Color plate_inactive_Color;
    public Color plate_active_Color;

    [Space]
    public Renderer[] coverLightStrips1;
    public Renderer[] coverLightStrips2;
    public Renderer[] coverLightStrips3;
    /// <summary>
    /// Fluid overlays cloned under each strip in Start. All three stay null when coverLightStrips1
    /// is empty, and the arrays for strips 2 and 3 also stay null when their flag is off.
    /// </summary>
    private Renderer[] coverLightStrips1_fluids;
    private Renderer[] coverLightStrips2_fluids;
    private Renderer[] coverLightStrips3_fluids;
    public Material orbFluidMaterial;
    public bool strip2Enabled = true;

    public bool setCustomTiling;
    public Vector2 customTiling;
    public bool strip3Enabled;

	// Use this for initialization
	void Start () {

        // Caches the light's child renderers for the property block applied at the end of
        // UpdatePedestalGfx. The AND with the complement clears only the RenderOnTop layer bits
        // from the culling mask.
        if (mirrorParent && mirrorLight)
        {
            mirrorLightChildren = mirrorLight.GetComponentsInChildren<MeshRenderer>(true);

            mirrorLight.cullingMask &= ~LayerMask.GetMask("RenderOnTop");
        }

        if (warpRings)
        {
            // Base scale that LateUpdate multiplies by the animation target's x scale.
            warpRingsStartScale = warpRings.localScale;
        }
        // Disabled strip sets stay visible in the scene data but never render, and they get no
        // fluid clones further down.
        if(!strip2Enabled)
        {
            for(int i = 0; i < coverLightStrips2.Length; i++)
            {
                coverLightStrips2[i].enabled = false;
            }
        }
        if (!strip3Enabled)
        {
            for (int i = 0; i < coverLightStrips3.Length; i++)
            {
                coverLightStrips3[i].enabled = false;
            }
        }
        // All strip setup hangs on strip 1 having entries. One copy of strip 1's first material is
        // shared by every strip in all three sets. Queue 2999 sits just below 3000, where Unity's
        // transparent range starts.
        if(coverLightStrips1.Length > 0)
        {
            coverLightStrips1_fluids = new Renderer[coverLightStrips1.Length];
            createdMaterials = new List<Material>();
            Material implicitBG_strip1 = new Material(coverLightStrips1[0].sharedMaterial);
            implicitBG_strip1.renderQueue = 2999;
            createdMaterials.Add(implicitBG_strip1);
            for (int i = 0; i < coverLightStrips1.Length; i++)
            {
                coverLightStrips1[i].sharedMaterial = implicitBG_strip1;

                // The clone is parented under its strip with an identity local pose, so it covers
                // the strip exactly.
                GameObject cloneObj1 = GameObject.Instantiate(coverLightStrips1[i].gameObject);
                cloneObj1.transform.parent = coverLightStrips1[i].transform;
                cloneObj1.transform.localPosition = Vector3.zero;
                cloneObj1.transform.localRotation = Quaternion.identity;
                cloneObj1.transform.localScale = Vector3.one;
                Renderer cloneRend1 = cloneObj1.GetComponent<Renderer>();
                coverLightStrips1_fluids[i] = cloneRend1;

                // Each clone gets its own copy of orbFluidMaterial, so writing color through
                // sharedMaterial changes only that one strip. Alpha starts at 0, so the fluid is
                // invisible until a strip is activated.
                cloneRend1.sharedMaterial = new Material(orbFluidMaterial);
                createdMaterials.Add(cloneRend1.sharedMaterial);
                Color fluidColor1 = cloneRend1.sharedMaterial.color;
                fluidColor1.a = 0;
                cloneRend1.sharedMaterial.color = fluidColor1;

            }
            if (strip2Enabled)
            {
                coverLightStrips2_fluids = new Renderer[coverLightStrips2.Length];
                for (int i = 0; i < coverLightStrips2.Length; i++)
                {
                    coverLightStrips2[i].sharedMaterial = implicitBG_strip1;

                    GameObject cloneObj2 = GameObject.Instantiate(coverLightStrips2[i].gameObject);

                    cloneObj2.transform.parent = coverLightStrips2[i].transform;
                    cloneObj2.transform.localPosition = Vector3.zero;
                    cloneObj2.transform.localRotation = Quaternion.identity;
                    cloneObj2.transform.localScale = Vector3.one;
                    Renderer cloneRend2 = cloneObj2.GetComponent<Renderer>();
                    coverLightStrips2_fluids[i] = cloneRend2;

                    cloneRend2.sharedMaterial = new Material(orbFluidMaterial);
                    createdMaterials.Add(cloneRend2.sharedMaterial);
                    Color fluidColor2 = cloneRend2.sharedMaterial.color;
                    fluidColor2.a = 0;
                    cloneRend2.sharedMaterial.color = fluidColor2;
                }
            }
            if (strip3Enabled)
            {
                coverLightStrips3_fluids = new Renderer[coverLightStrips3.Length];
                for (int i = 0; i < coverLightStrips3.Length; i++)
                {
                    coverLightStrips3[i].sharedMaterial = implicitBG_strip1;

                    GameObject cloneObj3 = GameObject.Instantiate(coverLightStrips3[i].gameObject);
                    cloneObj3.transform.parent = coverLightStrips3[i].transform;
                    cloneObj3.transform.localPosition = Vector3.zero;
                    cloneObj3.transform.localRotation = Quaternion.identity;
                    cloneObj3.transform.localScale = Vector3.one;
                    Renderer cloneRend3 = cloneObj3.GetComponent<Renderer>();
                    coverLightStrips3_fluids[i] = cloneRend3;

                    cloneRend3.sharedMaterial = new Material(orbFluidMaterial);
                    createdMaterials.Add(cloneRend3.sharedMaterial);
                    Color fluidColor3 = cloneRend3.sharedMaterial.color;
                    fluidColor3.a = 0;
                    cloneRend3.sharedMaterial.color = fluidColor3;
                }
            }
        }

        // Non-mirror mode. The enable and disable sequences index plates 0 to 3 and rings 0 to 2,
        // so this mode needs at least four plates and, if there are any rings, at least three.
        if (!mirrorParent)
        {
            // The list already exists if strip setup ran above; otherwise it is created here so
            // the AddRange calls have a target.
            if (createdMaterials == null)
            {
                createdMaterials = new List<Material>();
            }

            if (rings.Count > 0)
            {
                ringsMatInstances = new Material[rings.Count];
                for (int i = 0; i < rings.Count; i++)
                {
                    ringsMatInstances[i] = new Material(rings[i].sharedMaterial);
                    rings[i].sharedMaterial = ringsMatInstances[i];
                }

                createdMaterials.AddRange(ringsMatInstances);
            }

            platesMatInstances = new Material[plates.Count];

            for (int i = 0; i < plates.Count; i++)
            {
                platesMatInstances[i] = new Material(plates[i].sharedMaterial);
                plates[i].sharedMaterial = platesMatInstances[i];
            }

            createdMaterials.AddRange(platesMatInstances);


        }

        // Applies the current container state once, before the first Update.
        UpdatePedestalGfx();
	}

    /// <summary>
    /// Every material made with new Material in Start. Runtime materials are not released along
    /// with their GameObject, so OnDestroy destroys them; the truth test skips entries that are
    /// already destroyed.
    /// </summary>
    List<Material> createdMaterials;

    void OnDestroy()
    {
        if(createdMaterials != null)
        {
            foreach (Material m in createdMaterials)
            {
                if (m)
                {
                    Object.Destroy(m);
                }
            }
        }
    }



    /// <summary>
    /// Only read while preAbilityUnlock is set. Once it is true, the next UpdatePedestalGfx call
    /// disables both the pedestal and this component.
    /// </summary>
    bool loadedFinished;
    public void LoadFinished()
    {
        loadedFinished = true;
    }

    /// <summary>
    /// Reset to 2 every frame an orb is in the container, then counted down after removal. This
    /// keeps UpdatePedestalGfx running for two more seconds so the fade-out animations can finish.
    /// </summary>
    float orbOnPedestaltimer = 0;
    Orb orbOnPedestal = null;
    /// <summary>
    /// Moves toward 3 while charging and toward 1 otherwise, at 4 units per second. It scales how
    /// fast the UV scroll speeds follow their targets.
    /// </summary>
    float timeInChargeScale = 1;
    /// <summary>
    /// Grows while an orb is in place and shrinks after removal. Its thresholds at multiples of
    /// timeperIndex light or darken the plates and rings in order.
    /// </summary>
    float timeOrbOnPedestal = 0;
    int ringsEnablerIndex;
    /// <summary>
    /// Step spacing for the sequence: plate 0 lights above 0 s, plate 1 above 0.075 s, plate 2
    /// above 0.15 s and plate 3 above 0.225 s. Rings 0 to 2 follow the first three steps.
    /// </summary>
    const float timeperIndex = 0.075f;

    /// <summary>
    /// Called when a new orb is seen. In non-mirror mode it loads the orb's universe warp textures
    /// into every instance and resets both colors to inactive. Resetting the timer to 0 replays the
    /// light-up sequence from the start. In mirror mode it only records the orb.
    /// </summary>
    public void OrbOnPedestal(Orb orb)
    {

        if (!mirrorParent)
        {
            for (int i = 0; i < platesMatInstances.Length; i++)
            {
                platesMatInstances[i].SetTexture("_MainTex", orb.GetUniverse().warpTexture1);
                platesMatInstances[i].SetTexture("_MainTex2", orb.GetUniverse().warpTexture2);
                platesMatInstances[i].SetColor("_Overlay", plate_inactive_Color);
                platesMatInstances[i].SetColor("_Mask", plate_inactive_Color);
            }
            if (ringsMatInstances != null)
            {
                for (int i = 0; i < ringsMatInstances.Length; i++)
                {
                    ringsMatInstances[i].SetTexture("_MainTex", orb.GetUniverse().warpTexture1);
                    ringsMatInstances[i].SetTexture("_MainTex2", orb.GetUniverse().warpTexture2);
                    ringsMatInstances[i].SetColor("_Overlay", ring_inactive_Color);
                    ringsMatInstances[i].SetColor("_Mask", ring_inactive_Color);
                }
            }
        }

        orbOnPedestal = orb;
        timeOrbOnPedestal = 0;
    }

    void UpdateOrbState()
    {
        // An orb that is present but not fully in place counts as absent.
        bool activeState = orbContainer.GetOrb() != null && orbContainer.OrbFullyInPlace();
        if (activeState)
        {
            var orb = orbContainer.GetOrb();
            // Keeping the recorded orb stops the textures and timer from being reset every frame.
            // The same orb coming back is still handled, because removal sets the record to null.
            if (orbOnPedestal != orb)
            {
                OrbOnPedestal(orb);
            }
        }
        else
        {
            orbOnPedestal = null;
            // Caps the timer at the last step, 0.225 s, so the off sequence starts from plate 3 at
            // once. For example, after 5 s on the pedestal the timer drops to 0.225, and the
            // plates go dark in reverse order over the next 0.225 s.
            timeOrbOnPedestal = Mathf.Min(timeperIndex * 3f, timeOrbOnPedestal);
        }
    }

    /// <summary>
    /// Only acts while an orb is recorded. Non-mirror mode raises overlays step by step. Mirror
    /// mode picks the current warp point's reflection, or else the universe's own, and swaps it in
    /// when it changes: the old one is deactivated, and the new one is moved to the pedestal and
    /// supplies the fog color and mask.
    /// </summary>
    void UpdateEnableToggleAnimation()
    {
        if (orbOnPedestal)
        {
            timeOrbOnPedestal += Time.deltaTime;

            if (!mirrorParent)
            {
                if (timeOrbOnPedestal > 0)
                {
                    if (ringsMatInstances != null)
                    {
                        ringsMatInstances[0].SetColor("_Overlay", ring_active_Color);
                    }
                    platesMatInstances[0].SetColor("_Overlay", plate_active_Color);
                }

                if (timeOrbOnPedestal > timeperIndex)
                {
                    if (ringsMatInstances != null)
                    {
                        ringsMatInstances[1].SetColor("_Overlay", ring_active_Color);
                    }
                    platesMatInstances[1].SetColor("_Overlay", plate_active_Color);
                }

                if (timeOrbOnPedestal > timeperIndex * 2)
                {
                    if (ringsMatInstances != null)
                    {
                        ringsMatInstances[2].SetColor("_Overlay", ring_active_Color);
                    }
                    platesMatInstances[2].SetColor("_Overlay", plate_active_Color);
                }

                if (timeOrbOnPedestal > timeperIndex * 3)
                {
                    platesMatInstances[3].SetColor("_Overlay", plate_active_Color);
                }
            }
            else
            {
                var u = orbOnPedestal.GetUniverse();
                GameObject current = null;
                if (u)
                {
                    var point = u.GetCurrentWarpPoint();
                    if (point && point.reflection)
                    {
                        current = point.reflection;
                    }
                    else
                    {
                        current = u.reflection;
                    }
                }

                if (current != mirrorReflection)
                {
                    if (mirrorReflection)
                    {
                        mirrorReflection.SetActive(false);
                    }

                    mirrorReflection = current;

                    if (mirrorReflection)
                    {
                        mirrorReflection.GetComponent<MirrorReflection>().isWarpPlatform = true;
                        mirrorReflection.SetActive(true);
                        mirrorReflection.transform.position = transform.position;
                        mirrorColor = mirrorReflection.GetComponent<MirrorReflection>().fogColor;
                        mirrorReflection.GetComponent<MirrorReflection>().rendererMask = mirrorMask;
                        if (mirrorLight)
                        {
                            mirrorLight.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (mirrorLight)
                        {
                            mirrorLight.gameObject.SetActive(false);
                        }
                    }
                }

                // Fade rises at 3 per second and reaches full in about 0.33 s. It drops straight
                // to 0 when there is no reflection.
                fade = mirrorReflection ? Mathf.Clamp01(fade + Time.deltaTime * 3f) : 0;
            }
        }
    }

    /// <summary>
    /// Mirror of the enable path. It runs only with no orb recorded, and its thresholds fire in
    /// reverse as the timer falls below each step.
    /// </summary>
    void UpdateDisableToggleAnimation()
    {
        if (orbOnPedestal == null)
        {
            timeOrbOnPedestal -= Time.deltaTime;

            if (!mirrorParent)
            {
                if (timeOrbOnPedestal <= 0)
                {
                    if (ringsMatInstances != null)
                    {
                        ringsMatInstances[0].SetColor("_Overlay", ring_inactive_Color);
                    }
                    platesMatInstances[0].SetColor("_Overlay", plate_inactive_Color);
                }

                if (timeOrbOnPedestal < timeperIndex)
                {
                    if (ringsMatInstances != null)
                    {
                        ringsMatInstances[1].SetColor("_Overlay", ring_inactive_Color);
                    }
                    platesMatInstances[1].SetColor("_Overlay", plate_inactive_Color);
                }

                if (timeOrbOnPedestal < timeperIndex * 2)
                {
                    if (ringsMatInstances != null)
                    {
                        ringsMatInstances[2].SetColor("_Overlay", ring_inactive_Color);
                    }
                    platesMatInstances[2].SetColor("_Overlay", plate_inactive_Color);
                }

                if (timeOrbOnPedestal < timeperIndex * 3)
                {
                    platesMatInstances[3].SetColor("_Overlay", plate_inactive_Color);
                }
            }
            else
            {
                // When fade reaches 0 the reflection and light are turned off and the reference is
                // dropped. The next orb then counts as a change and activates a reflection again.
                fade = mirrorReflection ? Mathf.Clamp01(fade - Time.deltaTime * 3f) : 0;

                if (fade == 0)
                {
                    if (mirrorReflection)
                    {
                        mirrorReflection.SetActive(false);
                        if (mirrorLight)
                        {
                            mirrorLight.gameObject.SetActive(false);
                        }
                        mirrorReflection = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The timer starts at -0.02, so element i ramps its alpha from 0 to 1 over 0.02 s, beginning
    /// 0.02*(i+1) s after activation. For example, at timer 0.05, element 2 gets 0.05-0.04 = 0.01,
    /// which gives lerpFrac 0.5. Color blends from white toward the orb color mixed 20% with white.
    /// Work stops once the timer passes 1 s.
    /// </summary>
    void UpdateStrip1()
    {
        if (stripTimer1 > 1f)
        {
            return;
        }
        stripTimer1 += Time.deltaTime;
        for (int i = 0; i < coverLightStrips1_fluids.Length; i++)
        {
            float lerpFrac = Mathf.InverseLerp(0, 0.02f, stripTimer1 - 0.02f * i);
            Color fluidColor = Color.Lerp(Color.white, Color.Lerp(strip1OrbColor, Color.white, .2f), lerpFrac);
            fluidColor.a = lerpFrac;
            coverLightStrips1_fluids[i].sharedMaterial.color = fluidColor;
        }
    }

    /// <summary>
    /// Fades only alpha, at 7 per second, so full alpha clears in about 0.14 s. The flag stays on
    /// for 0.3 s from DeActiveStrip1, which covers that fade.
    /// </summary>
    void UpdateStrip1Deactivated()
    {
        stripTimer1 += Time.deltaTime;
        if (stripTimer1 > 0.3f)
        {
            strip1DeactivationActive = false;
        }
        for (int i = 0; i < coverLightStrips1_fluids.Length; i++)
        {
            Color fluidColor = coverLightStrips1_fluids[i].sharedMaterial.color;
            fluidColor.a = Mathf.MoveTowards(fluidColor.a, 0, 7 * Time.deltaTime);
            coverLightStrips1_fluids[i].sharedMaterial.color = fluidColor;
        }
    }

    /// <summary>
    /// Same staggered ramp as UpdateStrip1, applied to strip 2's fluid copies with strip2OrbColor.
    /// </summary>
    void UpdateStrip2()
    {
        if (stripTimer2 > 1f)
        {
            return;
        }
        stripTimer2 += Time.deltaTime;
        for (int i = 0; i < coverLightStrips2_fluids.Length; i++)
        {
            float lerpFrac = Mathf.InverseLerp(0, 0.02f, stripTimer2 - 0.02f * i);
            Color fluidColor = Color.Lerp(Color.white, Color.Lerp(strip2OrbColor, Color.white, .2f), lerpFrac);
            fluidColor.a = lerpFrac;
            coverLightStrips2_fluids[i].sharedMaterial.color = fluidColor;
        }
    }

    void UpdateStrip2Deactivated()
    {
        stripTimer2 += Time.deltaTime;
        if (stripTimer2 > 0.3f)
        {
            strip2DeactivationActive = false;
        }
        for (int i = 0; i < coverLightStrips2_fluids.Length; i++)
        {
            Color fluidColor = coverLightStrips2_fluids[i].sharedMaterial.color;
            fluidColor.a = Mathf.MoveTowards(fluidColor.a, 0, 7 * Time.deltaTime);
            coverLightStrips2_fluids[i].sharedMaterial.color = fluidColor;
        }
    }

    /// <summary>
    /// Same staggered ramp, applied to strip 3's fluid copies with strip3OrbColor.
    /// </summary>
    void UpdateStrip3()
    {
        if (stripTimer3 > 1f)
        {
            return;
        }
        stripTimer3 += Time.deltaTime;
        for (int i = 0; i < coverLightStrips3_fluids.Length; i++)
        {
            float lerpFrac = Mathf.InverseLerp(0, 0.02f, stripTimer3 - 0.02f * i);
            Color fluidColor = Color.Lerp(Color.white, Color.Lerp(strip3OrbColor, Color.white, .2f), lerpFrac);
            fluidColor.a = lerpFrac;
            coverLightStrips3_fluids[i].sharedMaterial.color = fluidColor;
        }
    }

    void UpdateStrip3Deactivated()
    {
        stripTimer3 += Time.deltaTime;
        if (stripTimer3 > 0.3f)
        {
            strip3DeactivationActive = false;
        }
        for (int i = 0; i < coverLightStrips3_fluids.Length; i++)
        {
            Color fluidColor = coverLightStrips3_fluids[i].sharedMaterial.color;
            fluidColor.a = Mathf.MoveTowards(fluidColor.a, 0, 7 * Time.deltaTime);
            coverLightStrips3_fluids[i].sharedMaterial.color = fluidColor;
        }
    }

    /// <summary>
    /// The strip animations and the UV scroll run every frame while the component is enabled. The
    /// pedestal update runs only while the container holds an orb, even one not fully in place, and
    /// for 2 s after removal. That is long enough for the 0.225 s off sequence and the roughly 0.33
    /// s mirror fade.
    /// </summary>
    void Update()
    {
        if(strip1Active)
        {
            UpdateStrip1();
        }
        if(strip2Active)
        {
            UpdateStrip2();
        }
        if(strip3Active)
        {
            UpdateStrip3();
        }
        if(strip1DeactivationActive)
        {
            UpdateStrip1Deactivated();
        }
        if(strip2DeactivationActive)
        {
            UpdateStrip2Deactivated();
        }
        if(strip3DeactivationActive)
        {
            UpdateStrip3Deactivated();
        }
        UpdateFluidStripsUVScroll();

        if (orbContainer.GetOrb() != null)
        { 
            orbOnPedestaltimer = 2.0f;
        }
        else if (orbOnPedestaltimer > 0)
        {
            orbOnPedestaltimer -= Time.deltaTime;
        }
        else
        {
            return;
        }

        UpdatePedestalGfx();
    }

    /// <summary>
    /// Copies the animated target's pose after Update has run. Only the target's x scale is used,
    /// so the rings scale uniformly from their start scale.
    /// </summary>
    void LateUpdate()
    {
        if (warpRings)
        {
            warpRings.transform.position = warpRings_animationTarget.position;
            warpRings.transform.rotation = warpRings_animationTarget.rotation;
            warpRings.transform.localScale = warpRingsStartScale * warpRings_animationTarget.localScale.x;
        }
    }

    /// <summary>
    /// Per-frame visual state. It must run UpdateOrbState before the toggle animations, and the
    /// toggles before the mirror block, which can only lower the fade they set.
    /// </summary>
    void UpdatePedestalGfx()
    {
        // Before the unlock finishes, the pedestal switches itself and this component off as soon
        // as the container is empty or LoadFinished has been called. That also stops the strip
        // animations.
        if(preAbilityUnlock)
        {
            if (orbContainer.GetOrb() == null || loadedFinished)
            {
                this.warpPedestal.enabled = false;
                this.enabled = false;
                return;
            }
        }

        UpdateOrbState();
        UpdateEnableToggleAnimation();
        UpdateDisableToggleAnimation();

        if (orbOnPedestal || timeOrbOnPedestal > 0)
        {
            // While charging, the scroll targets go negative and reverse the scroll. For example,
            // with the curve at 1, uvFloatScale heads to -4.5-5.75 = -10.25 and uvFloatScale2 to
            // -20.5, with speed 0.5+3 = 3.5. Lerp scaled by deltaTime smooths each value
            // exponentially toward its target.
            if (warpPedestal.IsCharging())
            {
                timeInChargeScale = Mathf.MoveTowards(timeInChargeScale, 3, Time.deltaTime * 4.0f);
                var targetUvFloatScaleSpeed = 0.5f + timeInChargeScale * 1.0f;
                this.uvFloatScale = Mathf.Lerp(this.uvFloatScale, -4.5f - 5.75f * chargeUvStrollScaleCurve.Evaluate(warpPedestal.GetChargeFrac()), Time.deltaTime * 1.0f * targetUvFloatScaleSpeed);
                this.uvFloatScale2 = Mathf.Lerp(this.uvFloatScale2, -9f - 11.5f * chargeUvStrollScaleCurve.Evaluate(warpPedestal.GetChargeFrac()), Time.deltaTime * 2.0f * targetUvFloatScaleSpeed);
            }
            else
            {
                // When idle, both scales ease back to 1 with a speed of 0.3+0.7*1 = 1.0 once
                // timeInChargeScale settles.
                timeInChargeScale = Mathf.MoveTowards(timeInChargeScale, 1, Time.deltaTime * 4.0f);

                var targetUvFloatScaleSpeed = 0.3f + timeInChargeScale * 0.7f;

                this.uvFloatScale = Mathf.Lerp(this.uvFloatScale, 1.0f, Time.deltaTime * 1.0f * targetUvFloatScaleSpeed);
                this.uvFloatScale2 = Mathf.Lerp(this.uvFloatScale2, 1.0f, Time.deltaTime * 1.0f * targetUvFloatScaleSpeed);
            }
            // During an active warp-in, colorInFrac climbs to 1 at 2 per second. Otherwise it
            // comes from the charge: 0.65 maps to 0 and 1.02 to 1, so a charge of 0.835 gives 0.5
            // before the curve.
            if(Globals.warpManager.IsWarpINActive() && Globals.warpManager.GetWarpFrac() > 0)
            {
                colorInFrac = Mathf.MoveTowards(this.colorInFrac, 1.0f, Time.deltaTime * 2.0f);
            }
            else
            {
                colorInFrac = Mathf.InverseLerp(0.65f, 1.02f, warpPedestal.GetChargeFrac());
                colorInFrac = chargeScaleCurve.Evaluate(colorInFrac);
            }

            // The rotation timer runs only above 0.45 and resets to 0 below it. It drives the
            // _MainTex3 y offset at 1.25 per second, while the x offset goes from 0 to 1.75 with
            // colorInFrac.
            if(colorInFrac > 0.45f)
            {
                totalRotTimer += Time.deltaTime;
            }
            else
            {
                totalRotTimer = 0;
            }


            if (!mirrorParent)
            {
                if (ringsMatInstances != null)
                {
                    for (int i = 0; i < ringsMatInstances.Length; i++)
                    {
                        ringsMatInstances[i].SetTextureOffset("_MainTex3", new Vector2(Mathf.Lerp(0f, 1.75f, colorInFrac), totalRotTimer * 1.25f));
                    }
                }

                for (int i = 0; i < platesMatInstances.Length; i++)
                {
                    platesMatInstances[i].SetTextureOffset("_MainTex3", new Vector2(Mathf.Lerp(0f, 1.75f, colorInFrac), totalRotTimer * 1.25f));
                }
            }

            // These accumulate, so the sign of each scale sets the scroll direction, and flipping
            // it reverses the motion without a jump. The x offset is negated; the y offset drifts
            // with Time.time.
            uvOffsetTimer += Time.deltaTime * 0.2f * this.uvFloatScale;
            uvOffset2Timer += Time.deltaTime * 0.1f * this.uvFloatScale2;

            if (!mirrorParent)
            {
                if (ringsMatInstances != null)
                {
                    for (int i = 0; i < ringsMatInstances.Length; i++)
                    {
                        ringsMatInstances[i].SetTextureOffset("_MainTex", new Vector2(-1f * uvOffsetTimer, Time.time * 0.025f));
                        ringsMatInstances[i].SetTextureOffset("_MainTex2", new Vector2(-1f * uvOffset2Timer, Time.time * 0.05f));
                    }
                }
                for (int i = 0; i < platesMatInstances.Length; i++)
                {
                    platesMatInstances[i].SetTextureOffset("_MainTex", new Vector2(-1f * uvOffsetTimer, Time.time * 0.025f));
                    platesMatInstances[i].SetTextureOffset("_MainTex2", new Vector2(-1f * uvOffset2Timer, Time.time * 0.05f));
                }
            }
        }

        // Mirror mode. Within 2 s of a warp-out of this pedestal's own orb, fade follows the curve
        // over 0.4 to 1.4 s after the warp. This replaces the value set by the toggles.
        if (mirrorParent)
        {
            if (Globals.warpManager.GetTimeSinceWarpedOut() <= 2f
               && warpPedestal.GetOrbContainer().GetOrb() != null
               && Globals.warpManager.GetOrbBeingWarped() == warpPedestal.GetOrbContainer().GetOrb())
            {
                fade = Mathf.InverseLerp(0.4f, 1.4f, Globals.warpManager.GetTimeSinceWarpedOut());
                fade = fadeOutMirrorCurve.Evaluate(fade);
            }

            if (warpPedestal.GetOrbContainer().GetOrb() != null)
            {
                float chargeFrac = warpPedestal.GetChargeFrac();
                if (chargeFrac > 0)
                {
                    // Charge dims the mirror: a charge of 0.25 gives 1 and a charge of 1 gives 0,
                    // so 0.625 gives 0.5 before the curve. Taking the minimum means the dimming
                    // can only lower fade.
                    float dim = 1f - Mathf.InverseLerp(0.25f, 1.0f, chargeFrac);
                    dim = fadeOutMirrorCurve.Evaluate(dim);
                    fade = Mathf.Min(fade, dim);
                }
            }

            if(preAbilityUnlock)
            {
                fade = 0;
            }

            // One block is reused for every renderer. Clear stops values from the previous use
            // carrying over.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
            }

            propertyBlock.Clear();
            propertyBlock.SetFloat("_Charge", warpPedestal.GetChargeFrac());
            propertyBlock.SetFloat("_Fade", fade);

            if (mirrorReflection)
            {
                // The reflection component only stays enabled while some fade remains.
                mirrorReflection.GetComponent<MirrorReflection>().enabled = fade > 0;
            }

            // _Pattern selects the group with its first three components (plates, rings, bars) and
            // stores the normalized index in w. For example, five plates get 0, 0.25, 0.5, 0.75
            // and 1.
            for (int i = 0; i < plates.Count; i++)
            {
                propertyBlock.SetVector("_Pattern", new Vector4(1, 0, 0, i / (plates.Count - 1.0f)));
                plates[i].SetPropertyBlock(propertyBlock);
            }

            for (int i = 0; i < rings.Count; i++)
            {
                propertyBlock.SetVector("_Pattern", new Vector4(0, 1, 0, i / (rings.Count - 1.0f)));
                rings[i].SetPropertyBlock(propertyBlock);
            }

            for (int i = 0; i < bars.Count; i++)
            {
                propertyBlock.SetVector("_Pattern", new Vector4(0, 0, 1, i / (bars.Count - 1.0f)));
                bars[i].SetPropertyBlock(propertyBlock);
            }

            // Second use of the block, for the light's children: the fog color scaled by fade and
            // halved, the same value given to the light itself.
            propertyBlock.Clear();
            propertyBlock.SetColor("_Color", mirrorColor * fade / 2f);

            if (mirrorLight)
            {
                mirrorLight.color = mirrorColor * fade / 2f;
                for (int i = 0, c = mirrorLightChildren.Length; i < c; i++)
                {
                    mirrorLightChildren[i].SetPropertyBlock(propertyBlock);
                }
            }
        }
    }

    /// <summary>
    /// Accumulated UV offsets, and the scales that set their rate and sign; both scales are eased
    /// in UpdatePedestalGfx.
    /// </summary>
    float uvOffsetTimer;
    float uvOffset2Timer;
    float uvFloatScale;
    float uvFloatScale2;
    float colorInFrac;
    float totalRotTimer;

    public Transform warpRings;
    public Transform warpRings_animationTarget;

    Vector3 warpRingsStartScale;
    public AnimationCurve fadeOutMirrorCurve;
    MeshRenderer[] mirrorLightChildren;
    GameObject mirrorReflection;

    public float fadespeed;
    /// <summary>
    /// Set by the toggle animations and the mirror block in UpdatePedestalGfx, then sent to the
    /// shader as _Fade.
    /// </summary>
    float fade;

    Color mirrorColor;
    MaterialPropertyBlock propertyBlock;
    bool strip1Active;
    float stripTimer1;
    bool strip1DeactivationActive;
    Color strip1OrbColor;
    bool strip2Active;
    float stripTimer2;
    bool strip2DeactivationActive;
    Color strip2OrbColor;
    bool strip3Active;
    float stripTimer3;
    bool strip3DeactivationActive;
    Color strip3OrbColor;
    /// <summary>
    /// Advances every frame and is shared by all three strip sets, so their fluids scroll in step.
    /// </summary>
    float totalScrollTimer;

    public float fluidScrollSpeed = 1.0f;


    /// <summary>
    /// Cancels any running fade-out and tints each fluid, setting alpha to 0. A timer of -0.02
    /// delays the first element by one step. Needs Start to have created the fluid array.
    /// </summary>
    public void ActivateStrip1(Orb orb)
    {
        strip1Active = true;
        strip1DeactivationActive = false;
        strip1OrbColor = orb.color;
        for (int i = 0; i < coverLightStrips1_fluids.Length; i++)
        {
            coverLightStrips1_fluids[i].sharedMaterial.SetColor("_EmissionColor", strip1OrbColor);
            Color fluidColor = Color.Lerp(strip1OrbColor, Color.white, 0.2f);
            fluidColor.a = 0.0f;
            coverLightStrips1_fluids[i].sharedMaterial.color = fluidColor;
        }
        stripTimer1 = -0.02f;
    }

    /// <summary>
    /// Switches strip 1 to its fade-out. Restarting the timer at 0 makes the 0.3 s window count
    /// from this call.
    /// </summary>
    public void DeActiveStrip1()
    {
        strip1Active = false;
        strip1DeactivationActive = true;
        stripTimer1 = 0;
    }

    /// <summary>
    /// Unlike ActivateStrip1 it sets only emission; UpdateStrip2 writes the color and alpha on the
    /// next frame.
    /// </summary>
    public void ActivateStrip2(Orb orb)
    {
        strip2Active = true;
        strip2DeactivationActive = false;
        strip2OrbColor = orb.color;
        for (int i = 0; i < coverLightStrips2_fluids.Length; i++)
        {
            coverLightStrips2_fluids[i].sharedMaterial.SetColor("_EmissionColor", strip2OrbColor);
        }
        stripTimer2 = -0.02f;
    }

    public void DeActiveStrip2()
    {
        strip2Active = false;
        strip2DeactivationActive = true;
        stripTimer2 = 0;
    }

    public void ActivateStrip3(Orb orb)
    {
        strip3Active = true;
        strip3DeactivationActive = false;
        strip3OrbColor = orb.color;
        for (int i = 0; i < coverLightStrips3_fluids.Length; i++)
        {
            coverLightStrips3_fluids[i].sharedMaterial.SetColor("_EmissionColor", strip3OrbColor);
        }
        stripTimer3 = -0.02f;
    }

    public void DeActiveStrip3()
    {
        strip3Active = false;
        strip3DeactivationActive = true;
        stripTimer3 = 0;
    }
    /// <summary>
    /// Scrolls only strips that are active or fading out, at 0.1 per second in x and
    /// -0.46*fluidScrollSpeed in y. For example, after 10 s with speed 1 the offset is (1, -4.6).
    /// </summary>
    void UpdateFluidStripsUVScroll()
    {
        totalScrollTimer += Time.deltaTime;
        if (strip1Active || strip1DeactivationActive)
        {
            if (coverLightStrips1_fluids != null)
            {
                for (int i = 0; i < coverLightStrips1_fluids.Length; i++)
                {
                    coverLightStrips1_fluids[i].sharedMaterial.mainTextureOffset = new Vector2(totalScrollTimer * 0.1f, -totalScrollTimer * 0.46f * fluidScrollSpeed);
                }
            }
        }
        if (strip2Active || strip2DeactivationActive)
        {
            if (coverLightStrips2_fluids != null)
            {
                if (coverLightStrips2_fluids != null)
                {
                    for (int i = 0; i < coverLightStrips2_fluids.Length; i++)
                    {
                        coverLightStrips2_fluids[i].sharedMaterial.mainTextureOffset = new Vector2(totalScrollTimer * 0.1f, -totalScrollTimer * 0.46f * fluidScrollSpeed);
                    }
                }
            }
        }
        if (strip3Active || strip3DeactivationActive)
        {
            if (coverLightStrips3_fluids != null)
            {
                if (coverLightStrips3_fluids != null)
                {
                    for (int i = 0; i < coverLightStrips3_fluids.Length; i++)
                    {
                        coverLightStrips3_fluids[i].sharedMaterial.mainTextureOffset = new Vector2(totalScrollTimer * 0.1f, -totalScrollTimer * 0.46f * fluidScrollSpeed);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Puts the pedestal in its pre-unlock state. UpdatePedestalGfx then forces the mirror fade to
    /// 0 and shuts the pedestal down when it is empty or loading has finished.
    /// </summary>
    public void PreAbilityUnlock()
    {
        preAbilityUnlock = true;
        warpPedestal.GetOrbContainer().pickUpOnButtonReleased = false;
    }

    bool preAbilityUnlock;
}
