/*
 * Bakes the meshes listed in interior into an imposter texture every frame and feeds it to the
 * exterior renderers. OnEnable creates the render textures, a material from shader and a property
 * block, then subscribes Render and Render2 to the pipeline's beginFrameRendering; OnDisable
 * destroys them and unsubscribes. Render records a command buffer that draws the interior into a
 * multisampled target through a box-shaped projection built from this transform, resolves it, and
 * runs material pass 1 into dest. It then pushes the world-to-texture matrices and textures to
 * each exterior renderer. The same projection drives the selection gizmo, so the drawn box is the
 * baked volume.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteAlways]
public class ImposterBaker : MonoBehaviour
{
    /// <summary>
    /// Meshes drawn into the imposter with their own world matrices; each object must also carry a
    /// MeshRenderer, because Render reads it with GetComponent to set its shadow mode.
    /// </summary>
    public MeshFilter[] interior;
    /// <summary>
    /// These receive the property block with the imposter matrices and textures, and are enabled or
    /// disabled from enableIExterior every frame.
    /// </summary>
    public MeshRenderer[] exterior;
    /// <summary>
    /// Used to create mate in OnEnable; Render draws the interior with pass 0 and runs the second
    /// blit with pass 1, so the shader needs both passes.
    /// </summary>
    public Shader shader;
    public bool enableInterior = true;
    public bool enableIExterior = true;
    /// <summary>
    /// 0 gives an orthographic box; a nonzero value adds a perspective divide along local z, as
    /// traced in Render.
    /// </summary>
    public float perspective = 0;
    CommandBuffer cmnd;
    RenderTexture sorc;
    RenderTexture blit;
    RenderTexture dest;
    Material mate;
    MaterialPropertyBlock prop;
    /// <summary>
    /// When true the bake commands are still recorded but not executed, so dest keeps its last
    /// contents while the matrices keep following the transform.
    /// </summary>
    public bool freeze;
    /// <summary>
    /// Turns a clip-space matrix into one that yields texture coordinates: each of the first rows
    /// becomes (w ± row)/2, mapping the clip range -w..w onto 0..w, so after the divide x = -1
    /// gives 0 and x = 0.5 gives 0.75. The Matrix4x4 constructor takes columns, so the rows are
    /// passed as columns and the result is transposed back.
    /// </summary>
    Matrix4x4 rasterMatrix(Matrix4x4 x)
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore)
        {
            // OpenGL clip depth also spans -1..1, so z gets the same remap as x and y.
            return new Matrix4x4((x.GetRow(3) + x.GetRow(0)) / 2, (x.GetRow(3) + x.GetRow(1)) / 2, (x.GetRow(3) + x.GetRow(2)) / 2, x.GetRow(3)).transpose;
        }
        else
        {
            // Here y is flipped with (w - y)/2, so clip y = +1 lands on 0, and z is kept as it is.
            return new Matrix4x4((x.GetRow(3) + x.GetRow(0)) / 2, (x.GetRow(3) - x.GetRow(1)) / 2, x.GetRow(2) / 1, x.GetRow(3)).transpose;
        }
    }
    private void OnEnable()
    {
        cmnd = new CommandBuffer();
        // The interior is drawn here with 8x multisampling and a 16-bit depth buffer.
        sorc = new RenderTexture(new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Tex2D,
            width = 1024,
            height = 1024,
            volumeDepth = 1,
            msaaSamples = 8,
            colorFormat = RenderTextureFormat.ARGB64,
            depthBufferBits = 16,
            useMipMap = false,

        });
        // Single-sampled copy of sorc; blitting into it resolves the samples, and the mip chain is
        // regenerated after it is rendered.
        blit = new RenderTexture(new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Tex2D,
            width = 1024,
            height = 1024,
            volumeDepth = 1,
            msaaSamples = 1,
            colorFormat = RenderTextureFormat.ARGB64,
            depthBufferBits = 0,
            useMipMap = true,
            autoGenerateMips = true,
        });
        // Final imposter texture written by pass 1 and read by the exterior renderers as
        // _Position.
        dest = new RenderTexture(new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Tex2D,
            width = 1024,
            height = 1024,
            volumeDepth = 1,
            msaaSamples = 1,
            colorFormat = RenderTextureFormat.ARGB32,
            depthBufferBits = 0,
            useMipMap = true,
            autoGenerateMips = true,
        });
        blit.filterMode = FilterMode.Trilinear;
        dest.filterMode = FilterMode.Trilinear;
        mate = new Material(shader);
        prop = new MaterialPropertyBlock();
        // beginFrameRendering fires once per frame with all cameras, so Render bakes once per
        // frame rather than once per camera.
        RenderPipelineManager.beginFrameRendering += Render;

        cmnd2 = new CommandBuffer();

        // Bound to the exterior renderers as _Color in Render; depthBuffer below is bound as
        // _Depth.
        colorBuffer = new RenderTexture(new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Tex2D,
            width = 1024,
            height = 1024,
            volumeDepth = 1,
            graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.B10G11R11_UFloatPack32,
            depthBufferBits = 0,
            msaaSamples = 1,
            bindMS = false
        });

        depthBuffer = new RenderTexture(new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Tex2D,
            width = 1024,
            height = 1024,
            volumeDepth = 1,
            graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.DepthAuto,
            depthBufferBits = 24,
            msaaSamples = 1,
            bindMS = false
        });

        //　デバック識別用に名前付け
        colorBuffer.name = "Auxiliary_ColorBuffer";
        depthBuffer.name = "Auxiliary_DepthBuffer";

        //　カスタムのパスの用意
        RenderPipelineManager.beginFrameRendering += Render2;

    }

    private void OnDisable()
    {
        DestroyImmediate(sorc);
        DestroyImmediate(blit);
        DestroyImmediate(dest);
        DestroyImmediate(mate);
        // Unsubscribing here matters: a handler left on beginFrameRendering would keep running
        // against the destroyed textures and material.
        RenderPipelineManager.beginFrameRendering -= Render;

        DestroyImmediate(colorBuffer);
        DestroyImmediate(depthBuffer);
        RenderPipelineManager.beginFrameRendering -= Render2;
    }
    void Render(ScriptableRenderContext context, Camera[] cameras)
    {
        // Only position and rotation go in here; scale is left out and folded into projM instead.
        Matrix4x4 worldToLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        // Maps the box spanned by localScale around the transform onto -1..1 on each axis. With
        // perspective p, w = p*z + 1 and z' = z/sz + p*sz, so z = sz gives (1 + p*sz)/(1 + p*sz) =
        // 1 and z = -sz gives -1: the depth ends stay fixed while x and y shrink with distance.
        Matrix4x4 projM = new Matrix4x4
        {
            m00 = 1 / transform.localScale.x,
            m11 = 1 / transform.localScale.y,
            m22 = 1 / transform.localScale.z,
            m23 = perspective * transform.localScale.z,
            m32 = perspective,
            m33 = 1
        };
        // The buffer is rebuilt from scratch each frame, so the recorded draws always match the
        // current interior list and transform.
        cmnd.Clear();
        cmnd.SetViewProjectionMatrices(worldToLocal, projM);
        cmnd.SetRenderTarget(sorc);
        // Color and depth (to 1) are cleared before any interior mesh is drawn.
        cmnd.ClearRenderTarget(true, true, Color.clear, 1f);
        for (int i = 0; i < interior.Length; i++)
        {
            cmnd.DrawMesh(interior[i].sharedMesh, interior[i].transform.localToWorldMatrix, mate, 0, 0);
        }
        // The first blit resolves the multisampled sorc into blit; the second runs pass 1 of mate
        // over it into dest.
        cmnd.Blit(sorc, blit);
        cmnd.Blit(blit, dest, mate, 1);
        if (!freeze)
            Graphics.ExecuteCommandBuffer(cmnd);

        // Maps world position to imposter texture coordinates and depth, built from the same
        // projection that baked dest; true selects the render-to-texture convention of
        // GetGPUProjectionMatrix.
        prop.SetMatrix("_WorldToImposter", rasterMatrix(GL.GetGPUProjectionMatrix(projM * worldToLocal, true)));
        // Inverse of the matrix above, taking texture coordinates and depth back to world space.
        prop.SetMatrix("_ImposterToWorld", rasterMatrix(GL.GetGPUProjectionMatrix(projM * worldToLocal, true)).inverse);
        // Receives worldToLocal, which carries rotation and translation but no scale.
        prop.SetMatrix("_ImposterToWorld_Normal", worldToLocal);
        prop.SetTexture("_Position", dest);
        prop.SetTexture("_Depth", depthBuffer);
        prop.SetTexture("_Color", colorBuffer);
        // These are set every frame, so the exterior renderers follow transform changes even while
        // freeze holds dest still.
        for (int i = 0; i < exterior.Length; i++)
        {
            exterior[i].SetPropertyBlock(prop);
        }

        for (int i = 0; i < exterior.Length; i++)
        {
            exterior[i].enabled = enableIExterior;
        }

        for (int i = 0; i < interior.Length; i++)
        {
            // With enableInterior off, the interior is hidden from view but still casts shadows.
            interior[i].GetComponent<MeshRenderer>().shadowCastingMode = enableInterior ? ShadowCastingMode.On : ShadowCastingMode.ShadowsOnly;
        }
    }

    CommandBuffer cmnd2;
    RenderTexture colorBuffer;
    RenderTexture depthBuffer;
    /// <summary>
    /// Records each interior renderer with its own shared material into cmnd2, under the same view
    /// and projection as Render.
    /// </summary>
    void Render2(ScriptableRenderContext context, Camera[] cameras)
    {
        {
            Matrix4x4 worldToLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            Matrix4x4 projM = new Matrix4x4
            {
                m00 = 1 / transform.localScale.x,
                m11 = 1 / transform.localScale.y,
                m22 = 1 / transform.localScale.z,
                m23 = perspective * transform.localScale.z,
                m32 = perspective,
                m33 = 1
            };


            cmnd2.Clear();
            cmnd2.SetViewProjectionMatrices(worldToLocal, projM);

            for (int i = 0; i < interior.Length; i++)
            {
                cmnd2.DrawRenderer(
                    interior[i].GetComponent<MeshRenderer>(),
                    interior[i].GetComponent<MeshRenderer>().sharedMaterial
                    );
            }
        }
    }

    /// <summary>
    /// Draws the twelve edges of the baked volume by pushing the corners of the -1..1 cube back
    /// through the inverse of projection times view; with a nonzero perspective the box appears as
    /// a frustum.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Matrix4x4 worldToLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        Matrix4x4 projM = new Matrix4x4
        {
            m00 = 1 / transform.localScale.x,
            m11 = 1 / transform.localScale.y,
            m22 = 1 / transform.localScale.z,
            m23 = perspective * transform.localScale.z,
            m32 = perspective,
            m33 = 1
        };
        projM = projM * worldToLocal;
        Matrix4x4 localToWorld = projM.inverse;

        // The first four lines run along z, the next four along y and the last four along x.
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(-1, -1, -1)), localToWorld.MultiplyPoint(new Vector3(-1, -1, 1)));
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(1, -1, -1)), localToWorld.MultiplyPoint(new Vector3(1, -1, 1)));
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(-1, 1, -1)), localToWorld.MultiplyPoint(new Vector3(-1, 1, 1)));
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(1, 1, -1)), localToWorld.MultiplyPoint(new Vector3(1, 1, 1)));

        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(-1, -1, -1)), localToWorld.MultiplyPoint(new Vector3(-1, 1, -1)));
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(-1, -1, 1)), localToWorld.MultiplyPoint(new Vector3(-1, 1, 1)));
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(1, -1, -1)), localToWorld.MultiplyPoint(new Vector3(1, 1, -1)));
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(1, -1, 1)), localToWorld.MultiplyPoint(new Vector3(1, 1, 1)));

        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(-1, -1, -1)), localToWorld.MultiplyPoint(new Vector3(1, -1, -1)));
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(-1, 1, -1)), localToWorld.MultiplyPoint(new Vector3(1, 1, -1)));
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(-1, -1, 1)), localToWorld.MultiplyPoint(new Vector3(1, -1, 1)));
        Gizmos.DrawLine(localToWorld.MultiplyPoint(new Vector3(-1, 1, 1)), localToWorld.MultiplyPoint(new Vector3(1, 1, 1)));
    }
}
