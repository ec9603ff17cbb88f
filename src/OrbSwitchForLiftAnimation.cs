/*
 * Drives a lift switch with a cover animated by an Animator. Close and Open fire animator triggers
 * and start timed phases in Update. Those phases sink or raise a centre part, scale the held orb's
 * lights by the cover's rotation, and lock or unlock pick-up and put-down on the OrbContainer.
 * After opening, the switch can close itself once the orb is removed. Each frame the cable fluid
 * material is tinted and scrolled by the orb present, the container is moved to follow the centre
 * part, and two light renderers sharing one material blend toward the orb colour. Awake records
 * the container's offset and Start builds the material copies, and both must run before Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class OrbSwitchForLiftAnimation : MonoBehaviour
{
    public OrbContainer orbContainer;

    public Transform centerPartToTranslate;

    public Transform capsuleCoverTransform;

    public List<Renderer> cableRenderersBase = new List<Renderer>();

    public List<Renderer> cableRenderers = new List<Renderer>();

    public UniverseEvent evtCoverOpen;

    public UniverseEvent evtCoverClose;

    public float ringAlphaScale = 0.75f;

    /// <summary>
    /// Keeps values saved under the old field name.
    /// </summary>
    [FormerlySerializedAs("uvSCrollSpeedScale")]
    public float UVScrollSpeedScale = 0.5f;

    public bool disableLogic;

    public bool autoCloseWhenOrbRemoved = true;

    /// <summary>
    /// Cached property IDs avoid a string lookup on every SetColor or SetTexture call.
    /// </summary>
    private static readonly int MainTex = Shader.PropertyToID("_MainTex");

    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    private Animator animator;

    private Vector3 centerPartLocalStartPos;

    /// <summary>
    /// The container's offset from the centre part in this object's local space, reapplied by
    /// UpdateOrbContainerPosition every frame.
    /// </summary>
    private Vector3 localVectorToSwitch;

    public AnimationCurve volumeLightScaleCurve;

    [Header("LIGHT COLOR"), Space]
    [SerializeField]
    private Renderer lightA;

    [SerializeField] private Renderer lightB;

    [SerializeField] private float lightTransitionDuration = 0.3f;

    /// <summary>
    /// lightA and lightB share this one material; _lightTimer measures progress from
    /// _lightColorStart to _lightColorEnd.
    /// </summary>
    private Material _lightMaterial;

    private Color _lightDefaultColor = Color.white;

    private Color _lightColorStart;

    private Color _lightColorEnd;

    private float _lightTimer;

    private Material fluidMaterialInstance;

    private Material[] cableMaterials;

    private Color fluidStartColor;

    private Orb orbInSwitch;

    private float start_orbLightIntensity;

    private float start_cookieLightUpIntensity;

    private float start_cookieLightDownIntensity;

    private bool closing;

    private bool opening;

    private float timer;

    private bool autoCloseActive;

    private bool dontScrollCenterPart;

    /// <summary>
    /// Fully closed, the centre part sits 0.9 units lower on local y.
    /// </summary>
    private readonly Vector3 _closedSwitchOffset = new Vector3(0f, -0.9f, 0f);

    private Color lastColorInSwitch;

    private bool isOpen = true;

    private float currentFluidAlpha;

    private Orb orbOnContainer;

    private float timeSinceEmpty;

    private float totalScrollTimer;

    public bool keepOrbDownWhenOpening { get; set; }

    private void Awake()
    {
        localVectorToSwitch = base.transform.InverseTransformDirection(orbContainer.transform.position - centerPartToTranslate.position);
        animator = GetComponent<Animator>();
        this.SleepUntilScenesLoaded();
    }

    private void Start()
    {
        lightA.enabled = false;
        lightB.enabled = false;
        // Keeps the cover animation's pose when the object is disabled.
        animator.keepAnimatorStateOnDisable = true;
        centerPartLocalStartPos = centerPartToTranslate.localPosition;
        if (cableRenderers.Count > 0)
        {
            // One copy is shared by every cable renderer; it stays null when the list is empty,
            // and Update then skips UpdateCableColor.
            fluidMaterialInstance = new Material(cableRenderers[0].sharedMaterial);
        }
        for (int i = 0; i < cableRenderers.Count; i++)
        {
            cableRenderers[i].sharedMaterial = fluidMaterialInstance;
        }
        if (cableRenderersBase.Count > 0)
        {
            cableMaterials = new Material[cableRenderersBase.Count];
        }
        for (int j = 0; j < cableRenderersBase.Count; j++)
        {
            cableMaterials[j] = new Material(cableRenderersBase[j].sharedMaterial);
            cableRenderersBase[j].sharedMaterial = cableMaterials[j];
            // Queue 2999 draws the bases just before Unity's Transparent queue.
            cableRenderersBase[j].sharedMaterial.renderQueue = 2999;
        }
        if ((bool)fluidMaterialInstance)
        {
            fluidStartColor = fluidMaterialInstance.color;
            Color color = fluidStartColor;
            color.a = 0f;
            fluidMaterialInstance.color = color;
        }

        if (lightA != null && lightB != null)
        {
            // Renderer.material gives lightA its own instance, which lightB then shares. Its
            // initial emission colour becomes the default and both endpoints of the transition, so
            // UpdateLightColor first writes that colour back unchanged.
            _lightMaterial = lightA.material;
            lightB.sharedMaterial = _lightMaterial;
            _lightDefaultColor = _lightColorStart = _lightColorEnd = _lightMaterial.GetColor(EmissionColor);
        }
    }

    private void OnDestroy()
    {
        if (fluidMaterialInstance != null)
        {
            Object.Destroy(fluidMaterialInstance);
        }
        if (cableMaterials != null)
        {
            for (int i = 0; i < cableMaterials.Length; i++)
            {
                if (cableMaterials != null)
                {
                    Object.Destroy(cableMaterials[i]);
                }
            }
        }
    }

    private Color GetOrbColor()
    {
        // Also refreshes orbInSwitch as a side effect.
        orbInSwitch = orbContainer.GetOrb();

        if (orbInSwitch == null)
        {
            return _lightDefaultColor;
        }

        var color = orbInSwitch.color;
        // Saturated colours are pushed to full saturation with hue and value kept; for example,
        // (0.5, 1, 1) becomes (0, 1, 1). Greys and white have saturation 0 and pass through
        // unchanged.
        Color.RGBToHSV(color, out var h, out var s, out var v);
        // don't make whites look too teal
        if (s > 0)
        {
            color = Color.HSVToRGB(h, 1, v);
        }

        return color;
    }

    public void SetLightColorToOrbColor()
    {
        if (_lightMaterial != null)
        {
            _lightTimer = 0;
            // The transition starts from the current emission, so a colour change already running
            // continues from where it is.
            _lightColorStart = _lightMaterial.GetColor(EmissionColor);
            _lightColorEnd = GetOrbColor();
        }
    }

    public void Close()
    {
        lightA.enabled = true;
        lightB.enabled = true;
        UniverseEvent.Trigger(evtCoverClose, this, "evtCoverClose");
        animator.SetTrigger("_closeSwitch");
        closing = true;
        timer = 0f;
        // The orb captured here is the one whose lights the closing branch of Update dims.
        orbInSwitch = orbContainer.GetOrb();
        orbContainer.disablePickUp = true;
        orbContainer.disablePutDown = true;
        isOpen = false;
        if ((bool)orbInSwitch)
        {
            // Starting intensities are stored so Update can scale them by how far the cover has
            // closed.
            start_orbLightIntensity = orbInSwitch.pointLight.intensity;
            if ((bool)orbInSwitch.GetOrbVisuals().cookieLightUp)
            {
                start_cookieLightUpIntensity = orbInSwitch.GetOrbVisuals().cookieLightUp.intensity;
            }
            if ((bool)orbInSwitch.GetOrbVisuals().cookieLightDown)
            {
                start_cookieLightDownIntensity = orbInSwitch.GetOrbVisuals().cookieLightDown.intensity;
            }
            if ((bool)orbInSwitch.GetOrbVisuals().volumeLightRotParent)
            {
                // The parent takes the container's rotation while the child's world rotation is
                // saved first and restored.
                Quaternion rotation = orbInSwitch.GetOrbVisuals().volumeLightRotParent.transform.GetChild(0).rotation;
                orbInSwitch.GetOrbVisuals().volumeLightRotParent.transform.rotation = orbContainer.transform.rotation;
                orbInSwitch.GetOrbVisuals().volumeLightRotParent.transform.GetChild(0).rotation = rotation;
            }
            if ((bool)fluidMaterialInstance)
            {
                // The fluid shows the orb's universe warpTexture2, glows in the orb colour and is
                // tinted halfway to white.
                fluidMaterialInstance.SetTexture(MainTex, orbInSwitch.GetUniverse().warpTexture2);
                fluidMaterialInstance.SetColor(EmissionColor, orbInSwitch.color);
                fluidMaterialInstance.color = Color.Lerp(orbInSwitch.color, Color.white, 0.5f);
                lastColorInSwitch = orbInSwitch.color;
            }
        }
        SetLightColorToOrbColor();
    }

    public void SetLightIntensityBack()
    {
        // A factor of 1 restores the captured intensities and the full volume-light width, 0.01 +
        // 0.99 × 1 = 1.
        var mult = 1f;
        var vlMult = 1f;
        if ((bool)orbInSwitch)
        {
            orbInSwitch.pointLight.intensity = start_orbLightIntensity * mult;
            if ((bool)orbInSwitch.GetOrbVisuals().cookieLightUp)
            {
                orbInSwitch.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(vlMult);
            }
            if ((bool)orbInSwitch.GetOrbVisuals().cookieLightUp)
            {
                orbInSwitch.GetOrbVisuals().cookieLightUp.intensity = start_cookieLightUpIntensity * mult;
            }
            if ((bool)orbInSwitch.GetOrbVisuals().cookieLightDown)
            {
                orbInSwitch.GetOrbVisuals().cookieLightDown.intensity = start_cookieLightDownIntensity * mult;
            }
            if ((bool)orbInSwitch.GetOrbVisuals().volumeLightRotParent)
            {
                orbInSwitch.GetOrbVisuals().volumeLightRotParent.transform.localScale = new Vector3(0.01f + 0.99f * mult, 1f, 1f);
            }
        }
    }

    public void Open()
    {
        // Lights and container locks are left as they are here; the opening branch of Update
        // releases them when rising and the cover finish.
        UniverseEvent.Trigger(evtCoverOpen, this, "evtCoverOpen");
        animator.SetTrigger("_openSwitch");
        opening = true;
        timer = 0f;
        isOpen = true;
    }

    public bool IsOpen()
    {
        return isOpen;
    }

    public bool IsFullyClosed()
    {
        // True only after Close has run and the closing phase has finished.
        return !isOpen && !closing;
    }

    private void UpdateCableColor()
    {
        // The orb is latched when it becomes fully in place, which sets the texture and tint once,
        // and released when it leaves.
        if (orbOnContainer == null && orbContainer.OrbFullyInPlace())
        {
            orbOnContainer = orbContainer.GetOrb();
            fluidMaterialInstance.SetTexture(MainTex, orbOnContainer.GetUniverse().warpTexture2);
            fluidMaterialInstance.SetColor(EmissionColor, orbOnContainer.color);
            fluidMaterialInstance.color = Color.Lerp(orbOnContainer.color, Color.white, 0.5f);
            lastColorInSwitch = orbOnContainer.color;
        }
        else if (orbOnContainer != null && !orbContainer.OrbFullyInPlace())
        {
            orbOnContainer = null;
        }
        if (orbOnContainer != null)
        {
            // Alpha jumps to at least 0.25 and then rises at 4 per second, so from empty it is
            // full after 0.1875 s; without an orb it falls at 8 per second.
            currentFluidAlpha = Mathf.Max(0.25f, currentFluidAlpha);
            currentFluidAlpha = Mathf.MoveTowards(currentFluidAlpha, 1f, Time.deltaTime * 4f);
        }
        else
        {
            currentFluidAlpha = Mathf.MoveTowards(currentFluidAlpha, 0f, Time.deltaTime * 8f);
        }
        // At alpha 1 the fluid is the orb colour moved 20% toward white, with alpha equal to
        // ringAlphaScale.
        Color tintColor = Color.Lerp(lastColorInSwitch, Color.white, 0.2f);
        Color color = Color.Lerp(fluidStartColor, tintColor, currentFluidAlpha);
        color.a = currentFluidAlpha * ringAlphaScale;
        fluidMaterialInstance.color = color;
        if (orbOnContainer == null)
        {
            timeSinceEmpty = 0f;
        }
        else
        {
            timeSinceEmpty += Time.deltaTime * 2.5f;
        }
        // Scrolling reaches full speed 0.4 s after an orb arrives and stops while the container is
        // empty.
        float t = Mathf.InverseLerp(0f, 1f, timeSinceEmpty);
        totalScrollTimer += Time.deltaTime * t;
        fluidMaterialInstance.mainTextureOffset = new Vector2(totalScrollTimer * 0.1f * UVScrollSpeedScale, (0f - totalScrollTimer) * 0.46f * UVScrollSpeedScale);
    }

    public void SetAutoCloseWhenOrbRemoved(bool b)
    {
        // Ignored when the container is empty. Otherwise true locks put-down and arms auto-close,
        // so removing the orb triggers Close.
        if ((bool)orbContainer.GetOrb())
        {
            autoCloseActive = b;
            orbContainer.disablePutDown = b;
        }
    }

    private void Update()
    {
        // The cable fluid keeps updating even while disableLogic is set.
        if ((bool)fluidMaterialInstance)
        {
            UpdateCableColor();
        }
        if (disableLogic)
        {
            return;
        }
        if (closing)
        {
            timer += Time.deltaTime;
            // The centre part sinks during the first 0.35 s after Close. t maps the cover's x
            // angle from 0 to 89 degrees onto 0..1; for example, at 44.5 degrees the point light
            // is at half its starting intensity.
            float sinkFrac = Mathf.InverseLerp(0f, 0.35f, timer);
            float t = Mathf.InverseLerp(0f, 89f, Mathf.Abs(capsuleCoverTransform.localRotation.eulerAngles.x));
            // The curve is read at 1 - t and negative results are clamped to 0.
            float volumeLightScale = volumeLightScaleCurve.Evaluate(1f - t);
            if (volumeLightScale <= 0f)
            {
                volumeLightScale = 0f;
            }
            if ((bool)orbInSwitch)
            {
                orbInSwitch.pointLight.intensity = start_orbLightIntensity * t;
                if ((bool)orbInSwitch.GetOrbVisuals().cookieLightUp)
                {
                    orbInSwitch.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(volumeLightScale);
                }
                if ((bool)orbInSwitch.GetOrbVisuals().cookieLightDown)
                {
                    orbInSwitch.GetOrbVisuals().cookieLightDown.intensity = start_cookieLightDownIntensity * t;
                }
                if ((bool)orbInSwitch.GetOrbVisuals().volumeLightRotParent)
                {
                    orbInSwitch.GetOrbVisuals().volumeLightRotParent.transform.localScale = new Vector3(0.01f + 0.99f * t, 1f, 1f);
                }
            }
            // dontScrollCenterPart is set by auto-close, so an auto-close leaves the centre part
            // where it is.
            if (!dontScrollCenterPart)
            {
                centerPartToTranslate.localPosition = centerPartLocalStartPos + _closedSwitchOffset * sinkFrac;
            }
            // If Open is called during closing, t is forced to 0, so closing ends as soon as
            // sinkFrac reaches 1 on the timer Open reset. The opening branch then takes over on
            // the next frame.
            if (opening)
            {
                t = 0f;
            }
            // Closing ends once the sink is done and the cover reads 0 degrees, and the volume
            // light is switched fully off.
            if (sinkFrac >= 1f && t <= 0f)
            {
                if ((bool)orbInSwitch)
                {
                    orbInSwitch.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(0f);
                }
                closing = false;
            }
        }
        else if (opening)
        {
            timer += Time.deltaTime;
            // Rising runs from 0.25 s to 0.5 s after Open; at 0.375 s riseFrac is 0.5 and the
            // centre part is 0.45 below its start.
            float riseFrac = Mathf.InverseLerp(0.25f, 0.5f, timer);
            float coverFrac = Mathf.InverseLerp(0f, 89f, Mathf.Abs(capsuleCoverTransform.localRotation.eulerAngles.x));
            float volumeLightScale = volumeLightScaleCurve.Evaluate(1f - coverFrac);
            if ((bool)orbInSwitch)
            {
                orbInSwitch.pointLight.intensity = start_orbLightIntensity * coverFrac;
                if ((bool)orbInSwitch.GetOrbVisuals().cookieLightUp)
                {
                    orbInSwitch.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(volumeLightScale);
                }
                if ((bool)orbInSwitch.GetOrbVisuals().cookieLightUp)
                {
                    orbInSwitch.GetOrbVisuals().cookieLightUp.intensity = start_cookieLightUpIntensity * coverFrac;
                }
                if ((bool)orbInSwitch.GetOrbVisuals().cookieLightDown)
                {
                    orbInSwitch.GetOrbVisuals().cookieLightDown.intensity = start_cookieLightDownIntensity * coverFrac;
                }
                if ((bool)orbInSwitch.GetOrbVisuals().volumeLightRotParent)
                {
                    orbInSwitch.GetOrbVisuals().volumeLightRotParent.transform.localScale = new Vector3(0.01f + 0.99f * coverFrac, 1f, 1f);
                }
            }
            if (keepOrbDownWhenOpening)
            {
                centerPartToTranslate.localPosition = centerPartLocalStartPos + _closedSwitchOffset;
            }
            else
            {
                centerPartToTranslate.localPosition = centerPartLocalStartPos + _closedSwitchOffset * (1f - riseFrac);
            }
            // Pick-up unlocks early, once the rise passes 45%, but only while the player carries
            // no orb.
            if (riseFrac > 0.45f && orbContainer.disablePickUp && Globals.player.GetCarriedOrb() == null)
            {
                orbContainer.disablePickUp = false;
            }
            // Opening finishes when the rise is complete and the cover reaches 89 degrees.
            // Put-down is then locked with auto-close armed, or unlocked when
            // autoCloseWhenOrbRemoved is false.
            if (riseFrac >= 1f && coverFrac >= 1f)
            {
                lightA.enabled = false;
                lightB.enabled = false;
                opening = false;
                orbContainer.disablePickUp = false;
                if (autoCloseWhenOrbRemoved)
                {
                    autoCloseActive = true;
                    orbContainer.disablePutDown = true;
                }
                else
                {
                    orbContainer.disablePutDown = false;
                }
            }
        }
        // timer is the same field the phases use and is not reset when auto-close is armed, so the
        // 0.25 s is counted on that running value.
        if (autoCloseActive && !orbContainer.GetOrb())
        {
            timer += Time.deltaTime;
            if (timer > 0.25f)
            {
                autoCloseActive = false;
                dontScrollCenterPart = true;
                Close();
            }
        }
        // Keeps lastColorInSwitch following the orb currently in place.
        if (orbContainer.OrbFullyInPlace())
        {
            orbOnContainer = orbContainer.GetOrb();
        }
        else
        {
            orbOnContainer = null;
        }
        if ((bool)orbOnContainer)
        {
            lastColorInSwitch = orbOnContainer.color;
        }
        // Runs after the centre part moved this frame, so the container stays on it.
        UpdateOrbContainerPosition();
        UpdateLightColor();
    }

    public void UpdateOrbContainerPosition()
    {
        // Transforming the stored local offset to world space makes it rotate with this object.
        var newPos = centerPartToTranslate.position + base.transform.TransformDirection(localVectorToSwitch);
        orbContainer.transform.position = newPos;
    }

    private void UpdateLightColor()
    {
        // prevTimer lets the branch below detect the single frame that crosses the duration, so
        // the final colour is written once and then left alone.
        var prevTimer = _lightTimer;
        _lightTimer += Time.deltaTime;

        if (_lightTimer < lightTransitionDuration)
        {
            // use a smooth step to remove the linear aspect of the lerp
            var smoothStepTime = Mathf.SmoothStep(0, 1, _lightTimer / lightTransitionDuration);
            // With a duration of 0.3 s, at 0.075 s the linear fraction 0.25 becomes 0.15625 after
            // smoothing.
            var newColor = Color.Lerp(_lightColorStart, _lightColorEnd, smoothStepTime);
            _lightMaterial.SetColor(BaseColor, newColor);
            // Emission is the current colour moved halfway toward white.
            _lightMaterial.SetColor(EmissionColor, Color.Lerp(newColor, Color.white, 0.5f));
        }
        else if (_lightTimer >= lightTransitionDuration && prevTimer < lightTransitionDuration)
        {
            _lightMaterial.SetColor(BaseColor, _lightColorEnd);
            _lightMaterial.SetColor(EmissionColor, Color.Lerp(_lightColorEnd, Color.white, 0.5f));
        }
    }
}
