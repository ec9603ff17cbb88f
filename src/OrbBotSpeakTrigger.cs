/*
 * Calls TriggerSpeak on any OrbBot found on the entering collider or its parents. With isOneshot
 * set, only the first such entry speaks, and _hasPlayed records it in the inspector.
 */
using Gameplay;
using UnityEngine;

public class OrbBotSpeakTrigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		OrbBot componentInParent = other.GetComponentInParent<OrbBot>();
		if (componentInParent == null)
		{
			return;
		}
		if (!this.isOneshot)
		{
			componentInParent.TriggerSpeak();
			return;
		}
		if (!this._hasPlayed)
		{
			componentInParent.TriggerSpeak();
			this._hasPlayed = true;
		}
	}

	private void OnDrawGizmos()
	{
		// The gizmo draws a translucent blue unit cube in this transform's space, so it scales and
		// rotates with the object.
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.color = new Color(0f, 0f, 1f, 0.1f);
		Gizmos.DrawCube(Vector3.zero, Vector3.one);
	}

	public bool isOneshot = true;

	[Header("Debug")]
	[SerializeField]
	[ReadOnly]
	private bool _hasPlayed;
}
