/*
 * Draws a fog box each frame by submitting a unit quad mesh with Graphics.DrawMesh, passing
 * per-volume shader data through one MaterialPropertyBlock. Start runs Setup, which builds the
 * mesh, pushes the detail and mask properties once, caches the transform matrix and clears the
 * hasChanged flags. LateUpdate then refreshes the matrix and mask data as the dynamic flags and
 * hasChanged allow, sets the colour and draws. In play mode a CullingObject sized from the box's
 * world bounds can stop the draw, and OnDestroy frees the generated mesh.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class FogVolume : MonoBehaviour
{
	[SerializeField]
	public Material material;
	[SerializeField, HideInInspector]
	private Mesh mesh;

	[ColorUsage(true, true)]
	public Color color;
	public Vector3 scale;
	public Vector3 offset;
	[Range(0f, 1f)]
	public float noise = 0f;
	[Range(-1f, 1f)]
	public float view = 0f;
	[Range(0, 1)]
	public float rounding;
	/// <summary>
	/// At most the first four masks are used, matching the fixed size-4 arrays below.
	/// </summary>
	public VolumeMask[] masks;
	public int indirectIndex;
	public bool dynamic;
	public bool dynamicMasks;

	private bool longBox;
	private Mesh quad;
	
	public bool useCulling = true;
	private CullingObject cullingObject;
	/// <summary>
	/// Extra world-space margin added on each side of the culling footprint.
	/// </summary>
	private const float cullingBorder = 50f;

	private Matrix4x4 localToWorldMatrix;
	private MaterialPropertyBlock propertyBlock;
	/// <summary>
	/// Reused buffers. Entries past the current mask count keep earlier data, and the shader is
	/// told the real count.
	/// </summary>
	private Matrix4x4[] maskTransforms = new Matrix4x4[4];
	private Vector4[] masksBounds = new Vector4[4];
	private Vector4[] masksRadii = new Vector4[4];
	private static int fogVolume_Color = Shader.PropertyToID("fogVolume_Color");
	private static int fogVolume_Scale = Shader.PropertyToID("fogVolume_Scale");
	private static int fogVolume_Offset = Shader.PropertyToID("fogVolume_Offset");
	private static int fogVolume_Amplitude = Shader.PropertyToID("fogVolume_Amplitude");
	private static int fogVolume_View = Shader.PropertyToID("fogVolume_View");
	private static int fogVolume_Rounding = Shader.PropertyToID("fogVolume_Rounding");
	private static int fogVolume_IndirectIndex = Shader.PropertyToID("fogVolume_IndirectIndex");
	private static int fogVolume_MasksTransforms = Shader.PropertyToID("fogVolume_MasksTransforms");
	private static int fogVolume_MasksBounds = Shader.PropertyToID("fogVolume_MasksBounds");
	private static int fogVolume_MasksRadii = Shader.PropertyToID("fogVolume_MasksRadii");
	private static int fogVolume_MasksCount = Shader.PropertyToID("fogVolume_MasksCount");

	private void Awake()
	{
		this.SleepUntilScenesLoaded();
	}

	private void Start()
	{
		Setup();
	}
	
	private void OnDestroy()
	{
		Destroy(this.quad);
	}

	private void Setup()
	{
		this.propertyBlock = new MaterialPropertyBlock();

		// When set, builds 256 stacked unit quads at z = 0..255, giving 1024 vertices and
		// sequential indices 0..1023. Otherwise it builds a single quad at z = 0.
		if (this.longBox)
		{
			this.quad = new Mesh();
			Vector3[] vertices = new Vector3[1024];
			for (int i = 0; i < 256; i++)
			{
				vertices[i * 4] = new Vector3(-0.5f, -0.5f, i);
				vertices[i * 4 + 1] = new Vector3(-0.5f, 0.5f, i);
				vertices[i * 4 + 2] = new Vector3(0.5f, 0.5f, i);
				vertices[i * 4 + 3] = new Vector3(0.5f, -0.5f, i);
			}
			this.quad.SetVertices(vertices);
			int[] indices = new int[1024];
			for (int j = 0; j < 1024; j++)
			{
				indices[j] = j;
			}
			this.quad.SetIndices(indices, MeshTopology.Quads, 0, false);
			this.quad.bounds = new Bounds(Vector3.zero, Vector3.one);
			// Passing true frees the CPU-side copy, so the mesh cannot be edited after this.
			this.quad.UploadMeshData(true);
		}
		else
		{
			this.quad = new Mesh();
			Vector3[] vertices = new Vector3[4]
			{
				new Vector3(-0.5f, -0.5f, 0f),
				new Vector3(-0.5f, 0.5f, 0f),
				new Vector3(0.5f, 0.5f, 0f),
				new Vector3(0.5f, -0.5f, 0f)
			};
			this.quad.SetVertices(vertices);
			this.quad.SetIndices(new int[]{ 0, 1, 2, 3 }, MeshTopology.Quads, 0, false);
			this.quad.bounds = new Bounds(Vector3.zero, Vector3.one);
			this.quad.UploadMeshData(true);
		}

		// Scale, offset, noise, view, rounding and indirect index are pushed only here, so
		// changing those fields later has no effect until Setup runs again.
		this.UpdateDetailProperties();
		this.UpdateMaskProperties();

		this.localToWorldMatrix = transform.localToWorldMatrix;
		// Clearing the flags here stops the first LateUpdate from treating the initial placement
		// as a move.
		transform.hasChanged = false;
		int length = Mathf.Min(4, this.masks.Length);
		for (int i = 0; i < length; i++)
		{
			this.masks[i].transform.hasChanged = false;
		}

		if (Application.isPlaying && this.cullingObject == null && this.useCulling)
		{
			// Grows a bounds from every corner of the unit cube in world space. Example: with an x
			// scale of 10 and no rotation, extents.x is 5, so size.x = (5 + 50) * 2 = 110.
			Bounds bounds = new Bounds(transform.position, Vector3.zero);
			Matrix4x4 matrix = transform.localToWorldMatrix;
			Vector3[] corners = new Vector3[4]
			{
				new Vector3(-0.5f, -0.5f, 0f),
				new Vector3(-0.5f, 0.5f, 0f),
				new Vector3(0.5f, 0.5f, 0f),
				new Vector3(0.5f, -0.5f, 0f)
			};
			for (int i = 0, count = corners.Length; i < count; i++)
			{
				Vector3 v = corners[i];
				Vector3 frontCorner = matrix.MultiplyPoint3x4(v + Vector3.forward * 0.5f);
				bounds.Encapsulate(frontCorner);
				Vector3 backCorner = matrix.MultiplyPoint3x4(v - Vector3.forward * 0.5f);
				bounds.Encapsulate(backCorner);
			}
			this.cullingObject = this.gameObject.GetComponent<CullingObject>();
			if (cullingObject.IsNull())
			{
				this.cullingObject = this.gameObject.AddComponent<CullingObject>();
				this.cullingObject.tolerance = 3f;
				this.cullingObject.size.x = (bounds.extents.x + cullingBorder) * 2f;
				// The culling size is a ground footprint, so its y takes the box's z extent.
				this.cullingObject.size.y = (bounds.extents.z + cullingBorder) * 2f;
			}
			this.cullingObject.negligibleCullingCost = true;
		}
	}
	
	private void LateUpdate()
	{
		// In play mode, a volume that is culled out skips every update and the draw.
		if (Application.isPlaying && this.useCulling && !this.cullingObject.GetCulledIn())
			return;
		// In play mode a static volume re-reads its matrix only when the transform reports a
		// change. Outside play mode the matrix and masks refresh only through the dynamic flags.
		if (Application.isPlaying && !this.@dynamic && transform.hasChanged)
		{
			transform.hasChanged = false;
			this.localToWorldMatrix = transform.localToWorldMatrix;
		}
		if (Application.isPlaying && !this.dynamicMasks)
		{
			int length = Mathf.Min(4, this.masks.Length);
			for (int i = 0; i < length; i++)
			{
				VolumeMask volumeMask = this.masks[i];
				// A move by any one mask rebuilds the data for all masks.
				if (volumeMask.transform.hasChanged)
				{
					volumeMask.transform.hasChanged = false;
					this.UpdateMaskProperties();
				}
			}
		}

		if (this.dynamicMasks)
		{
			this.UpdateMaskProperties();
		}
		
		if (this.@dynamic)
		{
			this.localToWorldMatrix = transform.localToWorldMatrix;
		}

		// Colour is the only value written every frame, so it can be animated live.
		this.propertyBlock.SetColor(fogVolume_Color, color);

		Graphics.DrawMesh(this.quad, this.localToWorldMatrix, this.material, this.gameObject.layer, null, 0, this.propertyBlock);
	}

	private void UpdateDetailProperties()
	{
		this.propertyBlock.SetVector(fogVolume_Scale, this.scale);
		this.propertyBlock.SetVector(fogVolume_Offset, this.offset);
		this.propertyBlock.SetFloat(fogVolume_Amplitude, this.noise);
		this.propertyBlock.SetFloat(fogVolume_View, this.view);
		// Rounding is clamped to at least 0.01, so a slider value of 0 becomes 0.01.
		this.propertyBlock.SetFloat(fogVolume_Rounding, Mathf.Max(0.01f, rounding));
		this.propertyBlock.SetInt(fogVolume_IndirectIndex, this.indirectIndex);
	}

	private void UpdateMaskProperties()
	{
		int length = Mathf.Min(4, this.masks.Length);
		for (int i = 0; i < length; i++)
		{
			VolumeMask volumeMask = this.masks[i];
			// The inverse TRS with unit scale maps world points into the mask's rotated local
			// frame. Its size is sent separately as half its localScale, so (4,2,6) becomes
			// (2,1,3) with w = 0.
			this.maskTransforms[i] = Matrix4x4.TRS(volumeMask.transform.position, volumeMask.transform.rotation, Vector3.one).inverse;
			this.masksBounds[i] = volumeMask.transform.localScale / 2f;
			// Packed as (inner radius, outer radius, 1, 1).
			this.masksRadii[i] = new Vector4(volumeMask.innerRadius, volumeMask.outerRadius, 1f, 1f);
		}
		this.propertyBlock.SetMatrixArray(fogVolume_MasksTransforms, this.maskTransforms);
		this.propertyBlock.SetVectorArray(fogVolume_MasksBounds, this.masksBounds);
		this.propertyBlock.SetVectorArray(fogVolume_MasksRadii, this.masksRadii);
		this.propertyBlock.SetInt(fogVolume_MasksCount, length);
	}

	private void OnDrawGizmosSelected()
	{
		// Gizmo alpha maps colour alpha 0..1 onto 0.25..0.75, which keeps even fully clear fog
		// visible. The wire cube matches the unit box the quad spans.
		Gizmos.color = new Color(color.r, color.g, color.b, Mathf.Lerp(0.25f, 0.75f, this.color.a));
		Gizmos.matrix = this.transform.localToWorldMatrix;
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
	}
}
