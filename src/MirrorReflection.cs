/*
 * Renders a planar reflection through a hidden MirrorCamera, and keeps a static list of enabled
 * instances. OnEnable creates the camera if needed and caches child renderers and lights; warp
 * platforms hide those in play mode and always stop them casting shadows. ExecutePlanarReflections
 * reflects the camera across the crop plane and sets culling, fog, skybox, shadows and clip planes
 * from the viewing camera. It publishes a clip-space plane, renders the mirror camera, then
 * restores the light-volume camera, the clip vector, fog and warp-platform hiding. ToggleOnLoad
 * activates the object for a single frame.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Light = UnityEngine.Light;

[ExecuteAlways]
public class MirrorReflection : MonoBehaviour, IReadableMeshDependency {
    /// <summary>
    /// Each instance adds itself in OnEnable and removes itself in OnDisable, so the list holds the
    /// enabled mirrors.
    /// </summary>
    public static List<MirrorReflection> instances = new List<MirrorReflection>();

    [ColorUsage(false, true)]
    public Color fogColor;

    public float density;
    public Material skybox;
    public bool shadows;
    public LayerMask mask;

    [FormerlySerializedAs("mesh")] public Renderer rendererMask;

    public float radius;
    public MirrorCamera mirrorCamera;

    public bool isWarpPlatform;
    Renderer[] renderers;
    Light[] lights;
    public bool useOverrideColor;
    public Color overrideColor;
    public VolumeMask volumeMask;

    private bool deactivateOnFirstFrame;

    void OnEnable()
    {
        // In edit mode OnDisable destroys the camera, so this Unity null check recreates it on the
        // next enable.
        if (mirrorCamera == null)
            CreateCamera();
        // Cached once, including inactive children, so children added later are not hidden or
        // restored.
        if (renderers == null)
            renderers = GetComponentsInChildren<Renderer>(true);
        if (lights == null)
            lights = GetComponentsInChildren<Light>(true);

        if (Application.isPlaying)
        {
            // In play mode a warp platform's contents start hidden and are only switched on for
            // the duration of the mirror render.
            if (isWarpPlatform)
            {
                foreach (var renderer in renderers)
                    renderer.forceRenderingOff = true;
                foreach (var light in lights)
                    light.enabled = false;
            }
        }

        if (isWarpPlatform)
        {
            foreach (var renderer in renderers)
                renderer.shadowCastingMode = ShadowCastingMode.Off;
        }

        instances.Add(this);
    }
    void OnDisable() {
        instances.Remove(this);
        if (!Application.isPlaying) {
            // DestroyImmediate is used because outside play mode deferred Destroy is not allowed.
            DestroyImmediate(mirrorCamera.gameObject);
        }
    }
    void OnDestroy() {
        if (Application.isPlaying && mirrorCamera) {
            Destroy(mirrorCamera.gameObject);
        }
    }

    public void ToggleOnLoad()
    {
        gameObject.SetActive(true);
        // The object stays active long enough for OnEnable to create the camera and cache
        // children, then the first Update deactivates it.
        deactivateOnFirstFrame = true;
    }

    void CreateCamera() {
        mirrorCamera = new GameObject("Mirror Camera").AddComponent<MirrorCamera>();

        // New GameObjects go to the active scene, so the camera is moved into the mirror's own
        // scene.
        SceneManager.MoveGameObjectToScene(mirrorCamera.gameObject, gameObject.scene);

        mirrorCamera.parent = this;
    }

    /// <summary>
    /// Returns the unsigned distance from p to an origin-centred box with half extents b, or zero
    /// inside; for p = (3,0,0) and b = (1,1,1) it is 2.
    /// </summary>
    static float udBox(float3 p, float3 b) {
        return math.length(math.max(math.abs(p) - b, 0.0f));
    }
    public void ExecutePlanarReflections(ScriptableRenderContext context, Camera camera) {
        // Reflects the mirror camera's current pose across crop.plane and applies it.
        CompositingUtility.MirrorTransform(mirrorCamera.transform.position, mirrorCamera.transform.rotation, mirrorCamera.crop.plane, out var pos, out var rot);
        mirrorCamera.transform.SetPositionAndRotation(pos, rot);
        
        // The middle matrix negates the Y row, so the culling matrix is crop.cull times that flip
        // times the mirror's view matrix.
        mirrorCamera.camera.cullingMatrix = math.mul(mirrorCamera.crop.cull * new Matrix4x4(new Vector4(1,0,0,0), new Vector4(0,-1,0,0), new Vector4(0,0,1,0), new Vector4(0,0,0,1)), mirrorCamera.camera.worldToCameraMatrix);

        mirrorCamera.camera.cullingMask = (int) mask;
        // Switches the light-volume feature to the mirror camera; it is switched back to the
        // viewing camera after the render.
        LightVolumeRendererFeature.BeginCameraRendering(context, mirrorCamera.camera);
        
        var compositor = camera.GetComponent<CompositorParams>();
        var bridge = camera.GetComponent<BridgeCamera>();
        var volume = LightVolume.GetVolume(camera.transform.position);
        
        mirrorCamera.sky.material = skybox;
        RenderSettings.fogDensity = density;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fog = density > 0;
        // Shadows render only when shadows is set, the viewer is not a bridge camera, and it is
        // not the case that a compositor camera sits in a volume whose allocated direct light has
        // shadows enabled.
        mirrorCamera.data.renderShadows = shadows && !(volume != null && volume.direct != null && volume.direct.alloced && volume.shadowSettings.enable && compositor) && !(bridge);

        var compositorProjectionMatrix = mirrorCamera.camera.projectionMatrix;
        // Clip planes come from the compositor first, then the bridge, then the plain camera; only
        // the first two can request an infinite far plane.
        if (compositor) {
            mirrorCamera.nearClipPlane = compositor.nearClipPlane;
            mirrorCamera.farClipPlane = compositor.farClipPlane;
            mirrorCamera.farClipPlaneInfinity = compositor.farClipPlaneInfinity;
        } else if (bridge) {
            mirrorCamera.nearClipPlane = bridge.nearClipPlane;
            mirrorCamera.farClipPlane = bridge.farClipPlane;
            mirrorCamera.farClipPlaneInfinity = bridge.farClipPlaneInfinity;
        } else {
            mirrorCamera.nearClipPlane = camera.nearClipPlane;
            mirrorCamera.farClipPlane = camera.farClipPlane;
            mirrorCamera.farClipPlaneInfinity = false;
        }
        if (mirrorCamera.farClipPlaneInfinity) {
            // Matrix4x4 is a struct, so only this copy changes: row 2 becomes the limit of the
            // perspective row as far tends to infinity, (0, 0, -1, -2·near).
            compositorProjectionMatrix.SetRow(2, new Vector4(0, 0, -1, -2 * mirrorCamera.nearClipPlane));
        }
        
        // Multiplies the negated plane, as a row vector, by the inverse GPU view-projection, which
        // expresses the plane in the mirror camera's clip space.
        Shader.SetGlobalVector("_ClipDistance", math.mul(
            -mirrorCamera.crop.plane,
            math.inverse(GL.GetGPUProjectionMatrix(
                math.mul(
                    compositorProjectionMatrix,
                    mirrorCamera.camera.worldToCameraMatrix
                ),
                false)
            )));
        
        if(isWarpPlatform && renderers != null && lights != null)
        {
            foreach (var renderer in renderers)
                renderer.forceRenderingOff = false;
            foreach (var light in lights)
                light.enabled = true;
        }

        UniversalRenderPipeline.RenderSingleCamera(context, mirrorCamera.camera);

        LightVolumeRendererFeature.BeginCameraRendering(context, camera);
        // Cleared to a zero vector after the render so later cameras are not affected by the
        // mirror plane.
        Shader.SetGlobalVector("_ClipDistance", new Vector4(0, 0, 0, 0));
        RenderSettings.fog = false;

        if(isWarpPlatform && renderers != null && lights != null)
        {
            foreach (var renderer in renderers)
                renderer.forceRenderingOff = true;
            foreach (var light in lights)
                light.enabled = false;
        }
    }

    private void Update()
    {
        // One-shot flag from ToggleOnLoad, cleared before deactivating so it fires only once.
        if (deactivateOnFirstFrame)
        {
            deactivateOnFirstFrame = false;
            gameObject.SetActive(false);
        }
    }

    public Mesh[] GetAffectedMeshes() {
        // With no mask renderer this returns an empty array; otherwise it returns one element, the
        // shared mesh of the renderer's MeshFilter.
        if (rendererMask == null) return new Mesh[0];
        var filter = rendererMask.GetComponent<MeshFilter>();
        return new[] { filter.sharedMesh };
    }
}
