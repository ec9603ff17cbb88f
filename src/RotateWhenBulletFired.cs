/*
 * Turns the object by rotationAmount degrees on the chosen world Euler axes each time a bullet is
 * fired while the player is inside a trigger. Entering the trigger subscribes to the bullet-fired
 * event and leaving unsubscribes. Each shot then plays one eased rotation over rotationTime, which
 * Update advances only after the component is active.
 */
using Gameplay.OrbAndAbilities;
using UnityEngine;

public class RotateWhenBulletFired : MonoBehaviour {
	public bool autoStart;

	public bool rotateAroundX;
	public bool rotateAroundY;
	public bool rotateAroundZ;

	public float rotationAmount = 90;
	public float rotationTime = 0.5f;
	public AnimationCurve rotateCurve;

	public CollisionEvents rotateWhenPlayerInsideTrigger;

	bool isActive;

	Orb orbContaingMe;

	void Start() {
		if (autoStart) {
			isActive = true;
		}

		Universe universe = Universe.GetUniverseInParent(this);

		orbContaingMe = universe.GetOrb();

		rotateWhenPlayerInsideTrigger.OnTriggerEnterEvent += RotateWhenPlayerInsideTrigger_OnTriggerEnterEvent;
		rotateWhenPlayerInsideTrigger.OnTriggerExitEvent += RotateWhenPlayerInsideTrigger_OnTriggerExitEvent;
	}

	void RotateWhenPlayerInsideTrigger_OnTriggerExitEvent(Collider coll) {

		if (coll == Globals.player.collider) {
			Globals.bulletAbility.bulletFired -= BulletAbility_bulletFired;
		}
	}

	void RotateWhenPlayerInsideTrigger_OnTriggerEnterEvent(Collider coll) {

		if (coll == Globals.player.collider) {
			Globals.bulletAbility.bulletFired += BulletAbility_bulletFired;
		}
	}



	bool rotationActive;
	float rotationTimer;
	Vector3 startRotation;


	/// <summary>
	/// Shots fired during a rotation are ignored, so a rotation always plays from a settled start.
	/// </summary>
	void BulletAbility_bulletFired() {
		if (rotationActive == false) {
			rotationActive = true;
			rotationTimer = 0;
			startRotation = transform.rotation.eulerAngles;
		}
	}

	void StartTrigger_OnTriggerEnterEvent(Collider coll) {
		if (coll == Globals.player.collider) {
			isActive = true;
		}
	}

	void Update() {

		if (isActive == false) {
			return;
		}

		if (rotationActive) {
			rotationTimer += Time.deltaTime;

			// For example, rotationTime 0.5 at 0.25 s gives 0.5. A linear curve then adds 45 of 90
			// degrees.
			float frac = Mathf.InverseLerp(0, rotationTime, rotationTimer);

			frac = rotateCurve.Evaluate(frac);

			
			Vector3 rot = startRotation;

			if (rotateAroundX) {
				rot.x = startRotation.x + rotationAmount * frac;
			}
			if (rotateAroundY) {
				rot.y = startRotation.y + rotationAmount * frac;
			}
			if (rotateAroundZ) {
				rot.z = startRotation.z + rotationAmount * frac;
			}

			transform.rotation = Quaternion.Euler(rot);

			// The rotation ends only when the curve's output reaches 1.
			if (frac >= 1) {
				rotationActive = false;
			}

		}




	}

	/// <summary>
	/// Unsubscribes from the trigger events this object subscribed to in Start.
	/// </summary>
	void OnDestroy() {
		rotateWhenPlayerInsideTrigger.OnTriggerEnterEvent -= RotateWhenPlayerInsideTrigger_OnTriggerEnterEvent;
		rotateWhenPlayerInsideTrigger.OnTriggerExitEvent -= RotateWhenPlayerInsideTrigger_OnTriggerExitEvent;
	}
}
