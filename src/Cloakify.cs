/*
 * Swaps each listed renderer's materials and mesh for a cloaking variant and drives the effect's
 * shader parameters every frame. Enabling appends two shared transition materials to each
 * renderer. It also gives the renderer a mesh with extra submeshes: either a prepared mesh, one
 * baked here from the source mesh (optionally split into many small independent triangles on the
 * CPU), or, in play mode, one loaded by address through an asset group loader whose completion
 * callback assigns it. LateUpdate fills one MaterialPropertyBlock from the public settings and the
 * renderers' combined vertical bounds and applies it to every renderer. Disabling restores the
 * original materials and meshes and releases baked and loaded meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Mathematics;

[ExecuteAlways]
public class Cloakify : MonoBehaviour, IReadableMeshDependency
{
    /// <summary>
    /// One cloaked renderer: mesh is the source mesh put back on disable, materials its original
    /// materials, and baked or bakedAddress an optional prepared mesh used instead of baking here;
    /// in play mode a non-empty address takes precedence over baked.
    /// </summary>
    [Serializable]
    public struct CloakRenderer
    {
        public Renderer renderer;
        public Mesh mesh;
        public Mesh baked;
        public string bakedAddress;
        public Material[] materials;
    }


    /// <summary>
    /// Setup, loading and disposal skip entries lacking a renderer, a mesh or at least one
    /// material, but LateUpdate uses every entry's renderer, so each entry needs one.
    /// </summary>
    public CloakRenderer[] claokRenderers;
    public Transform pivot, orbit;

    /// <summary>
    /// Blends the w term of _CloakFrequency from log2 of the largest noise dimension (at 0) down to
    /// 0 (at 1).
    /// </summary>
    [Range(0, 1)]
    public float frequency = 1f;
    /// <summary>
    /// Rate at which the shader time value advances per second of frame time.
    /// </summary>
    [Range(0.01f, 4)]
    public float speed = 2f;
    [Range(-10, 10)]
    public float amplitude = 2f;
    /// <summary>
    /// Sent as -ln(1 - scaling), so 0 gives 0 and 0.5 gives about 0.693; above 0.9, together with
    /// |cloakify| above 0.99, the renderers are switched off.
    /// </summary>
    [Range(0, 1)]
    public float scaling = 0.5f;
    /// <summary>
    /// Signed transition progress; its sign picks which of two vector layouts LateUpdate sends as
    /// _Cloakification.
    /// </summary>
    [Range(-1, 1)]
    public float cloakify = 0f;
    public Color glow = Color.black;
    [Range(0, 10)]
    public float transitionHardness = 1f;
    /// <summary>
    /// Sent as sqrt(1 - (1 - vacuum)²) in the orbit vector's w; 0 gives 0, 0.5 about 0.866 and 1
    /// gives 1.
    /// </summary>
    [Range(0, 1)]
    public float vacuum;
    /// <summary>
    /// Scales the pivot position by (1 - translationSpeed), so 1 sends a zero pivot.
    /// </summary>
    [Range(0, 1)]
    public float translationSpeed;
    public Texture3D noise;
    /// <summary>
    /// Accumulates scaled frame time, including frames where the object is culled out.
    /// </summary>
    private float time = 0;
    /// <summary>
    /// When set, the submesh at bulletBossLegHairIndex is left out of the combined and tessellated
    /// submeshes, and that material's base color alpha fades as cloakify moves away from zero.
    /// </summary>
    public bool hasBulletBossLegHair = false;
    public int bulletBossLegHairIndex = 0;
    /// <summary>
    /// Selects CPU splitting of triangles into many small separate triangles and the third
    /// transition material in place of the second.
    /// </summary>
    public bool tesselateAndSplitTrianglesOnCPU = false;
    /// <summary>
    /// Scales triangle edges before their size is measured, so larger values give more
    /// subdivisions.
    /// </summary>
    public float tesselationMultiplier = 1f;
    public int sortingOffset = 0;
    /// <summary>
    /// Created lazily and reused every frame for all renderers.
    /// </summary>
    private MaterialPropertyBlock propertyBlock;
    public CullingObject cullingObject;

    /// <summary>
    /// Created only when an address is registered; Dispose clears it but keeps the instance.
    /// </summary>
    Welbelor.AssetManagement.AddressablesAssetGroupLoader<Mesh> _meshLoader;

    /// <summary>
    /// Meshes baked here belong to this component and are destroyed in Dispose; prepared meshes
    /// from the inspector are never added.
    /// </summary>
    private readonly List<Mesh> _bakedMeshes = new List<Mesh>();

    private void OnEnable()
    {
        Setup();
    }

    private void OnDisable()
    {
        Dispose();
    }

    /// <summary>
    /// Replaces materials and meshes for each valid entry, then starts loading any addresses
    /// registered along the way.
    /// </summary>
    private void Setup()
    {
        // Nothing is swapped unless all three shared transition materials exist; the load call at
        // the end still runs.
        if (claokRenderers != null && UniverseRendererFeatures.deathTransitionA && UniverseRendererFeatures.deathTransitionB && UniverseRendererFeatures.deathTransitionC)
        {
            foreach (var c in claokRenderers)
            {
                var r = c.renderer;
                if (r && c.mesh && c.materials != null && c.materials.Length >= 1)
                {
                    // Original materials keep their slots so their submeshes render as before; the
                    // two appended slots hold the transition materials.
                    var mats = new Material[c.materials.Length + 2];
                    c.materials.CopyTo(mats, 0);
                    mats[mats.Length - 2] = UniverseRendererFeatures.deathTransitionA;
                    mats[mats.Length - 1] = tesselateAndSplitTrianglesOnCPU ? UniverseRendererFeatures.deathTransitionC : UniverseRendererFeatures.deathTransitionB;
                    r.sharedMaterials = mats;
                    // In play mode with an address the mesh swap waits for OnMeshesLoaded;
                    // otherwise, including edit mode, a prepared mesh or a local bake is assigned
                    // right away.
                    if (!String.IsNullOrEmpty(c.bakedAddress) && Application.isPlaying)
                    {
                        PrepareToLoadMesh(c.bakedAddress);
                    }
                    else
                    {
                        var baked = c.mesh;
                        var skinned = r is SkinnedMeshRenderer;
                        // A prepared mesh is used as is; otherwise the source is cloned and
                        // extended, and only that clone is recorded for destruction.
                        var final = c.baked ? c.baked : BakeMesh(baked, skinned);
                        if (!c.baked)
                        {
                            _bakedMeshes.Add(final);
                        }

                        // A MeshRenderer without a MeshFilter keeps its mesh but still gets the
                        // new materials.
                        if (skinned)
                        {
                            (r as SkinnedMeshRenderer).sharedMesh = final;
                        }
                        else if (r is MeshRenderer)
                        {
                            var mf = r.GetComponent<MeshFilter>();
                            if (mf)
                            {
                                mf.sharedMesh = final;
                            }
                        }
                    }

                }
            }
        }

        // Must come after the registrations above so LoadAll sees every address.
        LoadAddressableMeshes();
    }

    /// <summary>
    /// Lazily creates the loader and queues an address for the next LoadAll.
    /// </summary>
    void PrepareToLoadMesh(string address)
    {
        if (_meshLoader == null)
        {
            _meshLoader = new Welbelor.AssetManagement.AddressablesAssetGroupLoader<Mesh>();
        }

        _meshLoader.RegisterAsset(address);
    }

    /// <summary>
    /// Does nothing unless an address was registered and the game is playing; the completion
    /// handler is subscribed before loading starts.
    /// </summary>
    void LoadAddressableMeshes()
    {
        if (_meshLoader == null || !Application.isPlaying)
            return;

        _meshLoader.OnDone += OnMeshesLoaded;

        _meshLoader.LoadAll();
    }

    /// <summary>
    /// Completion callback: repeats Setup's checks and assigns each addressed entry its loaded
    /// mesh; materials were already replaced in Setup.
    /// </summary>
    void OnMeshesLoaded()
    {
        if (claokRenderers != null && UniverseRendererFeatures.deathTransitionA && UniverseRendererFeatures.deathTransitionB && UniverseRendererFeatures.deathTransitionC)
        {
            foreach (var c in claokRenderers)
            {
                var r = c.renderer;
                if (r && c.mesh && c.materials != null && c.materials.Length >= 1)
                {
                    if (!String.IsNullOrEmpty(c.bakedAddress))
                    {
                        Mesh finalMesh = _meshLoader.GetAsset(c.bakedAddress);

                        // An asset that did not load leaves the entry's current mesh in place.
                        if (finalMesh == null)
                            continue;

                        if (r is SkinnedMeshRenderer)
                        {
                            (r as SkinnedMeshRenderer).sharedMesh = finalMesh;
                        }
                        else if (r is MeshRenderer)
                        {
                            var mf = r.GetComponent<MeshFilter>();
                            if (mf)
                            {
                                mf.sharedMesh = finalMesh;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clones the source and appends one submesh holding the triangles of every submesh except the
    /// optional excluded one; with CPU tessellation it also appends a second submesh of subdivided,
    /// unshared triangles and rebuilds the blend shapes to match.
    /// </summary>
    Mesh BakeMesh(Mesh orig, bool skinned)
    {
        // All edits go to the clone; the source asset is not modified.
        var mesh = Instantiate(orig);

        if (tesselateAndSplitTrianglesOnCPU)
        {
            var verts = new List<Vector3>();
            mesh.GetVertices(verts);
            var norms = new List<Vector3>();
            mesh.GetNormals(norms);
            var tangs = new List<Vector4>();
            mesh.GetTangents(tangs);
            var boneWeights = new List<BoneWeight>();
            mesh.GetBoneWeights(boneWeights);
            var newTris = new List<int>();
            var tesselatedTris = new List<int>();
            
            // Blend shape frames are read before ClearBlendShapes below and re-added after the
            // vertex count grows; each frame list starts with one entry per original vertex, so
            // indices a, b and c still address them.
            var shapeCount = mesh.blendShapeCount;
            var vertFrames = new Vector3[mesh.vertexCount];
            var normFrames = new Vector3[mesh.vertexCount];
            var tangFrames = new Vector3[mesh.vertexCount];
            var shapeNames = new string[shapeCount];
            var shapeFrames = new int[shapeCount];
            var shapeFrameWeights = new float[shapeCount][];
            var newFrameVerts = new List<Vector3>[shapeCount][];
            var newFrameNorms = new List<Vector3>[shapeCount][];
            var newFrameTangs = new List<Vector3>[shapeCount][];
            for (int i = 0; i < shapeCount; i++)
            {
                shapeNames[i] = mesh.GetBlendShapeName(i);
                var frames = mesh.GetBlendShapeFrameCount(i);
                shapeFrames[i] = frames;
                shapeFrameWeights[i] = new float[frames];
                newFrameVerts[i] = new List<Vector3>[frames];
                newFrameNorms[i] = new List<Vector3>[frames];
                newFrameTangs[i] = new List<Vector3>[frames];
                for (int f = 0; f < frames; f++)
                {
                    shapeFrameWeights[i][f] = mesh.GetBlendShapeFrameWeight(i, f);
                    mesh.GetBlendShapeFrameVertices(i, f, vertFrames, normFrames, tangFrames);
                    newFrameVerts[i][f] = new List<Vector3>(vertFrames);
                    newFrameNorms[i][f] = new List<Vector3>(normFrames);
                    newFrameTangs[i][f] = new List<Vector3>(tangFrames);
                }
            }

            // Replaces the caller's flag: any bone weights mean every new vertex also needs
            // weights, keeping the weight list as long as the vertex list.
            skinned = boneWeights.Count > 0;

            // 32-bit indices are needed because each source triangle can become many triangles
            // with three vertices each, quickly passing 65535 vertices.
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.subMeshCount = orig.subMeshCount;
        
            // Original submeshes are copied back from the source under the new index format, and
            // all but the excluded one are gathered into newTris.
            for (int m = 0; m < orig.subMeshCount; m++)
            {
                var indeces = orig.GetTriangles(m);
                mesh.SetTriangles(indeces, m);

                if (hasBulletBossLegHair && m == bulletBossLegHairIndex)
                {
                    continue;
                }

                newTris.AddRange(indeces);
            }

            // The post-increment grows the submesh count and writes into the old count's index;
            // e.g. 2 submeshes become 3 with the combined one at index 2.
            mesh.SetTriangles(newTris, mesh.subMeshCount++);
            mesh.ClearBlendShapes();

            // New vertices are numbered from the end of the original vertex list.
            var vIndex = verts.Count;

            // Only triangles in the combined list are subdivided, so the excluded submesh gets no
            // tessellated copy.
            for (int ti = 0; ti < newTris.Count/3; ti++)
            {
                var a = newTris[ti * 3];
                var b = newTris[ti * 3 + 1];
                var c = newTris[ti * 3 + 2];
                var pa = verts[a];
                var pb = verts[b];
                var pc = verts[c];
                var na = norms[a];
                var nb = norms[b];
                var nc = norms[c];
                BoneWeight ba = default;
                BoneWeight bb = default;
                BoneWeight bc = default;
                if (skinned)
                {
                    ba = boneWeights[a];
                    bb = boneWeights[b];
                    bc = boneWeights[c];
                }

                

                const float pixelsPerUnit = 0.1f;
                // The cross product length is twice the scaled triangle area; N = max(1,
                // floor(sqrt(length / 3) / 0.1)). Example: length 0.12 gives sqrt(0.04) = 0.2, so
                // N = 2.
                float threeArea = math.length(math.cross((float3)(pb * tesselationMultiplier - pa * tesselationMultiplier), (float3)(pc * tesselationMultiplier - pb * tesselationMultiplier)));
                float u = threeArea / 3;
                float l = math.sqrt(u);
                int insaneTesselationAmount = (int)math.max(1, l / pixelsPerUnit);
                int insaneTesselationAmountCQ = insaneTesselationAmount;
                // Row mu holds 2(N - mu) - 1 small triangles, N² in total; for N = 2 that is 3 + 1
                // = 4 triangles and 12 new vertices.
                for (int mu = 0; mu < insaneTesselationAmountCQ; mu++)
                {    
                    int triCountThisIter = (insaneTesselationAmountCQ - mu)*2 - 1;
                    for (int mv = 0; mv < triCountThisIter; mv++)
                    {
                        // Each corner is a barycentric triple whose integer parts sum to N, so
                        // after dividing by N the weights sum to 1; odd mv gives the inverted
                        // triangle that fills the other half of a grid cell.
                        float3 tpa = math.float3(mu + (mv % 2), mv / 2, insaneTesselationAmountCQ - (mu + (mv % 2)) - mv / 2) / insaneTesselationAmountCQ;
                        float3 tpb = math.float3(mu + 1, mv / 2 + (mv % 2), insaneTesselationAmountCQ - (mu + 1) - (mv / 2 + (mv % 2))) / insaneTesselationAmountCQ;
                        float3 tpc = math.float3(mu, mv / 2 + 1, insaneTesselationAmountCQ - mu - (mv / 2 + 1)) / insaneTesselationAmountCQ;

                        // base mesh
                        var fpa = tpa.x * pa + tpa.y * pb + tpa.z * pc;
                        var fpb = tpb.x * pa + tpb.y * pb + tpb.z * pc;
                        var fpc = tpc.x * pa + tpc.y * pb + tpc.z * pc;

                        // Each small triangle gets its own three vertices, and the tangent slot
                        // stores each vertex's offset to the small triangle's centroid (w becomes
                        // 0 when converted to Vector4).
                        var cpa = (fpa + fpb + fpc) / 3;
                        var spa = cpa - fpa;
                        var spb = cpa - fpb;
                        var spc = cpa - fpc;

                        verts.Add(fpa);
                        verts.Add(fpb);
                        verts.Add(fpc);

                        norms.Add(tpa.x * na + tpa.y * nb + tpa.z * nc);
                        norms.Add(tpb.x * na + tpb.y * nb + tpb.z * nc);
                        norms.Add(tpc.x * na + tpc.y * nb + tpc.z * nc);

                        tangs.Add(spa);
                        tangs.Add(spb);
                        tangs.Add(spc);

                        if (skinned)
                        {
                            // All three vertices share weights taken at the small triangle's
                            // centroid, so each piece follows the bones as one unit.
                            var f3 = (tpa + tpb + tpc) / 3;
                            boneWeights.Add(interpolateBoneWeigt(ba, bb, bc, f3));
                            boneWeights.Add(interpolateBoneWeigt(ba, bb, bc, f3));
                            boneWeights.Add(interpolateBoneWeigt(ba, bb, bc, f3));
                        }

                        // handle shapes
                        for (int i = 0; i < shapeCount; i++)
                        {
                            // Frame deltas are interpolated like the base vertices; the tangent
                            // delta records how the shape changes each vertex's offset to its
                            // centroid, so the stored offset follows the shape.
                            var frames = shapeFrames[i];
                            for (int f = 0; f < frames; f++)
                            {
                                var vpa = newFrameVerts[i][f][a];
                                var vpb = newFrameVerts[i][f][b];
                                var vpc = newFrameVerts[i][f][c];
                                var npa = newFrameNorms[i][f][a];
                                var npb = newFrameNorms[i][f][b];
                                var npc = newFrameNorms[i][f][c];

                                var vfpa = tpa.x * vpa + tpa.y * vpb + tpa.z * vpc;
                                var vfpb = tpb.x * vpa + tpb.y * vpb + tpb.z * vpc;
                                var vfpc = tpc.x * vpa + tpc.y * vpb + tpc.z * vpc;

                                var vfcpa = fpa + vfpa;
                                var vfcpb = fpb + vfpb;
                                var vfcpc = fpc + vfpc;

                                var vcpa = (vfcpa + vfcpb + vfcpc) / 3;
                                var vspa = vcpa - vfcpa;
                                var vspb = vcpa - vfcpb;
                                var vspc = vcpa - vfcpc;

                                var dvspa = vspa - spa;
                                var dvspb = vspb - spb;
                                var dvspc = vspc - spc;

                                newFrameVerts[i][f].Add(vfpa);
                                newFrameVerts[i][f].Add(vfpb);
                                newFrameVerts[i][f].Add(vfpc);

                                newFrameNorms[i][f].Add(tpa.x * npa + tpa.y * npb + tpa.z * npc);
                                newFrameNorms[i][f].Add(tpb.x * npa + tpb.y * npb + tpb.z * npc);
                                newFrameNorms[i][f].Add(tpc.x * npa + tpc.y * npb + tpc.z * npc);

                                newFrameTangs[i][f].Add(dvspa);
                                newFrameTangs[i][f].Add(dvspb);
                                newFrameTangs[i][f].Add(dvspc);
                            }
                        }


                        // Indices number the appended vertices in order, three per small triangle.
                        tesselatedTris.Add(vIndex++);
                        tesselatedTris.Add(vIndex++);
                        tesselatedTris.Add(vIndex++);
                    }
                }
            }

            // Blend shape frames are added after the vertices so their arrays match the grown
            // vertex count.
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetTangents(tangs);
            mesh.boneWeights = boneWeights.ToArray();
            for (int i = 0; i < shapeCount; i++)
            {
                var frames = shapeFrames[i];
                for (int f = 0; f < frames; f++)
                {
                    mesh.AddBlendShapeFrame(shapeNames[i], shapeFrameWeights[i][f], newFrameVerts[i][f].ToArray(), newFrameNorms[i][f].ToArray(), newFrameTangs[i][f].ToArray());
                }
            }

            // The tessellated triangles become the last submesh, after the combined one, giving
            // one extra submesh per appended material.
            mesh.SetTriangles(tesselatedTris, mesh.subMeshCount++);
        }
        else if (hasBulletBossLegHair)
        {
            // combine all submeshes except the leg hair submesh into one extra submesh
            var newTris = new List<int>();
            for (int m = 0; m < mesh.subMeshCount; m++)
            {
                if (hasBulletBossLegHair && m == bulletBossLegHairIndex)
                {
                    continue;
                }

                newTris.AddRange(mesh.GetTriangles(m));
            }
            mesh.SetTriangles(newTris, mesh.subMeshCount++);
        }
        else
        {
            // With no exclusion the extra submesh repeats every triangle of the mesh.
            mesh.SetTriangles(mesh.triangles, mesh.subMeshCount++);
        }

        return mesh;
    }

    /// <summary>
    /// Blends three vertices' bone weights by barycentric weights and keeps the four largest
    /// contributions. Bone indices repeated across the vertices merge, because the initializer
    /// assigns through the indexer. Example: bar = (0.5, 0.5, 0), A fully on bone 3 and B fully on
    /// bone 5 (other slots bone 0 at weight 0) gives bones 3 and 5 at 0.5 each, then bone 0 at 0.
    /// </summary>
    private BoneWeight interpolateBoneWeigt(BoneWeight bonA, BoneWeight bonB, BoneWeight bonC, float3 bar)
    {
        // determine the contribution of each bone
        var ba = new Dictionary<int, float>()
        {
            [bonA.boneIndex0] = 0,
            [bonA.boneIndex1] = 0,
            [bonA.boneIndex2] = 0,
            [bonA.boneIndex3] = 0,
            [bonB.boneIndex0] = 0,
            [bonB.boneIndex1] = 0,
            [bonB.boneIndex2] = 0,
            [bonB.boneIndex3] = 0,
            [bonC.boneIndex0] = 0,
            [bonC.boneIndex1] = 0,
            [bonC.boneIndex2] = 0,
            [bonC.boneIndex3] = 0,
        };
        ba[bonA.boneIndex0] += bonA.weight0 * bar.x;
        ba[bonA.boneIndex1] += bonA.weight1 * bar.x;
        ba[bonA.boneIndex2] += bonA.weight2 * bar.x;
        ba[bonA.boneIndex3] += bonA.weight3 * bar.x;
        ba[bonB.boneIndex0] += bonB.weight0 * bar.y;
        ba[bonB.boneIndex1] += bonB.weight1 * bar.y;
        ba[bonB.boneIndex2] += bonB.weight2 * bar.y;
        ba[bonB.boneIndex3] += bonB.weight3 * bar.y;
        ba[bonC.boneIndex0] += bonC.weight0 * bar.z;
        ba[bonC.boneIndex1] += bonC.weight1 * bar.z;
        ba[bonC.boneIndex2] += bonC.weight2 * bar.z;
        ba[bonC.boneIndex3] += bonC.weight3 * bar.z;

        // Ordering uses only the contribution; ties keep dictionary enumeration order.
        var indBa = ba.ToList();
        indBa = indBa.OrderByDescending(x => x.Value).ToList();
        return new BoneWeight
        {
            boneIndex0 = indBa.Count > 0 ? indBa[0].Key : 0,
            weight0 = indBa.Count > 0 ? indBa[0].Value : 0,
            boneIndex1 = indBa.Count > 1 ? indBa[1].Key : 0,
            weight1 = indBa.Count > 1 ? indBa[1].Value : 0,
            boneIndex2 = indBa.Count > 2 ? indBa[2].Key : 0,
            weight2 = indBa.Count > 2 ? indBa[2].Value : 0,
            boneIndex3 = indBa.Count > 3 ? indBa[3].Key : 0,
            weight3 = indBa.Count > 3 ? indBa[3].Value : 0,
        };
    }
    
    /// <summary>
    /// Subdivides every triangle of an index list with the same N rule as BakeMesh, using two
    /// barycentric weights with the third as 1 - x - y; output keeps all input positions first, and
    /// its indices reference only the appended vertices.
    /// </summary>
    void tesselateTriangles(Vector3[] posIn, int[] indIn, out Vector3[] posOut, out int[] indOut)
    {
        var verts = new List<Vector3>(posIn);
        var indeces = new List<int>();
        int index = posIn.Length;
        for (int i = 0; i < indIn.Length / 3; i++)
        {
            var pa = posIn[indIn[i * 3]];
            var pb = posIn[indIn[i * 3 + 1]];
            var pc = posIn[indIn[i * 3 + 2]];

            const float pixelsPerUnit = 0.1f;
            float threeArea = math.length(math.cross((float3)(pb - pa), (float3)(pc - pb)));
            float u = threeArea / 3;
            float l = math.sqrt(u);
            int insaneTesselationAmount = (int)math.max(1, l / pixelsPerUnit);
            int insaneTesselationAmountCQ = insaneTesselationAmount;
            for (int mu = 0; mu < insaneTesselationAmountCQ; mu++)
            {
                int triCountThisIter = (insaneTesselationAmountCQ - mu) * 2 - 1;
                for (int mv = 0; mv < triCountThisIter; mv++)
                {
                    float2 tpa = math.float2(mu + (mv % 2), mv / 2) / insaneTesselationAmountCQ;
                    float2 tpb = math.float2(mu + 1, mv / 2 + (mv % 2)) / insaneTesselationAmountCQ;
                    float2 tpc = math.float2(mu, mv / 2 + 1) / insaneTesselationAmountCQ;
                    Vector3 v3pa = tpa.x * pa + tpa.y * pb + (1 - tpa.x - tpa.y) * pc;
                    Vector3 v3pb = tpb.x * pa + tpb.y * pb + (1 - tpb.x - tpb.y) * pc;
                    Vector3 v3pc = tpc.x * pa + tpc.y * pb + (1 - tpc.x - tpc.y) * pc;

                    verts.Add(v3pa);
                    verts.Add(v3pb);
                    verts.Add(v3pc);

                    indeces.Add(index++);
                    indeces.Add(index++);
                    indeces.Add(index++);
                }
            }
        }

        posOut = verts.ToArray();
        indOut = indeces.ToArray();
    }

    /// <summary>
    /// Subdivides one triangle into N² triangles returned as flat vertex triples; N has no lower
    /// bound of 1 here, so a triangle with N = 0 yields an empty array.
    /// </summary>
    Vector3[] tesselateTriangle(Vector3 pa, Vector3 pb, Vector3 pc)
    {
        const float pixelsPerUnit = 0.1f;
        float threeArea = math.length(math.cross((float3)(pb - pa), (float3)(pc - pb)));
        float u = threeArea / 3;
        float l = math.sqrt(u);
        int insaneTesselationAmount = (int)(l / pixelsPerUnit);
        var verts = new Vector3[insaneTesselationAmount * insaneTesselationAmount *3];
        int index = 0;
        int insaneTesselationAmountCQ = insaneTesselationAmount;
        for (int m = 0; m < insaneTesselationAmountCQ; m++)
        {
            int triCountThisIter = (insaneTesselationAmountCQ - m) * 2 - 1;
            for (int n = 0; n < triCountThisIter; n++)
            {
                float2 tpa = math.float2(m + (n % 2), n / 2) / insaneTesselationAmountCQ;
                float2 tpb = math.float2(m + 1, n / 2 + (n % 2)) / insaneTesselationAmountCQ;
                float2 tpc = math.float2(m, n / 2 + 1) / insaneTesselationAmountCQ;
                Vector3 v3pa = tpa.x * pa + tpa.y * pb + (1 - tpa.x - tpa.y) * pc;
                Vector3 v3pb = tpb.x * pa + tpb.y * pb + (1 - tpb.x - tpb.y) * pc;
                Vector3 v3pc = tpc.x * pa + tpc.y * pb + (1 - tpc.x - tpc.y) * pc;

                verts[index++] = v3pa;
                verts[index++] = v3pb;
                verts[index++] = v3pc;
            }
        }

        return verts;
    }

    /// <summary>
    /// Undoes Setup for each valid entry and releases the meshes this component created or loaded.
    /// </summary>
    private void Dispose()
    {
        if (claokRenderers != null)
        {
            foreach (var c in claokRenderers)
            {
                var r = c.renderer;
                if (r && c.mesh && c.materials != null && c.materials.Length >= 1)
                {
                    r.sharedMaterials = c.materials;

                    Mesh finalMesh = null;

                    // A loaded mesh is looked up only once the loader reports Ready.
                    if (!String.IsNullOrEmpty(c.bakedAddress)
                        && _meshLoader != null
                        && _meshLoader.Status == Welbelor.AssetManagement.AssetRequestStatus.Ready)
                    {
                        finalMesh = _meshLoader.GetAsset(c.bakedAddress);
                    }

                    if (r is SkinnedMeshRenderer)
                    {
                        var skr = r as SkinnedMeshRenderer;
                        // The loaded asset is unloaded only if this renderer still uses it, then
                        // the source mesh is put back.
                        if (finalMesh != null && skr.sharedMesh == finalMesh)
                        {
                            Resources.UnloadAsset(finalMesh);
                        }
                        skr.sharedMesh = c.mesh;
                    }
                    else if (r is MeshRenderer)
                    {
                        var mf = r.GetComponent<MeshFilter>();
                        if (mf)
                        {

                            if (finalMesh != null && mf.sharedMesh == finalMesh)
                            {
                                Resources.UnloadAsset(finalMesh);
                            }
                            mf.sharedMesh = c.mesh;
                        }
                    }
                }
            }
        }

        // Outside play mode Unity requires DestroyImmediate instead of the deferred Destroy.
        foreach (var m in _bakedMeshes)
        {
            if (Application.isPlaying)
            {
                Destroy(m);
            }
            else
            {
                DestroyImmediate(m);
            }
        }
        _bakedMeshes.Clear();

        _meshLoader?.Clear();
    }

    /// <summary>
    /// Pushes the effect parameters each frame; a culled-out object still advances its time but
    /// skips the rest.
    /// </summary>
    private void LateUpdate()
    {
        time += Time.deltaTime * speed;

        if (cullingObject && !cullingObject.GetCulledIn()) // is culled out
        {
            return;
        }

        if (claokRenderers != null)
        {
            foreach (var c in claokRenderers)
            {
                // Renderers are hidden when the transition is nearly complete in either direction
                // and scaling is high, e.g. cloakify -1 with scaling 0.95.
                c.renderer.forceRenderingOff = math.abs(cloakify) > 0.99f && scaling > 0.9f;
                c.renderer.sortingOrder = sortingOffset;
            }
        }

        // The transition band spans the lowest to highest world-space y of all renderer bounds.
        float maxC = float.NegativeInfinity, minC = float.PositiveInfinity;
        if (claokRenderers != null && claokRenderers.Length >= 1)
        {
            foreach (var c in claokRenderers)
            {
                minC = math.min(minC, c.renderer.bounds.min.y);
                maxC = math.max(maxC, c.renderer.bounds.max.y);
            }
        }
        // s maps height to the band and h shifts it by cloakify. Example: hardness 1 and heights 0
        // to 2 give s = 0.5; cloakify 0.5 gives h = -1 and sends (-0.5, 1, 0.5, 1), while cloakify
        // -0.5 gives h = 1 and sends (0.5, 0, 0.5, 1).
        float s = transitionHardness / (maxC - minC);
        float h = -(transitionHardness + 1) * cloakify - minC * s;

        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        if (claokRenderers != null && claokRenderers.Length >= 1)
        {
            // The shared block starts from the first renderer's existing overrides and is later
            // written to every renderer.
            claokRenderers[0].renderer.GetPropertyBlock(propertyBlock);
        }
        propertyBlock.SetVector("_Cloakification", cloakify < 0 ? new float4(s, h - transitionHardness, -cloakify, 1f) : new float4(-s, -h, cloakify, 1));
        if (hasBulletBossLegHair)
        {
            // Alpha is saturate(1 - 2|cloakify|): 1 at 0, 0.5 at ±0.25 and 0 from ±0.5 on, taken
            // from the first entry's material at the excluded index.
            propertyBlock.SetColor("_BaseColor", claokRenderers[0].materials[bulletBossLegHairIndex].GetColor("_BaseColor") * new Color(1f,1f,1f, math.saturate(1f - 2f * math.abs(cloakify))));
        }
        // Without a noise texture the method ends here, so the block is not applied to any
        // renderer that frame.
        if (noise == null)
            return;

        propertyBlock.SetTexture("_CloakNoise", noise);
        // For a 64³ texture noiseState is 6 and xyz are 0.125 each, while w runs from 6 at
        // frequency 0 down to 0 at frequency 1.
        var noiseState = math.log2(math.max(math.max(noise.width, noise.height), noise.depth));
        propertyBlock.SetVector("_CloakFrequency", new float4(8f / (noise.width), 8f / (noise.height), 8f / noise.depth, noiseState - frequency * noiseState));
        propertyBlock.SetFloat("_CloakTime", time);
        propertyBlock.SetFloat("_CloakAmplitude", amplitude);
        propertyBlock.SetFloat("_CloakScale", -math.log(1f - scaling));
        propertyBlock.SetColor("_CloakColor", glow);
        if (orbit)
        {
            propertyBlock.SetVector("_CloakOrbit", new float4(orbit.position.x, orbit.position.y, orbit.position.z, math.sqrt(1f - (1f - vacuum) * (1f -vacuum))));
        }
        else
        {
            propertyBlock.SetVector("_CloakOrbit", new float4(0, 0, 0, 0));
        }

        if (pivot)
        {
            // Without a pivot transform this object's own position is used, scaled the same way.
            propertyBlock.SetVector("_CloakPivot", new float4(pivot.position, 0) * (1f - translationSpeed));
        }
        else
        {
            propertyBlock.SetVector("_CloakPivot", new float4(transform.position, 0) * (1f - translationSpeed));
        }

        if (claokRenderers != null)
        {
            foreach (var c in claokRenderers)
            {
                c.renderer.SetPropertyBlock(propertyBlock);
            }
        }
    }

    /// <summary>
    /// Returns the source meshes, not the baked ones, in entry order, or null when no entries are
    /// set.
    /// </summary>
    public Mesh[] GetAffectedMeshes()
    {
        if (claokRenderers == null)
            return null;

        var meshes = new Mesh[claokRenderers.Length];
        for (int i = 0; i < meshes.Length; i++)
        {
            meshes[i] = claokRenderers[i].mesh;
        }
        return meshes;
    }
}
