/*
 * Registers with its egg on Awake; for a given normal, a Horizontal collider switches off on
 * near-flat ground and a Vertical one switches off on near-upright walls.
 */
using UnityEngine;

public class RemoteControlledOrbEggCollider : MonoBehaviour
{
	public enum ColliderType
	{
		Horizontal,
		Vertical
	}

	public RemoteControlledOrbEggNew orbEgg;
	public ColliderType type;
	public float threshold = 0.05f;

	private void Awake()
	{
		orbEgg.orbEggColliders.Add(this);
	}

	public void ToggleCollider(Vector3 normal)
	{
		bool b;

		if(type == ColliderType.Horizontal)
		{
			// With the default threshold of 0.05, a normal.y of 0.97 switches it off.
			b = normal.y < (1f - threshold);
		}
		else
		{
			b = normal.y > threshold;
		}

		gameObject.SetActive(b);
	}
}
