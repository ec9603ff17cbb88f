/*
 * A player-movement state in which stick input turns a pivot transform (sphere), and the camera,
 * the player and the boss eye are placed from that pivot every update. OnEnter only snaps the
 * camera override to look along the sphere's forward axis. OnUpdate then toggles the object lists,
 * rotates the sphere, sets the player's facing from the same two angles, and pins camera and
 * player behind the sphere centre. Last, it eases the eye toward the sphere's rotation. The sphere
 * and enemyEye references must be assigned before the state is entered.
 */
using System;
using UnityEngine;
using Gameplay.StateMachine;

namespace Gameplay.Bosses.Sun
{
	[Serializable]
	public class OrbitState : MiniStateBase<SunBossPlayerMovement> {
		public float frictionHorizontal = 4;
		public float moveSpeed = 45f;
		public float lookAtSpeed = 2f;
		/// <summary>
		/// With the defaults, the player is pinned 42.6 units from the sphere centre along -forward
		/// and the camera 25 units, so the camera sits between centre and player.
		/// </summary>
		public float playerDistance = 42.6f;
		public float cameraDistance = 25f;
		/// <summary>
		/// Despite the Z in the name, this offset and cameraOffsetZ are applied along sphere.up.
		/// </summary>
		public float playerOffsetZ = 0;
		public float cameraOffsetZ = 0;
		public float cameraPitchOffset = 0;
		public float eyePitchOffset = 0;
		public Transform sphere;
		public Transform enemyEye;

		public GameObject[] activate;
		public GameObject[] deactivate;

		public override void OnEnter() {
			// No pitch or up offset is applied here, so the camera can shift on the first OnUpdate
			// once cameraPitchOffset and cameraOffsetZ are added.
			Quaternion cameraRotation = Quaternion.LookRotation(sphere.forward, sphere.up);
			stateMachine.cameraHandler.overrideRotation = cameraRotation;
			stateMachine.cameraHandler.overridePosition = sphere.position -sphere.forward * cameraDistance;
        }

        public override void OnExit() {
		}

		public override void OnUpdate(float stateTime) {
			// Runs every update, not only on enter. Deactivation comes first, so an object listed
			// in both arrays ends up active.
			for (int i = 0, iLen = deactivate.Length; i < iLen; i++) {
				deactivate[i].gameObject.SetActive(false);
			}

			for (int i = 0, iLen = activate.Length; i < iLen; i++) {
				activate[i].gameObject.SetActive(true);
			}

			stateMachine.ApplyAngularFriction(800f);

			// Sphere

			Vector3 moveInput = stateMachine.GetMoveInputRaw();
			Vector3 playerPosition = stateMachine.GetLockOnPosition();
			Debug.DrawLine(playerPosition, playerPosition + sphere.forward * 100, Color.blue);
			Debug.DrawLine(playerPosition, playerPosition + sphere.up * 100, Color.green);
			Debug.DrawLine(playerPosition, playerPosition + sphere.right * 100, Color.red);

			// Forward input tilts about sphere.right and sideways input spins about sphere.up,
			// both in degrees per second. Full stick z = 1 with moveSpeed 45 at deltaTime 0.02
			// gives 0.9 degrees per frame.
			float tiltAngle = moveInput.z * moveSpeed * Time.deltaTime;
			sphere.Rotate(sphere.right, tiltAngle, Space.World);

			float rotateAngle = -moveInput.x * moveSpeed * Time.deltaTime;
			sphere.Rotate(sphere.up, rotateAngle, Space.World);

			if (moveInput.magnitude > 0) {
				// Guarded by input so LookRotation never gets a zero direction. The up vector
				// -sphere.forward points from the centre toward the player's pinned position.
				Quaternion playerRotation = Quaternion.LookRotation(sphere.up * tiltAngle + sphere.right * -rotateAngle, -sphere.forward);
				stateMachine.SetLookRotation(playerRotation);
			}

			// Camera

			Quaternion cameraRotation = Quaternion.LookRotation(sphere.forward, sphere.up);
			// The pitch is multiplied on the right, so it turns about the camera's own local X
			// axis.
			cameraRotation *= Quaternion.Euler(cameraPitchOffset, 0, 0);
			stateMachine.cameraHandler.overrideRotation = cameraRotation;

			Vector3 cameraPosition = sphere.position - sphere.forward * cameraDistance;
			cameraPosition += sphere.up * cameraOffsetZ;
			stateMachine.cameraHandler.overridePosition = cameraPosition;

			// Player

			stateMachine.ApplyFriction(frictionHorizontal, stateMachine.fallFriction, false, true);

			Vector3 targetOrbitPosition = sphere.position - sphere.forward * playerDistance;
			targetOrbitPosition += playerOffsetZ*sphere.up;
			// The player is set directly to the orbit point each update rather than pushed toward
			// it.
			stateMachine.SetPlayerPosition(targetOrbitPosition);

			// Boss

			Quaternion eyeTarget = sphere.rotation * Quaternion.Euler(eyePitchOffset, 0, 0);
			// Each frame the eye covers lookAtSpeed * deltaTime of the remaining angle, for
			// example 2 * 0.02 = 4%.
			Quaternion aimRotation = Quaternion.Slerp(enemyEye.rotation, eyeTarget, lookAtSpeed * Time.deltaTime);
			enemyEye.rotation = aimRotation;
        }
	}
}
