using UnityEngine;

/// <summary>
/// A cable lit by a pressure plate: its emission fades to colorOn over fadeTime when the plate goes
/// down and back to colorOff when it comes up. CableOn and LoadCompleted light it at once (a
/// loaded state), FadeOut darkens it for good. Other machines take its colour through
/// GetCurrentColor.
/// </summary>
public class PressurePlateCable : MonoBehaviour
{
    private static readonly int emissionColorId = Shader.PropertyToID("_EmissionColor");

    public PressurePlateInteractive pressurePlate;
    public Renderer[] cables;
    [ColorUsage(false, true)]
    public Color colorOn = Color.white;
    [ColorUsage(false, true)]
    public Color colorOff = Color.black;
    public float fadeTime = 1f;

    private Color currentColor;
    private Color targetColor;
    private bool fadedOut;
    private MaterialPropertyBlock propertyBlock;

    private void Awake()
    {
        propertyBlock = new MaterialPropertyBlock();
        currentColor = colorOff;
        targetColor = colorOff;
        ApplyColor();
    }

    private void Start()
    {
        if (pressurePlate != null)
        {
            pressurePlate.plateDown += HandlePlateDown;
            pressurePlate.plateUp += HandlePlateUp;
        }
    }

    private void OnDestroy()
    {
        if (pressurePlate != null)
        {
            pressurePlate.plateDown -= HandlePlateDown;
            pressurePlate.plateUp -= HandlePlateUp;
        }
    }

    public Color GetCurrentColor()
    {
        return currentColor;
    }

    public void CableOn()
    {
        if (fadedOut)
        {
            return;
        }
        currentColor = colorOn;
        targetColor = colorOn;
        ApplyColor();
    }

    public void LoadCompleted()
    {
        CableOn();
    }

    /// <summary>
    /// Fades to colorOff; the plate no longer lights the cable afterwards.
    /// </summary>
    public void FadeOut()
    {
        fadedOut = true;
        targetColor = colorOff;
    }

    private void HandlePlateDown()
    {
        if (!fadedOut)
        {
            targetColor = colorOn;
        }
    }

    private void HandlePlateUp()
    {
        if (!fadedOut)
        {
            targetColor = colorOff;
        }
    }

    private void Update()
    {
        if (currentColor == targetColor)
        {
            return;
        }
        // Moves the colour at a rate that covers the whole off-to-on distance in fadeTime.
        float step = fadeTime > 0f ? Time.deltaTime / fadeTime : 1f;
        currentColor = new Color(
            Mathf.MoveTowards(currentColor.r, targetColor.r, step * Mathf.Abs(colorOn.r - colorOff.r)),
            Mathf.MoveTowards(currentColor.g, targetColor.g, step * Mathf.Abs(colorOn.g - colorOff.g)),
            Mathf.MoveTowards(currentColor.b, targetColor.b, step * Mathf.Abs(colorOn.b - colorOff.b)),
            Mathf.MoveTowards(currentColor.a, targetColor.a, step * Mathf.Abs(colorOn.a - colorOff.a)));
        if (step >= 1f)
        {
            currentColor = targetColor;
        }
        ApplyColor();
    }

    private void ApplyColor()
    {
        if (cables == null)
        {
            return;
        }
        propertyBlock.SetColor(emissionColorId, currentColor);
        for (int i = 0; i < cables.Length; i++)
        {
            if (cables[i] != null)
            {
                cables[i].SetPropertyBlock(propertyBlock);
            }
        }
    }
}
