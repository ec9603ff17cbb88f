using UnityEngine;

public static class UniverseUtils
{
	// Find the active player, skipping players that are about to be destroyed
	public static Player GetPlayer()
	{
		Player found = null;
		var players = Object.FindObjectsOfType(typeof(Player)) as Player[];
		// With more than one player, one under a DestroyOnAwake parent is about to go away; the
		// last other one found wins.
		if (players.Length > 1)
		{
			for (int i = 0, count = players.Length; i < count; ++i)
			{
				var candidate = players[i];
				if (candidate.GetComponentInParent<DestroyOnAwake>() == null)
					found = candidate;
			}
		}
		else if (players.Length != 0)
		{
			found = players[0];
		}
		return found;
	}

	public static void PlacePlayerRuntime(Vector3 pos)
	{
		// Outside play mode this does nothing, so editor tools never move the player.
		if (Application.isPlaying)
			Globals.player.transform.position = pos;
	}

	// Cast a ray down through the position and return the topmost folder of the ground hit
	public static PlaygroundFolder GetTopPlaygroundFolder(LayerMask groundLayerMask, Vector3 pos)
	{
		PlaygroundFolder folder = null;
		RaycastHit hit;
		// Starts 100 units above the position and reaches 200 units down, so ground up to 100
		// units above or below is found.
		Physics.Raycast(new Ray(pos + Vector3.up * 100f, Vector3.down), out hit, 200f, groundLayerMask);
		if (hit.collider != null)
			folder = ObjectUtils.GetTopComponentInParents<PlaygroundFolder>(hit.collider.transform);
		return folder;
	}
}
