/*
 * Adds projectionOffset element by element to the rendering camera's default projection before
 * culling. The GPU-adjusted result and its inverse are copied into public fields. While enabled, a
 * global onPreCull hook also publishes _FieldOfView for every camera.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ProjectionMatrixTest : MonoBehaviour {

    public Matrix4x4 projectionOffset;

    public Matrix4x4 multiplied;
    public Matrix4x4 multipliedInverse;

    void OnEnable() {

        Camera.onPreCull += PreCull;

    }

    void OnDisable() {

        Camera.onPreCull -= PreCull;

    }

    /// <summary>
    /// Returns the half-height of the view at unit distance: 60 degrees gives tan 30°, about 0.577.
    /// </summary>
    float fieldOfViewToHeight(float fieldOfView) {

        return Mathf.Tan(fieldOfView / 2 * Mathf.Deg2Rad);

    }

    void PreCull(Camera cam) {

        // orthographicSize is already a half-height, so orthographic cameras pass it unchanged.
        Shader.SetGlobalFloat("_FieldOfView", cam.orthographic ? cam.orthographicSize : fieldOfViewToHeight(cam.fieldOfView));

    }

    void OnPreCull() {

        Camera camera = Camera.current;
        // Resetting first means the offset is added to the default matrix each frame instead of
        // piling up on last frame's result.
        camera.ResetProjectionMatrix();
        Matrix4x4 projection = camera.projectionMatrix;
        projection.m00 += projectionOffset.m00;
        projection.m01 += projectionOffset.m01;
        projection.m02 += projectionOffset.m02;
        projection.m03 += projectionOffset.m03;
        projection.m10 += projectionOffset.m10;
        projection.m11 += projectionOffset.m11;
        projection.m12 += projectionOffset.m12;
        projection.m13 += projectionOffset.m13;
        projection.m20 += projectionOffset.m20;
        projection.m21 += projectionOffset.m21;
        projection.m22 += projectionOffset.m22;
        projection.m23 += projectionOffset.m23;
        projection.m30 += projectionOffset.m30;
        projection.m31 += projectionOffset.m31;
        projection.m32 += projectionOffset.m32;
        projection.m33 += projectionOffset.m33;
        camera.projectionMatrix = projection;

        // Passing true requests the form used when rendering into a render texture.
        multiplied = GL.GetGPUProjectionMatrix(projection, true);
        multipliedInverse = GL.GetGPUProjectionMatrix(projection, true).inverse;

    }

}
