/*
 * Builds and manages a grid of small trigger cubes with carving nav mesh obstacles that cover a
 * grass area. CreateEdges, run from the context menu, rebuilds the grid under this object. At
 * runtime the bounds used by the hole controller are computed in Start, and patches near a point
 * can be hidden and later restored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class RobotGrassPatch : MonoBehaviour
{
	public Material grassMaterial;

	public Vector2 obstacleScale;

	public Bounds bounds;

	public List<Transform> smallPatches = new List<Transform>();

	private bool _allActive;

	private void Start()
	{
		// Bounds size is twice the local scale, so the extents equal the scale; this matches the
		// world size only when the parent chain is unscaled.
		bounds = new Bounds(transform.position, transform.localScale * 2f);
	}

	[ContextMenu("CreateEdges")]
	private void CreateEdges()
	{
		NavMeshObstacle[] componentsInChildren = GetComponentsInChildren<NavMeshObstacle>();
		foreach (NavMeshObstacle obstacle in componentsInChildren)
		{
			if (!(obstacle.gameObject == gameObject))
			{
				Object.DestroyImmediate(obstacle.gameObject);
			}
		}
		smallPatches.Clear();
		// Converts the wanted world size into local units so each cube ends up obstacleScale wide,
		// e.g. scale 10 and obstacleScale 2 give 0.2.
		float patchWidth = 1f / transform.localScale.x * obstacleScale.x;
		float patchDepth = 1f / transform.localScale.z * obstacleScale.y;
		// With 10 / 2 the loop makes 5 columns centred at -0.4, -0.2, 0, 0.2 and 0.4 inside the
		// unit cube; a non-integer ratio such as 10 / 3 adds a fourth column that extends past the
		// edge.
		for (int j = 0; j < transform.localScale.x / obstacleScale.x; j++)
		{
			for (int k = 0; k < transform.localScale.z / obstacleScale.y; k++)
			{
				GameObject patch = GameObject.CreatePrimitive(PrimitiveType.Cube);
				patch.transform.GetComponent<Renderer>().material = grassMaterial;
				patch.transform.SetParent(transform);
				patch.transform.localScale = new Vector3(patchWidth, 1f, patchDepth);
				patch.transform.localPosition = new Vector3(patchWidth * j - (0.5f - patchWidth * 0.5f), 0.5f, patchDepth * k - (0.5f - patchDepth * 0.5f));
				patch.transform.GetComponent<BoxCollider>().isTrigger = true;
				NavMeshObstacle navMeshObstacle = patch.AddComponent<NavMeshObstacle>();
				navMeshObstacle.carving = true;
				navMeshObstacle.size = new Vector3(1f, 5f, 1f);
				smallPatches.Add(patch.transform);
			}
		}
	}

	public void CullSmallPatches(Vector3 position, float distance)
	{
		foreach (Transform smallPatch in smallPatches)
		{
			// Deactivating a patch also turns off its carving obstacle, opening the nav mesh near
			// the given point.
			smallPatch.gameObject.SetActive(Vector3.Distance(position, smallPatch.position) > distance);
		}
		_allActive = false;
	}

	public void ActivateAllPatches()
	{
		// The flag skips re-enabling every patch each frame while nothing has been culled.
		if (!_allActive)
		{
			_allActive = true;
			foreach (Transform smallPatch in smallPatches)
			{
				smallPatch.gameObject.SetActive(true);
			}
		}
	}
}
