/*
 * While this object is selected, darkens the current camera's view with a quad just past its near
 * plane, then marks every renderer's bounds center projected onto that plane with a small
 * translucent square.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

[RemoveForBuild]
public class DebugDrawCalls : MonoBehaviour
{
    private void OnDrawGizmosSelected()
    {
        float nearDistance = Camera.current.nearClipPlane + 0.01f;
        float projectionScale = Camera.current.projectionMatrix.m11;
        Matrix4x4 worldToCameraMatrix = Camera.current.worldToCameraMatrix;
        Gizmos.matrix = worldToCameraMatrix.inverse;
        Gizmos.color = this.tint;
        Gizmos.DrawCube(math.float3(0f, 0f, -nearDistance), math.float3(10f, 10f, 0f) * nearDistance);
        Gizmos.color = this.color;
        float3 screenScale = math.float3(-nearDistance, (Camera.current.cameraType == CameraType.Game) ? nearDistance : (-nearDistance), 0f);
        float3 planeOffset = math.float3(0f, 0f, -nearDistance);
        // Dividing by m11 scales the squares to the near plane's visible height, keeping their
        // apparent size steady across fields of view.
        float3 cubeSize = math.float3(this.size, this.size, 0f) / projectionScale * nearDistance;
        foreach (Renderer renderer in UnityEngine.Object.FindObjectsOfType<Renderer>())
        {
            float3 viewPoint = worldToCameraMatrix.MultiplyPoint3x4(renderer.bounds.center);
            // Dividing by z gives perspective ratios; screenScale places them on the plane at
            // nearDistance.
            Gizmos.DrawCube(viewPoint / viewPoint.z * screenScale + planeOffset, cubeSize);
        }
    }

    public Color color = new Color(1f, 0.75f, 0.5f, 0.05f);

    public Color tint = new Color(0f, 0f, 0f, 0.99f);

    public float size = 0.025f;
}
