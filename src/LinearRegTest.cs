/*
 * Fits a plane z = a*x + b*y + c to the positions of the first four points by least squares each
 * frame and draws that plane as a quad. Update first rebuilds the quad from coef, then builds the
 * matrices, solves the normal equations with a hand-written 3x3 inverse and stores the new
 * coefficients back in coef, so the drawn plane trails the fit by one frame. The intermediate
 * matrices are public fields, so each step can be inspected.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LinearRegTest : MonoBehaviour
{
    /// <summary>
    /// At least four entries are required; Update reads indices 0 to 3 and ignores any more.
    /// </summary>
    public Transform[] points;
    /// <summary>
    /// x and y are the slopes along x and y, and z is the intercept.
    /// </summary>
    public Vector3 coef;
    public Material mat;
    public Matrix4x4 design;
    public Matrix4x4 X;
    public Matrix4x4 Y;
    public Matrix4x4 Xt;
    public Matrix4x4 XtX;
    public Matrix4x4 inv;
    public Matrix4x4 invXt;
    public Matrix4x4 mResult;
    private Mesh mesh;
    private void Start()
    {

    }
    private void Update()
    {
        // One mesh is built once, reused every frame and released when the component is disabled.
        if (mesh == null) mesh = new Mesh();
        // Corners of the plane over x and y in -1..1; with coef = (0.5, 0, 1) the corner (1, -1)
        // gets z = 1 + 0.5 - 0 = 1.5.
        mesh.vertices = new Vector3[]
        {
            new Vector3(-1, -1, coef.z - coef.x - coef.y),
            new Vector3(1, -1, coef.z + coef.x - coef.y),
            new Vector3(-1, 1, coef.z - coef.x + coef.y),
            new Vector3(1, 1, coef.z + coef.x + coef.y)
        };
        mesh.triangles = new int[]
        {
            0, 2, 1,
            1, 2, 3
        };
        // false keeps the mesh readable, so its vertices can be replaced again next frame.
        mesh.UploadMeshData(false);
        Graphics.DrawMesh(mesh, Matrix4x4.identity, mat, 0);
        // 2 変数の線形回帰
        design = new Matrix4x4
        {
            m00 = 1,
            m01 = points[0].position.x,
            m02 = points[0].position.y,
            m03 = points[0].position.z,

            m10 = 1,
            m11 = points[1].position.x,
            m12 = points[1].position.y,
            m13 = points[1].position.z,

            m20 = 1,
            m21 = points[2].position.x,
            m22 = points[2].position.y,
            m23 = points[2].position.z,

            m30 = 1,
            m31 = points[3].position.x,
            m32 = points[3].position.y,
            m33 = points[3].position.z
        };

        X = new Matrix4x4
        {
            m00 = 1,
            m01 = points[0].position.x,
            m02 = points[0].position.y,
            m03 = 0,

            m10 = 1,
            m11 = points[1].position.x,
            m12 = points[1].position.y,
            m13 = 0,

            m20 = 1,
            m21 = points[2].position.x,
            m22 = points[2].position.y,
            m23 = 0,

            m30 = 1,
            m31 = points[3].position.x,
            m32 = points[3].position.y,
            m33 = 0
        };

        // 多変数の線形回帰
        design = new Matrix4x4
        {
            m00 = points[0].position.x,
            m01 = points[0].position.y,
            m02 = 1,
            m03 = points[0].position.z,

            m10 = points[1].position.x,
            m11 = points[1].position.y,
            m12 = 1,
            m13 = points[1].position.z,

            m20 = points[2].position.x,
            m21 = points[2].position.y,
            m22 = 1,
            m23 = points[2].position.z,

            m30 = points[3].position.x,
            m31 = points[3].position.y,
            m32 = 1,
            m33 = points[3].position.z
        };
        // Columns are x, y and 1; the zero fourth column keeps the last row and column of XtX at
        // zero, so only its upper 3x3 is used.
        X = new Matrix4x4
        {
            m00 = points[0].position.x,
            m01 = points[0].position.y,
            m02 = 1,
            m03 = 0,

            m10 = points[1].position.x,
            m11 = points[1].position.y,
            m12 = 1,
            m13 = 0,

            m20 = points[2].position.x,
            m21 = points[2].position.y,
            m22 = 1,
            m23 = 0,

            m30 = points[3].position.x,
            m31 = points[3].position.y,
            m32 = 1,
            m33 = 0
        };



        // Only the last column holds the targets, so the product in mResult puts the solution in
        // that column too.
        Y = new Matrix4x4
        {
            m00 = 0,
            m01 = 0,
            m02 = 0,
            m03 = points[0].position.z,

            m10 = 0,
            m11 = 0,
            m12 = 0,
            m13 = points[1].position.z,

            m20 = 0,
            m21 = 0,
            m22 = 0,
            m23 = points[2].position.z,

            m30 = 0,
            m31 = 0,
            m32 = 0,
            m33 = points[3].position.z
        };
        Xt = X.transpose;
        // Normal-equation matrix of the fit; if the x and y of all four points lie on one line it
        // is singular, and the divisions below give infinite or NaN values.
        XtX = Xt * X;

        // Cross products of pairs of rows over the determinant are the columns of the 3x3 inverse,
        // so they are written as rows and transposed afterwards; the Vector3 conversion drops the
        // fourth component of each row.
        inv.SetRow(0, Vector3.Cross(XtX.GetRow(1), XtX.GetRow(2)) / determinant(XtX));
        inv.SetRow(1, Vector3.Cross(XtX.GetRow(2), XtX.GetRow(0)) / determinant(XtX));
        inv.SetRow(2, Vector3.Cross(XtX.GetRow(0), XtX.GetRow(1)) / determinant(XtX));
        inv = inv.transpose;
        invXt = inv * Xt;
        // The solution (XtX)^-1 Xt Y; rows 0, 1 and 2 of its column 3 hold the weights of x, y and
        // 1.
        mResult = invXt * Y;

        // 多変数の線形回帰
        coef = new Vector3(mResult.m13, mResult.m23, mResult.m03);
        // This second assignment is the one kept: slopes in x and y and the intercept in z, as the
        // quad above expects.
        coef = new Vector3(mResult.m03, mResult.m13, mResult.m23);
    }
    private void OnDisable()
    {
        if (mesh == null) return;
        if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh);
        mesh = null;
    }
    /// <summary>
    /// Determinant of the upper-left 3x3 only, computed as row 0 dotted with the cross product of
    /// rows 1 and 2.
    /// </summary>
    float determinant(Matrix4x4 A)
    {
        return Vector3.Dot(
                new Vector3(
                    A.m00,
                    A.m01,
                    A.m02
                    ),
                    Vector3.Scale(
                        new Vector3(A.m11, A.m12, A.m10),
                        new Vector3(A.m22, A.m20, A.m21)) - Vector3.Scale(
                        new Vector3(A.m12, A.m10, A.m11),
                        new Vector3(A.m21, A.m22, A.m20)
                        )
            );

    }
}
