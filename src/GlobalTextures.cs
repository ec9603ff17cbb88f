/*
 * Pushes four noise textures and dither settings to global shader properties every frame, in edit
 * mode as well as play mode, so any shader can read them by name. An unassigned texture is skipped
 * and leaves the previous global value in place.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GlobalTextures : MonoBehaviour
{
    public Texture2D noise2DBlue;

    public Texture2D noise2DWhite;

    public Texture2D noise2DBlueTri;

    public Texture2D noise2DWhiteTri;

    public Vector4 ditherParams;

    private void Update()
    {
        if (noise2DBlue)
        {
            Shader.SetGlobalTexture("_Noise2DBlue", noise2DBlue);
        }
        if (noise2DWhite)
        {
            Shader.SetGlobalTexture("_Noise2DWhite", noise2DWhite);
        }
        if (noise2DBlueTri)
        {
            Shader.SetGlobalTexture("_Noise2DBlueTri", noise2DBlueTri);
        }
        if (noise2DWhiteTri)
        {
            Shader.SetGlobalTexture("_Noise2DWhiteTri", noise2DWhiteTri);
        }
        // New random values in [0,1] are drawn each frame.
        Shader.SetGlobalVector("_DitherRandom", new Vector4(Random.value, Random.value, Random.value, Random.value));
        Shader.SetGlobalVector("_DitherParams", ditherParams);
    }
}
