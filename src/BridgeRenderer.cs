/*
 * Renders a second view of the scene through a masked portal surface. Each BridgeRenderer owns a
 * hidden BridgeCamera. ExecutePortal runs during a main camera's render and places that camera at
 * the offset between the portal and its target. It copies view, projection, fog and shadow values
 * from the main camera's CompositorParams or from a light volume's shadow cache. It then shifts
 * portal clones by the same offset, renders the bridge camera through URP and moves the clones
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Unity.Mathematics;

/// <summary>
/// A hidden camera for one portal. It renders only when ExecutePortal calls RenderSingleCamera, and
/// ExecutePortal fills its view, projection, fog, clip and shadow fields on each render.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(Camera), typeof(UniversalAdditionalCameraData))]
[RequireComponent(typeof(Skybox))]
public class BridgeCamera : MonoBehaviour, ICropRectProvider
{
    #region ICropRectProvider implementation

    public Rect CropRect => crop.rect;

    #endregion
    
    public bool visible;
    public CompositingUtility.CropSettings crop;
    public BridgeRenderer parent;
    
    public new Camera camera;
    public UniversalAdditionalCameraData data;
    public Skybox sky;
    
    public CompositorParams.ShadowSettings shadowSettings;
    public CompositorParams.ShadowCullingCache volumeShadowCache;

    public Matrix4x4 view;
    public Matrix4x4 projection;


    /// <summary>
    /// -1 is also the value ExecutePortal writes when no compositor params are used.
    /// </summary>
    public float fogFieldOfView = -1;
    public float fogNearClipPlane = -1;
    public float fogFarClipPlane = -1;

    public float nearClipPlane = -1;
    public float farClipPlane = -1;
    public bool farClipPlaneInfinity = false;

    
    void OnEnable()
    {
        // Keeps the helper object out of the hierarchy and out of saved scenes.
        gameObject.hideFlags = HideFlags.HideAndDontSave;
        camera = GetComponent<Camera>();
        // Disabled so that the pipeline's normal camera loop skips it and it is rendered only by
        // hand.
        camera.enabled = false;
        camera.allowMSAA = false;
        camera.allowHDR = false;
        data = GetComponent<UniversalAdditionalCameraData>();
        // The bridge render requests no color or depth texture copies.
        data.requiresColorOption = CameraOverrideOption.Off;
        data.requiresDepthOption = CameraOverrideOption.Off;
        sky = GetComponent<Skybox>();
    }
}


public interface IReadableMeshDependency
{
    Mesh[] GetAffectedMeshes();
}
public class BridgeRenderer : MonoBehaviour, IReadableMeshDependency
{
    /// <summary>
    /// Registry of enabled portals, kept in step by OnEnable and OnDisable.
    /// </summary>
    public static List<BridgeRenderer> instances = new();

    public GuidReference target;

    /// <summary>
    /// The surface the bridge view is shown through. Its mesh is what GetAffectedMeshes reports.
    /// </summary>
    [FormerlySerializedAs("mesh")] public Renderer rendererMask;
    
    public GuidReference mirror;

    /// <summary>
    /// Raised just before and just after the bridge camera renders, and handlers receive the bridge
    /// camera, not the main one.
    /// </summary>
    public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

    public BridgeCamera bridgeCamera;

    public Vector3 debugOffset;
    
    void OnEnable()
    {
        instances.Add(this);
        // Create the camera.
        if (!bridgeCamera)
        {
            // A camera is created only when none is assigned. It goes into this object's scene and
            // is linked back to this portal.
            bridgeCamera = new GameObject("Bridge Camera").AddComponent<BridgeCamera>();
            SceneManager.MoveGameObjectToScene(bridgeCamera.gameObject, gameObject.scene);
            bridgeCamera.parent = this;
        }
    }

    void OnDisable()
    {
        instances.Remove(this);
        // Remove the camera.
        if (bridgeCamera)
        {
            // Destroy is deferred and is not allowed outside play mode, so in the editor the
            // camera is always destroyed immediately.
            if (Application.isEditor)
            {
                DestroyImmediate(bridgeCamera.gameObject);
            }
            else
            {
                Destroy(bridgeCamera.gameObject);
            }
        }
    }

    /// <summary>
    /// Renders one portal view for the given main camera. Clone positions and light volume setup
    /// are changed for this render and put back afterwards, so both halves must run in this order.
    /// </summary>
    public void ExecutePortal(ScriptableRenderContext context, Camera camera)
    {
        // Nothing is drawn while the target reference does not resolve.
        if (target.gameObject == null)
        {
            return;
        }

        rendererMask.sortingOrder = 1000;
        
        // Move the portal camera to remove the target's offset
        var offset = target.gameObject.transform.position - transform.position;
        // offset is the world vector from this portal to its target. For example, a portal at the
        // origin and a target at (50,0,0) give (50,0,0).
        debugOffset = offset;
        // Adds offset to the camera's current position and keeps its rotation.
        bridgeCamera.camera.transform.SetPositionAndRotation(
            bridgeCamera.transform.position + offset,
            bridgeCamera.transform.rotation);
        // The resets make the view and projection follow the current transform and camera settings
        // before the culling matrix is built from them.
        bridgeCamera.camera.ResetWorldToCameraMatrix();
        bridgeCamera.camera.ResetProjectionMatrix();
        bridgeCamera.camera.ResetCullingMatrix();
        bridgeCamera.camera.cullingMatrix = math.mul(bridgeCamera.crop.cull, bridgeCamera.camera.worldToCameraMatrix);
        CompositorParams cp = CameraCache.Instance.GetParams(camera);
        // Compositor values are used only in play mode. Otherwise the else branch derives
        // everything from the main camera.
        if(cp && Application.isPlaying) {
            LightVolume volume = LightVolume.GetVolume(bridgeCamera.camera.transform.position);
            // volume can be null here, so the shadow-cache branch below only runs when a volume
            // was found.
            if(cp.useVolumeShadowCache && volume != null && Application.isPlaying) {
                volume.BeginCameraRendering(context, bridgeCamera.camera);
            }
            if(cp.useVolumeShadowCache && volume != null && Application.isPlaying) {
                // Multiplying by the inverse translation subtracts offset from a world point
                // before the main view applies. With offset (50,0,0), a point at (50,0,0) lands
                // where the origin sits in the main view.
                bridgeCamera.view = (cp.view * Matrix4x4.Translate(offset).inverse);
                bridgeCamera.projection = cp.projection;
                bridgeCamera.shadowSettings = volume.shadowSettings;
                Vector3 point = cp.shadowSettings.shadowTarget ? cp.shadowSettings.shadowTarget.position : Vector3.zero;
                float cameraZ = 0;
                // With the ground-plane fix, depth comes from where the compositor's forward ray
                // meets a horizontal plane through the shadow target point. Otherwise it comes
                // from that point itself.
                if(cp.staticShadowGroundPlaneFix) {
                    Plane plane = new Plane(Vector3.up, point);
                    Ray ray = new Ray(cp.transform.position, cp.transform.forward);
                    float enter;
                    plane.Raycast(ray, out enter);
                    Vector3 hit = ray.origin + ray.direction * enter;
                    // View space looks down negative z, so the negation gives a positive depth.
                    cameraZ = -cp.view.MultiplyPoint(hit).z;
                } else {
                    cameraZ = -cp.view.MultiplyPoint(point).z;
                }
                if(cp.shadowSettings.shadowTarget) {
                    // unlerp maps depth onto range/2..maxDistance without clamping. With range 20,
                    // maxDistance 50 and depth 30, the result is (30-10)/(50-10) = 0.5.
                    bridgeCamera.shadowSettings.offsetFraction = math.unlerp(volume.shadowSettings.range / 2f, volume.shadowSettings.maxDistance, cameraZ);
                }
                bridgeCamera.camera.fieldOfView = volume.shadowCullingCache.fieldOfView;
                bridgeCamera.camera.aspect = volume.shadowCullingCache.aspect;
                bridgeCamera.camera.nearClipPlane = volume.shadowCullingCache.nearClipPlane;
                bridgeCamera.camera.farClipPlane = volume.shadowCullingCache.farClipPlane;
                if(cp.useOffset) {
                    // Multiplied on the left, so the offset acts in camera space, after the view
                    // transform.
                    bridgeCamera.camera.worldToCameraMatrix = CompositorParams.offsetMatrix2(volume.shadowCullingCache.nearClipPlane, bridgeCamera.shadowSettings.offsetFraction) * bridgeCamera.camera.worldToCameraMatrix;
                }
                if(cp.useCrop) {
                    bridgeCamera.camera.projectionMatrix = CompositorParams.croppedMatrix2(volume.shadowCullingCache.fieldOfView, volume.shadowCullingCache.aspect, volume.shadowCullingCache.nearClipPlane, volume.shadowCullingCache.farClipPlane, bridgeCamera.shadowSettings.offsetFraction);
                } else {
                    bridgeCamera.camera.projectionMatrix = volume.shadowCullingCache.projectionMatrix;
                }
            } else {
                // Without a volume cache, the main camera's frustum and shifted view are copied
                // only when compositor shadows are enabled.
                if(cp.shadowSettings.enable) {
                    bridgeCamera.shadowSettings = cp.shadowSettings;
                    bridgeCamera.camera.fieldOfView = camera.fieldOfView;
                    bridgeCamera.camera.nearClipPlane = camera.nearClipPlane;
                    bridgeCamera.camera.farClipPlane = camera.farClipPlane;
                    bridgeCamera.camera.worldToCameraMatrix = camera.worldToCameraMatrix * Matrix4x4.Translate(offset).inverse;
                    bridgeCamera.camera.projectionMatrix = camera.projectionMatrix;
                    bridgeCamera.view = cp.view * Matrix4x4.Translate(offset).inverse;
                    bridgeCamera.projection = cp.projection;
                } else {
                    bridgeCamera.shadowSettings.enable = false;
                }
            }
            if(cp) {
                bridgeCamera.nearClipPlane = cp.nearClipPlane;
                bridgeCamera.farClipPlane = cp.farClipPlane;
                bridgeCamera.farClipPlaneInfinity = cp.farClipPlaneInfinity;
            } else {
                bridgeCamera.nearClipPlane = camera.nearClipPlane;
                bridgeCamera.farClipPlane = camera.farClipPlane;
                bridgeCamera.farClipPlaneInfinity = false;
            }
            // For both shadow branches, these lines overwrite the view and projection set above
            // with the compositor's values.
            bridgeCamera.view = cp.view * Matrix4x4.Translate(offset).inverse;
            bridgeCamera.projection = cp.projection;
            bridgeCamera.fogNearClipPlane = cp.fogNearClipPlane;
            bridgeCamera.fogFarClipPlane = cp.fogFarClipPlane;
            bridgeCamera.fogFieldOfView = cp.fogFieldOfView;
        } else {
            bridgeCamera.view = camera.worldToCameraMatrix * Matrix4x4.Translate(offset).inverse;
            bridgeCamera.projection = camera.projectionMatrix;
            // -1 matches the field defaults for the fog values.
            bridgeCamera.fogNearClipPlane = -1;
            bridgeCamera.fogFarClipPlane = -1;
            bridgeCamera.fogFieldOfView = -1;
            bridgeCamera.shadowSettings.enable = false;
        }

        // Light volume data is prepared here for the bridge camera, and again for the main camera
        // after the render.
        LightVolumeRendererFeature.BeginCameraRendering(context, bridgeCamera.camera);
        
        // While a warp is active, clones are neither moved nor restored.
        if (!Globals.warpManager.IsWarpActive())
        {
            foreach (PortalClone pc in PortalClone.instances)
            {
                // before keeps the real position so that the loop after rendering can put the
                // clone back.
                pc.before = pc.transform.position;
                pc.SetBridgeOffset(pc.before + offset);
                pc.transform.position = pc.LastBridgeOffset;
                pc.UpdateIndirectIndex();

                Orb o = pc.GetComponent<Orb>();
                if (o && o.GetOrbGraphicsController())
                {
                    o.GetOrbGraphicsController().SetTransformsForRendering();
                }
            }
        }

        if (Globals.orbRevealAbility)
        {
            Globals.orbRevealAbility.SetTransformsForRendering();
        }

        if (mirror.gameObject && mirror.gameObject.GetComponent<MirrorReflection>())
        {
            var mirrorRenderer = mirror.gameObject.GetComponent<MirrorReflection>();
        }

        // The events wrap only this single render, so handlers can set and undo state for the
        // bridge view alone.
        beginCameraRendering?.Invoke(context, bridgeCamera.camera);
        UniversalRenderPipeline.RenderSingleCamera(context, bridgeCamera.camera);
        endCameraRendering?.Invoke(context, bridgeCamera.camera);

        LightVolumeRendererFeature.BeginCameraRendering(context, camera);

            if (!Globals.warpManager.IsWarpActive())
            {
                foreach (PortalClone pc in PortalClone.instances)
                {
                    // Restores each clone to the position saved before the render, then refreshes
                    // its index and orb transforms.
                    pc.transform.position = pc.before;
                    pc.UpdateIndirectIndex();

                    Orb o = pc.GetComponent<Orb>();
                    if (o && o.GetOrbGraphicsController())
                    {
                        o.GetOrbGraphicsController().SetTransformsForRendering();
                    }
                }
            }
            

            if (Globals.orbRevealAbility)
            {
                Globals.orbRevealAbility.SetTransformsForRendering();
            }
    }

    /// <summary>
    /// Returns null when there is no mask renderer or the mask has no MeshFilter. Otherwise it
    /// returns a one-element array holding the shared mesh.
    /// </summary>
    public Mesh[] GetAffectedMeshes()
    {
        if (rendererMask == null)
        {
            return null;
        }

        var meshFilter = rendererMask.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            return null;
        }

        return new[]{meshFilter.sharedMesh};
    }
}
