/*
 * Moves a boss hand that chases the orb the player carries, snatches it into a shared container
 * and circles the boss with it until the player has an orb again. In Align the hand sweeps from
 * the boss toward the orb along a sideways-bowed path, then slows the player. When the hold ends,
 * the orb goes into the container, the player is knocked back, and Orbit begins at a random high
 * or low height and speed. Leave spirals the hand inward and then switches to idle. The container
 * comes from SunBossOrbGrabber.Instance and follows containerPivot.
 */
using DG.Tweening;
using Gameplay.Bosses;
using Gameplay.StateMachine;
using System;
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
	[Serializable]
	public class OrbChaseState : MiniStateBase<SunBoss>
	{
		[Header("--- Align ---")]
		public float alignDuration = 2f;
		public float handFloatHeight = 5f;
		public float alignRightOffset = 10f;
		/// <summary>
		/// Sampled over align progress 0..1 and scaled by alignRightOffset to bow the hand's path
		/// to the side.
		/// </summary>
		public AnimationCurve alignRightOffseCurve;
		public Transform hand;
		public Transform containerPivot;

		[Header("--- Grab ---")]
		public float grabDuration = 1f;
		[Space] public float snatchDelay = 0.3f;
		public float snatchFriction = 1f;
		[Space] public float playerImpactForceHorizontal = 35;
		public float playerImpactForceVertical = 15f;
		public float playerImpactAngularForce = 1200;

		[Header("--- Orbit ---")]
		public float targetOrbitDistance = 20f;
		/// <summary>
		/// One of the high and low sets is picked at random when the orbit starts; each set fixes
		/// height, speed and container radius together.
		/// </summary>
		public float targetOrbitHeightLow;
		public float targetOrbitHeightHigh;
		[Space]
		public float orbitSpeedLow = 22;
		public float containerRadiusLow = 2.5f;
		[Space]
		public float orbitSpeedHigh = 1;
		public float containerRadiusHigh = 3.5f;

		/// <summary>
		/// The orb the player carried on entry; every phase reads its position.
		/// </summary>
		private Orb orb;
		private float currentOrbitHeight;
		private float targetOrbitHeight;
		private float currentOrbitDistance;
		private Vector3 orbitDirection;
		private OrbContainer container;
		private bool orbitHigh;
		private float currentOrbitSpeed;

		private float subStateTimer;
		private State state;

		private enum State
		{
			Unknown,
			Align,
			Orbit,
			Leave
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnInit()
		{
			hand.gameObject.SetActive(false);
			// Needs SunBossOrbGrabber to have set its Instance before this runs.
			container = SunBossOrbGrabber.Instance.container;
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnEnter()
		{
			orb = Globals.player.GetCarriedOrb();
			SetAlignState();
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnExit()
		{
			hand.gameObject.SetActive(false);
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetAlignState()
		{
			hand.gameObject.SetActive(true);
			subStateTimer = 0;
			hand.forward = Vector3.down;

			Vector3 bossPosition = stateMachine.GetBossPosition();
			// The hand starts 10 units above the boss, pointing down.
			Vector3 alignPos = bossPosition + Vector3.up * 10f;
			hand.position = alignPos;
			// The container is placed on the pivot every time the hand is placed.
			container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);

			state = State.Align;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void AlignState()
		{
			subStateTimer += Time.deltaTime;
			float alignTime = subStateTimer / alignDuration;
			Vector3 bossPosition = stateMachine.GetBossPosition();

			Vector3 orbPosition = orb.transform.position;

			Vector3 rightOffsetDirection = orbPosition - bossPosition;
			// Crossing the boss-to-orb direction with up gives a horizontal sideways axis. It is
			// zero if the orb lies straight above or below the boss.
			rightOffsetDirection = Vector3.Cross(rightOffsetDirection.normalized, Vector3.up);
			rightOffsetDirection = rightOffsetDirection.normalized;
			// The path is a straight blend from boss to orb plus the curved sideways push. At
			// alignTime 0.5 the hand is midway, pushed out by the curve value times
			// alignRightOffset. Past 1, Lerp clamps and the hand stays on the orb.
			Vector3 alignPos = Vector3.Lerp(bossPosition, orbPosition, alignTime);
			alignPos = alignPos + (alignRightOffseCurve.Evaluate(alignTime) * rightOffsetDirection * alignRightOffset);

			Vector3 handForward = alignPos - hand.position;
			// The hand faces its direction of travel only while it moves; afterwards it turns to
			// face against the sideways axis.
			if (alignTime < 1)
			{
				// Face hand along its movement towards the align position
				Vector3 handForwardLerped = handForward.normalized;
				hand.forward = Vector3.Lerp(hand.forward, handForwardLerped, 4 * Time.deltaTime);
			}

			hand.position = alignPos;
			container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);

			if (alignTime >= 1)
			{
				// The hold is measured over alignDuration plus snatchDelay, so with the defaults
				// the snatch happens 2.3 s after entry.
				float holdTime = subStateTimer / (alignDuration + snatchDelay);
				hand.forward = Vector3.Lerp(hand.forward, -rightOffsetDirection, 4 * Time.deltaTime);
				// Brakes the player by a share of their own horizontal velocity. The share grows
				// with holdTime and is scaled by snatchFriction.
				stateMachine.player.AddVelocityHorizontal(stateMachine.player.GetVelocityHorizontal() * snatchFriction * holdTime * -1 * Time.deltaTime);

				if (holdTime >= 1)
					SetOrbitState();
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetOrbitState()
		{
			// The orb moves into the container and off the player in the same frame.
			container.StartAttachOrb(orb, false);
			Globals.player.RemoveOrb();

			// Damage the player
			Vector3 damageForce = -hand.forward * playerImpactForceHorizontal;
			Vector3 currentPlayerVelocity = stateMachine.player.GetVelocityHorizontal();
			damageForce = damageForce - currentPlayerVelocity;
			damageForce.y = playerImpactForceVertical;

			stateMachine.arenaHandler.DamagePlayer(hand.gameObject, damageForce, playerImpactAngularForce, 1.5f, 0, false, false, 4f, SunBossDanger.Type.Stun);

			Vector3 bossPosition = stateMachine.GetBossPosition();
			Vector3 orbPosition = orb.transform.position;

			Vector3 directionAway = orbPosition - bossPosition;
			// The orbit starts at the hand's current height and at the current boss-to-orb
			// distance, then eases toward the targets.
			currentOrbitHeight = hand.position.y;
			directionAway = directionAway.Flattened();

			currentOrbitDistance = Vector3.Distance(bossPosition, orbPosition);
			orbitDirection = directionAway.normalized;

			// High or low orbit with about even odds.
			orbitHigh = UnityEngine.Random.value > 0.5f;
			if (orbitHigh)
			{
				targetOrbitHeight = targetOrbitHeightHigh;
				currentOrbitSpeed = orbitSpeedHigh;
				SunBossOrbGrabber.Instance.container.SetCustomContainerRadius(containerRadiusHigh);
			}
			else
			{
				targetOrbitHeight = targetOrbitHeightLow;
				currentOrbitSpeed = orbitSpeedLow;
				SunBossOrbGrabber.Instance.container.SetCustomContainerRadius(containerRadiusLow);
			}

			subStateTimer = 0;
			state = State.Orbit;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void OrbitState()
		{
			subStateTimer += Time.deltaTime;
			// Height changes at 3 units per second; distance closes on targetOrbitDistance by a
			// fraction of the gap each frame.
			currentOrbitHeight = Mathf.MoveTowards(currentOrbitHeight, targetOrbitHeight, 3 * Time.deltaTime);
			currentOrbitDistance = Mathf.Lerp(currentOrbitDistance, targetOrbitDistance, 1 * Time.deltaTime);

			// Orbit speed is a speed along the circle, converted to degrees per second by dividing
			// by the circumference. Speed 22 at distance 20 gives 22 / 125.7 * 360, about 63
			// degrees per second; the negative angle sets the direction of turn.
			float orbitLength = 2 * Mathf.PI * currentOrbitDistance;
			float orbitSpeedModified = currentOrbitSpeed / orbitLength * 360f;

			orbitDirection = Quaternion.AngleAxis(-orbitSpeedModified * Time.deltaTime, Vector3.up) * orbitDirection;

			Vector3 bossPosition = stateMachine.GetBossPosition();
			Vector3 orbPosition = orb.transform.position;

			Vector3 rightOffsetDirection = orbPosition - bossPosition;
			rightOffsetDirection = Vector3.Cross(rightOffsetDirection.normalized, Vector3.up);
			rightOffsetDirection = rightOffsetDirection.normalized;
			Vector3 orbitPosition = bossPosition + (orbitDirection * currentOrbitDistance);
			orbitPosition.y = currentOrbitHeight;

			// For the first two seconds the hand keeps facing against the sideways axis. After
			// that it points up, with its up vector along the orbit direction.
			if (subStateTimer > 2f)
			{
				Quaternion orbitDirectionTowards = Quaternion.LookRotation(Vector3.up, orbitDirection);
				hand.rotation = Quaternion.Slerp(hand.rotation, orbitDirectionTowards, 2 * Time.deltaTime);
			}
			else
			{
				Quaternion rightOffsetDirectionTowards = Quaternion.LookRotation(-rightOffsetDirection);
				hand.rotation = Quaternion.Slerp(hand.rotation, rightOffsetDirectionTowards, 4 * Time.deltaTime);
			}
			hand.position = orbitPosition;
			container.transform.SetPositionAndRotation(containerPivot.position, containerPivot.rotation);

			// The orbit ends once the player carries an orb again.
			if (Globals.player.GetCarriedOrb())
				SetLeaveState();
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetLeaveState()
		{
			subStateTimer = 0;
			state = State.Leave;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void LeaveState()
		{
			subStateTimer += Time.deltaTime;

			// Keeps circling at the same speed, but the height no longer changes.
			float orbitLength = 2 * Mathf.PI * currentOrbitDistance;
			float orbitSpeedModified = currentOrbitSpeed / orbitLength * 360f;

			orbitDirection = Quaternion.AngleAxis(-orbitSpeedModified * Time.deltaTime, Vector3.up) * orbitDirection;

			Vector3 bossPosition = stateMachine.GetBossPosition();

			Vector3 orbitPosition = bossPosition + (orbitDirection * currentOrbitDistance);
			orbitPosition.y = currentOrbitHeight;

			hand.position = orbitPosition;

			Quaternion orbitDirectionTowards = Quaternion.LookRotation(Vector3.up, orbitDirection);
			hand.rotation = Quaternion.Slerp(hand.rotation, orbitDirectionTowards, 2 * Time.deltaTime);

			// For two seconds the container is pulled toward a point one unit above the player.
			if (subStateTimer < 2f)
			{
				Vector3 playerPosition = stateMachine.GetPlayerPosition() + Vector3.up;
				container.transform.position = Vector3.Lerp(container.transform.position, playerPosition, 3f * Time.deltaTime);
			}

			// After three seconds the orbit radius shrinks at 25 units per second; below 2 the
			// chase ends in idle.
			if (subStateTimer > 3f)
			{
				currentOrbitDistance = Mathf.MoveTowards(currentOrbitDistance, 0, 25 * Time.deltaTime);
				if (currentOrbitDistance < 2f)
				{
					stateMachine.idleState.PrepareState(-1, -1);
					stateMachine.ChangeState<IdleState>();
				}
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		// State Machine Interfaces --------------------------------------------------------------------------------
		// ---------------------------------------------------------------------------------------------------------

		public override void OnUpdate(float stateTime)
		{
			// Unknown has no case, so nothing runs before OnEnter.
			switch (state)
			{
				case State.Align: AlignState(); break;
				case State.Orbit: OrbitState(); break;
				case State.Leave: LeaveState(); break;
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnFixedUpdate(float stateTime)
		{
		}
		// ---------------------------------------------------------------------------------------------------------
	}
}
