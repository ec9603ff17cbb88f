/*
 * Marks a box, centred on the transform plus offsets, inside which the object counts as culled in;
 * its Universe feeds it player positions. A change of state raises OnCullingChange for toggle
 * components. Unforced changes need a slot from the frame time conductor and are otherwise retried
 * on later calls.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class CullingObject : MonoBehaviour
{
	public enum Type
	{
		Default,
		GFX
	}
	public Vector2 centerOffset = Vector2.zero;
	public Vector2 size = new Vector2(100f, 100f);	// Size is in 3D, width is still X but height is actually Z

	public float tolerance = 3f;
	public bool isMoving = false;
	public bool negligibleCullingCost = false;
	public CullingObject.Type type = CullingObject.Type.Default;

	[Space]
	public bool useHeight = false;
	public float heightOffset = 0f;
	public float height = 10f;
	
	private Universe universe = null;
	private Vector3 centerPos = default;
	/// <summary>
	/// Cached in Start and OnValidate; only objects with isMoving recompute it on each update.
	/// </summary>
	private Vector2 sizeHalf = default;
	private bool culledIn = true;

	// Events
	public Action<bool> OnCullingChange = null;

	void Start()
	{
		universe = Universe.GetUniverseInParent(this);
		universe.AddCullingObject(this);

		UpdatePositionAndSize();
	}

	void OnDestroy()
	{
		if (universe)
		{
			universe.RemoveCullingObject(this);
		}
	}

	public bool GetCulledIn()
	{
		return culledIn;
	}

	public void SetCulledIn(bool value, bool force)
	{
		if (value != culledIn)
		{
			// When the conductor refuses, culledIn is left unchanged, so the next update tries
			// again.
			if (!force && !Globals.instance.frameTimeConductor.TryPerformOperationInFrame(FrameTimeConductor.Operation.Culling, negligibleCullingCost))
				return;
			
			culledIn = value;
			if (OnCullingChange != null) OnCullingChange(value);
		}
	}

	public void UpdateCulling(Vector3 playerPos, bool force)
	{
		if (!enabled) return;

		if (isMoving)
		{
			UpdatePositionAndSize();
		}

		bool playerInsideBounds = IsPosInsideBounds(playerPos);

		SetCulledIn(playerInsideBounds, force);
	}
	
	/// <summary>
	/// Updates the culling with two positions. If either one of them is inside bounds, the change is applied.
	/// </summary>
	public void UpdateCulling(Vector3 playerPos1, Vector3 playerPos2)
	{
		if (!enabled) return;

		if (isMoving)
		{
			UpdatePositionAndSize();
		}

		bool playerInsideBounds = IsPosInsideBounds(playerPos1) || IsPosInsideBounds(playerPos2);

		SetCulledIn(playerInsideBounds, false);
	}

	public bool IsPosInsideBounds(Vector3 playerPos) 
	{
		// Hysteresis: the box grows while culled in and shrinks while culled out. With size.x 100
		// and tolerance 3, an object stays in until |dx| reaches 53 and comes back once |dx| drops
		// below 47.
		float _tolerance = tolerance * (culledIn ? 1f : -1f);

		bool insideHorizontalBounds = 
			Mathf.Abs(centerPos.x - playerPos.x) < sizeHalf.x + _tolerance && 
			Mathf.Abs(centerPos.z - playerPos.z) < sizeHalf.y + _tolerance;

		if (insideHorizontalBounds && useHeight)
		{
			// The vertical test only runs when useHeight is set, using half of height plus the
			// same signed tolerance.
			return Mathf.Abs(centerPos.y - playerPos.y) < (height * 0.5f) + _tolerance;
		}

		return insideHorizontalBounds;
	}

	void OnValidate()
	{
		UpdatePositionAndSize();
	}

	void UpdatePositionAndSize()
	{
		centerPos = transform.position + new Vector3(centerOffset.x, heightOffset, centerOffset.y);
		sizeHalf = size * 0.5f;
	}

	public void DrawGizmos()
	{
		if (culledIn)
		{
			Gizmos.color = Color.green;
		}
		else
		{
			Gizmos.color = Color.red;
		}
		Vector3 size = new Vector3(this.size.x, heightOffset, this.size.y);
		Gizmos.DrawWireCube(centerPos, size);
	}
}
