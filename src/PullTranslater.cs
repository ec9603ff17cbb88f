/*
 * Slides objectToTranslate along the straight segment from target1 to target2 while the player
 * carries the matching orb, and keeps progress as a 0–1 fraction. Each active Update turns the
 * orb's ground velocity into a signed speed along the segment, eases the stored speed toward it
 * and lerps the object. At either end the pull direction is compared with linked translaters whose
 * endpoints lie near the object. Control may pass to the best-aligned one, which snaps to its
 * nearer end while this one deactivates.
 */
using UnityEngine;

public class PullTranslater : MonoBehaviour {
	public Transform objectToTranslate;
	public PullPhysicsOrb pullPhysics;
	public Transform target1;
	public Transform target2;
	public PullTranslater[] linkedTranslaters;

	public float thresholdDot=.33f; //minimum dot product between joystick & tangent vector to active pulling. This value should be below 1
	public float pullSpeedScale = 1f;



	public bool startActive=true;
	Vector3 targetDir;
	float distanceBetweenTargets;

	public float accel = 5;
	public float minimumPullThreshold = 1.5f;
	public float autoMoveBackTo1Speed;

	float currentFrac;


	bool isActive;

	float currentSpeed;

	void Start() {
		if (startActive) {
			isActive = true;
		}

		// The object is projected onto the segment at its current distance from target1, so an
		// offset start keeps its progress.
		float currentDistance = (objectToTranslate.position - target1.position).magnitude;
		targetDir = (target2.position - target1.position).normalized;
		distanceBetweenTargets = (target2.position - target1.position).magnitude;
		objectToTranslate.position = target1.position + targetDir * currentDistance;

		currentFrac = currentDistance / distanceBetweenTargets;

	}

	public float GetFrac() {
		return currentFrac;
	}

	public bool IsActive() {
		return isActive;
	}

	/// <summary>
	/// Snaps to whichever end is nearer, since a handoff arrives at an endpoint of this track.
	/// </summary>
	public void MakeActive() {
		isActive = true;


		float dist1 = (objectToTranslate.position - target1.position).sqrMagnitude;
		float dist2 = (objectToTranslate.position - target2.position).sqrMagnitude;

		if (dist1 < dist2) {
			currentFrac = 0;
		} else {
			currentFrac = 1;
		}
	}



	void Update() {
		if (isActive == false) {
			return;
		}



		// This local shadows the field; this.currentSpeed below is the stored, eased speed.
		float currentSpeed=0;

		if (Globals.player.GetCarriedOrb() == pullPhysics.pullOrb) {
			Vector3 groundVelocity = -pullPhysics.GetGroundVelocity();

			// Unlike a gradual fade-in, any speed below the threshold is cut to zero.
			if (groundVelocity.sqrMagnitude < minimumPullThreshold * minimumPullThreshold) {
				groundVelocity = Vector3.zero;
			}

			Vector3 dirMove =groundVelocity.normalized;
			
			float dot = Vector3.Dot(targetDir, dirMove); 
			if (Mathf.Abs(dot) < thresholdDot) {
				dot = 0;
			}
			groundVelocity *= dot;
			// Equals magnitude × |dot| × the sign of dot, where a positive value moves toward
			// target2.
			currentSpeed = groundVelocity.magnitude * Mathf.Sign(dot);

		} else {
			currentSpeed = autoMoveBackTo1Speed;
		}


		// A stored speed still pushing past an end is dropped, so reversing doesn't first have to
		// ramp it back through zero.
		if (currentSpeed < 0 && currentFrac <= 0) {
			this.currentSpeed = 0;
		} else if (currentSpeed > 0 && currentFrac >= 1) {
			this.currentSpeed = 0;
		}

		this.currentSpeed = Mathf.MoveTowards(this.currentSpeed, currentSpeed, Time.deltaTime * accel);

		currentFrac += this.currentSpeed / distanceBetweenTargets * Time.deltaTime * pullSpeedScale;
		currentFrac = Mathf.Clamp(currentFrac, 0f, 1f);


		objectToTranslate.position = Vector3.Lerp(target1.position, target2.position, currentFrac);

		if (currentFrac <= 0 || currentFrac >= 1) {
			if (Globals.player.GetCarriedOrb() == pullPhysics.pullOrb) {

				Vector3 groundVelocity = -pullPhysics.GetGroundVelocity();
				groundVelocity.Normalize();

				float dotToUse1 = 0; //dot of the unicorn move vector


				if (currentFrac <= 0) {
					// Own candidate: how well the pull points back along this track from the end
					// it sits at.
					dotToUse1 = Vector3.Dot(groundVelocity, (target2.position - target1.position).normalized);
				} else if (currentFrac >= 1) {
					dotToUse1 = Vector3.Dot(groundVelocity, (target1.position - target2.position).normalized);
				}

					float[] dots = new float[linkedTranslaters.Length];
					for (int i = 0; i < linkedTranslaters.Length; i++) {

						float pot1 = (objectToTranslate.position - linkedTranslaters[i].target1.position).sqrMagnitude;
						float pot2 = (objectToTranslate.position - linkedTranslaters[i].target2.position).sqrMagnitude;
						// A linked track counts only if one of its targets lies within about 0.45
						// units of the object (squared 0.2). -1000 keeps it from ever winning.
						if (pot1 > 0.2f && pot2 > 0.2f) {
							dots[i] = -1000; //exclude
						} else if (pot1 < 0.2f) {
							dots[i] = Vector3.Dot(groundVelocity, (linkedTranslaters[i].target2.position - objectToTranslate.position).normalized);
						} else {
							dots[i] = Vector3.Dot(groundVelocity, (linkedTranslaters[i].target1.position - objectToTranslate.position).normalized);
						}
					}



					int largest = -1;
					// A linked track must beat this track's own alignment to take over; a tie
					// keeps control here.
					float largestValue = dotToUse1;
					for (int i = 0; i < dots.Length; i++) {
						if (dots[i] > largestValue) {
							largestValue = dots[i];
							largest = i;
						}
					}

					if (largest != -1) { 
						isActive = false;
						linkedTranslaters[largest].MakeActive();
					}
				}

			}
	}




}
