/*
 * Holds the spawn transform, camera blend box and pull cart reference for this section; it defines
 * no load logic.
 */
using UnityEngine;


	public class StateLoader_Transversium_04PullCart : MonoBehaviour
	{
		public Transform spawnPos;
		public CameraBlendBox cameraBlendBox;

		public Ch1TransversiumPullContainer pullCart;
	}
