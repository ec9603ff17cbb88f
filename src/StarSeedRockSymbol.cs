/*
 * Lights up a rock symbol the first time the player enters a linked trigger. Start gives the flare
 * and the symbols their own material copies, hides flare and glow, and subscribes to the trigger's
 * event. Once triggered, Update spends fadeDuration fading the symbol's base and emission colors,
 * the flare's fade and the glow's scale along their curves. After that it only pulses the flare's
 * size with a sine.
 */
using UnityEngine;

public class StarSeedRockSymbol : MonoBehaviour
{
    /// <summary>
    /// Shader property IDs are looked up once and shared by all instances.
    /// </summary>
    private static readonly int baseColorID =
        Shader.PropertyToID("_BaseColor");

    private static readonly int emissionColorID =
        Shader.PropertyToID("_EmissionColor");
    
    private static readonly int screenSpaceID =
        Shader.PropertyToID("_ScreenSpace");
    
    private static readonly int fadeID =
        Shader.PropertyToID("_FlareFade");
    
    private static readonly int sizeID =
        Shader.PropertyToID("_Size");

    private static readonly int depthOffsetID =
        Shader.PropertyToID("_DepthOffset");

    public Renderer[] symbolRenderers;
    public CollisionEvents trigger;
    public Renderer flare;
    public Renderer glow;

    [Space]
    public float flareSize = 0.5f;
    public float depthOffset = 0.5f;

    public float glowSizeStart = 1.15f;
    public float glowSizeEnd = 1.9f;

    [Space]
    public float fadeDuration = 0.5f;
    public AnimationCurve fadeCurve;
    public AnimationCurve glowFadeCurve;
    public Color targetColor = Color.white;
    public Color targetEmissionColor = Color.white;

    [Space]
    public float pulseSize = 0.3f;
    public float pulseFrequency = 2f;
    private float pulseSpeed = 1f;

    private Material symbolMaterialInstance;
    private Material flareMaterialInstance;
    private Color startColor;
    private bool isTriggered;
    private float timer;
    private float pulseTimer;
    private float lastSpeedAdjust;

    private void Start()
    {
        // A copy, so the settings below affect only this flare and not other renderers using the
        // same material. It starts in screen space with fade 0, invisible until triggered.
        flareMaterialInstance = new Material(flare.sharedMaterial);
        flareMaterialInstance.SetFloat(screenSpaceID, 1);
        flareMaterialInstance.SetFloat(fadeID, 0);
        flareMaterialInstance.SetFloat(sizeID, flareSize);
        flareMaterialInstance.SetFloat(depthOffsetID, depthOffset);
        flare.sharedMaterial = flareMaterialInstance;
        
        // One copy, taken from the first symbol renderer, is assigned to all of them, so every
        // symbol fades together. This needs at least one renderer.
        symbolMaterialInstance = new Material(symbolRenderers[0].sharedMaterial);
        symbolMaterialInstance.EnableKeyword("_EMISSION");
        // Enabling _EMISSION lets the emission color fade in later; it starts black.
        symbolMaterialInstance.SetColor(emissionColorID, Color.black);
        // The glow stays at zero size until the fade sets its scale.
        glow.transform.localScale = Vector3.zero;

        for (int i = 0; i < symbolRenderers.Length; i++)
        {
            symbolRenderers[i].sharedMaterial = symbolMaterialInstance;
        }
        
        // Read from the copied material, so the fade starts from the symbol's authored base color.
        startColor = symbolMaterialInstance.GetColor(baseColorID);
        
        // Without a trigger the symbol never lights up.
        if (trigger)
        {
            trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
        }

        flare.enabled = false;
        glow.enabled = false;
    }

    private void OnDestroy()
    {
        if (symbolMaterialInstance)
        {
            Destroy(symbolMaterialInstance);
        }
    }

    private void Update()
    {
        if (isTriggered)
        {
            // The timer grows after this check. With fadeDuration 0.5 and 0.2 s frames, t runs
            // 0.4, 0.8, then 1, and the next frame switches to pulsing, leaving the fade at its
            // final values.
            if (timer > fadeDuration)
            {
                pulseTimer += Time.deltaTime;
                // The flare size swings around flareSize by pulseSize, e.g. 0.5 plus or minus 0.3
                // gives 0.2 to 0.8.
                var inSize = Mathf.Sin(pulseTimer * pulseFrequency) * pulseSize;
                flareMaterialInstance.SetFloat(sizeID, flareSize + inSize);
                // Every 3 seconds of pulsing, a new pulseSpeed is drawn from 0.9..1.1 and the time
                // noted.
                if (pulseTimer > (lastSpeedAdjust + 3))
                {
                    pulseSpeed = Random.Range(0.9f, 1.1f);
                    lastSpeedAdjust = pulseTimer;
                }

                // In the editor the target colors are applied every frame, so inspector changes
                // show while pulsing.
                if (Application.isEditor)
                {
                    symbolMaterialInstance.SetColor(baseColorID, targetColor);
                    symbolMaterialInstance.SetColor(emissionColorID, targetEmissionColor);
                }
                return;
            }
            
            timer += Time.deltaTime;
            // InverseLerp clamps to 0..1, so the curves are never evaluated past their end.
            float t = Mathf.InverseLerp(0, fadeDuration, timer);
            float t2 = fadeCurve.Evaluate(t);
            symbolMaterialInstance.SetColor(baseColorID,Color.Lerp(startColor, targetColor, t2));
            symbolMaterialInstance.SetColor(emissionColorID, Color.Lerp(Color.black, targetEmissionColor, t2));
            flareMaterialInstance.SetFloat(fadeID, t2);

            float t3 = glowFadeCurve.Evaluate(t);
            // The glow grows from glowSizeStart to glowSizeEnd: with the defaults and a curve
            // value of 0.5, the scale is 1.525.
            glow.transform.localScale = Vector3.one * Mathf.Lerp(glowSizeStart, glowSizeEnd, t3);
        }
    }

    private void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        // Reacts only to the player's own collider, and only the first time.
        if (coll == Globals.player.collider && !isTriggered)
        {
            flare.enabled = true;
            glow.enabled = true;
            isTriggered = true;
        }
    }
}
