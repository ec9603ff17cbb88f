/*
 * Each frame submits this object's mesh `instances` times through Graphics.DrawMesh, giving each
 * draw a property block whose _HyperOfs holds the instance index and cycles. haltonSeq computes
 * radical-inverse values. CopyVertexColors builds a new mesh from a source mesh transformed by a
 * matrix, optionally taking colors and UV channels from a second mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class TileableMesh : MonoBehaviour {

    public int instances;
    public int cycles;

    void OnEnable() {



    }

    /// <summary>
    /// Reflects the base-p digits of i after the point: i=6, p=2 is 110 in binary and gives 0.011,
    /// which is 0.375; i = 0 returns 0.
    /// </summary>
    float haltonSeq(int i, int p) {

        float r = 0.0f;
        float f = 1.0f / p;

        while (i > 0) {

            r = r + f * (i % p);
            i = i / p;
            f = f / p;

        }

        return r;

    }

    void OnDisable() {



    }

    void Update() {

        MeshFilter mesh = GetComponent<MeshFilter>();
        MeshRenderer mr = GetComponent<MeshRenderer>();

        for (int i = 0; i < instances; i++) {

            // Each draw gets its own block, so every instance carries a distinct index in
            // _HyperOfs.x.
            MaterialPropertyBlock materialProps = new MaterialPropertyBlock();
            materialProps.SetVector("_HyperOfs", new Vector4(i, cycles, 0, 0));
            // Draws submesh 0 on layer 0 for all cameras, casting two-sided shadows, receiving
            // shadows and without light probes.
            Graphics.DrawMesh(mesh.sharedMesh, mr.localToWorldMatrix, mr.sharedMaterial, 0, null, 0, materialProps, ShadowCastingMode.TwoSided, true, null, false);

        }

    }

    /// <summary>
    /// For each channel, addi's data is used when addi is non-null and has that channel; otherwise
    /// the channel comes from mesh.
    /// </summary>
    Mesh CopyVertexColors(Mesh mesh, Mesh addi, Matrix4x4 trans, Bounds aabb) {

        List<Vector3> vertices = new List<Vector3>();
        mesh.GetVertices(vertices);
        Vector3[] NV = new Vector3[vertices.Count];

        List<Vector3> normals = new List<Vector3>();
        mesh.GetNormals(normals);
        Vector3[] NN = new Vector3[vertices.Count];

        List<Color> colors = new List<Color>();
        if (addi && addi.colors.Length != 0) {
            addi.GetColors(colors);
        } else {
            mesh.GetColors(colors);
        }
        Color[] NC = new Color[vertices.Count];

        List<Vector4> uv0 = new List<Vector4>();
        if (addi && addi.uv.Length != 0) {
            addi.GetUVs(0, uv0);
        } else {
            mesh.GetUVs(0, uv0);
        }
        Vector4[] NT = new Vector4[vertices.Count];

        List<Vector4> uv1 = new List<Vector4>();
        if (addi && addi.uv2.Length != 0) {
            addi.GetUVs(1, uv1);
        } else {
            mesh.GetUVs(1, uv1);
        }
        Vector4[] NU = new Vector4[vertices.Count];

        List<Vector4> uv2 = new List<Vector4>();
        if (addi && addi.uv3.Length != 0) {
            addi.GetUVs(2, uv2);
        } else {
            mesh.GetUVs(2, uv2);
        }
        Vector4[] NV4 = new Vector4[vertices.Count];

        List<Vector4> uv3 = new List<Vector4>();
        if (addi && addi.uv4.Length != 0) {
            addi.GetUVs(3, uv3);
        } else {
            mesh.GetUVs(3, uv3);
        }
        Vector4[] NW4 = new Vector4[vertices.Count];

        List<int> triangles = new List<int>();
        // Copies the mesh's full index list, covering all submeshes combined.
        triangles = new List<int>(mesh.triangles);
        int[] NT2 = new int[triangles.Count];

        int k = 0;
        // With a single pass j is 0, so the vertex and index offsets are zero.
        for (int j = 0; j < 1; j++) {

            for (int i = 0; i < vertices.Count; i++) {

                NV[i + j * vertices.Count] = trans.MultiplyPoint(vertices[i]);
                // MultiplyVector applies the matrix's rotation and scale without its translation.
                NN[i + j * vertices.Count] = trans.MultiplyVector(normals[i]);
                // A channel with no data fills with clear or zero here, but is later set as an
                // empty list.
                NC[i + j * vertices.Count] = colors.Count > 0 ? colors[i] : Color.clear;
                NT[i + j * vertices.Count] = uv0.Count > 0 ? uv0[i] : Vector4.zero;
                NU[i + j * vertices.Count] = uv1.Count > 0 ? uv1[i] : Vector4.zero;
                NV4[i + j * vertices.Count] = uv2.Count > 0 ? uv2[i] : Vector4.zero;
                NW4[i + j * vertices.Count] = uv3.Count > 0 ? uv3[i] : Vector4.zero;

            }

            for (int i = 0; i < triangles.Count / 3; i++) {

                int i0 = triangles[i * 3] + j * vertices.Count;
                int i1 = triangles[i * 3 + 1] + j * vertices.Count;
                int i2 = triangles[i * 3 + 2] + j * vertices.Count;

                NT2[k++] = i0;
                NT2[k++] = i1;
                NT2[k++] = i2;

            }
        }

        Mesh targetMesh = new Mesh();

        targetMesh.SetVertices(new List<Vector3>(NV));
        targetMesh.SetNormals(new List<Vector3>(NN));
        // Empty channels are passed through as empty lists, so the new mesh has none of them.
        targetMesh.SetColors(colors.Count > 0 ? new List<Color>(NC) : colors);
        targetMesh.SetUVs(0, uv0.Count > 0 ? new List<Vector4>(NT) : uv0);
        targetMesh.SetUVs(1, uv1.Count > 0 ? new List<Vector4>(NU) : uv1);
        targetMesh.SetUVs(2, uv2.Count > 0 ? new List<Vector4>(NV4) : uv2);
        targetMesh.SetUVs(3, uv3.Count > 0 ? new List<Vector4>(NW4) : uv3);
        targetMesh.triangles = NT2;
        // Passing false keeps the CPU-side data, so the mesh stays readable.
        targetMesh.UploadMeshData(false);

        return targetMesh;

    }

}
