/*
 * Marks an area where the dynamic loading system may process waiting loads; the zone registers
 * itself on Awake.
 */
using UnityEngine;

public class SafeLoadingZone : MonoBehaviour
{
	[SerializeField]
	private Collider _boundingBox;
	public Collider BoundingBox
	{
		get => _boundingBox;
		set => _boundingBox = value;
	}

	private Bounds _bounds;

	private void Awake()
	{
		if (_boundingBox)
		{
			// Bounds are copied once, so moving the collider later does not change the tested
			// area.
			_bounds = _boundingBox.bounds;
		}

		Globals.instance.dynamicLoadingSystem.RegisterSafeZone(this);
	}

	private void OnDestroy()
	{
		if (Globals.instance != null && Globals.instance.dynamicLoadingSystem != null)
		{
			Globals.instance.dynamicLoadingSystem.UnregisterSafeZone(this);
		}
	}

	public bool IsInSafeZone(Vector3 position)
	{
		return _bounds.Contains(position);
	}
}
