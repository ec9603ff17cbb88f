/*
 * Makes a plant's emission pulse forever between a dim colour and a glow colour. Awake gives the
 * renderer its own copy of the material so the pulse leaves other objects using the original
 * alone, and OnDestroy frees that copy. Update runs two timed phases in turn: a glow over glowT
 * seconds, then a dim over dimT seconds, and each phase starts the other once its fraction passes
 * 1.
 */
using UnityEngine;

public class GlowPlantBehavior : MonoBehaviour
{
    // -------------------------------------------------------
    
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    
    /// <summary>
    /// Peak brightness factor; the colour is scaled from 0 up to this value, so halfway through a
    /// glow the emission is the middle colour times 0.9.
    /// </summary>
    private float emissMultiplier = 1.8f;
    
    public Color dim;
    public Color glow;
    public float glowT = 2;
    public float dimT = 4;

    // -------------------------------------------------------
    
    private Material emissiveMat;
    private float lerpStart;
    
    private bool _glowing;
    private bool _dimming;

    private void Awake ()
    {
        // Cache material :)
        var rend = GetComponentInChildren<MeshRenderer>();
        
        // The copy is assigned back as sharedMaterial, so later SetColor calls change only this
        // plant.
        emissiveMat = new Material(rend.sharedMaterial);
        rend.sharedMaterial = emissiveMat;
    }

    private void Start ()
    {
        if (emissiveMat != null)
        {
            // Start dim
            
            emissiveMat.SetColor(EmissionColor, dim);
            StartToGlow();
        }
    }

    private void OnDestroy ()
    {
        if (emissiveMat != null) Destroy(emissiveMat);
    }

    private void StartToGlow ()
    {
        lerpStart = Time.time;
        _glowing = true;
        _dimming = false;
    }

    private void StartToDim ()
    {
        lerpStart = Time.time;
        _glowing = false;
        _dimming = true;
    }

    private void Update ()
    {
        if (_glowing)
        {
            // Lerp clamps frac to 1, so the last frame before the switch shows full glow times
            // 1.8; with glowT 2 the switch happens on the first frame after 2 seconds.
            var frac = (Time.time - lerpStart) / glowT;
            var col = Color.Lerp(dim, glow, frac);
            var multi = Mathf.Lerp(0, emissMultiplier, frac);
            
            emissiveMat.SetColor(EmissionColor, col * multi);

            if (frac > 1)
                StartToDim();
        }

        if (_dimming)
        {
            var frac = (Time.time - lerpStart) / dimT;
            var col = Color.Lerp(glow, dim, frac);
            // The multiplier reaches 0 at the end of a dim, so the emission goes fully black
            // there, not to the dim colour.
            var multi = Mathf.Lerp(emissMultiplier, 0, frac);
            
            emissiveMat.SetColor(EmissionColor, col * multi);

            if (frac > 1)
                StartToGlow();
        }
    }
}
