/*
 * Tracks hole transforms and, each LateUpdate, packs the first 14 into fixed matrix and vector
 * arrays. These go to two shared materials, to the worms renderers, and to registered stamp and
 * jump-pad renderers through one reused MaterialPropertyBlock. Holes come from the AddHole and
 * RemoveHole overloads. The renderer overloads add and remove stamp and jump-pad renderers
 * together, so matching entries share an index and get per-index start and count values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class WormHoles : MonoBehaviour
{
	/// <summary>
	/// Only the first 14 entries reach the shaders, because the packing loop stops at
	/// holeMatricies.Length.
	/// </summary>
	private List<Transform> _holesList = new List<Transform>(16);

	private List<MeshRenderer> _wormRendererList = new List<MeshRenderer>(16);

	private List<SkinnedMeshRenderer> _jumpPadRendererList = new List<SkinnedMeshRenderer>(14);

	public WormMesh[] wormMeshes;

	public Renderer[] worms;

	public Material wormsTextureMaterial;

	public Material wormsMeshMaterial;

	[FormerlySerializedAs("holes")]
	public Transform[] testHoles;

	[Range(0f, 5f)]
	public float fade;

	[Range(0f, 5f)]
	public float meshFade;

	[Range(-5f, 5f)]
	public float offset = 3f;

	[Range(-5f, 5f)]
	public float meshOffset = 3f;

	public float holeHoleRadius;

	public Transform holeHole;

	private MaterialPropertyBlock _propertyBlock;

	/// <summary>
	/// Fixed at 14 slots. Slots without a hole receive the identity matrix and the vector
	/// (0,0,1,1).
	/// </summary>
	private Matrix4x4[] holeMatricies = new Matrix4x4[14];

	private Vector4[] holeVectors = new Vector4[14];

	private int maxHoles;

	private void OnEnable()
	{
		_propertyBlock = new MaterialPropertyBlock();
		_holesList.Clear();
		// OnDisable uses _propertyBlock, so OnEnable must run before it.
		_holesList.AddRange(testHoles);
	}

	private void Start()
	{
		// Clears the testHoles loaded by the first OnEnable, so they take effect only after a
		// later re-enable.
		_holesList.Clear();
	}

	public void AddHole(Transform t)
	{
		// The Contains check keeps each transform once, so repeated calls do not use up extra
		// slots.
		if (!_holesList.Contains(t))
		{
			_holesList.Add(t);
		}
	}

	public void RemoveHole(Transform t)
	{
		if (_holesList.Contains(t))
		{
			_holesList.Remove(t);
		}
	}

	public void AddHole(Transform t, MeshRenderer stampRenderer, SkinnedMeshRenderer skinnedMeshRenderer)
	{
		if (!_holesList.Contains(t))
		{
			_holesList.Add(t);
		}
		// The pair is added only when stampRenderer is new, which keeps the two renderer lists
		// index-aligned. A duplicate stamp renderer adds neither entry.
		if (!_wormRendererList.Contains(stampRenderer))
		{
			_wormRendererList.Add(stampRenderer);
			_jumpPadRendererList.Add(skinnedMeshRenderer);
		}
	}

	public void RemoveHole(Transform t, MeshRenderer wormRenderer, SkinnedMeshRenderer skinnedMeshRenderer)
	{
		if (_holesList.Contains(t))
		{
			_holesList.Remove(t);
		}
		if (_wormRendererList.Contains(wormRenderer))
		{
			// The skinned renderer is removed by value, so the lists stay aligned only if each
			// pair was added together.
			_wormRendererList.Remove(wormRenderer);
			_jumpPadRendererList.Remove(skinnedMeshRenderer);
		}
	}

	private void OnDisable()
	{
		// Resets every slot to neutral values but writes only fade (0,1) and the matrices, and
		// only to the worms renderers. Stamp and jump-pad renderers keep their last values.
		for (int i = 0; i < holeMatricies.Length; i++)
		{
			holeMatricies[i] = Matrix4x4.identity;
			holeVectors[i] = new Vector4(0f, 0f, 1f, 1f);
		}
		_propertyBlock.SetVector("_WormHolesFade", new Vector2(0f, 1f));
		_propertyBlock.SetMatrixArray("_WormHoles", holeMatricies);
		for (int j = 0; j < worms.Length; j++)
		{
			worms[j].SetPropertyBlock(_propertyBlock);
		}
	}

	private void LateUpdate()
	{
		for (int i = 0; i < holeMatricies.Length; i++)
		{
			if (i < _holesList.Count)
			{
				holeMatricies[i] = _holesList[i].worldToLocalMatrix;
				// Packs x and z position, the x scale and its reciprocal. For example, a hole at
				// (3,0,5) with scale 2 gives (3,5,2,0.5), and an x scale of 0 gives an infinite
				// reciprocal.
				holeVectors[i] = new Vector4(_holesList[i].position.x, _holesList[i].position.z, _holesList[i].localScale.x, 1f / _holesList[i].localScale.x);
			}
			else
			{
				holeMatricies[i] = Matrix4x4.identity;
				holeVectors[i] = new Vector4(0f, 0f, 1f, 1f);
			}
		}
		// Sends position plus squared radius, so radius 3 gives w = 9. Zeros are sent when
		// holeHole is unassigned.
		Vector4 value = (holeHole ? new Vector4(holeHole.position.x, holeHole.position.y, holeHole.position.z, holeHoleRadius * holeHoleRadius) : Vector4.zero);
		wormsTextureMaterial.SetMatrixArray("_WormHoles", holeMatricies);
		wormsTextureMaterial.SetVectorArray("_WormHolesVectors", holeVectors);
		// The fade window is offset ± fade, so offset 3 and fade 1 give (2,4). The mesh material
		// uses meshOffset and meshFade instead.
		wormsTextureMaterial.SetVector("_WormHolesFade", new Vector2(offset - fade, offset + fade));
		wormsTextureMaterial.SetVector("_WormHoleHole", value);
		wormsMeshMaterial.SetMatrixArray("_WormHoles", holeMatricies);
		wormsMeshMaterial.SetVectorArray("_WormHolesVectors", holeVectors);
		wormsMeshMaterial.SetVector("_WormHolesFade", new Vector2(meshOffset - meshFade, meshOffset + meshFade));
		wormsMeshMaterial.SetVector("_WormHoleHole", value);
		wormsMeshMaterial.SetInt("_HolesStartIndex", 0);
		wormsMeshMaterial.SetInt("_HolesCount", 14);
		for (int j = 0; j < worms.Length; j++)
		{
			Renderer renderer = worms[j];
			// Loading the renderer's existing block first keeps its other overrides when the block
			// is written back.
			renderer.GetPropertyBlock(_propertyBlock);
			_propertyBlock.SetMatrixArray("_WormHoles", holeMatricies);
			_propertyBlock.SetVectorArray("_WormHolesVectors", holeVectors);
			_propertyBlock.SetVector("_WormHolesFade", new Vector2(offset - fade, offset + fade));
			_propertyBlock.SetVector("_WormHoleHole", value);
			_propertyBlock.SetInt("_HolesStartIndex", 0);
			// Worms renderers get the full list count, while the shared material always gets 14.
			_propertyBlock.SetInt("_HolesCount", _holesList.Count);
			renderer.SetPropertyBlock(_propertyBlock);
		}
		for (int k = 0; k < _wormRendererList.Count; k++)
		{
			MeshRenderer meshRenderer = _wormRendererList[k];
			meshRenderer.GetPropertyBlock(_propertyBlock);
			_propertyBlock.SetMatrixArray("_WormHoles", holeMatricies);
			_propertyBlock.SetVectorArray("_WormHolesVectors", holeVectors);
			_propertyBlock.SetVector("_WormHolesFade", new Vector2(offset - fade, offset + fade));
			_propertyBlock.SetVector("_WormHoleHole", value);
			// Stamp renderer k gets start k and count k + 1, so the third renderer gets (2,3).
			_propertyBlock.SetInt("_HolesStartIndex", k);
			_propertyBlock.SetInt("_HolesCount", k + 1);
			meshRenderer.SetPropertyBlock(_propertyBlock);
			// The stamp's first child receives the same block, so each stamp renderer needs at
			// least one child.
			Renderer component = meshRenderer.transform.GetChild(0).GetComponent<Renderer>();
			if (component != null)
			{
				component.SetPropertyBlock(_propertyBlock);
			}
		}
		for (int l = 0; l < _jumpPadRendererList.Count; l++)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = _jumpPadRendererList[l];
			skinnedMeshRenderer.GetPropertyBlock(_propertyBlock);
			_propertyBlock.SetMatrixArray("_WormHoles", holeMatricies);
			_propertyBlock.SetVectorArray("_WormHolesVectors", holeVectors);
			_propertyBlock.SetVector("_WormHolesFade", new Vector2(offset - fade, offset + fade));
			_propertyBlock.SetVector("_WormHoleHole", value);
			// Jump pads use the same per-index start and count as stamp renderers, with offset and
			// fade rather than the mesh settings.
			_propertyBlock.SetInt("_HolesStartIndex", l);
			_propertyBlock.SetInt("_HolesCount", l + 1);
			skinnedMeshRenderer.SetPropertyBlock(_propertyBlock);
		}
	}
}
