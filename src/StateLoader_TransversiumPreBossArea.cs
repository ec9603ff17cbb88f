/*
 * Holds references to a spawn transform, a warp point and an orb container for this area; it has
 * no load method.
 */
using UnityEngine;


	public class StateLoader_TransversiumPreBossArea : MonoBehaviour
	{
		public Transform playerSpawnPos;
		public WarpPoint warpPoint;
		public OrbContainer orbContainer;
	}
