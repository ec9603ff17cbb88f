using UnityEngine;

public class BossOrb : MonoBehaviour
{
    public Renderer _orbRenderer;
    public Renderer _flareRenderer; //Keep these two seperated into two Renderers so they can be individually offset in Z, to fix the particles rendering in front of the flare.
    public Transform flareBillboardTransform;
    [HideInInspector]
    public bool flareIsBillboard;

    public ParticleSystem loopParticleSystem;
    public ParticleSystem burstParticleSystem;
    public ParticleSystem groundExplodeParticleSystem;

    Color _orbColor;
    Color _orbStartColor;
    Color _orbTargetColor;
    float _orbColorOutTime;
    readonly AnimUtils.LerpWeight _lerpWeight_orbColorFrac = new AnimUtils.LerpWeight(0);

    Color _flareColor;
    Color _flareTargetColor;
    AnimationCurve _flareStrengthCurve;
    readonly AnimUtils.LerpWeight _lerpWeight_flareColorFrac = new AnimUtils.LerpWeight(0);

    Vector4 _flareDefaultProperties;

    MaterialPropertyBlock _orbMaterialBlock;
    MaterialPropertyBlock _flareMaterialBlock;

    AnimUtils.StateEventManager _stateEventManager;

    bool _isInit;

    public void Init()
    {
        _orbMaterialBlock = new MaterialPropertyBlock();
        _orbStartColor = _orbRenderer.sharedMaterial.GetColor("_BaseColor");
        _orbTargetColor = _orbStartColor;

        _flareMaterialBlock = new MaterialPropertyBlock();
        _flareDefaultProperties = _flareRenderer.sharedMaterial.GetVector("_FlareProperties");
        _flareRenderer.enabled = true;

        SetOrbColor(_orbStartColor);

        Color flareTransparentColor = _flareRenderer.sharedMaterial.GetColor("_Color");
        flareTransparentColor.a = 0f;
        SetFlareColor(flareTransparentColor);

        _stateEventManager = new AnimUtils.StateEventManager();
        _flareStrengthCurve = new AnimationCurve();
        _isInit = true;
    }

    /// <summary>
    /// Sets both current and target color, so the next OnUpdate applies it at once with no easing.
    /// </summary>
    public void SetOrbColor(Color targetColor)
    {
        _orbTargetColor = targetColor;
        _orbColor = targetColor;
    }

    public void SetFlareColor(Color targetColor)
    {
        _flareTargetColor = targetColor;
        _flareColor = targetColor;
    }

    /// <summary>
    /// The orb eases toward targetColor over inTime, holds, then ResetOrbTargetColor eases it back
    /// to the start color over outTime. The delay is (inTime + duration) * 60, so inTime 0.5 and
    /// duration 1.5 schedule the reset at 120.
    /// </summary>
    public void StartOrbColorAnim(Color targetColor, float inTime, float duration, float outTime)
    {
        _orbTargetColor = targetColor;
        _lerpWeight_orbColorFrac.SetCurrentValue(0f);
        _lerpWeight_orbColorFrac.Start(1, inTime);
        _stateEventManager.Add(new AnimUtils.StateEventCallFunction((int)((inTime + duration) * 60), ResetOrbTargetColor));
        _orbColorOutTime = outTime;
    }


    /// <summary>
    /// A null or empty curve leaves the flare alpha to the color lerp; otherwise OnUpdate takes the
    /// alpha from the curve.
    /// </summary>
    public void StartFlareColorAnim(Color targetColor, float inTime, AnimationCurve flareStrengthCurve = null)
    {
        _flareTargetColor = targetColor;
        _flareStrengthCurve = flareStrengthCurve;
        _lerpWeight_flareColorFrac.SetCurrentValue(0f);
        _lerpWeight_flareColorFrac.Start(1, inTime);
    }

    /// <summary>
    /// Called by _stateEventManager. It restarts the orb weight from 0 so the fade back begins from
    /// whatever color the orb has reached.
    /// </summary>
    void ResetOrbTargetColor()
    {
        _orbTargetColor = _orbStartColor;
        _lerpWeight_orbColorFrac.SetCurrentValue(0f);
        _lerpWeight_orbColorFrac.Start(1, _orbColorOutTime);
    }

    /// <summary>
    /// Does nothing until Init has created the property blocks and the event manager; it must be
    /// driven each frame by its owner.
    /// </summary>
    public void OnUpdate()
    {
        if (!_isInit)
            return;

        if (flareIsBillboard)
        {
            Vector3 dir = Globals.cameraScript.transform.position - flareBillboardTransform.position;
            flareBillboardTransform.transform.rotation = Quaternion.LookRotation(dir);
        }

        // Ticking the events first lets a reset scheduled for this frame restart the orb weight
        // before it is read below.
        _stateEventManager.Update(Time.deltaTime);
        _lerpWeight_orbColorFrac.Update();
        _lerpWeight_flareColorFrac.Update();

        // Lerps from the current color rather than a fixed start, so each frame moves a fraction
        // closer to the target. At weight 1 it lands exactly on the target, and a new animation
        // always begins from the color already shown.
        _orbColor = Color.Lerp(_orbColor, _orbTargetColor, _lerpWeight_orbColorFrac.value);
        _flareColor = Color.Lerp(_flareColor, _flareTargetColor, _lerpWeight_flareColorFrac.value);

        // The curve is sampled at the flare weight's timer. Its value replaces the alpha produced
        // by the lerp just above.
        if (_flareStrengthCurve != null && _flareStrengthCurve.length > 0)
            _flareColor.a = _flareStrengthCurve.Evaluate(_lerpWeight_flareColorFrac.timer);

        Vector4 flareProperties = _flareDefaultProperties;
        // Fades the z component of the flare properties along with the alpha. For example, alpha
        // 0.5 with a default z of 2 gives 1, and alpha 0 gives 0.
        flareProperties.z = Mathf.Lerp(0f, _flareDefaultProperties.z, _flareColor.a);
        _flareMaterialBlock.SetVector("_FlareProperties", flareProperties);
        _flareMaterialBlock.SetColor("_Color", _flareColor);
        _flareRenderer.SetPropertyBlock(_flareMaterialBlock);

        _orbMaterialBlock.SetColor("_EmissionColor", _orbColor);
        _orbMaterialBlock.SetColor("_BaseColor", _orbColor);
        _orbRenderer.SetPropertyBlock(_orbMaterialBlock);
    }

    public bool HasLivingParticles()
    {
        // Passing true also counts child particle systems.
        return loopParticleSystem.IsAlive(true) || burstParticleSystem.IsAlive(true);
    }

    public bool OrbRendererIsVisible()
    {
        return _orbRenderer.enabled;
    }

    /// <summary>
    /// The ground explosion system is not stopped here. With stopParticles false, already emitted
    /// particles keep playing after the orb is hidden.
    /// </summary>
    public void HideOrb(bool stopParticles = true)
    {
        _orbRenderer.enabled = false;
        _flareRenderer.enabled = false;

        if (stopParticles)
        {
            loopParticleSystem.Stop(true);
            burstParticleSystem.Stop(true);
        }
    }
}
