/*
 * Builds and binds four 3D spherical-harmonic textures holding indirect lighting for several chart
 * volumes packed into one atlas. Atlas copies each chart's cached data block by block into the
 * textures. For on-demand atlases the textures are fetched instead through an Addressables loader,
 * keyed by this object's name. Index tags every renderer in a chart's scenes with that chart's
 * number through its realtime lightmap fields. SetProperties publishes the textures, per-chart
 * transforms and bounds as global shader state and stores the atlas in the static current field.
 */
using System;
using System.Collections.Generic;
using Welbelor.AssetManagement;
using Welbelor.DynamicLoading;
using Welbelor.Fx;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class IndirectAtlas : MonoBehaviour
{
    /// <summary>
    /// AlwaysLoaded makes SetCulling, PreloadTextures and UnloadTextures(loader) do nothing;
    /// LoadOnDemand skips generation in Init.
    /// </summary>
    public IndirectLoadBehaviour loadBehaviour = IndirectLoadBehaviour.AlwaysLoaded;
    /// <summary>
    /// Atlas size in texels; Atlas divides x by 4 and x times y by 16 to count compressed blocks,
    /// so x and y are expected to be multiples of 4.
    /// </summary>
    public int3 resolution;
    /// <summary>
    /// When set, SetProperties enables the INDIRECTVOLUME_UNSIGNED shader keyword.
    /// </summary>
    public bool newShit;
    public IndirectChart[] charts;
    /// <summary>
    /// bc6h0 always uses BC6H; bc6h1 to bc6h3 use DXT1 when ratioCompression is set and BC6H
    /// otherwise.
    /// </summary>
    public Texture3D bc6h0, bc6h1, bc6h2, bc6h3;
    /// <summary>
    /// Bound in place of every harmonics texture when SetProperties is called for a warp portal.
    /// </summary>
    public Texture3D clear;
    public bool ratioCompression;
    public bool keepGeneratedAtlases;

    /// <summary>
    /// Created lazily by LoadTextures or LoadTexturesSequential and only cleared, not dropped, by
    /// UnloadTextures, so later loads reuse it.
    /// </summary>
    private AddressablesAssetGroupLoader<Texture3D> loader;

    /// <summary>
    /// Addressables keys of the four textures, bc6h0- to bc6h3- followed by this object's name.
    /// </summary>
    private string[] _atlasAddresses = new string[4];

    /// <summary>
    /// The length of 32 caps how many charts SetProperties can fill; slots past the last chart stay
    /// zero.
    /// </summary>
    private Matrix4x4[] worldToIndirect = new Matrix4x4[32];
    private Matrix4x4[] indirectToWorld = new Matrix4x4[32];

    private Vector4[]
        indirectMins = new Vector4[32],
        IndirectMaxs = new Vector4[32];

    // called first
    private void Awake()
    {
        Init();
    }

    public void Init()
    {
        // && binds tighter than ||, so generation is skipped when an existing bc6h0 is to be kept,
        // and always for on-demand atlases.
        if (bc6h0 != null && keepGeneratedAtlases || loadBehaviour == IndirectLoadBehaviour.LoadOnDemand)
        {
            SceneActivator.SleepUntilScenesLoaded(this);
        }
        else
        {
            // Called without saveObjects, so the textures get DontSave and are rebuilt on each
            // Init.
            Atlas();
            SceneActivator.SleepUntilScenesLoaded(this);
        }
    }

    public void RetryIndex()
    {
        //Resolve GuidReference again
        for (int i = 0; i < charts.Length; i++)
        {
            // Revalidating every reference first lets stale cached targets resolve again before
            // tagging.
            foreach (GuidReference gr in charts[i].scenes)
            {
                gr.RevalidateCachedReference();
            }
        }

        Index();
    }

    /// <summary>
    /// Set after the first play-mode SetProperties so matrices are built once; Start resets it.
    /// </summary>
    [NonSerialized]
    private bool _calculatedMatrices = false;

    private void Start()
    {
        _calculatedMatrices = false;
        Index();
    }

    private void OnDestroy()
    {
        if (loadBehaviour == IndirectLoadBehaviour.LoadOnDemand)
        {
            loader?.Clear();
        }
    }


    [ContextMenu("Index")]
    private void Index()
    {
        // Collects each setup once, so AssignIndirectLightRoots and the event subscription run
        // once per setup per call even when several scene roots share it.
        List<DynamicSceneLoadingSetup> touchedSetups = new();

        for (int ic = 0; ic < charts.Length; ic++)
        foreach (GuidReference gr in charts[ic].scenes)
        {
            GameObject sceneObj = gr.gameObject;
            if (sceneObj != null)
            {
                // Includes inactive children, so renderers enabled later are already tagged.
                ApplyIndices(ic, sceneObj.GetComponentsInChildren<Renderer>(true));

                // Renderers returned by ForceIndirectIndexSet get the same chart, wherever they
                // live.
                foreach (ForceIndirectIndexSet frix in sceneObj.GetComponentsInChildren<ForceIndirectIndexSet>(true))
                {
                    ApplyIndices(ic, frix.GetRenderers());
                }

                if (Application.isPlaying)
                {
                    DynamicSceneLoadingSetup setup = sceneObj.GetComponentInParent<DynamicSceneLoadingSetup>();
                    if (setup != null)
                    {
                        if (!touchedSetups.Contains(setup))
                            touchedSetups.Add(setup);

                        setup.AddIndirectLightRoot(sceneObj);
                    }
                }
            }
        }

        foreach (DynamicSceneLoadingSetup setup in touchedSetups)
        {
            setup.AssignIndirectLightRoots();
            // Scene parts the setup instantiates later are tagged in
            // HandleDynamicScenePartInstantiated.
            setup.OnScenePartInstantiated += HandleDynamicScenePartInstantiated;
        }
    }

    /// <summary>
    /// Stores chartIndex + 1 in the z of the scale-offset with lightmap index 0, so chart 0 is
    /// written as 1 and chart 2 as 3; x and y stay 1.
    /// </summary>
    private void ApplyIndices(int chartIndex, Renderer[] renderers)
    {
        foreach (Renderer rend in renderers)
        {
            rend.realtimeLightmapIndex = 0;
            rend.realtimeLightmapScaleOffset = new Vector4(1.0f, 1.0f, chartIndex + 1, 0.0f);
        }
    }

    private void HandleDynamicScenePartInstantiated(GameObject scenePartObj, Transform root)
    {
        DynamicScenePart part = scenePartObj.GetComponent<DynamicScenePart>();
        if (part != null)
        {
            // Parts under a root no chart references get -1 and stay untagged.
            int chartIndex = FindChartIndexContaining(root.gameObject);
            if (chartIndex >= 0)
                ApplyIndices(chartIndex, part.Renderers);
        }
    }

    private int FindChartIndexContaining(GameObject sceneObj)
    {
        for (int i = 0; i < charts.Length; i++)
        {
            foreach (GuidReference gr in charts[i].scenes)
            {
                // The first chart that references the object wins; null references never match.
                if (gr.gameObject == sceneObj && gr.gameObject != null)
                    return i;
            }
        }

        return -1;
    }

    [ContextMenu("Atlas")]
    private void Atlas(bool saveObjects = false)
    {
        // One compressed block covers 4 x 4 texels of one slice; numChartRes holds block strides
        // for x, rows and slices, plus the total in w. For resolution (64, 64, 16) that is (1, 16,
        // 256, 4096).
        int3 chartRes = new int3(4, 4, 1);
        int4 numChartRes = new int4(1, resolution.x / chartRes.x, resolution.x * resolution.y / (chartRes.x * chartRes.y), resolution.x * resolution.y * resolution.z / (chartRes.x * chartRes.y));

        // A BC6H block is 16 bytes, the size of a float4, so each element is one whole compressed
        // block copied as raw data.
        float4[]
            atlasBuff0 = new float4[numChartRes.w],
            atlasBuff1 = new float4[numChartRes.w],
            atlasBuff2 = new float4[numChartRes.w],
            atlasBuff3 = new float4[numChartRes.w];


        // A DXT1 block is 8 bytes, the size of a float2, so these hold one block per element for
        // the ratio-compressed textures.
        float2[]
            ratioBuff1 = new float2[numChartRes.w],
            ratioBuff2 = new float2[numChartRes.w],
            ratioBuff3 = new float2[numChartRes.w];

        // stop tearing your beautiful textures, if they were even saved
        if (bc6h0)
            DestroyImmediate(bc6h0);
        if (bc6h1)
            DestroyImmediate(bc6h1);
        if (bc6h2)
            DestroyImmediate(bc6h2);
        if (bc6h3)
            DestroyImmediate(bc6h3);


        bc6h0 = new Texture3D(resolution.x, resolution.y, resolution.z, TextureFormat.BC6H, false);
        if (ratioCompression)
        {
            bc6h1 = new Texture3D(resolution.x, resolution.y, resolution.z, TextureFormat.DXT1, false);
            bc6h2 = new Texture3D(resolution.x, resolution.y, resolution.z, TextureFormat.DXT1, false);
            bc6h3 = new Texture3D(resolution.x, resolution.y, resolution.z, TextureFormat.DXT1, false);
        }
        else
        {
            bc6h1 = new Texture3D(resolution.x, resolution.y, resolution.z, TextureFormat.BC6H, false);
            bc6h2 = new Texture3D(resolution.x, resolution.y, resolution.z, TextureFormat.BC6H, false);
            bc6h3 = new Texture3D(resolution.x, resolution.y, resolution.z, TextureFormat.BC6H, false);
        }


        foreach (IndirectChart c in charts)
        {
            // Blocks of charts without a cache keep the zero the buffers started with.
            if (c.cache == null)
                continue;

            NativeArray<float4> _sh0 = c.cache.sh0.GetPixelData<float4>(0);
            NativeArray<float4> _sh1x = c.cache.sh1x.GetPixelData<float4>(0);
            NativeArray<float4> _sh1y = c.cache.sh1y.GetPixelData<float4>(0);
            NativeArray<float4> _sh1z = c.cache.sh1z.GetPixelData<float4>(0);

            // The same sh1 textures are viewed again as 8-byte elements, so j walks DXT1-sized
            // blocks in the ratio path.
            NativeArray<float2> _sh1xRatio = c.cache.sh1x.GetPixelData<float2>(0);
            NativeArray<float2> _sh1yRatio = c.cache.sh1y.GetPixelData<float2>(0);
            NativeArray<float2> _sh1zRatio = c.cache.sh1z.GetPixelData<float2>(0);

            // What we currently blit begins at a "chart index" and not at pixel level.
            //Every sample calculated is put exactly 16 pixels apart from the prior one, in every axis.
            int3 chartPixel = (c.viewport / chartRes) * numChartRes.xyz;
            // Start and end offsets of the viewport per axis, already multiplied by the strides.
            // With atlas (64, 64, 16), viewport (8, 4, 2) and chart resolution (16, 8, 3): start
            // (2, 16, 512), end (6, 48, 1280).
            int3 chartPixels = chartPixel + (c.resolution / chartRes) * numChartRes.xyz;

            // j reads the cache in order, one block per step, so the cache must store its blocks x
            // first, then rows, then slices.
            int j = 0;
            // we will split our block of memory into 16 chunks, 1 for every sample.
            // this is how we can blow up our "chart space" to "atlas space" without modifying the data internally.
            for (int z = chartPixel.z; z < chartPixels.z; z += numChartRes.z)
            for (int y = chartPixel.y + z; y < chartPixels.y + z; y += numChartRes.y)
            for (int x = chartPixel.x + y; x < chartPixels.x + y; x += numChartRes.x)
            {
                // x already sums column, row and slice offsets: in the example the first block
                // lands at 2 + 16 + 512 = 530 and the chart fills 4 x 2 x 3 = 24 blocks.
                atlasBuff0[x] = _sh0[j];
                // In ratio mode atlasBuff1 to 3 stay zero and unused; otherwise the ratio buffers
                // do.
                if (ratioCompression)
                {
                    ratioBuff1[x] = _sh1xRatio[j];
                    ratioBuff2[x] = _sh1yRatio[j];
                    ratioBuff3[x] = _sh1zRatio[j];
                }
                else
                {
                    atlasBuff1[x] = _sh1x[j];
                    atlasBuff2[x] = _sh1y[j];
                    atlasBuff3[x] = _sh1z[j];
                }

                j++;
            }
        }

        // Each buffer holds numChartRes.w blocks, matching its texture's byte size.
        bc6h0.SetPixelData(atlasBuff0, 0);
        if (ratioCompression)
        {
            bc6h1.SetPixelData(ratioBuff1, 0);
            bc6h2.SetPixelData(ratioBuff2, 0);
            bc6h3.SetPixelData(ratioBuff3, 0);
        }
        else
        {
            bc6h1.SetPixelData(atlasBuff1, 0);
            bc6h2.SetPixelData(atlasBuff2, 0);
            bc6h3.SetPixelData(atlasBuff3, 0);
        }

        // No mip update, and makeNoLongerReadable frees the CPU copy, so the textures can't be
        // read back or rewritten afterwards.
        bc6h0.Apply(false, true);
        bc6h1.Apply(false, true);
        bc6h2.Apply(false, true);
        bc6h3.Apply(false, true);
        
        // DontSave keeps generated textures out of the saved scene unless saveObjects is passed.
        if (!saveObjects)
        {
            bc6h0.hideFlags = bc6h1.hideFlags = bc6h2.hideFlags = bc6h3.hideFlags = HideFlags.DontSave;
        }
    }


    /// <summary>
    /// Culling in loads the four textures; culling out clears the loader and drops the references.
    /// </summary>
    public void SetCulling(bool culledIn)
    {
        if (loadBehaviour == IndirectLoadBehaviour.AlwaysLoaded)
            return;
        
        if (culledIn)
        {
            LoadTextures();
        }
        else
        {
            UnloadTextures();
        }
    }
    
    /// <summary>
    /// LoadNext starts the first texture and each success handler starts the next, until the loader
    /// raises OnDone.
    /// </summary>
    private void LoadTexturesSequential()
    {
        // The loader should always be null if unloadTextures has been called properly,
        // but I leave this null safety structure here for asynchronous loading behavior
        if (loader == null)
        {
            // Handlers attach only when the loader is created, so a reused loader keeps the first
            // set.
            loader = new AddressablesAssetGroupLoader<Texture3D>();
            loader.OnSingleSuccess += Loader_OnSingleSuccess;
            loader.OnDone += Loader_OnDone;
            loader.OnSingleFailure += Loader_OnSingleFailure;
        }

        // For now we are using hardcoded indices, but once we change atlasing to
        // choose 1,2 or 4 atlases, we can loop over an array
        loader.RegisterAsset("bc6h0-" + name);
        loader.RegisterAsset("bc6h1-" + name);
        loader.RegisterAsset("bc6h2-" + name);
        loader.RegisterAsset("bc6h3-" + name);

        loader.LoadNext(); // Start loading the first asset to kick of the cascade
    }

    private void Loader_OnSingleSuccess(string obj)
    {
        loader. LoadNext(); // Start loading the next asset
    }


    /// <summary>
    /// Loads the four textures in one batch; Loader_OnDone then copies them into the bc6h fields.
    /// </summary>
    private void LoadTextures()
    {
        // The loader should always be null if unloadTextures has been called properly,
        // but I leave this null safety structure here for asynchronous loading behavior
        if (loader == null)
        {
            loader = new AddressablesAssetGroupLoader<Texture3D>();
            loader.OnDone += Loader_OnDone;
            loader.OnSingleFailure += Loader_OnSingleFailure;

            // Keys are built only with a new loader; a reused loader re-registers the stored ones.
            InitAtlasAddresses();
        }

        for (int i = 0; i < _atlasAddresses.Length; ++i)
        {
            loader.RegisterAsset(_atlasAddresses[i]);
        }

        loader.LoadAll();
    }

    private void InitAtlasAddresses()
    {
        // For now we are using hardcoded indices, but once we change atlasing to
        // choose 1,2 or 4 atlases, we can loop over an array
        _atlasAddresses[0] = "bc6h0-" + name;
        _atlasAddresses[1] = "bc6h1-" + name;
        _atlasAddresses[2] = "bc6h2-" + name;
        _atlasAddresses[3] = "bc6h3-" + name;
    }

    /// <summary>
    /// Shared by multiple atlases, eg. laboratories. Handled by RootSceneProperties,
    /// which keeps track of which atlases are to be loaded for a given scene context
    /// </summary>
    /// <param name="externalLoader"></param>
    public void PreloadTextures(AddressablesAssetGroupLoader<Texture3D> externalLoader)
    {
        // The textures loaded into the external loader are not stored in this atlas's fields here.
        if (loadBehaviour == IndirectLoadBehaviour.AlwaysLoaded)
            return;

        // Keys may still be empty if LoadTextures never ran, so they are built on first use.
        if (string.IsNullOrEmpty(_atlasAddresses[0])) InitAtlasAddresses();

        // Clearing first leaves the shared loader holding only this atlas's four keys.
        externalLoader.Clear();
        for (int i = 0; i < _atlasAddresses.Length; ++i)
        {
            externalLoader.RegisterAsset(_atlasAddresses[i]);
        }

        externalLoader.LoadAll();
    }

    /// <summary>
    /// Shared by multiple atlases, eg. laboratories. Handled by RootSceneProperties,
    /// which keeps track of which atlases are to be loaded for a given scene context
    /// </summary>
    /// <param name="externalLoader"></param>
    public void UnloadTextures(AddressablesAssetGroupLoader<Texture3D> externalLoader)
    {
        if (loadBehaviour == IndirectLoadBehaviour.AlwaysLoaded)
            return;

        externalLoader.Clear();
    }
    
    
    /// <summary>
    /// Unlike the other unload paths it ignores loadBehaviour, so it also drops generated textures.
    /// </summary>
    public void UnloadTextures()
    {
        loader?.Clear();
        bc6h0 = null;
        bc6h1 = null;
        bc6h2 = null;
        bc6h3 = null;
    }

    /// <summary>
    /// Reads back by the same name-based keys that were registered.
    /// </summary>
    private void Loader_OnDone()
    {
        bc6h0 = loader.GetAsset("bc6h0-" + name);
        bc6h1 = loader.GetAsset("bc6h1-" + name);
        bc6h2 = loader.GetAsset("bc6h2-" + name);
        bc6h3 = loader.GetAsset("bc6h3-" + name);
    }


    private void Loader_OnSingleFailure(string address)
    {
    }

    /// <summary>
    /// Cached property IDs spare SetProperties a string lookup per call.
    /// </summary>
    private static readonly int
        Prop_indirectVolume_Harmonics0 = Shader.PropertyToID("indirectVolume_Harmonics0"),
        Prop_indirectVolume_Harmonics1 = Shader.PropertyToID("indirectVolume_Harmonics1"),
        Prop_indirectVolume_Harmonics2 = Shader.PropertyToID("indirectVolume_Harmonics2"),
        Prop_indirectVolume_Harmonics3 = Shader.PropertyToID("indirectVolume_Harmonics3"),
        Prop_indirectVolume_Harmonics4 = Shader.PropertyToID("indirectVolume_Harmonics4"),
        Prop_indirectVolume_Harmonics5 = Shader.PropertyToID("indirectVolume_Harmonics5"),
        Prop_indirectVolume_Harmonics6 = Shader.PropertyToID("indirectVolume_Harmonics6"),
        Prop_indirectVolume_IndirectToWorlds = Shader.PropertyToID("indirectVolume_IndirectToWorlds"),
        Prop_indirectVolume_WorldToIndirects = Shader.PropertyToID("indirectVolume_WorldToIndirects"),
        Prop_indirectVolume_IndirectMins = Shader.PropertyToID("indirectVolume_IndirectMins"),
        Prop_indirectVolume_IndirectMaxs = Shader.PropertyToID("indirectVolume_IndirectMaxs"),
        Prop_indirectVolume_Resolution = Shader.PropertyToID("indirectVolume_Resolution");

    /// <summary>
    /// Harmonics slots 4 to 6 reuse bc6h1 to bc6h3, so seven slots come from four textures; a warp
    /// portal with clear set gets clear in all seven.
    /// </summary>
    public void SetProperties(bool isWarpPortal = false)
    {
        if (isWarpPortal && clear)
        {
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics0, clear);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics1, clear);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics2, clear);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics3, clear);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics4, clear);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics5, clear);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics6, clear);
        }
        else
        {
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics0, bc6h0);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics1, bc6h1);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics2, bc6h2);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics3, bc6h3);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics4, bc6h1);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics5, bc6h2);
            Shader.SetGlobalTexture(Prop_indirectVolume_Harmonics6, bc6h3);
        }
        // Both keywords reset on every call so an atlas without newShit doesn't inherit UNSIGNED;
        // SIGNED is never enabled here.
        Shader.DisableKeyword("INDIRECTVOLUME_SIGNED");
        Shader.DisableKeyword("INDIRECTVOLUME_UNSIGNED");

        if (newShit)
        {
            Shader.EnableKeyword("INDIRECTVOLUME_UNSIGNED");
        }

        // In edit mode matrices are rebuilt each call so moved charts update; in play mode only
        // once after Start.
        if (!_calculatedMatrices || !Application.isPlaying)
        {
            // Clears all 32 slots so entries from an earlier, larger chart set don't stay bound.
            for (int i = 0; i < 32; ++i)
            {
                worldToIndirect[i] = Matrix4x4.zero;
                indirectToWorld[i] = Matrix4x4.zero;

                indirectMins[i] = Vector4.zero;
                IndirectMaxs[i] = Vector4.zero;
            }

            for (int i = 0; i < charts.Length; ++i)
            {
                IndirectChart c = charts[i];

                // Maps the cube from -1 to 1 onto the chart box: half boxSize as scale, centred at
                // the position plus the rotated boxOffset.
                Matrix4x4 voronoiToWorld = Matrix4x4.TRS(
                    c.transform.position + (c.transform.rotation * c.boxOffset),
                    c.transform.rotation,
                    c.boxSize / 2);

                indirectToWorld[i] = voronoiToWorld;
                // Read right to left: world to cube, then scale (0.5, -0.5, -0.5) and shift 0.5 to
                // reach 0 to 1 with y and z flipped, then into the viewport in atlas UVW. For x
                // with atlas 64, viewport 8, chart 16: cube -1 gives 0.125, cube 1 gives 0.375.
                worldToIndirect[i] =
                    Matrix4x4.TRS(c.viewport / (float3) resolution, Quaternion.identity,
                        c.resolution / (float3) resolution) *
                    Matrix4x4.TRS(math.float3(0.5f, 0.5f, 0.5f), Quaternion.identity, math.float3(0.5f, -0.5f, -0.5f)) *
                    voronoiToWorld.inverse;
                // Bounds are inset half a texel: in that example min x is 8.5 / 64 and max x 23.5
                // / 64.
                indirectMins[i] = math.float4(((float3) c.viewport + 0.5f) / (float3) resolution, 0);
                IndirectMaxs[i] = math.float4(((float3) (c.viewport + c.resolution) - 0.5f) / (float3) resolution, 0);
            }

            if (Application.isPlaying)
            {
                _calculatedMatrices = true;
            }
        }

        Shader.SetGlobalMatrixArray(Prop_indirectVolume_IndirectToWorlds, indirectToWorld);
        Shader.SetGlobalMatrixArray(Prop_indirectVolume_WorldToIndirects, worldToIndirect);

        Shader.SetGlobalVectorArray(Prop_indirectVolume_IndirectMins, indirectMins);
        Shader.SetGlobalVectorArray(Prop_indirectVolume_IndirectMaxs, IndirectMaxs);
        
        Shader.SetGlobalVector(Prop_indirectVolume_Resolution, math.float4(resolution, 0));

        // Points at whichever atlas called SetProperties last.
        current = this;
    }

    void LateUpdate()
    {
        // Re-tags renderers under every chart's scenes like ApplyIndices, without
        // ForceIndirectIndexSet renderers or scene parts.
        if (Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.I))
        {
            for (var i = 0; i < charts.Length; ++i)
            {
                foreach (GuidReference gr in charts[i].scenes)
                {
                    if (gr.gameObject != null)
                    {
                        Renderer[] renderers = gr.gameObject.GetComponentsInChildren<Renderer>(true);
                        foreach (Renderer rend in renderers)
                        {
                            rend.realtimeLightmapIndex = 0;
                            rend.realtimeLightmapScaleOffset = new Vector4(1.0f, 1.0f, i + 1, 0.0f);
                        }
                    }
                }
            }
        }
    }
    
    public static IndirectAtlas current;
}


/// <summary>
/// boxSize is the full box size, halved in SetProperties; viewport and resolution give its corner
/// and size in atlas texels; cache supplies the blocks Atlas copies.
/// </summary>
public class IndirectChart : MonoBehaviour
{
    public Vector3 boxSize, boxOffset;
    public int3 resolution, viewport;
    public GuidReference[] scenes;

    public IndirectLightingCache cache;
}
