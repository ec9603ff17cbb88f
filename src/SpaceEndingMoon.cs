/*
 * Tints its flare renderer with color through a property block at Start and hides its trail;
 * SpaceEnding reads secret to decide visibility and later toggles both renderers.
 */
using UnityEngine;

public class SpaceEndingMoon : MonoBehaviour
{
    public LoadGameStateSystem.GameSecrets secret;
    public Renderer flareRenderer;
    public Renderer trailRenderer;
    [ColorUsage(false, true)]
    public Color color;

    private MaterialPropertyBlock _materialBlock;

    private void Start()
    {
        // Set the color.
        _materialBlock = new MaterialPropertyBlock();
        _materialBlock.SetColor("_Color", color);
        flareRenderer.SetPropertyBlock(_materialBlock);

        trailRenderer.enabled = false;
    }
}
