/*
 * Turns the group on only while the player is within activateRadius of this object's starting
 * position, calling SetActive only when that result changes.
 */
using UnityEngine;

public class DistanceCullingGroup : MonoBehaviour
{
	public float activateRadius = 35;

	public GameObject group;

	bool previouslyActive = false;

	Vector3 pos;

	void Start()
	{
		pos = transform.position;
		previouslyActive = group.activeInHierarchy;
	}

	void Update()
	{
		Vector3 playerPos = Globals.player.transform.position;
		// Squared lengths avoid a square root; pos is fixed at Start.
		bool active = (pos - playerPos).sqrMagnitude < activateRadius * activateRadius;

		if (active != previouslyActive)
		{
			group.SetActive(active);
			previouslyActive = active;
		}
	}

	// show the activate radius on the editor
	void OnDrawGizmosSelected()
	{
		Color gizmoCol = Color.green;
		gizmoCol.a = .1f;
		Gizmos.color = gizmoCol;
		Gizmos.DrawWireSphere(transform.position, activateRadius);
	}
}
