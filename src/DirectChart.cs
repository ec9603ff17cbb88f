/*
 * Renders a sun shadow depth map for a box of space around this object, using a downward-looking
 * orthographic camera whose projection shears along the sun direction. It then publishes the
 * world-to-map matrix and the map to shaders as globals. Alloc places the camera and renders with
 * static-shadow tags and the birthCanyonFix object temporarily toggled. It can also encode the
 * result on the CPU into a BC4 texture plus a BC4 atlas of point-sampled smaller levels. OnEnable
 * recomputes only the camera pose and matrix, SetProperties pushes them, and Dealloc releases what
 * Alloc acquired.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Experimental.Rendering;
using System;
using Unity.Mathematics;
using Unity.Collections;
using float3 = Unity.Mathematics.float3;
using float2 = Unity.Mathematics.float2;
using float4 = Unity.Mathematics.float4;
using int2 = Unity.Mathematics.int2;
using int4 = Unity.Mathematics.int4;
using Welbelor;
using Welbelor.Fx;
using Object = UnityEngine.Object;

/// <summary>
/// ExecuteAlways makes OnEnable, OnDestroy and the gizmo code run in the editor too, so they move
/// the assigned camera outside play mode as well.
/// </summary>
[ExecuteAlways]
public class DirectChart : MonoBehaviour
{
    /// <summary>
    /// Camera used for the depth render; Alloc, OnEnable and OnDrawGizmosSelected all overwrite its
    /// pose, and Alloc also its clip planes, size and target texture.
    /// </summary>
    public Camera camera;

    /// <summary>
    /// Directional light whose forward vector sets the shear; Alloc rotates it for the duration of
    /// the render.
    /// </summary>
    public Light sun;
    /// <summary>
    /// Box bounds relative to this transform in the shadow camera's frame: x and y map to world x
    /// and z, and z is depth placed at world y = -z, as the camera position in Alloc shows.
    /// </summary>
    public float3 boxMinimum, boxMaxiumum;
    /// <summary>
    /// Shadow map size in texels; the BC4 paths work on 4x4 blocks, so both components are expected
    /// to be multiples of 4 when useCompressed is set.
    /// </summary>
    public int2 resolution;

    public bool useCompressed;
    /// <summary>
    /// Material that SaveCompressed draws to produce BC4 blocks on the GPU.
    /// </summary>
    public Material compressor;

    /// <summary>
    /// renderTexture is a temporary texture from Alloc; it is released right after compression,
    /// otherwise kept until Dealloc.
    /// </summary>
    public RenderTexture renderTexture, compressionIntermediate;
    /// <summary>
    /// compressed holds the full-size BC4 map, and compressedMip holds the atlas of smaller levels
    /// that SetProperties describes with direct_Depth_MipST.
    /// </summary>
    public Texture compressed, compressedMip;

    public LightVolume volume;

    public bool useBirthCanyonFix;
    /// <summary>
    /// Object whose first child Alloc activates and whose renderers it renders alone when
    /// useBirthCanyonFix is set.
    /// </summary>
    public GuidReference birthCanyonFix;

    [Header("Baked Shadow Map")]
    public bool useBakedShadowMap;
    public string fileNameSuffix;
    /// <summary>
    /// SetCulling clears this when unloading, and SetProperties uses it only while useCompressed is
    /// off.
    /// </summary>
    [VisibleIf(nameof(useBakedShadowMap))] public Texture generatedTexture;
    /// <summary>
    /// Not serialized, so it is false again after a domain reload until Alloc or OnEnable sets it.
    /// </summary>
    [NonSerialized]
    public bool alloced;

    /// <summary>
    /// Only written by PrepareSparse; Alloc's parameter of the same name shadows it.
    /// </summary>
    bool sparse;

    public BakedShadowMap BakedShadowMap
    {
        get { return _bakedShadowMap; }
    }

    public bool Initialized
    {
        get { return initialized; }
    }

    bool initialized;

    /// <summary>
    /// World-to-shadow-texture matrix built by Alloc and OnEnable and sent to shaders by
    /// SetProperties.
    /// </summary>
    Matrix4x4 mat;

    /// <summary>
    /// True only when a baked map is used, its selected texture is missing and Alloc was not called
    /// with sparse; it gates SetCulling and the asset unload in Dealloc.
    /// </summary>
    bool _loadOnDemand;
    BakedShadowMap _bakedShadowMap;
    PlatformShadowResolutionSettings _platformSettings;

    /// <summary>
    /// Multiplied by the sun's vertical forward component before it reaches ShadowRendererFeature,
    /// so for a sun pointing down its sign flips.
    /// </summary>
    public float bias;

    void OnDestroy()
    {
        Dealloc();
    }

    [ContextMenu("Render")]
    public void ReRender()
    {
        Alloc(false);
    }

    public void SetPerPlatformResolution( PlatformShadowResolutionSettings settings )
    {
        _platformSettings = settings;
    }

    /// <summary>
    /// Order: optional baked map setup, camera placement and projection, then (unless baking) the
    /// render and compression, and last the world-to-texture matrix.
    /// </summary>
    public void Alloc(bool sparse)
    {
        alloced = true;
        if (useBakedShadowMap)
        {
            _bakedShadowMap = new BakedShadowMap( this );
            _bakedShadowMap.SetSettings( _platformSettings );

            // for shadows sharing, difference between _loadOnDemand target platform (mobile) and editor (desktop+mobile preview)
            var tex = useCompressed ? compressed : generatedTexture;
            // The trailing || false leaves the value equal to tex == null && !sparse.
            _loadOnDemand = ( tex == null && sparse == false ) || false;
        }

        var origin = (float3)transform.position;
        var forward = (float3)sun.transform.forward;

        var mid = (boxMaxiumum + boxMinimum) / 2f;
        var size = boxMaxiumum - boxMinimum;

        // Sideways slope of the sun ray per unit of height: forward (0.6, -0.8, 0) gives axis
        // (0.75, 0, -1). axis.z is always -1, and a forward.y of zero divides by zero here.
        var axis = -forward.xzy / forward.y;
        // Sideways shift of the box centre along the sun slope at its mid depth; the camera is
        // offset by it so the sheared box stays centred.
        var horizontal = axis * mid.z;
        // How far the box smears sideways across its depth: size.z 50 with axis (0.75, 0, -1)
        // gives scale (37.5, 0, 50).
        var scale = math.abs(axis) * size.z;

        // The constructor takes columns, so clip x = 2/size.x * (x + axis.x * z) with z as view
        // depth, and likewise for y. Along a sun ray the two terms cancel, so the ray lands on one
        // texel: one unit along forward (0.6, -0.8, 0) moves view x by 0.6 and view z by -0.8, and
        // 0.6 + 0.75 * -0.8 = 0.
        ShadowRendererFeature.proj = math.float4x4( math.float4( 2f / size.x, 0f, 0f, 0f ),
                                                    math.float4( 0f, 2f / size.y, 0f, 0f ),
                                                    math.float4( 2f / size * axis, 0f ),
                                                    math.float4( 0f, 0f, 0f, 1f ) );
        ShadowRendererFeature.bias = bias * forward.y;
        
        // Half-extent covering the sheared box and its depth: size (100, 100, 50) with the scale
        // above gives max(max(137.5, 100) / 2, 50) = 68.75. It becomes the orthographic size and
        // symmetric clip planes, so the near plane is negative.
        var clip = math.max(math.max(scale.x + size.x, scale.y + size.y) / 2f, size.z);
        // The quaternion is a 90 degree turn about x, so the camera looks straight down with world
        // +z as its up.
        camera.transform.SetPositionAndRotation(origin + math.float3(horizontal.x + mid.x, -mid.z, horizontal.y + mid.y), 
                                                                        new Quaternion(math.sqrt(0.5f), 0f, 0f, math.sqrt(0.5f)));
        camera.nearClipPlane = -clip;
        camera.farClipPlane = clip;
        camera.orthographicSize = clip;

        // Baked mode skips all rendering; only the matrix below is computed.
        if (useBakedShadowMap == false)
        {
            // Adjust settings for lower res platforms targets 
            if( _platformSettings != null && _platformSettings.scaleDownStatic )
            {
                // Clamped to at least 1 so the division cannot divide by zero; 2048x2048 with
                // factor 4 gives 512x512 unless minResolutionStatic is larger.
                var scaleDownFactor = math.max( _platformSettings.scaleDownFactor, 1 );
                resolution = math.max( (int2)_platformSettings.minResolutionStatic, resolution / scaleDownFactor );
            }

            // 16-bit depth in the Shadowmap format; compression or Dealloc releases this temporary
            // texture.
            renderTexture = RenderTexture.GetTemporary(resolution.x, resolution.y, 16, RenderTextureFormat.Shadowmap);
            camera.targetTexture = renderTexture;

            var angle = sun.transform.rotation;
            // The sun's rotation is set to the camera's straight-down orientation for the render
            // and restored after compression.
            sun.transform.rotation = new Quaternion ( math.sqrt(0.5f), 0.0f, 0.0f, math.sqrt(0.5f) );
            // Tags on inactive objects are included; DynamicOnly renderers are hidden and
            // StaticOnly objects are switched on only for this render.
            var statics = FindObjectsOfType<StaticShadowTag>( true );
            foreach( var tag in statics )
            {
                if ( tag.directMode == StaticShadowTag.Mode.DynamicOnly )
                {
                    var renderers = tag.GetComponentsInChildren<Renderer>( true );
                    foreach( var renderer in renderers )
                    {
                        renderer.forceRenderingOff = true;
                    }
                }
                else if( tag.directMode == StaticShadowTag.Mode.StaticOnly )
                {
                    tag.gameObject.SetActive( true );
                }
            }

            var oldMask = camera.cullingMask;
            // Records whether the first child was active so it can be restored after the render.
            var fixStVolume = false;
            if ( useBirthCanyonFix && birthCanyonFix != null && birthCanyonFix.gameObject != null )
            {
                // GetChild(0) requires the birthCanyonFix object to have at least one child.
                fixStVolume = birthCanyonFix.gameObject.transform.GetChild( 0 ).gameObject.activeInHierarchy;
                birthCanyonFix.gameObject.transform.GetChild( 0 ).gameObject.SetActive(true);

                // enable hidden BC
                var renderers = birthCanyonFix.gameObject.transform.GetComponentsInChildren<Renderer>(true);
                foreach ( var renderer in renderers )
                {
                    renderer.gameObject.layer = LayerMask.NameToLayer("Raytracing");
                }
                // With this mask, only the renderers just moved to the Raytracing layer are drawn
                // into the shadow map.
                camera.cullingMask = LayerMask.GetMask("Raytracing");
            }

            // Synchronous render into renderTexture with all the toggles above still in place.
            camera.Render();

            if (useBirthCanyonFix && birthCanyonFix != null && birthCanyonFix.gameObject != null)
            {
                birthCanyonFix.gameObject.transform.GetChild( 0 ).gameObject.SetActive( fixStVolume );

                // disable hidden BC
                var renderers = birthCanyonFix.gameObject.transform.GetComponentsInChildren<Renderer>(true);
                foreach (var renderer in renderers)
                {
                    // Each renderer ends on Default rather than the layer it had before.
                    renderer.gameObject.layer = LayerMask.NameToLayer("Default");
                }
                camera.cullingMask = oldMask;
            }

            // restore
            foreach ( var tag in statics )
            {
                if (tag.directMode == StaticShadowTag.Mode.DynamicOnly)
                {
                    var renderers = tag.GetComponentsInChildren<Renderer>( true );
                    foreach( var renderer in renderers )
                    {
                        renderer.forceRenderingOff = false;
                    }
                }
                else if( tag.directMode == StaticShadowTag.Mode.StaticOnly )
                {
                    // StaticOnly objects are deactivated here whatever their state before the
                    // render.
                    tag.gameObject.SetActive( false );
                }
            }

            if (useCompressed)
            {
                // After encoding, the temporary texture is no longer needed, so it is released and
                // the camera's target is cleared.
                SaveCompressed2(renderTexture);
                RenderTexture.ReleaseTemporary(renderTexture);
                camera.targetTexture = null;
                renderTexture = null;
            }

            sun.transform.rotation = angle;

            if (sparse)
            {
                PrepareSparse(sparse);
            }
        }

        var offset = Application.isPlaying == false ? 0 : 0;
        Matrix4x4 matrix = math.float4x4( math.float4( 2f / size.x, 0f, 0f, 0f ),
                                          math.float4( 0f, 2f / size.y, 0f, 0f ),
                                          math.float4( 2f / size * axis, 0f ),
                                          math.float4( 0f, 0f, -offset / size.z, 1f ) );
        // Halving rows 0 and 1 and adding 0.5 to their translation turns clip x and y from [-1, 1]
        // into texture coordinates in [0, 1], so clip -1 becomes 0 and 1 stays 1.
        matrix.SetRow( 0, matrix.GetRow( 0 ) / 2);
        matrix.m03 += .5f;
        matrix.SetRow( 1, matrix.GetRow( 1 ) / 2);
        matrix.m13 += .5f;
        // Combined with the camera's world-to-view matrix so shaders can go straight from world
        // space; GetGPUProjectionMatrix adapts depth range and conventions to the graphics API.
        mat = GL.GetGPUProjectionMatrix(matrix * camera.worldToCameraMatrix, false);
        // In edit mode Alloc leaves Initialized unchanged; OnEnable sets it in both modes.
        if (Application.isPlaying)
        {
            initialized = true;
        }
    }

    void PrepareSparse (bool sparse)
    {
        this.sparse = sparse;
    }

    /// <summary>
    /// Rebuilds the camera pose and world-to-texture matrix as Alloc does, without rendering or
    /// touching clip planes, so SetProperties has a matrix right after enabling.
    /// </summary>
    public void OnEnable()
    {
        alloced = true;
        
        var origin = (float3)transform.position;
        var forward =  (float3)sun.transform.forward;

        var mid = (boxMaxiumum + boxMinimum) / 2f;
        var size = boxMaxiumum - boxMinimum;

        var axis = -forward.xzy / forward.y;
        var horizontal = axis * mid.z;
        
        camera.transform.SetPositionAndRotation(origin + math.float3(horizontal.x + mid.x, -mid.z, horizontal.y + mid.y), 
            new Quaternion(math.sqrt(.5f), 0f, 0f, math.sqrt(.5f)));
        var offset = 0f;
        Matrix4x4 matrix = math.float4x4(math.float4(2f / size.x, 0f, 0f, 0f),
                                         math.float4(0f, 2f / size.y, 0f, 0f),
                                         math.float4(2f / size * axis, 0f),
                                         math.float4(0f, 0f, -offset / size.z, 1f));
        matrix.SetRow( 0, matrix.GetRow( 0 ) / 2);
        matrix.m03 += .5f;
        matrix.SetRow( 1, matrix.GetRow( 1 ) / 2);
        matrix.m13 += .5f;
        mat = GL.GetGPUProjectionMatrix(matrix * camera.worldToCameraMatrix, false);
        initialized = true;
    }

    /// <summary>
    /// GPU encoder: the compressor material is drawn as one three-vertex procedural triangle into a
    /// quarter-size target, one texel per 4x4 block.
    /// </summary>
    public void SaveCompressed(Texture texture)
    {
        compressed = new Texture2D(resolution.x, resolution.y, GraphicsFormat.R_BC4_UNorm, TextureCreationFlags.None);
        compressionIntermediate = RenderTexture.GetTemporary(resolution.x / 4, resolution.y / 4, 0, GraphicsFormat.R32G32B32A32_SFloat);

        var buffer = new CommandBuffer();
        buffer.SetGlobalTexture("_ShadowsUncompressed", texture);
        buffer.SetRenderTarget(compressionIntermediate);
        buffer.DrawProcedural(Matrix4x4.identity, compressor, 0, MeshTopology.Triangles, 3, 1);
        Graphics.ExecuteCommandBuffer(buffer);

        // Each BC4 block is 8 bytes, one float2, so the xy of each read-back texel supplies one
        // block's raw bits.
        var count = compressionIntermediate.width * compressionIntermediate.height;
        var storage = new NativeArray<float2>(count, Allocator.Persistent);
        var array = new NativeArray<float4>(count, Allocator.Persistent);
        UnityEngine.Rendering.AsyncGPUReadback.RequestIntoNativeArray(ref array, compressionIntermediate, 0, 0, compressionIntermediate.width, 0, compressionIntermediate.height, 0, 1, GraphicsFormat.R32G32B32A32_SFloat, null);
        // Waiting on every request makes the readback synchronous, stalling until the GPU
        // finishes.
        UnityEngine.Rendering.AsyncGPUReadback.WaitAllRequests();

        for (var i = 0; i < array.Length; i++)
        {
            storage[i] = array[i].xy;
        }

        ((Texture2D) compressed).LoadRawTextureData(storage);
        ((Texture2D) compressed).Apply(false, true);

        storage.Dispose();
        array.Dispose();
        RenderTexture.ReleaseTemporary(compressionIntermediate);
    }

    int scanline(int2 pixel, int2 resolution)
    {
        // Row-major index: pixel (3, 2) in a 1024-wide image is 2 * 1024 + 3 = 2051.
        return pixel.y * resolution.x + pixel.x;
    }

    float unlerp(float a, float b, float t)
    {
        // Inverse of lerp: (153, 51, 102) gives 0.5; equal a and b divide by zero.
        return (t - a) / (b - a);
    }

    float2 unlerp(float2 a, float2 b, float2 t)
    {
        return (t - a) / (b - a);
    }

    float3 unlerp(float3 a, float3 b, float3 t)
    {
        return (t - a) / (b - a);
    }

    float4 unlerp(float4 a, float4 b, float4 t)
    {
        return (t - a) / (b - a);
    }

    /// <summary>
    /// Widens a running minimum i and maximum a to include x.
    /// </summary>
    void minmax(float x, ref float i, ref float a)
    {
        i = math.min(i, x);
        a = math.max(a, x);
    }

    void minmax(float2 x, ref float2 i, ref float2 a)
    {
        i = math.min(i, x);
        a = math.max(a, x);
    }

    void minmax(float3 x, ref float3 i, ref float3 a)
    {
        i = math.min(i, x);
        a = math.max(a, x);
    }

    void minmax(float4 x, ref float4 i, ref float4 a)
    {
        i = math.min(i, x);
        a = math.max(a, x);
    }

    int mask(int start, int length)
    {
        // Clamping both ends to 0..32 empties the mask when the field lies wholly outside this
        // 32-bit word, which is how bfi picks the lane for each part of a field. mask(16, 3) is 7
        // << 16 and mask(-1, 3) is 0b11.
        var s = math.clamp(start, 0, 32);
        var e = math.clamp(start + length, 0, 32);

        return ((1 << (e - s)) - 1) << s;
    }

    // bitfield insert
    void bfi(ref int4 dst, int src, int start, int count)
    {
        dst = (dst & ~math.int4(mask(start, count), mask(start - 32, count), mask(start - 64, count), mask(start - 96, count))) |
                   (((src << start) | (src >> -start)) & math.int4(mask(start, count), mask(start - 32, count), mask(start - 64, count), mask(start - 96, count)));
    }

    // bitfield insert
    void bfi(ref int2 dst, int src, int start, int count)
    {
        // Lanes hold bits 0-31 and 32-63. C# masks int shift counts to five bits, so src << start
        // shifts by start mod 32 and src >> -start by the remainder to 32, covering both sides of
        // a lane boundary. With start 31 and src 5, lane x gets bit 0 at bit 31 and lane y gets
        // bits 1 and 2 at bits 0 and 1.
        dst = (dst & ~math.int2(mask(start, count), mask(start - 32, count))) | 
                   (((src << start) | (src >> -start)) & math.int2(mask(start, count), mask(start - 32, count)));
    }

    // bitfield insert
    void bfi(ref int dst, int src, int start, int count)
    {
        dst = (dst & ~mask(start, count)) | (((src << start) | (src >> -start)) & mask(start, count));
    }

    // Single channel compression
    // see: https://docs.microsoft.com/en-us/windows/win32/direct3d10/d3d10-graphics-programming-guide-resources-block-compression#bc4
    void fragBC4(NativeArray<float> _ShadowsUncompressed, int2 b, out int2 outI, int2 resolution)
    {
        // Starting the minimum at 1 and maximum at 0 assumes samples in [0, 1], as the R16_UNorm
        // blit provides.
        var minimum = 1f;
        var maximum = 0f;
        for (var y = 0; y < 4; y++)
        {
            for (var x = 0; x < 4; x++)
            {
                var a = _ShadowsUncompressed[scanline(b * 4 + new int2(x, y), resolution)];
                minmax(a, ref minimum, ref maximum);
            }
        }
        // Endpoints are floored to 8 bits; the first byte holds the maximum and the second the
        // minimum, the order BC4 reads as its eight-value mode when the first is larger.
        var f = (int) math.floor(minimum * 255);
        var g = (int) math.floor(maximum * 255);

        outI = new int2(g | (f << 8), 0);

        // A flat block keeps all indices 0, so each texel decodes to the first endpoint.
        if (f == g)  return;

        for (var y = 0; y < 4; y++)
        {
            for (var x = 0; x < 4; x++)
            {
                var a = _ShadowsUncompressed[scanline(b * 4 + new int2(x, y), resolution)] * 255;
                // t is 0 at the maximum and 1 at the minimum; ceil rounds toward the minimum, so a
                // decoded texel does not exceed its source. Endpoints 153 and 51 with sample 102
                // give t 0.5 and ceil(3.5) = 4.
                var preEntry = (int) math.clamp(math.ceil(unlerp(g, f, a) * 7), 0, 7);
                // Step 0 is endpoint 0, step 7 is endpoint 1, and steps 1-6 are codes 2-7, each a
                // seventh further toward the minimum; step 4 becomes code 5, decoding to (3 * 153
                // + 4 * 51) / 7, about 94.7.
                var mask = preEntry == 7 ? 1 : preEntry == 0 ? 0 : preEntry + 1;

                // Sixteen 3-bit indices follow the two endpoint bytes, row-major within the block,
                // so texel (1, 1) starts at bit 16 + 5 * 3 = 31 and straddles both lanes.
                var index = 16 + (x + y * 4) * 3;
                bfi(ref outI, mask, index, 3);
            }
        }
    }

    public void SaveCompressed2(RenderTexture texture)
    {
        // Blitting into R16_UNorm and reading back as R32_SFloat gives one float in [0, 1] per
        // texel for the CPU encoder.
        compressionIntermediate = RenderTexture.GetTemporary(resolution.x, resolution.y, 0, GraphicsFormat.R16_UNorm);
        Graphics.Blit ( texture, compressionIntermediate );
        var array = new NativeArray<float>(resolution.x * resolution.y, Allocator.Persistent);
        UnityEngine.Rendering.AsyncGPUReadback.RequestIntoNativeArray(ref array, compressionIntermediate, 0, 0, resolution.x, 0, resolution.y, 0, 1, GraphicsFormat.R32_SFloat, null);
        UnityEngine.Rendering.AsyncGPUReadback.WaitAllRequests();

        // One int2 per 4x4 block, stored row by row as LoadRawTextureData expects for a
        // block-compressed texture.
        var storage = new NativeArray<int2>(resolution.x / 4 * resolution.y / 4, Allocator.Persistent);

        for( var i = 0; i < storage.Length; i++ )
        {
            var pixel = new int2(i % (resolution.x / 4), i / (resolution.x / 4));
            fragBC4(array, pixel, out var outI, resolution);
            storage[i] = outI;
        }

        compressed = new Texture2D(resolution.x, resolution.y, GraphicsFormat.R_BC4_UNorm, TextureCreationFlags.None);
        ((Texture2D) compressed).LoadRawTextureData(storage);
        ((Texture2D) compressed).Apply(false, true);

        // Atlas: level 0 at quarter size on top, smaller levels side by side below it; 1024x1024
        // gives a 256x384 atlas.
        var mipResolution = new int2(resolution.x / 4, resolution.y / 4 + resolution.y / 8);
        var chunky = new NativeArray<float>(mipResolution.x * mipResolution.y, Allocator.Persistent);
        // For 384 this gives round(8.58) = 9 levels, down to one texel at level 8.
        var mips = Mathf.RoundToInt(math.log2(math.max(mipResolution.x, mipResolution.y)));
        for (var m = 0; m < mips; m++)
        {
            // Level m keeps one texel per 2^(m+2) source texels on each axis, taking the top-left
            // texel of each square rather than an average.
            var blockScale = Mathf.RoundToInt(math.exp2(m + 2));

            for (var x = 0; x < resolution.x / blockScale; x++)
            {
                for (var y = 0; y < resolution.y / blockScale; y++)
                {
                    var index = y * blockScale * resolution.x + x * blockScale;
                    var value = array[index];
                    // Levels above 0 start at row resolution.y / 4, and from level 2 the x offset
                    // is resolution.x * (1/4 - 2^-m / 2): for 1024 wide, level 2 sits at x 128,
                    // level 3 at 192 and level 4 at 224. Unwritten atlas texels stay zero.
                    var dest = (y + (m > 0 ? resolution.y / 4 : 0)) * mipResolution.x + x + Mathf.RoundToInt(resolution.x * (m > 1 ? 1f / 4f - math.exp2(-m) / 2f : 0));
                    chunky[dest] = value;
                }
            }
        }

        // Encoded the same way as the full map, giving a BC4 atlas of mipResolution size.
        var storage2 = new NativeArray<int2>(mipResolution.x / 4 * mipResolution.y / 4, Allocator.Persistent);
        for( var i = 0; i < storage2.Length; i++ )
        {
            var pixel = new int2(i % (mipResolution.x / 4), i / (mipResolution.x / 4));
            fragBC4( chunky, pixel, out var outI, mipResolution );
            storage2[i] = outI;
        }

        compressedMip = new Texture2D(mipResolution.x, mipResolution.y, GraphicsFormat.R_BC4_UNorm, TextureCreationFlags.None);
        ((Texture2D) compressedMip).LoadRawTextureData(storage2);
        ((Texture2D) compressedMip).Apply(false, true);

        chunky.Dispose();
        storage2.Dispose();

        array.Dispose();
        storage.Dispose();
        RenderTexture.ReleaseTemporary(compressionIntermediate);
    }

    // sync visibility state for when baked shadows useTexture is true and target platform should load lazily
    public void SetCulling ( bool nextCulledIn )
    {
        // Does nothing unless a baked map is used and Alloc chose load-on-demand.
        if( !useBakedShadowMap || !_loadOnDemand )
            return;

        if( nextCulledIn )
        {
            _bakedShadowMap.LoadTextureFromFile();
        }
        else
        {
            _bakedShadowMap.UnloadTexture();
            // With the reference cleared, SetProperties falls back to renderTexture while
            // useCompressed is off.
            generatedTexture = null;
        }
    }

    public string GetBakedShadowMapFileName()
    {
        // Scene name plus suffix; the mip variant inserts "_mip" between them.
        return gameObject.scene.name + fileNameSuffix;
    }

    public string GetBakedShadowMapFileNameMip()
    {
        return gameObject.scene.name + "_mip" + fileNameSuffix;
    }

    public void Dealloc()
    {
        // renderTexture is released here but not set to null.
        if (renderTexture)
        {
            RenderTexture.ReleaseTemporary(renderTexture);
        }

        if (compressed && _loadOnDemand)
        {
            Resources.UnloadAsset(compressed);
        }

        _bakedShadowMap?.Dispose();
    }

    /// <summary>
    /// Reused scale-and-offset vectors, one per atlas level, so SetProperties does not allocate on
    /// each call.
    /// </summary>
    Vector4[] direct_Depth_MipST = new Vector4[6];
    public void SetProperties()
    {
        Shader.SetGlobalMatrix("direct_WorldToDirect", mat);
        Shader.SetGlobalMatrix("direct_DirectToWorld", mat.inverse);

        // Compressed map if useCompressed, else the baked texture when present, else the rendered
        // texture.
        var pointer = useCompressed ? compressed : useBakedShadowMap && generatedTexture ? generatedTexture : renderTexture;
        Shader.SetGlobalTexture("direct_Depth", pointer);
        Shader.SetGlobalTexture("direct_Depth_Mip", compressedMip);

        if (compressedMip)
        {
            // Only levels 0-5 are published, even when the atlas has more.
            for( var w = 0; w < 6; w++)
            {
                // Level 0 covers (1, 2/3) of the atlas and each further level half that, so level
                // 1 covers (0.5, 1/3).
                var compressedTexcoords = math.float2(1f / 2f, 1f / 3f) * math.exp2(-w) * 2;
                // Levels from 1 start two thirds down, and from level 2 they start at x 1 -
                // 2^(1-w), so level 2 at 0.5 and level 3 at 0.75, matching SaveCompressed2's
                // layout; half a texel is added on both axes.
                var compressedOffset = math.float2(w > 1 ? 1f - math.exp2(-w) * 2 : 0, w > 0 ? 1f / 3f * 2 : 0) + 0.5f / math.float2(compressedMip.width, compressedMip.height);

                direct_Depth_MipST[w] = new Vector4(compressedTexcoords.x, compressedTexcoords.y, compressedOffset.x, compressedOffset.y);
            }
            
            Shader.SetGlobalVectorArray("direct_Depth_MipST", direct_Depth_MipST);
        }

        Shader.SetGlobalInt("direct_Enabled", 1);
    }

    /// <summary>
    /// Moves the real camera and sets its aspect to 1 while drawing, so selecting the object
    /// changes the camera too.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        var origin = (float3)transform.position;
        var forward =  (float3)sun.transform.forward;

        var mid = (boxMaxiumum + boxMinimum) / 2f;
        var size = boxMaxiumum - boxMinimum;

        // Opposite in sign to Alloc's axis; horizontal and the matrix below negate it again, so
        // pose and projection match Alloc's.
        var axis = forward.xzy / forward.y;
        var horizontal = axis * -(boxMaxiumum.z + boxMinimum.z) / 2f;
        var scale = math.abs(axis) * (boxMaxiumum.z - boxMinimum.z);
        
        var clip = math.max(math.max(scale.x + size.x, scale.y + size.y) / 2f, size.z);
        camera.transform.SetPositionAndRotation(origin + math.float3(horizontal.x + mid.x, -mid.z, horizontal.y + mid.y), 
                                                                new Quaternion(math.sqrt(0.5f), 0f, 0f, math.sqrt(0.5f)));
        camera.nearClipPlane = -clip;
        camera.farClipPlane = clip;
        camera.orthographicSize = clip;
        camera.aspect = 1f;

        Matrix4x4 m = math.float4x4(math.float4(2f / size.x, 0f, 0f, 0f),
                                    math.float4(0f, 2f / size.y, 0f, 0f),
                                    math.float4(-2f / size * axis, 0f),
                                    math.float4(0f, 0f, 0f, 1f));
        
        var orig = Gizmos.matrix;
        // The inverse projection maps the clip cube from -1 to 1 back to view space and
        // cameraToWorldMatrix takes it to world, so the size-2 cube outlines the sheared volume
        // the map covers.
        Gizmos.matrix = camera.cameraToWorldMatrix * m.inverse;
        
        Gizmos.DrawCube(Vector3.zero, Vector3.one * 2f);
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one * 2f);
        
        Gizmos.matrix = orig;

        // Each corner of the box's x-y rectangle traced along the sun ray to the depth plane at
        // boxMinimum.z, at world height -boxMinimum.z; the f points do the same for boxMaxiumum.z.
        var c1= math.float3(boxMinimum.x, 0f,  boxMinimum.y) - axis.xzy * boxMinimum.z;
        var c2 = math.float3(boxMaxiumum.x, 0f, boxMinimum.y) - axis.xzy * boxMinimum.z;
        var c3 = math.float3(boxMinimum.x, 0f, boxMaxiumum.y) - axis.xzy * boxMinimum.z;
        var c4 = math.float3(boxMaxiumum.x, 0f, boxMaxiumum.y) - axis.xzy * boxMinimum.z;

        var f1 = math.float3(boxMinimum.x, 0f, boxMinimum.y) - axis.xzy * boxMaxiumum.z;
        var f2 = math.float3(boxMaxiumum.x, 0f, boxMinimum.y) - axis.xzy * boxMaxiumum.z;
        var f3 = math.float3(boxMinimum.x, 0f, boxMaxiumum.y) - axis.xzy * boxMaxiumum.z;
        var f4 = math.float3(boxMaxiumum.x, 0f, boxMaxiumum.y) - axis.xzy * boxMaxiumum.z;

        // Unit spheres mark the eight traced corners relative to this transform.
        Gizmos.DrawSphere(origin + c1, 1f);
        Gizmos.DrawSphere(origin + c2, 1f);
        Gizmos.DrawSphere(origin + c3, 1f);
        Gizmos.DrawSphere(origin + c4, 1f);

        Gizmos.DrawSphere(origin + f1, 1f);
        Gizmos.DrawSphere(origin + f2, 1f);
        Gizmos.DrawSphere(origin + f3, 1f);
        Gizmos.DrawSphere(origin + f4, 1f);
    }
}
