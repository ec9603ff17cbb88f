/*
 * Each frame, rebuilds the attached camera's default matrices with a fixed aspect, then remaps
 * every element of the projection, view and culling matrices as element times factor plus offset,
 * using the matching elements of the Fact and Offs matrices. The remapped projection matrix is
 * handed to ShadowRendererFeature through its static proj field, and the remapped culling matrix
 * is set on the camera. The camera's own projection matrix is not replaced. A Camera must be on
 * the same GameObject.
 */
using UnityEngine;

[ExecuteAlways]
public class CameraModifier : MonoBehaviour
{
    /// <summary>
    /// Applied before the matrices are read, so the projection matrix reflects this width-to-height
    /// ratio.
    /// </summary>
    public float aspect;

    /// <summary>
    /// Each Fact element multiplies the matching camera-matrix element, and the same Offs element
    /// is then added. A factor of 1 with an offset of 0 leaves that element unchanged.
    /// </summary>
    public Matrix4x4 viewOffs, viewFact;
    public Matrix4x4 projOffs, projFact;
    public Matrix4x4 cullOffs, cullFact;
    private void Update()
    {
        Camera cam = GetComponent<Camera>();
        // Resetting first makes each frame start from the camera's own matrices. Without it, the
        // culling matrix set at the end of the previous frame would be read back, and the factors
        // and offsets would compound frame after frame.
        cam.ResetWorldToCameraMatrix();
        cam.ResetProjectionMatrix();
        cam.ResetCullingMatrix();
        cam.ResetAspect();

        cam.aspect = aspect;

        Matrix4x4 m_view = cam.worldToCameraMatrix;
        Matrix4x4 m_proj = cam.projectionMatrix;
        Matrix4x4 m_cull = cam.cullingMatrix;

        // Example: an m00 of 1.5 with projFact.m00 = 2 and projOffs.m00 = 0.1 becomes 1.5 * 2 +
        // 0.1 = 3.1.
        m_proj.m00 = m_proj.m00 * projFact.m00 + projOffs.m00;
        m_proj.m01 = m_proj.m01 * projFact.m01 + projOffs.m01;
        m_proj.m02 = m_proj.m02 * projFact.m02 + projOffs.m02;
        m_proj.m03 = m_proj.m03 * projFact.m03 + projOffs.m03;

        m_view.m00 = m_view.m00 * viewFact.m00 + viewOffs.m00;
        m_view.m01 = m_view.m01 * viewFact.m01 + viewOffs.m01;
        m_view.m02 = m_view.m02 * viewFact.m02 + viewOffs.m02;
        m_view.m03 = m_view.m03 * viewFact.m03 + viewOffs.m03;

        m_cull.m00 = m_cull.m00 * cullFact.m00 + cullOffs.m00;
        m_cull.m01 = m_cull.m01 * cullFact.m01 + cullOffs.m01;
        m_cull.m02 = m_cull.m02 * cullFact.m02 + cullOffs.m02;
        m_cull.m03 = m_cull.m03 * cullFact.m03 + cullOffs.m03;

        m_proj.m10 = m_proj.m10 * projFact.m10 + projOffs.m10;
        m_proj.m11 = m_proj.m11 * projFact.m11 + projOffs.m11;
        m_proj.m12 = m_proj.m12 * projFact.m12 + projOffs.m12;
        m_proj.m13 = m_proj.m13 * projFact.m13 + projOffs.m13;

        m_view.m10 = m_view.m10 * viewFact.m10 + viewOffs.m10;
        m_view.m11 = m_view.m11 * viewFact.m11 + viewOffs.m11;
        m_view.m12 = m_view.m12 * viewFact.m12 + viewOffs.m12;
        m_view.m13 = m_view.m13 * viewFact.m13 + viewOffs.m13;

        m_cull.m10 = m_cull.m10 * cullFact.m10 + cullOffs.m10;
        m_cull.m11 = m_cull.m11 * cullFact.m11 + cullOffs.m11;
        m_cull.m12 = m_cull.m12 * cullFact.m12 + cullOffs.m12;
        m_cull.m13 = m_cull.m13 * cullFact.m13 + cullOffs.m13;

        m_proj.m20 = m_proj.m20 * projFact.m20 + projOffs.m20;
        m_proj.m21 = m_proj.m21 * projFact.m21 + projOffs.m21;
        m_proj.m22 = m_proj.m22 * projFact.m22 + projOffs.m22;
        m_proj.m23 = m_proj.m23 * projFact.m23 + projOffs.m23;

        m_view.m20 = m_view.m20 * viewFact.m20 + viewOffs.m20;
        m_view.m21 = m_view.m21 * viewFact.m21 + viewOffs.m21;
        m_view.m22 = m_view.m22 * viewFact.m22 + viewOffs.m22;
        m_view.m23 = m_view.m23 * viewFact.m23 + viewOffs.m23;

        m_cull.m20 = m_cull.m20 * cullFact.m20 + cullOffs.m20;
        m_cull.m21 = m_cull.m21 * cullFact.m21 + cullOffs.m21;
        m_cull.m22 = m_cull.m22 * cullFact.m22 + cullOffs.m22;
        m_cull.m23 = m_cull.m23 * cullFact.m23 + cullOffs.m23;

        m_proj.m30 = m_proj.m30 * projFact.m30 + projOffs.m30;
        m_proj.m31 = m_proj.m31 * projFact.m31 + projOffs.m31;
        m_proj.m32 = m_proj.m32 * projFact.m32 + projOffs.m32;
        m_proj.m33 = m_proj.m33 * projFact.m33 + projOffs.m33;

        m_view.m30 = m_view.m30 * viewFact.m30 + viewOffs.m30;
        m_view.m31 = m_view.m31 * viewFact.m31 + viewOffs.m31;
        m_view.m32 = m_view.m32 * viewFact.m32 + viewOffs.m32;
        m_view.m33 = m_view.m33 * viewFact.m33 + viewOffs.m33;

        m_cull.m30 = m_cull.m30 * cullFact.m30 + cullOffs.m30;
        m_cull.m31 = m_cull.m31 * cullFact.m31 + cullOffs.m31;
        m_cull.m32 = m_cull.m32 * cullFact.m32 + cullOffs.m32;
        m_cull.m33 = m_cull.m33 * cullFact.m33 + cullOffs.m33;

        // The field is static, so anything reading it gets the matrix from whichever
        // CameraModifier ran Update last.
        ShadowRendererFeature.proj = m_proj;
        // The culling matrix stays in force until ResetCullingMatrix, which the next Update calls
        // first.
        cam.cullingMatrix = m_cull;
    }
}
