/*
 * Slides two door rigidbodies apart along world x once the robot keyhole reports its orb transfer
 * finished, then opens the covered orb switch. Update runs a three-state machine: idle polls the
 * keyhole, opening eases the doors by a timed curve, and finished does nothing.
 */
using UnityEngine;

public class Ch1TeleportWorldFirstDoor : MonoBehaviour {
	public OrbSwitchForLiftAnimation orbSwitchWithCover;
	public OrbRobotKeyHole orbRobotKeyHole;

	public Rigidbody doorLeft;
	public Rigidbody doorRight;
	public AnimationCurve openCurve;
	public float openTime;
	public float openDistance;

	Vector3 doorLeftStartPos;
	Vector3 doorRightStartPos;
	float openTimer;

	MyState myState;
	enum MyState {
		idle,
		opening,
		finished,
	}

	void Start() {
		myState = MyState.idle;

		doorLeftStartPos = doorLeft.position;
		doorRightStartPos = doorRight.position;
	}

	void Update() {
		switch (myState) {
			case MyState.idle: {
				if (orbRobotKeyHole.GetTransformToOrbContainerFinished()) {
					myState = MyState.opening;
				}
			}
			break;
			case MyState.opening: {
				openTimer += Time.deltaTime;

				// With openTime 2, after 1 second the fraction is 0.5 before the curve. The switch
				// opens only when the curve's output reaches 1, so the curve must end at 1 or
				// higher.
				float frac = Mathf.InverseLerp(0, openTime, openTimer);
				frac = openCurve.Evaluate(frac);

				doorLeft.MovePosition(doorLeftStartPos + Vector3.left * (openDistance * frac));
				doorRight.MovePosition(doorRightStartPos + Vector3.right * (openDistance * frac));

				if (frac >= 1) {
					orbSwitchWithCover.Open();
					myState = MyState.finished;
				}
			}
			break;
			case MyState.finished: {
				// nothin
			}
			break;
		}
	}
}
