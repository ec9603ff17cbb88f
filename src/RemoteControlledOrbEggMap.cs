/*
 * Each frame, the egg's world position is converted into the maze's local space and then out
 * through the scaled map copy, which places a token that shares the egg visuals' up direction.
 * Ticking generateMap in the editor makes the next gizmo draw replace mapMaze with a new child
 * copy of maze, scaled by mapScale, and then clears the flag.
 */
using UnityEngine;

public class RemoteControlledOrbEggMap : MonoBehaviour
{
	public bool generateMap;

	[Space]
	public GameObject maze;

	public GameObject mapMaze;

	public float mapScale = 0.1f;

	[Space]
	public RemoteControlledOrbEggNew orbEgg;

	public Transform orbEggToken;
	private void Update()
	{
		// Determine the position of the egg with respect to the maze
		Vector3 mazePosition = maze.transform.InverseTransformPoint(orbEgg.transform.position);

		// Apply that position to the map marker
		Vector3 orbEggTokenPosition = mapMaze.transform.TransformPoint(mazePosition);
		orbEggToken.transform.position = orbEggTokenPosition;
		orbEggToken.up = orbEgg.visuals.transform.up;
	}

	private void OnDrawGizmos()
	{
		if(!generateMap)
		{
			return;
		}

		if(mapMaze)
		{
			if(Application.isPlaying)
			{
				Destroy(mapMaze);
			}
			else
			{
				DestroyImmediate(mapMaze);
			}
		}

		mapMaze = Instantiate(maze, transform.position, transform.rotation, transform);
		// This multiplies the copy's existing scale, so a maze at scale 1 becomes 0.1 with the
		// default mapScale.
		mapMaze.transform.localScale *= mapScale;

		generateMap = false;
	}
}
