/*
 * Each frame, also in the editor, builds a world-to-clip matrix from the camera. It then runs
 * CompositingUtility.ClipMeshFast on the benchmark mesh with that matrix combined with the mesh's
 * local-to-world transform.
 */
using System.Diagnostics;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;

[ExecuteAlways]
public class ClippingBenchmark : MonoBehaviour
{
    public Camera camera;
    public MeshFilter benchmark;
    
    public float4 theRect;
    public float4 theOpti;

    public bool working = false;
    
    void Update()
    {
        // Setting each column's z entry turns the projection's depth row into (0, 0, 0, 1), so the
        // output z no longer depends on the point's depth.
        var depthClipped = (float4x4)camera.projectionMatrix;
        depthClipped.c0.z = 0.0f;
        depthClipped.c1.z = 0.0f;
        depthClipped.c2.z = 0.0f;
        depthClipped.c3.z = 1.0f;

        var projectionMatrix = math.mul(depthClipped, (float4x4)camera.worldToCameraMatrix);
        Gizmos.matrix = (Matrix4x4)math.inverse(projectionMatrix);

        if (benchmark && benchmark.sharedMesh)
        {
            CompositingUtility.ClipMeshFast(math.mul(projectionMatrix, (float4x4)benchmark.transform.localToWorldMatrix), benchmark.sharedMesh);
        }
    }
}
