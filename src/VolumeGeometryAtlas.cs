/*
 * Packs the cached SDF textures of several charts into one shared 3D texture and publishes each
 * chart's transforms and bounds as shader globals. Init builds the texture through Atlas unless a
 * kept one already exists. Start's Index tags each chart's scene renderers with their chart slot,
 * and it subscribes to dynamic scene loading so that scene parts created later are tagged too.
 * SetProperties reads bc4 and charts, fills 256-slot arrays, pushes them as globals and sets
 * current, so Atlas must have built bc4 before it runs.
 */
using System;
using Welbelor;
using Welbelor.DynamicLoading;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

[ExecuteInEditMode]
public class VolumeGeometryAtlas : MonoBehaviour
{
	public int3 resolution;

	public bool newShit;

	public VolumeGeometryChart[] charts;

	public Texture3D bc4;

	public bool keepGeneratedAtlases;

	public static VolumeGeometryAtlas current;

	/// <summary>
	/// These are shader array slots: chart j fills slot j and every other slot is zeroed, so
	/// charts.Length must not exceed 256.
	/// </summary>
	private Matrix4x4[] worldToVolumeGeometry = new Matrix4x4[256];

	private Matrix4x4[] volumeGeometryToWorld = new Matrix4x4[256];

	private Vector4[] volumeGeometryMins = new Vector4[256];

	private Vector4[] VolumeGeometryMaxs = new Vector4[256];

	private void Awake()
	{
		Init();
	}

	public void Init()
	{
		// A kept texture skips the rebuild. Otherwise Atlas replaces bc4 and destroys the old one
		// first, so repeated Init calls do not pile up textures.
		if ((bool)bc4 && keepGeneratedAtlases)
		{
			SceneActivator.SleepUntilScenesLoaded(this);
			return;
		}
		Atlas(saveObjects: false);
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		Index();
	}

	[ContextMenu("Index")]
	private void Index()
	{
		for (int i = 0; i < charts.Length; i++)
		{
			GuidReference[] scenes = charts[i].scenes;
			foreach (GuidReference guidReference in scenes)
			{
				if (!(guidReference.gameObject == null))
				{
					ApplyIndices(i, guidReference.gameObject.GetComponentsInChildren<Renderer>());
					DynamicSceneLoadingSetup loadingSetup = guidReference.gameObject.GetComponentInParent<DynamicSceneLoadingSetup>();
					if (loadingSetup != null)
					{
						loadingSetup.OnScenePartInstantiated += HandleDynamicScenePartInstantiated;
					}
				}
			}
		}
	}

	private void ApplyIndices(int chartIndex, Renderer[] renderers)
	{
		foreach (Renderer renderer in renderers)
		{
			renderer.realtimeLightmapIndex = 0;
			// Chart i is written as i + 1 in the z component, with lightmap index 0 and unit
			// scale. For example, charts[0] is stored as 1.
			renderer.realtimeLightmapScaleOffset = new Vector4(1f, 1f, chartIndex + 1, 0f);
		}
	}

	private void HandleDynamicScenePartInstantiated(GameObject scenePartObj, Transform root)
	{
		DynamicScenePart scenePart = scenePartObj.GetComponent<DynamicScenePart>();
		if (scenePart != null)
		{
			int chartIndex = FindChartIndexContaining(root.gameObject);
			if (chartIndex >= 0)
			{
				ApplyIndices(chartIndex, scenePart.Renderers);
			}
		}
	}

	private int FindChartIndexContaining(GameObject sceneObj)
	{
		for (int i = 0; i < charts.Length; i++)
		{
			GuidReference[] scenes = charts[i].scenes;
			foreach (GuidReference guidReference in scenes)
			{
				// The non-null check stops a null sceneObj from matching an unset reference. The
				// first matching chart wins.
				if (guidReference.gameObject == sceneObj && guidReference.gameObject != null)
				{
					return i;
				}
			}
		}
		return -1;
	}

	[ContextMenu("Atlas")]
	private void Atlas(bool saveObjects = false)
	{
		_ = DateTime.Now.Ticks;
		int3 blockSize = math.int3(4, 4, 1);
		// Strides in 4x4x1 blocks: blockStrides.y is one block row, blockStrides.z one block slice, blockStrides.w the
		// whole volume. For 64x64x8 that is 1, 16, 256, 2048.
		int4 blockStrides = math.int4(1, resolution.x / 4, resolution.x * resolution.y / 16, resolution.x * resolution.y * resolution.z / 16);
		_ = blockStrides.xyz / blockSize;
		// Holds one 16-byte float4 per 4x4x1 block, the same size as a BC6H block, so each chart's
		// raw block data is copied unchanged.
		float4[] atlasPixels = new float4[blockStrides.w];
		if ((bool)bc4)
		{
			UnityEngine.Object.DestroyImmediate(bc4);
		}
		bc4 = new Texture3D(resolution.x, resolution.y, resolution.z, TextureFormat.BC6H, mipChain: false);
		foreach (VolumeGeometryChart volumeGeometryChart in charts)
		{
			NativeArray<float4> pixelData = volumeGeometryChart.cache.sdf.GetPixelData<float4>(0);
			// Viewport and chart resolution become block offsets, with values that are not
			// multiples of 4 truncated. For example, viewport (8,16,2) and resolution (16,16,4) in
			// a 64x64x8 atlas give start (2,64,512) and end (6,128,1536). That copies 4 blocks per
			// row, 4 rows and 4 slices, x first.
			int3 blockStart = volumeGeometryChart.viewport / blockSize * blockStrides.xyz;
			int3 blockEnd = blockStart + volumeGeometryChart.resolution / blockSize * blockStrides.xyz;
			int pixelIndex = 0;
			for (int j = blockStart.z; j < blockEnd.z; j += blockStrides.z)
			{
				for (int k = blockStart.y + j; k < blockEnd.y + j; k += blockStrides.y)
				{
					for (int l = blockStart.x + k; l < blockEnd.x + k; l++)
					{
						// Once the chart's data runs out, this row stops and every later inner
						// loop breaks at once, so the rest of its region is not written.
						if (pixelIndex >= pixelData.Length)
						{
							break;
						}
						atlasPixels[l] = pixelData[pixelIndex];
						pixelIndex++;
					}
				}
			}
		}
		bc4.SetPixelData(atlasPixels, 0);
		bc4.Apply(updateMipmaps: false);
		if (!saveObjects)
		{
			// DontSave keeps the generated texture out of saved scenes unless saveObjects is set.
			bc4.hideFlags = HideFlags.DontSave;
		}
	}

	public void SetProperties()
	{
		Shader.SetGlobalTexture("volumeGeometryVolume_Sdf", bc4);
		// Both keywords are cleared first, so only UNSIGNED can end up enabled, and only when
		// newShit is set.
		Shader.DisableKeyword("INDIRECTVOLUME_SIGNED");
		Shader.DisableKeyword("INDIRECTVOLUME_UNSIGNED");
		if (newShit)
		{
			Shader.EnableKeyword("INDIRECTVOLUME_UNSIGNED");
		}
		for (int i = 0; i < 256; i++)
		{
			worldToVolumeGeometry[i] = Matrix4x4.zero;
			volumeGeometryToWorld[i] = Matrix4x4.zero;
			volumeGeometryMins[i] = Vector4.zero;
			VolumeGeometryMaxs[i] = Vector4.zero;
		}
		for (int j = 0; j < charts.Length; j++)
		{
			VolumeGeometryChart volumeGeometryChart = charts[j];
			// Maps the unit cube [-1,1]^3 onto the chart box. The scale is half of boxSize, and
			// the centre is the position plus the rotated boxOffset.
			Matrix4x4 chartToWorld = Matrix4x4.TRS(volumeGeometryChart.transform.position + volumeGeometryChart.transform.rotation * volumeGeometryChart.boxOffset, volumeGeometryChart.transform.rotation, volumeGeometryChart.boxSize / 2f);
			volumeGeometryToWorld[j] = chartToWorld;
			// Read right to left: world space goes to box-local [-1,1], then to [0,1] with y and z
			// flipped, then into the chart's atlas region. For example, with resolution 64,
			// viewport x 16 and chart x 32, local -1 maps to 0.25 and +1 maps to 0.75.
			worldToVolumeGeometry[j] = Matrix4x4.TRS((float3)volumeGeometryChart.viewport / (float3)resolution, Quaternion.identity, (float3)volumeGeometryChart.resolution / (float3)resolution) * Matrix4x4.TRS(math.float3(0.5f, 0.5f, 0.5f), Quaternion.identity, math.float3(0.5f, -0.5f, -0.5f)) * chartToWorld.inverse;
			// The bounds are inset by half a texel. For example, viewport 16, size 32 and
			// resolution 64 give 16.5/64 to 47.5/64.
			volumeGeometryMins[j] = math.float4(((float3)volumeGeometryChart.viewport + 0.5f) / (float3)resolution, 0f);
			VolumeGeometryMaxs[j] = math.float4(((float3)volumeGeometryChart.viewport + (float3)volumeGeometryChart.resolution - 0.5f) / (float3)resolution, 0f);
		}
		Shader.SetGlobalMatrixArray("volumeGeometryVolume_VolumeGeometryToWorlds", volumeGeometryToWorld);
		Shader.SetGlobalMatrixArray("volumeGeometryVolume_WorldToVolumeGeometrys", worldToVolumeGeometry);
		Shader.SetGlobalVectorArray("volumeGeometryVolume_VolumeGeometryMins", volumeGeometryMins);
		Shader.SetGlobalVectorArray("volumeGeometryVolume_VolumeGeometryMaxs", VolumeGeometryMaxs);
		Shader.SetGlobalVector("volumeGeometryVolume_Resolution", math.float4(resolution, 0f));
		current = this;
	}
}
