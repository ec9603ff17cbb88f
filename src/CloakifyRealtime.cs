/*
 * Drives a cloak effect for a set of renderers: while enabled it swaps each renderer's mesh for a
 * copy with one extra submesh holding all triangles and appends two transition materials, and it
 * puts both back when disabled. Each frame in which cloakify is non-zero, Update voxelizes the
 * renderers into a 3D half-float texture through a GPU command buffer. It then fills a shared
 * property block with that texture, a height ramp and animation values, draws a cube with the
 * cloak material and applies the block to every listed renderer. Voxelization rasterizes the
 * appended submeshes into 2D array targets, spreads seeds with jump-flood passes that ping-pong
 * between two targets, and resolves the result into the 3D texture. Setup must run before Update
 * or Dispose, since both use the texture it creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Mathematics;
using static Unity.Mathematics.math;

public class CloakifyRealtime : MonoBehaviour
{
    /// <summary>
    /// One cloaked renderer. mesh is the source mesh that gets copied and later restored, and
    /// materials is the original list put back on the renderer when the component is disabled.
    /// Setup and Dispose skip entries with a null renderer, a null mesh or an empty material list.
    /// </summary>
    [Serializable]
    public struct CloakRenderer
    {
        public Renderer renderer;
        public Mesh mesh;
        public Material[] materials;
    }

    /// <summary>
    /// Voxelize and Update index every entry's renderer, and Voxelize also reads every entry's
    /// mesh, so on those paths every entry needs both set.
    /// </summary>
    public CloakRenderer[] claokRenderers;

    /// <summary>
    /// Size of the 3D voxel texture. Setup reads it once, so changes apply on the next enable. The
    /// largest axis also sets logSteps for the jump flood, e.g. 64 gives 6.
    /// </summary>
    public int3 resolution;
    /// <summary>
    /// Chooses 16-bit-per-channel targets with a 32-bit depth buffer, instead of 10-bit targets
    /// with a 16-bit depth buffer, for the temporary voxelization textures.
    /// </summary>
    public bool precise;
    /// <summary>
    /// When set, all jump-flood passes are skipped and the scatter and gather keywords are turned
    /// off, so the final pass reads the rasterized seeds directly.
    /// </summary>
    public bool full;
    /// <summary>
    /// Toggles the _CLIP_ON keyword and, in the separable modes, the z-axis flood pass; without it
    /// only x and y are flooded.
    /// </summary>
    public bool clip;
    public bool discard;
    public bool signed;
    public bool triangles;
    public bool conservativeTriangles = false;
    public bool lines = false;
    public bool conservativeLines;
    public bool points = false;
    public bool conservativePoints;
    /// <summary>
    /// Adds shader pass 6 for every renderer after the primitive passes.
    /// </summary>
    public bool cheap;
    /// <summary>
    /// Draws the cube with cloakCheapBoss instead of cloak.
    /// </summary>
    public bool cheapMaterial;
    /// <summary>
    /// Number of binary flood iterations. The offset halves each iteration and starts over at the
    /// largest value after logSteps iterations.
    /// </summary>
    public int steps;
    /// <summary>
    /// If none of binary, seperable and expensive is set, VoxelizeMesh sets binary and seperable to
    /// true on the component itself.
    /// </summary>
    public bool binary;
    public bool seperable;
    public bool expensive;
    /// <summary>
    /// Scatter and gather only take effect when full is false.
    /// </summary>
    public bool scatter;
    public bool gather;

    /// <summary>
    /// 3D ARGBHalf target that Setup creates and Dispose releases. The final voxelization pass
    /// writes all its slices, and Update binds it as _Voxels.
    /// </summary>
    public RenderTexture voxels;


    [Header("Switch Params")]
    public int switchJFASteps = 3;
    public float switchVoxelDownscaleFactor = 0.375f;
    public bool switchForceCheapModes = false;
    

    [Range(-1.0f, 1.0f)]
    [Space(10)]
    public float cloakify;
    [Range(0.0f, 1.0f)]
    public float scaling = 0.5f;
    [Range(0.0f, 1.0f)]
    public float speed = 2.0f;
    [Range(0.0f, 1.0f)]
    public float amplitude = 1.0f;
    [Range(-1.0f, 1.0f)]
    public float cloakifyRoots;
    [ColorUsage(true, true)]
    public Color color = Color.black;
    /// <summary>
    /// Divides the alpha of color before it is sent as _CloakColor, e.g. alpha 1 and thickness 2
    /// give 0.5.
    /// </summary>
    public float thickness = 1.0f;
    public Texture3D noise = null;
    /// <summary>
    /// Position sent as _CloakPivot; when this is unset, the component's own position is used.
    /// </summary>
    public Transform pivot = null;
    /// <summary>
    /// Scales the pivot position by one minus this value, so a value of 1 sends the origin.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float translationSpeed = 0.0f;

    /// <summary>
    /// Accumulated animation time, advanced by deltaTime times speed in each Update.
    /// </summary>
    private float time = 0.0f;

    /// <summary>
    /// Created on the first Update, then cleared and refilled every frame. The same block is given
    /// to the cube draw and to every listed renderer.
    /// </summary>
    private MaterialPropertyBlock propertyBlock;

    /// <summary>
    /// When the first entry is a SkinnedMeshRenderer, the voxel box is its local bounds around the
    /// root bone instead of this transform's unit cube.
    /// </summary>
    public bool automaticBounds = false;

    static readonly int zTestPropertyName = Shader.PropertyToID("_ZTest");

    void OnEnable()
    {
        Setup();
    }

    void OnDisable()
    {
        Dispose();
    }

    /// <summary>
    /// Maps each serialized mesh to its runtime copy that has the extra submesh; Dispose destroys
    /// the copies.
    /// </summary>
    private readonly Dictionary<Mesh, Mesh> meshInstances = new Dictionary<Mesh, Mesh>();

    // sets up required resources
    void Setup()
    {
        // The texture is only constructed here, and a RenderTexture is allocated on the GPU on
        // first use or on Create; Dispose releases it only if IsCreated reports true.
        int3 res = resolution;

        voxels = new RenderTexture(
            new RenderTextureDescriptor {
                dimension = TextureDimension.Tex3D,
                width = res.x,
                height = res.y,
                volumeDepth = res.z,
                colorFormat = RenderTextureFormat.ARGBHalf,
                msaaSamples = 1
            }
        );

        // Nothing is swapped unless both transition materials exist. An entry left untouched here
        // still has its own mesh and materials, which Dispose reassigns.
        if (claokRenderers != null && UniverseRendererFeatures.cloakTransitionA != null && UniverseRendererFeatures.cloakTransitionB != null)
        {
            foreach (var cr in claokRenderers)
            {
                if (cr.renderer != null && cr.mesh != null && cr.materials != null && cr.materials.Length >= 1)
                {
                    Renderer renderer = cr.renderer;
                    // The two transition materials go after the originals, e.g. 2 materials become
                    // 4, with the transition ones at indices 2 and 3.
                    var materials = new Material[cr.materials.Length + 2];
                    cr.materials.CopyTo(materials, 0);
                    materials[materials.Length - 2] = UniverseRendererFeatures.cloakTransitionA;
                    materials[materials.Length - 1] = UniverseRendererFeatures.cloakTransitionB;
                    renderer.sharedMaterials = materials;

                    // One mesh instance is kept per serialized mesh, so renderers sharing a mesh
                    // share its copy and every renderer keeps its own geometry.
                    meshInstances.TryGetValue(cr.mesh, out var meshInstance);
                    // Unity's null check also treats a destroyed copy as missing, so once Dispose
                    // has destroyed the copies, a later Setup makes new ones.
                    if (meshInstance == null)
                    {
                        meshInstance = Instantiate(cr.mesh);
                        // The second argument reads the old submesh count n and raises the count
                        // to n+1. The triangles of every original submesh are therefore copied
                        // into the new submesh n, and Voxelize relies on n being the source mesh's
                        // subMeshCount.
                        meshInstance.SetTriangles(meshInstance.triangles, meshInstance.subMeshCount++);
                        meshInstances[cr.mesh] = meshInstance;
                    }

                    // The copy replaces the mesh on the renderer itself for skinned renderers, or
                    // on the MeshFilter next to a MeshRenderer; other renderer types keep their
                    // mesh.
                    if (renderer is SkinnedMeshRenderer smr) smr.sharedMesh = meshInstance;
                    else if (renderer is MeshRenderer)
                    {
                        var mf = renderer.GetComponent<MeshFilter>();
                        if (mf) mf.sharedMesh = meshInstance;
                    }


                }

            }
        }

    }

    /// <summary>
    /// Undoes Setup: frees the voxel texture, puts back the serialized materials and meshes for the
    /// same entries Setup accepted, and destroys the mesh copies.
    /// </summary>
    void Dispose()
    {
        if (voxels.IsCreated()) voxels.Release();
        
        // Destroy is deferred and only valid in play mode, so edit mode uses DestroyImmediate.
        if (!Application.isPlaying) DestroyImmediate(voxels);
        else Destroy(voxels);

        if (claokRenderers != null) {
            foreach (var cr in claokRenderers)
            {
                if (cr.renderer != null && cr.mesh != null && cr.materials != null && cr.materials.Length >= 1)
                {
                    Renderer renderer = cr.renderer;
                    renderer.sharedMaterials = cr.materials;
                    if (renderer is SkinnedMeshRenderer smr) smr.sharedMesh = cr.mesh;
                    else if (renderer is MeshRenderer)
                    {
                        var mf = renderer.GetComponent<MeshFilter>();
                        if (mf) mf.sharedMesh = cr.mesh;
                    }


                }

            }
        }

        foreach (var meshInstance in meshInstances.Values) if (meshInstance != null) Destroy(meshInstance);
    }

    /// <summary>
    /// A renderer and the index of the submesh to rasterize, which is the appended all-triangles
    /// submesh.
    /// </summary>
    private struct VoxelSource
    {
        public Renderer rnd;
        public int ind;
    }

    /// <summary>
    /// The 3D target, and the world-to-box matrix that maps the voxel box onto the -1..1 cube.
    /// </summary>
    private struct VoxelDestination
    {
        public RenderTexture txt;
        public float4x4 trn;
    }

    /// <summary>
    /// Builds one source per entry and the world-to-box matrix, then records and runs the
    /// voxelization. The sampler state is set afterwards on the finished texture.
    /// </summary>
    void Voxelize()
    {
        // create args for voxelization
        var vmin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var vmax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        var src = new List<VoxelSource>(claokRenderers.Length);
        for (int i = 0; i < claokRenderers.Length; i++)
        {
            // The source mesh's submesh count equals the index of the submesh Setup appended to
            // its copy, e.g. 3 submeshes give index 3.
            src.Add(new VoxelSource { rnd = claokRenderers[i].renderer, ind = claokRenderers[i].mesh.subMeshCount });
            vmin = Vector3.Min(vmin, claokRenderers[i].renderer.bounds.min);
            vmax = Vector3.Max(vmax, claokRenderers[i].renderer.bounds.max);
        }

        // Without automatic bounds, scaling world-to-local by 2 maps the transform's -0.5..0.5
        // unit cube to -1..1, e.g. local x 0.5 becomes 1.
        Matrix4x4 trn;
        if (automaticBounds && (claokRenderers.Length > 0) && claokRenderers[0].renderer != null && claokRenderers[0].renderer is SkinnedMeshRenderer smr)
        {
            // Applies the root bone's world-to-local, then the inverse of a box at the bounds
            // center scaled by its extents, so a point at center plus extents maps to 1 on each
            // axis.
            trn = Matrix4x4.TRS(smr.localBounds.center, Quaternion.identity, smr.localBounds.extents).inverse * smr.rootBone.worldToLocalMatrix;
        }
        else trn = Matrix4x4.Scale(Vector3.one * 2) * transform.worldToLocalMatrix;



        var dst = new VoxelDestination
        {
            txt = voxels,
            trn = trn,
        };

        VoxelizeMesh(src.ToArray(), dst);

        // Set on the finished texture, so lookups past its edges clamp and lookups between voxels
        // blend.
        voxels.wrapMode = TextureWrapMode.Clamp;
        voxels.filterMode = FilterMode.Trilinear;

    }

    /// <summary>
    /// Records the whole voxelization into one command buffer and runs it at the end: rasterize
    /// seeds into 2D array targets, jump-flood them, resolve into dst and optionally sign. The
    /// temporary targets live only inside the buffer.
    /// </summary>
    void VoxelizeMesh(VoxelSource[] src, VoxelDestination dst)
    {

        // prepare command buffer
        var res = math.int3(dst.txt.width, dst.txt.height, dst.txt.volumeDepth);
        // Truncated log2 of the largest axis, e.g. 64 and 100 both give 6. Binary flood offsets
        // run from 2^(logSteps-1) down to 1.
        int logSteps = (int)math.log2(math.max(math.max(res.x, res.y), res.z));

        var trn = dst.trn;
        var psc = math.float4(1, 1, 1, 0);

        var imat_worldSpaceMajorScale = math.mul(math.inverse(trn), psc);
        var voxSize = math.length(imat_worldSpaceMajorScale.xyz);
        var cmd = new CommandBuffer();

        var _RT_Positions_A = Shader.PropertyToID("voxel_PositionsA");
        var _RT_Positions_B = Shader.PropertyToID("voxel_PositionsB");
        var _RT_Normals_A = Shader.PropertyToID("voxel_NormalsA");

        // RB0 writes color into positions A and RB1 into positions B; the flood passes choose
        // between them by the parity of ti.
        var RB0 = new RenderTargetBinding
        (
            new RenderTargetIdentifier[] { _RT_Positions_A }, new[] { RenderBufferLoadAction.DontCare }, new[] { RenderBufferStoreAction.DontCare }, _RT_Positions_B, RenderBufferLoadAction.DontCare, RenderBufferStoreAction.DontCare
        );

        var RB1 = new RenderTargetBinding
        (
            new RenderTargetIdentifier[] { _RT_Positions_B }, new[] { RenderBufferLoadAction.DontCare }, new[] { RenderBufferStoreAction.DontCare }, _RT_Positions_B, RenderBufferLoadAction.DontCare, RenderBufferStoreAction.DontCare
        );

        // Seed target with a depth buffer and one array slice per z layer of the voxel grid.
        cmd.GetTemporaryRT(_RT_Positions_A, new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Tex2DArray,
            width = res.x,
            height = res.y,
            volumeDepth = res.z,
            colorFormat = precise ? RenderTextureFormat.ARGB64 : RenderTextureFormat.ARGB2101010,
            depthBufferBits = precise ? 32 : 16,
            msaaSamples = 1
        });

        // intermediate texture
        cmd.GetTemporaryRT(_RT_Positions_B, new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Tex2DArray,
            width = res.x,
            height = res.y,
            volumeDepth = res.z,
            colorFormat = precise ? RenderTextureFormat.ARGB64 : RenderTextureFormat.ARGB2101010,
            depthBufferBits = 0,
            msaaSamples = 1
        });

        cmd.GetTemporaryRT(_RT_Normals_A, new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Tex2DArray,
            width = res.x,
            height = res.y,
            volumeDepth = res.z,
            colorFormat = precise ? RenderTextureFormat.ARGB64 : RenderTextureFormat.ARGB2101010,
            depthBufferBits = 0,
            msaaSamples = 1
        });

        // Each target is cleared over all slices (depth slice -1), so earlier contents of the
        // temporaries do not enter the flood.
        cmd.SetRenderTarget(_RT_Positions_A, 0, CubemapFace.Unknown, -1); // initialize textures
        cmd.ClearRenderTarget(true, true, Color.clear, 0.0f);
        cmd.SetRenderTarget(_RT_Positions_B, 0, CubemapFace.Unknown, -1); // initialize textures
        cmd.ClearRenderTarget(true, true, Color.clear, 0.0f);
        cmd.SetRenderTarget(_RT_Normals_A, 0, CubemapFace.Unknown, -1); // initialize textures
        cmd.ClearRenderTarget(true, true, Color.clear, 0.0f);

        // Seeding writes positions and normals together as two color targets across all slices,
        // depth-tested against the depth buffer of positions A.
        cmd.SetRenderTarget(new RenderTargetIdentifier[] { _RT_Positions_A, _RT_Normals_A }, _RT_Positions_A, 0, CubemapFace.Unknown, -1);
        cmd.SetGlobalVector("_Resolution", math.float4(res.x, res.y, res.z, 1));
        // The projection is built so that GetGPUProjectionMatrix turns it back into identity. On
        // non-OpenGLCore devices identity becomes c1.y -1, c2.z -2, c3.z 1, and dividing those
        // rows and adding 0.5 restores identity. After Unity's platform conversion of the
        // projection, trn alone therefore decides clip space.
        cmd.SetViewProjectionMatrices(trn, GetInverseGPUProjectionMatrix(Unity.Mathematics.float4x4.identity, true));


        // Defaults to binary separable flooding and writes that choice back to the component's
        // fields, so it persists for later frames.
        if (!binary && !seperable && !expensive) binary = seperable = true;

        // These keywords are set on the shared material at once rather than recorded in the
        // buffer. The buffer runs before this method returns, so it sees the states set here.
        if (clip) UniverseRendererFeatures.sdfVoxelizerJFA.EnableKeyword("_CLIP_ON");
        else UniverseRendererFeatures.sdfVoxelizerJFA.DisableKeyword("_CLIP_ON");
        if (discard) UniverseRendererFeatures.sdfVoxelizerJFA.EnableKeyword("_DISCARD_ON");
        else UniverseRendererFeatures.sdfVoxelizerJFA.DisableKeyword("_DISCARD_ON");


        // shader variants
        if (binary) UniverseRendererFeatures.sdfVoxelizerJFA.EnableKeyword("_BINARY_ON");
        else UniverseRendererFeatures.sdfVoxelizerJFA.DisableKeyword("_BINARY_ON");
        if (seperable) UniverseRendererFeatures.sdfVoxelizerJFA.EnableKeyword("_SEPARABLE_ON");
        else UniverseRendererFeatures.sdfVoxelizerJFA.DisableKeyword("_SEPARABLE_ON");


        // Scatter and gather are forced off when full skips the flood.
        if (scatter && !full) UniverseRendererFeatures.sdfVoxelizerJFA.EnableKeyword("_SCATTER_ON");
        else UniverseRendererFeatures.sdfVoxelizerJFA.DisableKeyword("_SCATTER_ON");
        if (gather && !full) UniverseRendererFeatures.sdfVoxelizerJFA.EnableKeyword("_GATHER_ON");
        else UniverseRendererFeatures.sdfVoxelizerJFA.DisableKeyword("_GATHER_ON");

        // draw calls for base depth
        cmd.SetInstanceMultiplier((uint)math.ceil(res.z));

        // draw based on renderers



        for (int i = 0; i < src.Length; i++)
        {
            if (clip) UniverseRendererFeatures.sdfVoxelizerJFA.EnableKeyword("_CLIP_ON");
            else UniverseRendererFeatures.sdfVoxelizerJFA.DisableKeyword("_CLIP_ON");

            // Each enabled primitive type is a separate pass of the voxelizer material over the
            // appended submesh, with voxel_Conservative set just before it. The instance
            // multiplier set above repeats each draw res.z times, once for each array slice.
            if (triangles)
            {
                cmd.SetGlobalInt("voxel_Conservative", conservativeTriangles ? 1 : 0);
                cmd.DrawRenderer(src[i].rnd, UniverseRendererFeatures.sdfVoxelizerJFA, src[i].ind, 1); // shade triangles
            }
            if (lines)
            {
                cmd.SetGlobalInt("voxel_Conservative", conservativeLines ? 1 : 0);
                cmd.DrawRenderer(src[i].rnd, UniverseRendererFeatures.sdfVoxelizerJFA, src[i].ind, 2); // shade lines
            }
            if (points)
            {
                cmd.SetGlobalInt("voxel_Conservative", conservativePoints ? 1 : 0);
                cmd.DrawRenderer(src[i].rnd, UniverseRendererFeatures.sdfVoxelizerJFA, src[i].ind, 3); // shade points
            }


            // Pass 6 runs for each renderer after that renderer's primitive passes.
            if (cheap) cmd.DrawRenderer(src[i].rnd, UniverseRendererFeatures.sdfVoxelizerJFA, src[i].ind, 6); // cheap overlap pass
        }

        // jfa seeds
        var ti = 0;

        // ti counts flood passes: each pass reads the target matching the current parity and
        // writes the other. For example, pass 1 reads A and writes B, and pass 2 reads B and
        // writes A.
        if (!full)
        {
            if (seperable)
            {
                if (binary)
                {
                    // Each iteration floods x, then y, then z when clip is set, at one offset;
                    // with logSteps 6 and steps 8 the offsets are 32, 16, 8, 4, 2, 1, 32, 16.
                    for (int i = 0; i < steps; i++)
                    {
                        cmd.SetGlobalVector("voxel_JFAAdd", math.float4(math.exp2(logSteps - 1 - i % logSteps), 0, 0, 0));
                        cmd.SetGlobalTexture("voxel_PositionsSource", (ti % 2 == 0) ? _RT_Positions_A : _RT_Positions_B);
                        cmd.SetRenderTarget((++ti % 2 == 0) ? RB0 : RB1, 0, CubemapFace.Unknown, -1);
                        // Pass 4 is a procedural triangle of three vertices, drawn under the res.z
                        // instance multiplier with all slices of the target bound.
                        cmd.DrawProcedural(Matrix4x4.identity, UniverseRendererFeatures.sdfVoxelizerJFA, 4, MeshTopology.Triangles, 3);

                        cmd.SetGlobalVector("voxel_JFAAdd", math.float4(0, math.exp2(logSteps - 1 - i % logSteps), 0, 0));
                        cmd.SetGlobalTexture("voxel_PositionsSource", (ti % 2 == 0) ? _RT_Positions_A : _RT_Positions_B);
                        cmd.SetRenderTarget((++ti % 2 == 0) ? RB0 : RB1, 0, CubemapFace.Unknown, -1);
                        cmd.DrawProcedural(Matrix4x4.identity, UniverseRendererFeatures.sdfVoxelizerJFA, 4, MeshTopology.Triangles, 3);

                        if (clip)
                        {
                            cmd.SetGlobalVector("voxel_JFAAdd", math.float4(0, 0, math.exp2(logSteps - 1 - i % logSteps), 0));
                            cmd.SetGlobalTexture("voxel_PositionsSource", (ti % 2 == 0) ? _RT_Positions_A : _RT_Positions_B);
                            cmd.SetRenderTarget((++ti % 2 == 0) ? RB0 : RB1, 0, CubemapFace.Unknown, -1);
                            cmd.DrawProcedural(Matrix4x4.identity, UniverseRendererFeatures.sdfVoxelizerJFA, 4, MeshTopology.Triangles, 3);
                        }
                    }
                }
                else
                {
                    // Non-binary separable mode floods each axis once with step 1 and passes the
                    // axis length in w, e.g. res.x for the x pass.
                    cmd.SetGlobalVector("voxel_JFAAdd", math.float4(1, 0, 0, res.x));
                    cmd.SetGlobalTexture("voxel_PositionsSource", (ti % 2 == 0) ? _RT_Positions_A : _RT_Positions_B);
                    cmd.SetRenderTarget((++ti % 2 == 0) ? RB0 : RB1, 0, CubemapFace.Unknown, -1);
                    cmd.DrawProcedural(Matrix4x4.identity, UniverseRendererFeatures.sdfVoxelizerJFA, 4, MeshTopology.Triangles, 3);

                    cmd.SetGlobalVector("voxel_JFAAdd", math.float4(0, 1, 0, res.y));
                    cmd.SetGlobalTexture("voxel_PositionsSource", (ti % 2 == 0) ? _RT_Positions_A : _RT_Positions_B);
                    cmd.SetRenderTarget((++ti % 2 == 0) ? RB0 : RB1, 0, CubemapFace.Unknown, -1);
                    cmd.DrawProcedural(Matrix4x4.identity, UniverseRendererFeatures.sdfVoxelizerJFA, 4, MeshTopology.Triangles, 3);

                    if (clip)
                    {
                        cmd.SetGlobalVector("voxel_JFAAdd", math.float4(0, 0, 1, res.z));
                        cmd.SetGlobalTexture("voxel_PositionsSource", (ti % 2 == 0) ? _RT_Positions_A : _RT_Positions_B);
                        cmd.SetRenderTarget((++ti % 2 == 0) ? RB0 : RB1, 0, CubemapFace.Unknown, -1);
                        cmd.DrawProcedural(Matrix4x4.identity, UniverseRendererFeatures.sdfVoxelizerJFA, 4, MeshTopology.Triangles, 3);
                    }
                }
            }
            else if (binary)
            {
                // Binary non-separable mode floods all three axes at once, using the same halving
                // offset each iteration and one pass per iteration.
                for (int i = 0; i < steps; i++)
                {
                    cmd.SetGlobalVector("voxel_JFAAdd", math.float4(
                        math.exp2(logSteps - 1 - i % logSteps),
                        math.exp2(logSteps - 1 - i % logSteps),
                        math.exp2(logSteps - 1 - i % logSteps), 0));
                    cmd.SetGlobalTexture("voxel_PositionsSource", (ti % 2 == 0) ? _RT_Positions_A : _RT_Positions_B);
                    cmd.SetRenderTarget((++ti % 2 == 0) ? RB0 : RB1, 0, CubemapFace.Unknown, -1);
                    cmd.DrawProcedural(Matrix4x4.identity, UniverseRendererFeatures.sdfVoxelizerJFA, 4, MeshTopology.Triangles, 3);
                }
            }
            else
            {
                // The remaining mode, expensive alone, does one pass with unit offsets on all axes
                // and zero in w.
                cmd.SetGlobalVector("voxel_JFAAdd", math.float4(1, 1, 1, 0));
                cmd.SetGlobalTexture("voxel_PositionsSource", (ti % 2 == 0) ? _RT_Positions_A : _RT_Positions_B);
                cmd.SetRenderTarget((++ti % 2 == 0) ? RB0 : RB1, 0, CubemapFace.Unknown, -1);
                cmd.DrawProcedural(Matrix4x4.identity, UniverseRendererFeatures.sdfVoxelizerJFA, 4, MeshTopology.Triangles, 3);
            }
        }


        // final pass
        cmd.SetGlobalTexture("voxel_PositionsSource", (ti % 2 == 0) ? _RT_Positions_A : _RT_Positions_B);
        // The positions source is whichever target the last flood pass wrote, chosen by the parity
        // of ti. When full is set, ti stays 0 and the raw seeds in positions A are read. Normals
        // come straight from seeding.
        cmd.SetGlobalTexture("voxel_NormalsSource", _RT_Normals_A);
        cmd.SetRenderTarget(dst.txt, 0, CubemapFace.Unknown, -1);
        // Pass 5 resolves into every slice of the 3D destination.
        cmd.DrawProcedural(Matrix4x4.identity, UniverseRendererFeatures.sdfVoxelizerJFA, 5, MeshTopology.Triangles, 3);

        // The signing pass draws each appended submesh again into the destination, still under the
        // res.z instance multiplier.
        if (signed)
        {
            for (int i = 0; i < src.Length; i++)
            {
                // signing pass
                cmd.DrawRenderer(src[i].rnd, UniverseRendererFeatures.cloakSigningPass, src[i].ind, 0);
            }
        }

        // The multiplier is restored to 1, the temporaries are released after their last use, and
        // then the buffer runs at once.
        cmd.SetInstanceMultiplier(1);
        cmd.ReleaseTemporaryRT(_RT_Positions_A);
        cmd.ReleaseTemporaryRT(_RT_Positions_B);
        cmd.ReleaseTemporaryRT(_RT_Normals_A);
        Graphics.ExecuteCommandBuffer(cmd);
    }

    /// <summary>
    /// Converts an OpenGL-style projection to device form. It flips y when rendering into a
    /// texture, and it maps z as -z/2 + 0.5 on non-OpenGLCore devices or negates z on OpenGLCore;
    /// e.g. z -1 becomes 1 and z 1 becomes 0.
    /// </summary>
    static float4x4 GetGPUProjectionMatrix(float4x4 mat, bool renderIntoTexture)
    {
        mat.c0 /= float4(1, renderIntoTexture ? -1 : 1, (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? -1 : -2, 1);
        mat.c1 /= float4(1, renderIntoTexture ? -1 : 1, (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? -1 : -2, 1);
        mat.c2 /= float4(1, renderIntoTexture ? -1 : 1, (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? -1 : -2, 1);
        mat.c3 /= float4(1, renderIntoTexture ? -1 : 1, (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? -1 : -2, 1);
        mat.c3.z += (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? 0.0f : 0.5f;
        return mat;
    }

    /// <summary>
    /// Exact inverse of the method above: it removes the offset first, then multiplies the rows
    /// that method divided.
    /// </summary>
    static float4x4 GetInverseGPUProjectionMatrix(float4x4 mat, bool renderIntoTexture)
    {
        mat.c3.z -= (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? 0.0f : 0.5f;
        mat.c0 *= float4(1, renderIntoTexture ? -1 : 1, (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? -1 : -2, 1);
        mat.c1 *= float4(1, renderIntoTexture ? -1 : 1, (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? -1 : -2, 1);
        mat.c2 *= float4(1, renderIntoTexture ? -1 : 1, (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? -1 : -2, 1);
        mat.c3 *= float4(1, renderIntoTexture ? -1 : 1, (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore) ? -1 : -2, 1);
        return mat;
    }

    /// <summary>
    /// Revoxelizes in every frame the effect is active, then rebuilds the property block and hands
    /// it to the cube draw and the renderers.
    /// </summary>
    void Update()
    {

        if (cloakify != 0.0f) Voxelize();

        if(propertyBlock == null) propertyBlock = new MaterialPropertyBlock();

        propertyBlock.Clear();

        propertyBlock.SetTexture("_Voxels", voxels);

        time += Time.deltaTime * speed;

        // World positions of the eight corners of the transform's unit cube; only their heights
        // are used, to find the box's world y range.
        var ex1 = float3(transform.TransformPoint(math.float3(-0.5f, -0.5f, -0.5f)));
        var ex2 = float3(transform.TransformPoint(math.float3(0.5f, -0.5f, -0.5f)));
        var ex3 = float3(transform.TransformPoint(math.float3(-0.5f, 0.5f, -0.5f)));
        var ex4 = float3(transform.TransformPoint(math.float3(0.5f, 0.5f, -0.5f)));
        var ex5 = float3(transform.TransformPoint(math.float3(-0.5f, -0.5f, 0.5f)));
        var ex6 = float3(transform.TransformPoint(math.float3(0.5f, -0.5f, 0.5f)));
        var ex7 = float3(transform.TransformPoint(math.float3(-0.5f, 0.5f, 0.5f)));
        var ex8 = float3(transform.TransformPoint(math.float3(0.5f, 0.5f, 0.5f)));

        float yMin = math.min(math.min(math.min(ex1.y, ex2.y), math.min(ex3.y, ex4.y)), math.min(math.min(ex5.y, ex6.y), math.min(ex7.y, ex8.y)));
        float yMax = math.max(math.max(math.max(ex1.y, ex2.y), math.max(ex3.y, ex4.y)), math.max(math.max(ex5.y, ex6.y), math.max(ex7.y, ex8.y)));

        // Height ramp v = x*h + y; for positive cloakify, v = 2*cloakify - (h - yMin)/(yMax -
        // yMin). E.g. yMin 0, yMax 2 and cloakify 0.5 give x -0.5 and y 1, so v is 1 at the bottom
        // and 0 at the top. A negative cloakify reverses the slope: v = (h - yMin)/(yMax - yMin) -
        // 2*cloakify - 1.
        propertyBlock.SetVector("_Cloakification", float4(
            (1.0f / (yMin - yMax)) * Mathf.Sign(cloakify),
            ((cloakify * 2.0f - (yMin / (yMin - yMax))) * Mathf.Sign(cloakify)) + ((Mathf.Sign(cloakify) * 0.5f) - 0.5f),
            cloakify, 1
        ));

        propertyBlock.SetFloat("_CloakTime", time);
        propertyBlock.SetFloat("_CloakAmplitude", amplitude);
        propertyBlock.SetFloat("_CloakScale", scaling);
        propertyBlock.SetColor("_CloakColor", new Color(color.r, color.g, color.b, color.a / thickness));
        propertyBlock.SetVector("_CloakPivot", pivot ? float4(pivot.position, 0) * (1.0f - translationSpeed) : float4(transform.position, 0) * (1.0f - translationSpeed));
        // A fixed voxel range of 0 to 1 on every axis.
        propertyBlock.SetVector("_VoxelsMini", Vector4.zero);
        propertyBlock.SetVector("_VoxelsMaxi", Vector4.one);

        if (noise) propertyBlock.SetTexture("_CloakNoise", noise);


        // Same box Voxelize uses. Scaling the bounds by size maps a -0.5..0.5 cube onto them,
        // matching trn, which used extents to map the box to -1..1.
        Matrix4x4 m;
        if (automaticBounds && (claokRenderers.Length > 0) && claokRenderers[0].renderer != null && claokRenderers[0].renderer is SkinnedMeshRenderer smr)
        {
            m = smr.rootBone.localToWorldMatrix * Matrix4x4.TRS(smr.localBounds.center, Quaternion.identity, smr.localBounds.size);
        }
        else m = transform.localToWorldMatrix;

        // Draws the cube for all cameras on layer 0, using submesh 0 and carrying the property
        // block.
        if (cloakify != 0.0f) Graphics.DrawMesh(UniverseRendererFeatures.cube, m, cheapMaterial ? UniverseRendererFeatures.cloakCheapBoss : UniverseRendererFeatures.cloak, 0, null, 0, propertyBlock);

        // Every listed renderer gets the same values, so its transition materials see the same
        // voxels and ramp as the cube.
        for (int i = 0; i < claokRenderers.Length; i++)
        {
            claokRenderers[i].renderer.SetPropertyBlock(propertyBlock);
        }

        // Same ramp formula, driven by cloakifyRoots. It is written after the block was given to
        // the draw and the renderers, and the Clear at the start of the next Update resets it.
        propertyBlock.SetVector("_Cloakification", float4(
            (1.0f / (yMin - yMax)) * Mathf.Sign(cloakifyRoots),
            ((cloakifyRoots * 2.0f - (yMin / (yMin - yMax))) * Mathf.Sign(cloakifyRoots)) + ((Mathf.Sign(cloakifyRoots) * 0.5f) - 0.5f),
            cloakifyRoots, 1
        ));


    }

    /// <summary>
    /// Shows the unit cube used as the voxel box when automatic bounds are off.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        var mat = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
        Gizmos.matrix = mat;
    }
}
