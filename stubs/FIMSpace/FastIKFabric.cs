// Stand-in for the FastIKFabric component used for the robot legs: keeps its target, pole and solver settings;
// ResolveIK does not pose the bones.
using UnityEngine;

public class FastIKFabric : MonoBehaviour
{
	internal FastIKFabric() { } // reached by reflection (AddComponent)

	public Transform Target;
	public Transform Pole;
	public int Iterations = 10;
	public float SnapBackStrength = 1f;

	public void ResolveIK() { }
}
