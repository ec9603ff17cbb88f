/*
 * Runs the whole rendered image through one material, in game and scene views and also in edit
 * mode.
 */
using UnityEngine;

[ExecuteInEditMode]
[ImageEffectAllowedInSceneView]
public class CustomPostEffect : MonoBehaviour
{
    public Material effect;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, effect);
    }
}
