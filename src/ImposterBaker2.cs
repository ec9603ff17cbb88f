/*
 * Bakes the interior meshes into two cubemaps each frame and hands the result to the exterior
 * renderers. Render draws the interior six times from the transform's local origin, once per cube
 * face with its own projection, into the multisampled sorc, and copies each result into the
 * matching face of blit with pass 1. A second loop runs pass 2 over every face of dest, reading
 * blit as _MainTex. The exterior renderers then get material, the world-to-local matrix and dest.
 * OnEnable and OnDisable create and free the textures, material and event subscription.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteAlways]
public class ImposterBaker2 : MonoBehaviour
{
    public MeshFilter[] interior;
    public MeshRenderer[] exterior;
    public Shader shader;
    public Material material;


    CommandBuffer cmnd;
    //　インポスター作り用(法線,位置,深度)
    RenderTexture sorc;
    RenderTexture blit;
    RenderTexture dest;

    Material mate;
    MaterialPropertyBlock prop;

    /// <summary>
    /// One projection per cube face, in CubemapFace order +X, -X, +Y, -Y, +Z, -Z: w takes the
    /// signed local coordinate along that face's axis, and the other two axes become x and y. For
    /// face 0, a point at (2, 0, 0) gives clip (0, 0, 1, 2), so depth 0.5; depth is 0 at distance 1
    /// and nears 1 far away.
    /// </summary>
    readonly Matrix4x4[] proj = new Matrix4x4[]
    {
        new Matrix4x4()
        {
            m02= -1f,
            m11= +1f,
            m20= +1f,
            m23= -1f,
            m30= +1f,
        },
        new Matrix4x4()
        {
            m02= +1f,
            m11= +1f,
            m20= -1f,
            m23= -1f,
            m30= -1f,
        },
        new Matrix4x4()
        {
            m00= +1f,
            m12= -1f,
            m21= +1f,
            m23= -1f,
            m31= +1f,
        },
        new Matrix4x4()
        {
            m00= +1f,
            m12= +1f,
            m21= -1f,
            m23= -1f,
            m31= -1f,
        },
        new Matrix4x4()
        {
            m00= +1f,
            m11= +1f,
            m22= +1f,
            m23= -1f,
            m32= +1f,
        },
        new Matrix4x4()
        {
            m00= -1f,
            m11= +1f,
            m22= -1f,
            m23= -1f,
            m32= -1f,
        }
    };

    /// <summary>
    /// Signed axis permutations with no translation, one per face in the same order, bound as
    /// _FragToCube while each face of dest is written.
    /// </summary>
    readonly Matrix4x4[] inve = new Matrix4x4[]
    {
        new Matrix4x4()
        {
            m02= +1f,
            m11= -1f,
            m20= -1f,
        },
        new Matrix4x4()
        {
            m02= -1f,
            m11= -1f,
            m20= +1f,
        },
        new Matrix4x4()
        {
            m00= +1f,
            m12= +1f,
            m21= +1f,
        },
        new Matrix4x4()
        {
            m00= +1f,
            m12= -1f,
            m21= -1f,
        },
        new Matrix4x4()
        {
            m00= +1f,
            m11= -1f,
            m22= +1f,
        },
        new Matrix4x4()
        {
            m00= -1f,
            m11= -1f,
            m22= -1f,
        }
    };

    private void OnEnable()
    {
        cmnd = new CommandBuffer();

        sorc = new RenderTexture(new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Tex2D,
            width = 512,
            height = 512,
            volumeDepth = 1,
            msaaSamples = 8,
            colorFormat = RenderTextureFormat.ARGBHalf,
            depthBufferBits = 16,
            useMipMap = false,
        });
        // Cubemaps of the same 512 size as sorc, so one fullscreen draw covers a whole face.
        blit = new RenderTexture(new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Cube,
            width = 512,
            height = 512,
            volumeDepth = 1,
            msaaSamples = 1,
            colorFormat = RenderTextureFormat.ARGBHalf,
            depthBufferBits = 0,
            useMipMap = true,
            autoGenerateMips = true,
        });
        dest = new RenderTexture(new RenderTextureDescriptor()
        {
            dimension = TextureDimension.Cube,
            width = 512,
            height = 512,
            volumeDepth = 1,
            msaaSamples = 1,
            colorFormat = RenderTextureFormat.ARGBHalf,
            depthBufferBits = 0,
            useMipMap = true,
            autoGenerateMips = true,
        });

        blit.filterMode = FilterMode.Trilinear;
        dest.filterMode = FilterMode.Trilinear;
        dest.anisoLevel = 16;

        mate = new Material(shader);
        prop = new MaterialPropertyBlock();
        RenderPipelineManager.beginFrameRendering += Render;
    }

    private void OnDisable()
    {
        // The handler is removed, then the textures and material made in OnEnable are freed.
        RenderPipelineManager.beginFrameRendering -= Render;
        cmnd.Release();
        sorc.Release();
        blit.Release();
        dest.Release();
        // Destroy is allowed only in play mode; in edit mode, where ExecuteAlways also runs this,
        // DestroyImmediate is used.
        if (Application.isPlaying) { Destroy(sorc); Destroy(blit); Destroy(dest); Destroy(mate); }
        else { DestroyImmediate(sorc); DestroyImmediate(blit); DestroyImmediate(dest); DestroyImmediate(mate); }
    }
    void Render(ScriptableRenderContext context, Camera[] cameras)
    {
        cmnd.Clear();
        // worldToLocalMatrix includes scale, so the face projections work in this transform's
        // scaled local units.
        cmnd.SetViewMatrix(transform.worldToLocalMatrix);
        mate.SetTexture("_BlitTex", sorc);
        mate.SetTexture("_MainTex", blit);
        for (int i = 0; i < 6; i++)
        {
            cmnd.SetProjectionMatrix(proj[i]);
            cmnd.SetRenderTarget(sorc);
            // Depth is cleared to 0 for every face before the interior is drawn again.
            cmnd.ClearRenderTarget(true, true, Color.clear, 0f);
            for (int j = 0; j < interior.Length; j++)
            {
                cmnd.DrawMesh(interior[j].sharedMesh, interior[j].transform.localToWorldMatrix, mate, 0, 0);
            }
            // The loop index is cast straight to CubemapFace, so the enum order must match the
            // order of proj.
            cmnd.SetRenderTarget(blit, 0, (CubemapFace)i, 0);
            // Three procedural vertices and no mesh; pass 1 reads sorc through the _BlitTex set
            // above.
            cmnd.DrawProcedural(Matrix4x4.identity, mate, 1, MeshTopology.Triangles, 3);
        }
        // This loop is recorded after all six faces of blit, so every face of dest is built from a
        // complete blit.
        for (int i = 0; i < 6; i++)
        {
            cmnd.SetRenderTarget(dest, 0, (CubemapFace)i);
            cmnd.SetGlobalMatrix("_FragToCube", inve[i]);
            cmnd.DrawProcedural(Matrix4x4.identity, mate, 2, MeshTopology.Triangles, 3);
        }

        Graphics.ExecuteCommandBuffer(cmnd);

        // Unlike ImposterBaker, this is the plain world-to-local matrix, scale included.
        prop.SetMatrix("_WorldToImposter", transform.worldToLocalMatrix);
        prop.SetTexture("_Position", dest);

        for (int i = 0; i < exterior.Length; i++)
        {
            // Each exterior renderer's shared material is overwritten every frame, so a material
            // set elsewhere is replaced.
            exterior[i].sharedMaterial = material;
            exterior[i].SetPropertyBlock(prop);
        }
    }
}
