/*
 * Builds a mipmapped 3D RGBA-half texture of layered gradient noise when dimensions is Three, and
 * hands it to this object's renderer through a material property block under textureName. Each mip
 * level gets its own random gradient lattice, and its texels sample the lattice one level coarser
 * through noised. noised returns the noise value in alpha and, in RGB, the blended gradient plus
 * derivative terms. OnEnable builds the texture. OnDisable then either clears the property block
 * or destroys the texture, depending on saveToAsset.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NoiseTexture : MonoBehaviour {

    public enum Dimensions { One = 1, Two = 2, Three = 3 }

    public Dimensions dimensions = Dimensions.One;
    public bool saveToAsset;
    public int resolution = 128;
    public int frequency = 4;
    public int iterations = 4;
    public string textureName = "_Texture";
    Texture texture;

    /// <summary>
    /// These helpers mirror shader-style names on Vector3; mad(a, b, c) is a*b + c per component,
    /// so mad(v, 2, -1) maps [0,1] to [-1,1].
    /// </summary>
    Vector3 float3(float x, float y, float z) => new Vector3(x, y, z);
    Vector3 add(Vector3 a, float b) => a + b * Vector3.one;
    Vector3 mul(Vector3 a, Vector3 b) => Vector3.Scale(a, b);
    Vector3 mad(Vector3 a, float b, float c) => a * b + c * Vector3.one;
    Vector3 mad(Vector3 a, Vector3 b, float c) => mul(a, b) + c * Vector3.one;
    Vector3 floor(Vector3 x) => new Vector3(Mathf.Floor(x.x), Mathf.Floor(x.y), Mathf.Floor(x.z));
    Vector3 frac(Vector3 x) => x - floor(x);

    float dot(Vector3 a, Vector3 b) => Vector3.Dot(a, b);
    float lerp(float a, float b, float x) => Mathf.LerpUnclamped(a, b, x);
    Vector3 lerp(Vector3 a, Vector3 b, float x) => Vector3.LerpUnclamped(a, b, x);
    Vector3 lerp(Vector3 a, Vector3 b, Vector3 x) => new Vector3(Mathf.LerpUnclamped(a.x, b.x, x.x), Mathf.LerpUnclamped(a.y, b.y, x.y), Mathf.LerpUnclamped(a.z, b.z, x.z));

    /// <summary>
    /// Coordinates are truncated and wrapped by the lattice size, so the noise tiles: with a side
    /// of 4, corner i+1 = 4 wraps to 0.
    /// </summary>
    Vector3 noise(Vector3[,,] rnd, Vector3 x) => rnd[(int)x.x % rnd.GetLength(0), (int)x.y % rnd.GetLength(1), (int)x.z % rnd.GetLength(2)];

    private Color noised(Vector3[,,] rnd, Vector3 x) {

        // Scales the unit-cube position into lattice units, so floor gives the cell's lower corner
        // and frac gives the offset inside the cell.
        x = mul(x, new Vector3(rnd.GetLength(0), rnd.GetLength(1), rnd.GetLength(2)));

        Vector3 i = floor(x);
        Vector3 f = frac(x);
        // Quintic fade 6f^5 - 15f^4 + 10f^3: mad(f,6,-15) gives 6f-15, the next mad gives
        // 6f^2-15f+10, and the three muls multiply by f^3.
        Vector3 u = mul(f, mul(f, mul(f, mad(f, mad(f, 6, -15), 10))));
        // Derivative of the fade, 30f^2(f-1)^2, since f(f-2)+1 = (f-1)^2; it is zero at both cell
        // faces.
        Vector3 du = 30f * mul(f, mul(f, mad(f, add(f, -2), +1)));

        // Gradients at the eight cell corners, named a to h with x varying fastest.
        Vector3 ga = noise(rnd, i + float3(0, 0, 0));
        Vector3 gb = noise(rnd, i + float3(1, 0, 0));
        Vector3 gc = noise(rnd, i + float3(0, 1, 0));
        Vector3 gd = noise(rnd, i + float3(1, 1, 0));
        Vector3 ge = noise(rnd, i + float3(0, 0, 1));
        Vector3 gf = noise(rnd, i + float3(1, 0, 1));
        Vector3 gg = noise(rnd, i + float3(0, 1, 1));
        Vector3 gh = noise(rnd, i + float3(1, 1, 1));

        // Each corner's contribution is its gradient dotted with the offset from that corner to
        // the sample point.
        float va = dot(ga, f - float3(0, 0, 0));
        float vb = dot(gb, f - float3(1, 0, 0));
        float vc = dot(gc, f - float3(0, 1, 0));
        float vd = dot(gd, f - float3(1, 1, 0));
        float ve = dot(ge, f - float3(0, 0, 1));
        float vf = dot(gf, f - float3(1, 0, 1));
        float vg = dot(gg, f - float3(0, 1, 1));
        float vh = dot(gh, f - float3(1, 1, 1));

        // Vector3 converts to Vector4 with w = 0; xyz becomes the trilinear blend of gradients
        // plus du times the blended corner differences, the analytic derivative of the noise.
        Vector4 result =

            lerp(lerp(lerp(ga, gb, u.x), lerp(gc, gd, u.x), u.y), lerp(lerp(ge, gf, u.x), lerp(gg, gh, u.x), u.y), u.z) +
            mul(du, lerp(lerp(float3(vb - va, vc - va, ve - va), float3(vd - vc, vg - ve, vf - vb), float3(u.y, u.z, u.x)),
                         lerp(float3(vf - ve, vd - vb, vg - vc), float3(vh - vg, vh - vf, vh - vd), float3(u.y, u.z, u.x)), float3(u.z, u.x, u.y)));

        // Alpha holds the scalar noise, the trilinear blend of the eight corner contributions
        // using the faded weights u.
        result.w = lerp(lerp(lerp(va, vb, u.x), lerp(vc, vd, u.x), u.y), lerp(lerp(ve, vf, u.x), lerp(vg, vh, u.x), u.y), u.z);

        // The Vector4 converts implicitly to Color, so xyz lands in RGB and w in alpha.
        return result;

    }

    void OnEnable() {

        ConstructTexture();

    }

    void OnDisable() {

        DestroyTexture();

    }

    /// <summary>
    /// Only the three-dimensional case builds a texture; for the other settings the local texture
    /// stays null and the shared settings below are skipped.
    /// </summary>
    void ConstructTexture() {

        switch (dimensions) {

            case Dimensions.Three: {

                Texture3D texture = new Texture3D(resolution, resolution, resolution, TextureFormat.RGBAHalf, true);

                // Mip count is log2(resolution)+1: 128 gives 7+1 = 8 levels, with lattice sides 1,
                // 2, 4 up to 128.
                int span = Mathf.RoundToInt(Mathf.Log(resolution) / Mathf.Log(2)) + 1;

                Vector3[][,,] noses = new Vector3[span][,,];

                for (int h = 0; h < span; h++) {

                    int frequency = 1 << h;
                    noses[h] = new Vector3[frequency, frequency, frequency];

                    for (int i = 0; i < frequency; i++) {

                        for (int j = 0; j < frequency; j++) {

                            for (int k = 0; k < frequency; k++) {

                                // Random gradient components in [-1,1] for every lattice point of
                                // level h.
                                noses[h][k, j, i] = mad(new Vector3(Random.value, Random.value, Random.value), 2, -1);

                            }

                        }

                    }

                }

                for (int h = 0; h < span; h++) {

                    int frequency = 1 << h;
                    // Level h has side 1<<h, so the buffer holds side cubed colors.
                    Color[] noise = new Color[frequency * frequency * frequency];

                    for (int j = 0; j < frequency; j++) {

                        for (int k = 0; k < frequency; k++) {

                            for (int i = 0; i < frequency; i++) {

                                // Level 0 is a single texel with no coarser lattice, so it stays
                                // flat 0.5 gray.
                                Color value = new Color(0.5f, 0.5f, 0.5f, 0.5f);

                                if (h > 0) {

                                    // Samples at texel centres, so each component lies in (0,1).
                                    // The lattice from level h-1 has half this level's side, and
                                    // its output is scaled by 0.25 around 0.5.
                                    value = value + 0.25f * noised(noses[h - 1], new Vector3((i + 0.5f) / frequency, (k + 0.5f) / frequency, (j + 0.5f) / frequency));

                                }

                                // Layout has x (i) fastest, then y (k), then z (j), matching the
                                // flattened order SetPixels expects.
                                noise[j * frequency * frequency + k * frequency + i] = value;

                            }

                        }

                    }

                    // The finest level goes to mip 0: with resolution 128, h = 7 fills mip 0 and h
                    // = 0 fills mip 7.
                    texture.SetPixels(noise, span - h - 1);

                }

                // This is where the GPU memory is finally allocated and the CPU memory is freed
                texture.Apply(false, true);
                // The local texture is stored in the field; after the switch block, texture refers
                // to this field again.
                this.texture = texture;
                break;

            }

        }

        // For the One and Two settings no texture was built, so the sampler and block setup are
        // skipped.
        if (!texture)
            return;

        texture.wrapMode = TextureWrapMode.Repeat;
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 16;

        MaterialPropertyBlock block = new MaterialPropertyBlock();
        // Reading the existing block first keeps any other values already set on the renderer.
        GetComponent<Renderer>().GetPropertyBlock(block);
        block.SetTexture(textureName, texture);
        GetComponent<Renderer>().SetPropertyBlock(block);

    }

    void DestroyTexture() {

        // With saveToAsset the texture object is kept and only the renderer's block is cleared;
        // otherwise it is destroyed immediately, which also works in edit mode.
        if (saveToAsset) {

            GetComponent<Renderer>().SetPropertyBlock(null);

        } else {

            if (texture)
                DestroyImmediate(texture);

        }

    }

}
