/*
 * Forces a CameraBlendBox to leave, or with enableInstead to enter, when the player touches this
 * trigger or, with disableViaDistance, comes within distance of it. Start falls back to the GUID
 * reference when no box is assigned.
 */
using UnityEngine;

public class CameraBlendBoxDisableTrigger : MonoBehaviour
{
	public CameraBlendBox blendBox;

	public GuidReference blendBox_ref;

	public float distance = 5f;

	public bool enableInstead;

	public bool disableViaDistance;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		if (blendBox == null && blendBox_ref.gameObject != null)
		{
			blendBox = blendBox_ref.gameObject.GetComponentNoAlloc<CameraBlendBox>();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!(other != Globals.player.collider))
		{
			if (!enableInstead)
			{
				blendBox.PlayerLeftArea();
			}
			else
			{
				blendBox.PlayerEnteredArea();
			}
		}
	}

	public void Update()
	{
		if (disableViaDistance)
		{
			float sqrMagnitude = (Globals.player.transform.position - base.transform.position).sqrMagnitude;
			// Compares squared distances, so the default distance of 5 means under 25. The
			// IsPlayerInside checks make each call fire only when the box's state would change.
			if (!enableInstead && blendBox.IsPlayerInside() && sqrMagnitude < distance * distance)
			{
				blendBox.PlayerLeftArea();
			}
			if (enableInstead && !blendBox.IsPlayerInside() && sqrMagnitude < distance * distance)
			{
				blendBox.PlayerEnteredArea();
			}
		}
	}
}
