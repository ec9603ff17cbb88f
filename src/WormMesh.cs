/*
 * Lays out a hexagonal grid of floor tiles in this object's local plane and keeps only the cells
 * within arenaRadius2 of the arena center. Awake builds per-tile matrices and, unless cheap is
 * set, uploads them along with the procedural mesh's positions and normals to GPU buffers.
 * LateUpdate sends the wave arrays to all three materials. It then draws either instanced baked
 * meshes or one procedural draw. PopulateMeshes builds matching child objects from a context menu.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using static Unity.Mathematics.math;
using quaternion = Unity.Mathematics.quaternion;
using Random = Unity.Mathematics.Random;

public class WormMesh : MonoBehaviour
{
    public Mesh proceduralMesh;
    public Mesh bakedMesh;
    public bool cheap = false;
    public int indirectChartHack = 16;

    public Material wormsTextureMaterial;
    public Renderer[] wormParents;
    public Renderer[] worms;
    public Material material;
    public Material bakedMaterial;

    public int rows;
    public int columns;
    public Transform arenaCenter;
    public float arenaRadius;
    /// <summary>
    /// The cull radius in this object's local xy plane. arenaRadius, by contrast, reaches the
    /// shaders as _ArenaCenter.w.
    /// </summary>
    public float arenaRadius2;
    /// <summary>
    /// The number of kept tiles, counted again by both Awake and PopulateMeshes.
    /// </summary>
    public int unculled;

    /// <summary>
    /// Ten wave slots each, sent again to every material each frame.
    /// </summary>
    public Vector4[] wavesPositions = new Vector4[10];
    public Vector4[] wavesParameters = new Vector4[10];

    public ShadowCastingMode castShadows = ShadowCastingMode.On;
    public bool renderMesh = false;
    public bool receiveShadows = true;
    /// <summary>
    /// The hex cell size, fixed in code.
    /// </summary>
    private float radius = 4;
    private Vector3[] dataPosi;
    private Vector3[] dataNorm;
    private int instanceCount;

    private List<Matrix4x4> dataFloo;
    private List<Matrix4x4> dataTile;
    private ComputeBuffer buffPosi;
    private ComputeBuffer buffNorm;
    private ComputeBuffer buffFloo;
    private ComputeBuffer buffTile;
    private List<Matrix4x4> matrices;
    private float4 arenaCenterPos;

    private MaterialPropertyBlock _wormPropertyBlockReused;

    // Low poly versions need no compute buffers.

    [ContextMenu("Awake")]
    private void Awake()
    {
        _propertyBlock = new MaterialPropertyBlock();

        dataFloo = new List<Matrix4x4>(rows * columns);
        dataTile = new List<Matrix4x4>(rows * columns);
        matrices = new List<Matrix4x4>(rows * columns);
        unculled = 0;

        for (int column = 0; column < columns; column++)
        {
            for (int row = 0; row < rows; row++)
            {
                // Columns step by 1.5*radius and rows by radius*sqrt(3), and odd columns are
                // raised half a row. With radius 4, column 1 row 0 sits at (6, 3.46, 0).
                float3 pos = float3(column * radius * 1.5f, (float)(row + (column % 2) / 2f) * radius * sqrt(3), 0);
                // hash returns a value in 0..1, so angle is one of 0, 1/6 ... 5/6 of a turn, and a
                // given cell gets the same value on every run.
                float angle = math.floor(hash(uint2((uint)column, (uint)row)) * 6.0f) / 6.0f;

                math.sincos(angle * (2 * math.PI), out float x, out float y);

                // The sine and cosine become the quaternion's z and w parts, which gives a
                // rotation about the local z axis.
                Matrix4x4 matrix = Matrix4x4.TRS(pos, quaternion(0, 0, x, y), float3(1, 1, 1));
                // Cells are tested against the arena center after it is moved into this object's
                // local space.
                if (distance(pos.xy, float3(transform.InverseTransformPoint(arenaCenter.position)).xy) < arenaRadius2)
                {
                    dataFloo.Add(matrix);
                    // Each kept tile stores its matrix and that matrix's inverse, plus a world
                    // matrix flipped on y and z for the instanced path.
                    dataTile.Add(math.inverse(matrix));
                    matrices.Add(this.transform.localToWorldMatrix * matrix * Matrix4x4.Scale(new Vector3(1, -1, -1)));
                    unculled++;
                }
            }
        }

        if (!cheap)
        {
            // A stride of 4*16 bytes is one 4x4 float matrix per tile.
            buffFloo = new ComputeBuffer(unculled, 4 * 16);
            buffTile = new ComputeBuffer(unculled, 4 * 16);

            buffFloo.SetData(dataFloo);
            buffTile.SetData(dataTile);

            _propertyBlock.SetBuffer("_BuffFloo", buffFloo);
            _propertyBlock.SetBuffer("_BuffTile", buffTile);

            dataPosi = proceduralMesh.vertices;
            dataNorm = proceduralMesh.normals;

            // Each instance uses 64 vertices, so 192 vertices give 3 instances.
            instanceCount = dataPosi.Length / 64;
            // A stride of 4*3 bytes is one Vector3.
            buffPosi = new ComputeBuffer(64 * instanceCount, 4 * 3);
            buffNorm = new ComputeBuffer(64 * instanceCount, 4 * 3);

            buffPosi.SetData(dataPosi);
            buffNorm.SetData(dataNorm);

            _propertyBlock.SetBuffer("_BuffPosi", buffPosi);
            _propertyBlock.SetBuffer("_BuffNorm", buffNorm);
        }

        // xyz is the arena center, or the parent's position when no center is set, and w carries
        // arenaRadius.
        arenaCenterPos = float4(arenaCenter ? arenaCenter.position : transform.parent.position, arenaRadius);
        // All three materials receive the same floor transforms, hack value and arena vector.
        wormsTextureMaterial.SetMatrix("_WorldToFloor", transform.worldToLocalMatrix);
        wormsTextureMaterial.SetMatrix("_FloorToWorld", transform.localToWorldMatrix);
        wormsTextureMaterial.SetInt("_WormIndirectHack", indirectChartHack);
        wormsTextureMaterial.SetVector("_ArenaCenter", arenaCenterPos);

        material.SetMatrix("_WorldToFloor", transform.worldToLocalMatrix);
        material.SetMatrix("_FloorToWorld", transform.localToWorldMatrix);
        material.SetInt("_WormIndirectHack", indirectChartHack);
        material.SetVector("_ArenaCenter", arenaCenterPos);

        bakedMaterial.SetMatrix("_WorldToFloor", transform.worldToLocalMatrix);
        bakedMaterial.SetMatrix("_FloorToWorld", transform.localToWorldMatrix);
        bakedMaterial.SetInt("_WormIndirectHack", indirectChartHack);
        bakedMaterial.SetVector("_ArenaCenter", arenaCenterPos);
    }

    /// <summary>
    /// An editor helper that makes one child per kept cell, named by its index and placed at the
    /// same grid position. Here the angle is in degrees, a multiple of 60, and each tile is flipped
    /// 180 degrees about x.
    /// </summary>
    [ContextMenu("Populate Meshes")]
    private void PopulateMeshes()
    {
        unculled = 0;

        for (int column = 0; column < columns; column++)
        {
            for (int row = 0; row < rows; row++)
            {
                float3 pos = float3(column * radius * 1.5f, (float)(row + (column % 2) / 2f) * radius * sqrt(3), 0);
                float angle = math.floor(hash(uint2((uint)column, (uint)row)) * 6.0f) * 60.0f;

                float3 arenaPos = float3(transform.InverseTransformPoint(arenaCenter.position));
                if (distance(pos.xy, arenaPos.xy) < arenaRadius2)
                {
                    GameObject o = new GameObject("Tile " + unculled.ToString());
                    o.transform.parent = this.transform;
                    o.transform.localPosition = pos;
                    o.transform.localEulerAngles = new Vector3(180, 0, angle);
                    o.transform.localScale = Vector3.one;

                    unculled++;
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Buffers exist only on the non-cheap path, and ?. skips any buffer that was never
        // created.
        if (!cheap)
        {
            buffPosi?.Dispose();
            buffNorm?.Dispose();
            buffFloo?.Dispose();
            buffTile?.Dispose();
        }
    }

    /// <summary>
    /// An integer hash of a cell's column and row, scaled to 0..1 by dividing by the largest uint.
    /// It is deterministic, so the tile layout repeats on every run.
    /// </summary>
    private float hash(uint2 x)
    {
        uint2 q = 1103515245U * ((x >> 1) ^ (x.yx));
        uint n = 1103515245U * ((q.x) ^ (q.y >> 3));
        return (float)n / 0xffffffff;
    }

    private void LateUpdate()
    {
        wormsTextureMaterial.SetVectorArray("_WormWavePositions", wavesPositions);
        wormsTextureMaterial.SetVectorArray("_WormWaveParameters", wavesParameters);

        material.SetVectorArray("_WormWavePositions", wavesPositions);
        material.SetVectorArray("_WormWaveParameters", wavesParameters);

        bakedMaterial.SetVectorArray("_WormWavePositions", wavesPositions);
        bakedMaterial.SetVectorArray("_WormWaveParameters", wavesParameters);

        if (renderMesh)
        {
            if (cheap)
            {
                // The cheap path makes one instanced draw of the baked mesh, using the world
                // matrices built in Awake.
                Graphics.DrawMeshInstanced(bakedMesh, 0, bakedMaterial, matrices, null, castShadows, true, gameObject.layer, null, LightProbeUsage.Off);
            }
            else
            {
                // The procedural path draws 64 vertices per instance and instanceCount*unculled
                // instances, so 3 worm shapes on 100 tiles give 300. The very large bounds keep
                // the draw from being culled.
                Graphics.DrawProcedural(material, new Bounds(Vector3.zero, Vector3.one * 1000000f), (MeshTopology)1, 64, instanceCount * unculled, null, _propertyBlock, castShadows, receiveShadows);
            }
        }
    }

    /// <summary>
    /// Created in Awake, which binds the buffers to it, and passed by LateUpdate to the procedural
    /// draw.
    /// </summary>
    private MaterialPropertyBlock _propertyBlock;
}
