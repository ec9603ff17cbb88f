/*
 * Moves every listed camera pivot forward in proportion to two things: how far the lift has
 * travelled along its first path segment, and the player's local height above this object, up to 4
 * units. After the solve trigger has been entered, the push drops to a quarter.
 */
using UnityEngine;

public class CustomCam_SunLiftOffset : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		totalDist = (lift.smoothPath.GetPosition (0) - lift.smoothPath.GetPosition (1)).magnitude;
		triggerPuzzleSolved.OnTriggerEnterEvent += TriggerPuzzleSolved_OnTriggerEnterEvent;
	}

	void TriggerPuzzleSolved_OnTriggerEnterEvent (Collider coll)
	{
		if (coll == Globals.player.collider) {
			puzzleIsSolved = true;
		}
			
	}

	float totalDist;
	bool puzzleIsSolved;

	// Update is called once per frame
	void Update ()
	{
		float dist = (lift.transform.position - lift.smoothPath.GetPosition (0)).magnitude;
		float amt = Mathf.InverseLerp (0, totalDist, dist);
		float plrPosXFrac = Mathf.InverseLerp (0, 4, base.transform.worldToLocalMatrix.MultiplyPoint (Globals.player.transform.position).y);
		float shareApart = 1;
		if (puzzleIsSolved) {
			shareApart = .25f;
		}
		for (int i = 0; i < camPivots.Length; i++) {
			// Example: with the lift halfway and the player 2 units up, the push is 0.25 forward,
			// or about 0.06 once the puzzle is solved.
			camPivots [i].translateOffset3 = Vector3.forward * shareApart * amt * plrPosXFrac;
		}
	}

	public CameraBlendBoxTranslateFromPivot[] camPivots;
	public WarpLift lift;
	public CollisionEvents triggerPuzzleSolved;


}
