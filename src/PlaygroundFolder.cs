/*
 * Gathers primitives registered via AddPrimitive; on Start it resets the static wall-remover
 * tables, 1000 slots shared by all folders, then runs the primitives' two passes.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaygroundFolder : MonoBehaviour {
	List<PlaygroundPrimitive> primitives;
	public static GameObject[] wallRemovers;
	public static int[] wallRemoversWallID;
	public static Vector3[] wallRemoverCenterLeft;
	public static Vector3[] wallRemoverCenterRight;
	public static int wallRemoversCount;
	private string nameCached;

	public void AddPrimitive(PlaygroundPrimitive p) {
		if (primitives == null) primitives = new List<PlaygroundPrimitive>(110);
		primitives.Add(p);
	}
	
	void Start () {
		if (wallRemovers == null) {
			wallRemovers = new GameObject[1000];
			wallRemoversWallID = new int[1000];
			wallRemoverCenterLeft = new Vector3[1000];
			wallRemoverCenterRight = new Vector3[1000];
			wallRemoversCount = 0;
		} else {
			wallRemoversCount = 0;
		}
		if (primitives != null) {
			for (int i = 0; i < primitives.Count; i++) {
				primitives[i].AddWallRemoversToFolder();
			}
			// Every primitive adds its wall removers before any primitive generates walls, so wall
			// generation sees the full remover list.
			for (int i = 0; i < primitives.Count; i++) {
				primitives[i].GenerateWalls();
			}
		}
	}
	
	/// <summary>
	/// The name is read once and the cached string returned afterwards.
	/// </summary>
	public string GetNameNoGarbage () {
		if (string.IsNullOrEmpty(nameCached)) {
			nameCached = name;
		}
		return nameCached;
	}
}
