/*
 * Drives a height-based cloak transition over a set of meshes and a separate set of root meshes.
 * Each LateUpdate advances a scaled clock. While either cloakify or cloakifyRoots is non-zero and
 * the optional culling object reports itself culled in, RefreshAndRender measures the world-space
 * vertical extent of this transform's unit box and builds one shared MaterialPropertyBlock from
 * it. It applies that block to the cached renderers, queues per-frame transition and cube draws,
 * moves particle collision planes and fades flare stamps. Setup, run from Awake, builds the caches
 * that later methods index in step with meshFilters and roots. When both values return to zero,
 * one last refresh turns particle emission off and the property blocks are cleared.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

/// <summary>
/// ExecuteInEditMode makes Awake and LateUpdate run in the editor as well, so the effect updates
/// without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class CloakifyNew : MonoBehaviour
{
    public MeshFilter[] meshFilters;
    public MeshFilter[] roots;
    [Range(-1, 1)] public float cloakify;
    [Range(-1, 1)] public float cloakifyRoots;
    [Range(0, 1)] public float scaling = 0.5f;
    [Range(0, 1)] public float speed = 2;
    [Range(0, 1)] public float amplitude = 1;
    [ColorUsage(true, true)] public Color color = Color.black;
    public float stampIntensity = 1;
    public Texture3D noise;
    public Transform pivot;
    [Range(0, 1)] public float translationSpeed;
    public int3 resolution;
    public bool useCheap;
    /// <summary>
    /// Sent as _CloakTime; it grows by deltaTime × speed on every LateUpdate, including culled
    /// frames and frames with the effect off, and the shown code never resets it.
    /// </summary>
    float time;
    public CullingObject cullingObject;
    [Range(0, 10)] public float transitionHardness = 1;

    /// <summary>
    /// The voxel texture and the mini/maxi vectors reach the block only when compressed is true and
    /// compressedVoxels is assigned.
    /// </summary>
    public bool compressed;
    public Texture3D compressedVoxels;
    public float4 mini, maxi;

    MaterialPropertyBlock propertyBlock;
    MaterialPropertyBlock flarePropertyBlock;

    static readonly int cloakTimeID = Shader.PropertyToID("_CloakTime");
    static readonly int cloakAmplitudeID = Shader.PropertyToID("_CloakAmplitude");
    static readonly int cloakScaleID = Shader.PropertyToID("_CloakScale");
    static readonly int cloakColorID = Shader.PropertyToID("_CloakColor");
    static readonly int cloakPivotID = Shader.PropertyToID("_CloakPivot");
    static readonly int cloakNoiseID = Shader.PropertyToID("_CloakNoise");
    static readonly int voxelsID = Shader.PropertyToID("_Voxels");
    static readonly int voxelsMiniID = Shader.PropertyToID("_VoxelsMini");
    static readonly int voxelsMaxiID = Shader.PropertyToID("_VoxelsMaxi");
    static readonly int cloakificationID = Shader.PropertyToID("_Cloakification");
    static readonly int dynamicLightmapID = Shader.PropertyToID("unity_DynamicLightmapST");
    static readonly int flareFadeID = Shader.PropertyToID("_FlareFade");

    /// <summary>
    /// Built by Setup; meshRenderers/meshParticles and rootMeshRenderers/rootParticles are indexed
    /// by the same positions as meshFilters and roots, so those arrays must keep their length after
    /// Setup runs.
    /// </summary>
    CloakStamp[] cloakStamps;
    MeshRenderer[] rootMeshRenderers;
    ParticleSystem[] rootParticles;
    MeshRenderer[] meshRenderers;
    ParticleSystem[] meshParticles;

    void Awake()
    {
        Setup();
        this.SleepUntilScenesLoaded();
    }

    void OnDestroy()
    {
        // A voxel texture created at runtime is destroyed together with this component. Assigned assets are left alone.
        if (compressedVoxels != null && Application.isPlaying && compressedVoxels.GetInstanceID() < 0) Destroy(compressedVoxels);
    }

    void Setup()
    {
        meshRenderers = new MeshRenderer[meshFilters.Length];
        meshParticles = new ParticleSystem[meshFilters.Length];
        for (int i = 0, length = meshFilters.Length; i < length; i++)
        {
            MeshFilter meshFilter = meshFilters[i];
            meshRenderers[i] = meshFilter.GetComponent<MeshRenderer>();
            meshParticles[i] = meshFilter.GetComponentNoAlloc<ParticleSystem>();
        }

        List<CloakStamp> cloakStampsList = new();
        // Stamps are gathered from the parent's hierarchy, so transform.parent must exist; stamps
        // without a flare are dropped, walking backwards so RemoveAt never shifts entries still to
        // be checked.
        transform.parent.GetComponentsInChildren(cloakStampsList);
        for (int i = cloakStampsList.Count - 1; i >= 0; i--)
        {
            if (!cloakStampsList[i].flare) cloakStampsList.RemoveAt(i);
        }
        cloakStamps = cloakStampsList.ToArray();

        rootMeshRenderers = new MeshRenderer[roots.Length];
        rootParticles = new ParticleSystem[roots.Length];
        for (int i = 0, length = roots.Length; i < length; i++)
        {
            MeshFilter meshFilter = roots[i];
            rootMeshRenderers[i] = meshFilter.GetComponentNoAlloc<MeshRenderer>();
            rootParticles[i] = meshFilter.GetComponentNoAlloc<ParticleSystem>();
        }
    }

    /// <summary>
    /// Set on every frame that renders with a non-zero value, so only the first frame back at zero
    /// does the cleanup pass.
    /// </summary>
    bool isDirty;

    void LateUpdate()
    {
        propertyBlock ??= new MaterialPropertyBlock();

        time += Time.deltaTime * speed;

        // On the first frame with both values at zero, RefreshAndRender runs once more; this turns
        // emission off and skips the cube and transition draws. Every renderer then gets an empty
        // block and draws with its plain material values.
        if (cloakify == 0 && cloakifyRoots == 0)
        {
            if (isDirty)
            {
                RefreshAndRender();
                ClearPropertyBlocks();
                isDirty = false;
            }

            return;
        }

        // Culled frames render nothing and leave isDirty and the last applied blocks unchanged.
        if (cullingObject && !cullingObject.GetCulledIn())
        {
            return;
        }

        isDirty = true;

        RefreshAndRender();
    }

    /// <summary>
    /// Relies on LateUpdate having created propertyBlock; flare blocks are cleared only if a stamp
    /// update ever created them.
    /// </summary>
    void ClearPropertyBlocks()
    {
        propertyBlock.Clear();
        for (int i = 0, length = meshFilters.Length; i < length; i++)
        {
            meshRenderers[i].SetPropertyBlock(propertyBlock);
        }

        for (int i = 0, length = roots.Length; i < length; i++)
        {
            rootMeshRenderers[i].SetPropertyBlock(propertyBlock);
        }

        if (flarePropertyBlock != null)
        {
            flarePropertyBlock.Clear();
            for (int i = 0, length = cloakStamps.Length; i < length; i++)
            {
                cloakStamps[i].flare.SetPropertyBlock(flarePropertyBlock);
            }
        }
    }

    /// <summary>
    /// Takes the eight corners of the ±0.5 cube through this transform to world space; bottomY and
    /// topY are their lowest and highest Y, which follows any rotation or scale. E.g. scale (2,4,2)
    /// at y = 10 with no rotation gives bottomY 8 and topY 12.
    /// </summary>
    void RefreshAndRender()
    {
        // Now render!

        float3 boundsMin =
            transform.TransformPoint(
                math.float3(-1, -1, -1) / 2f);
        float3 boundsMinX =
            transform.TransformPoint(
                math.float3( 1, -1, -1) / 2f);
        float3 boundsMinZ =
            transform.TransformPoint(
                math.float3(-1, -1,  1) / 2f);
        float3 boundsMinXZ =
            transform.TransformPoint(
                math.float3( 1, -1, 1) / 2f);

        float3 boundsMax =
            transform.TransformPoint(
                math.float3(-1, 1, -1) / 2f);
        float3 boundsMaxX =
            transform.TransformPoint(
                math.float3( 1, 1, -1) / 2f);
        float3 boundsMaxZ =
            transform.TransformPoint(
                math.float3(-1, 1,  1) / 2f);
        float3 boundsMaxXZ =
            transform.TransformPoint(
                math.float3( 1, 1, 1) / 2f);

        float bottomY = math.min(math.min(math.min(boundsMin.y, boundsMinX.y), math.min(boundsMinZ.y, boundsMinXZ.y)), math.min(math.min(boundsMax.y, boundsMaxX.y), math.min(boundsMaxZ.y, boundsMaxXZ.y)));
        float topY = math.max(math.max(math.max(boundsMin.y, boundsMinX.y), math.max(boundsMinZ.y, boundsMinXZ.y)), math.max(math.max(boundsMax.y, boundsMaxX.y), math.max(boundsMaxZ.y, boundsMaxXZ.y)));

        // x and y of _Cloakification form a linear function of world height Y, v = x·Y + y. With t
        // the normalized height, h = transitionHardness and c = cloakify ≥ 0, this gives v = -h·t
        // + (h+1)·c. E.g. h = 1 and c = 0.5 give 1 at the bottom and 0 at the top; c = 0 keeps v ≤
        // 0 and c = 1 keeps v ≥ 1.
        float inverseClampedDegree = transitionHardness / (topY - bottomY);
        float minus = -(transitionHardness + 1) * cloakify - bottomY * inverseClampedDegree;

        propertyBlock.SetFloat(cloakTimeID, time);
        propertyBlock.SetFloat(cloakAmplitudeID, amplitude);
        propertyBlock.SetFloat(cloakScaleID, scaling);
        propertyBlock.SetColor(cloakColorID, color);

        // Uses this object's position when no pivot is set; either one is scaled by (1 -
        // translationSpeed), so translationSpeed 1 sends the zero vector.
        Vector3 pivotPos = transform.position;
        propertyBlock.SetVector(cloakPivotID, pivot
            ? math.float4(pivot.position, 0) * (1 - translationSpeed)
            : math.float4(pivotPos, 0) * (1 - translationSpeed));
        if (noise)
            propertyBlock.SetTexture(cloakNoiseID, noise);

        if (compressed && compressedVoxels)
        {
            propertyBlock.SetTexture(voxelsID, compressedVoxels);
            propertyBlock.SetVector(voxelsMiniID, mini);
            propertyBlock.SetVector(voxelsMaxiID, maxi);
        }

        // For negative c the ramp is mirrored to v = h·t + (h+1)·|c| - h, which sweeps from the
        // top down; z carries |c| in both branches.
        if (cloakify < 0)
        {
            propertyBlock.SetVector(cloakificationID, math.float4(inverseClampedDegree, minus - transitionHardness, -cloakify, 1));
        }
        else
        {
            propertyBlock.SetVector(cloakificationID, math.float4(-inverseClampedDegree, -minus, cloakify, 1));
        }

        // The first renderer's realtime lightmap scale/offset goes into the shared block, so it
        // reaches every renderer and draw that uses it.
        if (meshFilters.Length > 0 && meshFilters[0])
            propertyBlock.SetVector(dynamicLightmapID, meshRenderers[0].realtimeLightmapScaleOffset);

        for (int i = 0, length = meshFilters.Length; i < length; i++)
        {
            MeshRenderer meshRenderer = meshRenderers[i];
            meshRenderer.SetPropertyBlock(propertyBlock);
            // Runs only while 0 < |cloakify| < 1 and both transition materials exist.
            // Graphics.DrawMesh lasts one frame, so the passes are queued again on every refresh:
            // once per submesh and material, for all cameras, with the renderer's shadow mode and
            // its own transform as probe anchor, and without light probes.
            if (UniverseRendererFeatures.cloakTransitionA && UniverseRendererFeatures.cloakTransitionB && math.abs(cloakify) < 1 && cloakify != 0)
            {
                MeshFilter meshFilter = meshFilters[i];
                Mesh mesh = meshFilter.sharedMesh;
                for (int j = 0, subCount = mesh.subMeshCount; j < subCount; j++)
                {
                    Graphics.DrawMesh(mesh, meshRenderer.localToWorldMatrix, UniverseRendererFeatures.cloakTransitionA, meshFilter.gameObject.layer, null, j, propertyBlock, meshRenderer.shadowCastingMode, true, meshFilter.transform, false);
                    Graphics.DrawMesh(mesh, meshRenderer.localToWorldMatrix, UniverseRendererFeatures.cloakTransitionB, meshFilter.gameObject.layer, null, j, propertyBlock, meshRenderer.shadowCastingMode, true, meshFilter.transform, false);
                }
            }

            ParticleSystem particles = meshParticles[i];
            if (particles)
            {
                // Plane 0 sits at lerp(bottomY, topY, c) for c ≥ 0 and at lerp(bottomY, topY, c +
                // 1) for c < 0, so c = 0.25 is a quarter up and c = -0.25 three quarters up.
                // Quaternion (1,0,0,0) is a 180° turn about X for c ≥ 0; c < 0 uses identity.
                Transform plane = particles.collision.GetPlane(0);
                if (plane)
                    plane.SetPositionAndRotation(math.float3(pivotPos.x, math.lerp(bottomY, topY, cloakify + (cloakify < 0 ? 1 : 0)), pivotPos.z),
                        math.quaternion(cloakify < 0 ? 0 : 1, 0, 0, cloakify < 0 ? 1 : 0));
                ParticleSystem.EmissionModule emission = particles.emission;
                emission.enabled = cloakify != 0;
            }
        }

        if (cloakStamps.Length > 0)
        {
            flarePropertyBlock ??= new MaterialPropertyBlock();
            // Built from the roots value r. With t the normalized height, the stamp fade is
            // saturate(4r - 2t - 1) for r > 0 and saturate(2t + 4|r| - 3) for r < 0. E.g. r = 0.5
            // gives 1 at the bottom and 0 at mid height; r = 0 makes x 0 and y -0.5, so every fade
            // is 0.
            float4 stampVar = math.float4(1 / (bottomY - topY) * math.sign(cloakifyRoots), (cloakifyRoots * 2 - (bottomY / (bottomY - topY))) * math.sign(cloakifyRoots) + ((math.sign(cloakifyRoots) * 0.5f) - 0.5f), cloakifyRoots, 1);
            for (int i = 0, length = cloakStamps.Length; i < length; i++)
            {
                CloakStamp cloakStamp = cloakStamps[i];
                // Only the stamp's world Y matters. Scaled by stampIntensity, the result becomes
                // _FlareFade, written into the one reused block just before each flare receives
                // it.
                float fade = math.saturate((cloakStamp.transform.position.y * stampVar.x + stampVar.y) * 2 - 1);
                flarePropertyBlock.SetFloat(flareFadeID, fade * stampIntensity);
                cloakStamp.flare.SetPropertyBlock(flarePropertyBlock);
            }
        }

        // Draws the cube for one frame with this transform's matrix and either the cheap or the
        // full cloak material. It is drawn only when there are main meshes and cloakify is
        // non-zero, and it gets the block before _Cloakification is switched to the roots value.
        if (meshFilters.Length > 0 && cloakify != 0)
        {
            Graphics.DrawMesh(UniverseRendererFeatures.cube, transform.localToWorldMatrix, useCheap ? UniverseRendererFeatures.cloakCheap : UniverseRendererFeatures.cloak, gameObject.layer, null, 0, propertyBlock);
        }

        // From here the shared block carries the roots ramp, the same vector as stampVar; this
        // happens only after the main renderers and draws above have received the cloakify
        // version.
        propertyBlock.SetVector(
            cloakificationID,
            math.float4(1 / (bottomY - topY) * math.sign(cloakifyRoots), (cloakifyRoots * 2 - (bottomY / (bottomY - topY))) * math.sign(cloakifyRoots) + ((math.sign(cloakifyRoots) * 0.5f) - 0.5f), cloakifyRoots, 1));

        for (int i = 0, length = roots.Length; i < length; i++)
        {
            MeshFilter meshFilter = roots[i];
            MeshRenderer meshRenderer = rootMeshRenderers[i];
            meshRenderer.SetPropertyBlock(propertyBlock);
            // Roots repeat the main-mesh steps with cloakifyRoots in place of cloakify: transition
            // passes while 0 < |value| < 1, the collision plane at the matching ramp height, and
            // emission only when the value is non-zero.
            if (UniverseRendererFeatures.cloakTransitionA && UniverseRendererFeatures.cloakTransitionB && math.abs(cloakifyRoots) < 1 && cloakifyRoots != 0)
            {
                Mesh mesh = meshFilter.sharedMesh;
                for (int j = 0, subCount = mesh.subMeshCount; j < subCount; j++)
                {
                    Graphics.DrawMesh(mesh, meshRenderer.localToWorldMatrix, UniverseRendererFeatures.cloakTransitionA, meshFilter.gameObject.layer, null, j, propertyBlock, meshRenderer.shadowCastingMode, true, meshFilter.transform, false);
                    Graphics.DrawMesh(mesh, meshRenderer.localToWorldMatrix, UniverseRendererFeatures.cloakTransitionB, meshFilter.gameObject.layer, null, j, propertyBlock, meshRenderer.shadowCastingMode, true, meshFilter.transform, false);
                }
            }

            ParticleSystem particles = rootParticles[i];
            if (particles)
            {
                Transform plane = particles.collision.GetPlane(0);
                if (plane)
                    plane.SetPositionAndRotation(math.float3(pivotPos.x, math.lerp(bottomY, topY, cloakifyRoots + (cloakifyRoots < 0 ? 1 : 0)), pivotPos.z),
                        math.quaternion(cloakifyRoots < 0 ? 0 : 1, 0, 0, cloakifyRoots < 0 ? 1 : 0));
                ParticleSystem.EmissionModule emission = particles.emission;
                emission.enabled = cloakifyRoots != 0;
            }
        }
    }
}
