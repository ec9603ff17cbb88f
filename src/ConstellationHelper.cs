/*
 * Editor helper that, when regenerate is ticked, rebuilds line objects joining the nodes in the
 * sequence given by order. Update clears the flag, so each tick triggers a single rebuild.
 */
using UnityEngine;

[RemoveForBuild(DestroyGameObject = false)]
[ExecuteInEditMode]
public class ConstellationHelper : MonoBehaviour
{
	public bool regenerate;

	[Space]
	public int[] order;

	[Space]
	public Transform[] nodes;

	[Space]
	public Transform startNodeHolder;

	public GameObject lineVisuals;

	public Transform linesHolder;

	public void Update()
	{
		if (regenerate) {
			regenerate = false;
			CreateConstellation();
		}
	}

	private void CreateConstellation()
	{
		// Children are removed from the last one down so that removing one does not shift the
		// indices still to visit.
		for (int childIndex = linesHolder.childCount - 1; childIndex >= 0; childIndex--) {
			Object.DestroyImmediate(linesHolder.GetChild(childIndex).gameObject);
		}
		int startIndex = order[0];
		Vector3 previousPosition = nodes[startIndex].position;
		if (startNodeHolder) {
			startNodeHolder.transform.position = previousPosition;
		}
		// The template is active while being cloned so that the clones are active, then hidden
		// again after the loop.
		lineVisuals.SetActive(true);
		for (int i = 1; i < order.Length; i++) {
			int nodeIndex = order[i];
			Vector3 position = nodes[nodeIndex].position;
			Vector3 direction = position - previousPosition;
			Vector3 midpoint = previousPosition + direction * 0.5f;
			Quaternion rotation = Quaternion.LookRotation(direction, transform.up);
			GameObject line = Object.Instantiate<GameObject>(lineVisuals, midpoint, rotation, linesHolder);
			Vector3 lossyScale = line.transform.lossyScale;
			// Each clone sits at its segment's midpoint facing along it, with z scale set to the
			// segment length, so nodes 4 units apart give z scale 4.
			lossyScale.z = direction.magnitude;
			line.transform.localScale = lossyScale;
			previousPosition = position;
		}
		lineVisuals.SetActive(false);
	}
}
