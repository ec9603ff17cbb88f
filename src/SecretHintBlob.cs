/*
 * Fades a set of renderers from their material's starting look to a configured color, specular
 * color, smoothness and metallic value once the linked MoonAncestor wakes up. Awake gives every
 * renderer one shared material copy and records its starting values. The wake-up handler arms a
 * timer set to minus the delay, and Update lerps all four properties by the eased progress until
 * the timer passes the duration. A load-finished event jumps straight to the end values, and the
 * two debug methods resume or restart the fade.
 */
using UnityEngine;

public class SecretHintBlob : MonoBehaviour
{
    [SerializeField] private MoonAncestor moonAncestor;
    [Space]
    [SerializeField] private Renderer[] blobs;

    [Header("MATERIAL")]
    [Space]
    public Color color;
    public Color specularColor;
    [Range(0f, 1f)] public float smoothness;
    [Range(0f, 1f)] public float metallic;
    
    [Header("TIMING")]
    [Space]
    [SerializeField] [Min(0f)] private float delay = 4f;
    [SerializeField] [Min(0f)] private float duration = 1f;

    [SerializeField] private Easing easing = Easing.EaseInOutCubic;

    /// <summary>
    /// Idle until wake-up, Transition while fading, Complete afterwards; only the debug methods
    /// move it out of Complete.
    /// </summary>
    private State _state;
    
    /// <summary>
    /// Seconds since the fade started; it begins negative so the delay is counted down first.
    /// </summary>
    private float _transitionTime;
    private Material _material;
    private Color _startColor;
    private Color _startSpecularColor;
    private float _startSmoothness;
    private float _startMetallic;
    
    private static class Prop
    {
        public static readonly int Color = Shader.PropertyToID("_BaseColor");
        public static readonly int SpecularColor = Shader.PropertyToID("_SpecColor");
        public static readonly int Smoothness = Shader.PropertyToID("_Smoothness");
        public static readonly int Metallic = Shader.PropertyToID("_Metallic");
    }
    
    [System.Serializable]
    private enum Easing
    {
        Linear,
        EaseInOutSine,
        EaseInOutQuad,
        EaseInOutCubic,
        EaseInOutQuart
    }

    private enum State
    {
        Idle,
        Transition,
        Complete
    }

    private void Awake()
    {
        moonAncestor.OnWakeUp += OnMoonAncestorWakeUp;
        moonAncestor.OnLoadFinished += OnMoonAncestorLoadFinished;

        // With no blobs there is no material, so the state goes straight to Complete and Update
        // never touches _material.
        if (blobs.Length > 0)
        {
            // One copy of the first blob's material is shared by every blob, so each property
            // write changes all of them at once and the asset itself is left alone; OnDestroy
            // destroys this copy.
            _material = new Material(blobs[0].sharedMaterial);
            foreach (Renderer blob in blobs) blob.sharedMaterial = _material;
            _startColor = _material.GetColor(Prop.Color);
            _startSpecularColor = _material.GetColor(Prop.SpecularColor);
            _startSmoothness = _material.GetFloat(Prop.Smoothness);
            _startMetallic = _material.GetFloat(Prop.Metallic);
        }
        else _state = State.Complete;
    }

    private void OnDestroy()
    {
        moonAncestor.OnWakeUp -= OnMoonAncestorWakeUp;
        moonAncestor.OnLoadFinished -= OnMoonAncestorLoadFinished;

        if (_material != null) Destroy(_material);
    }

    private void Update()
    {
        if (_state is not State.Transition) return;
        
        _transitionTime += Time.deltaTime;

        // Example: delay 4 and duration 1 arm the timer at -4, so nothing changes for four seconds
        // and the fade runs from 4 to 5 seconds after wake-up.
        if (_transitionTime < 0f) return;
        
        float t = Mathf.Clamp01(_transitionTime / duration);

        switch (easing)
        {
            case Easing.EaseInOutSine: t = EaseInOutSine(t); break;
            case Easing.EaseInOutQuad: t = EaseInOutQuad(t); break;
            case Easing.EaseInOutCubic: t = EaseInOutCubic(t); break;
            case Easing.EaseInOutQuart: t = EaseInOutQuart(t); break;
            case Easing.Linear: break;
            default: break;
        }
        
        // The easing curves keep t within 0 to 1, so these unclamped lerps stay between the start
        // and target values.
        _material.SetColor(Prop.Color, Color.LerpUnclamped(_startColor, color, t));
        _material.SetColor(Prop.SpecularColor, Color.LerpUnclamped(_startSpecularColor, specularColor, t));
        _material.SetFloat(Prop.Smoothness, Mathf.LerpUnclamped(_startSmoothness, smoothness, t));
        _material.SetFloat(Prop.Metallic, Mathf.LerpUnclamped(_startMetallic, metallic, t));

        // Checked after the writes, so the frame that reaches the duration still applies t = 1
        // before the fade stops.
        if (_transitionTime >= duration) _state = State.Complete;
    }

    private void OnMoonAncestorWakeUp()
    {
        // Only a wake-up while Idle starts a fade; later ones are ignored.
        if (_state is not State.Idle) return;
        
        _state = State.Transition;
        _transitionTime = -delay;
    }

    private void OnMoonAncestorLoadFinished()
    {
        // Snaps to the target values and marks the fade complete whatever the state, even during a
        // fade or its delay.
        _material.SetColor(Prop.Color, color);
        _material.SetColor(Prop.SpecularColor, specularColor);
        _material.SetFloat(Prop.Smoothness, smoothness);
        _material.SetFloat(Prop.Metallic, metallic);
        _state = State.Complete;
    }

    private void Reset()
    {
        // Fills blobs with every Renderer on this object and its children when the component is
        // reset in the editor.
        blobs = GetComponentsInChildren<Renderer>();
    }

    private static float EaseInOutSine(float x) => -(Mathf.Cos(Mathf.PI * x) - 1f) / 2f;
    private static float EaseInOutQuad(float x) => x < 0.5f ? 2f * x * x : 1f - Mathf.Pow(-2f * x + 2f, 2f) / 2f;
    /// <summary>
    /// Example: EaseInOutCubic(0.25) = 4 × 0.25³ = 0.0625 and EaseInOutCubic(0.75) = 1 − 0.5³ / 2 =
    /// 0.9375, so each curve is symmetric about 0.5 and maps 0 to 0 and 1 to 1.
    /// </summary>
    private static float EaseInOutCubic(float x) => x < 0.5f ? 4f * x * x * x : 1f - Mathf.Pow(-2f * x + 2f, 3f) / 2f;
    private static float EaseInOutQuart(float x) => x < 0.5f ? 8f * x * x * x * x : 1f - Mathf.Pow(-2f * x + 2f, 4f) / 2f;

    public void DebugTransition()
    {
        // Resumes from the current _transitionTime without re-arming the delay, so after
        // DebugReset the fade starts at once from time zero.
        _state = State.Transition;
    }

    public void DebugReset()
    {
        // Restores the recorded starting values and returns to Idle so a later wake-up can run the
        // fade again.
        _state = State.Idle;
        _transitionTime = 0f;
        
        _material.SetColor(Prop.Color, _startColor);
        _material.SetColor(Prop.SpecularColor, _startSpecularColor);
        _material.SetFloat(Prop.Smoothness, _startSmoothness);
        _material.SetFloat(Prop.Metallic, _startMetallic);
    }
}
