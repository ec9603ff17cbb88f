/*
 * Separate mini state machine for the hand that grabs the orb, reachable through a static Instance
 * set in Awake. Setup stores the arena and player references, registers the idle, snatch and orbit
 * states, subscribes to the container's pickup event and starts in idle. SnatchOrb and OrbitOrb
 * switch states, and Respawn returns the orb to the player if needed and resets to idle.
 * playerPickedUpOrb is raised by the pickup event and cleared after each frame's update.
 */
using Gameplay.Bosses;
using Gameplay.StateMachine;
using System;
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
	public class SunBossOrbGrabber : MiniStateMachine<SunBossOrbGrabber>
	{
		public Transform hand;
		public Transform containerPivot;

		[Space]
		public IdleState idleState;
		public SnatchState snatchState;
		public GrabberOrbitState orbitState;
		[HideInInspector]
		public SunBossArenaHandler arenaHandler;
		[HideInInspector]
		public SunBossPlayerMovement player;
		[HideInInspector]
		public Orb orb;
		public OrbContainer container;
		public bool playerPickedUpOrb = true;

		/// <summary>
		/// Whichever instance wakes last is the one stored; OrbChaseState reads the container
		/// through it.
		/// </summary>
		public static SunBossOrbGrabber Instance;

		// ---------------------------------------------------------------------------------------------------------
		private void Awake()
		{
			Instance = this;
		}

		// ---------------------------------------------------------------------------------------------------------
		public void Setup(SunBossArenaHandler arenaHandlerSet, SunBossPlayerMovement playerSet)
		{
			arenaHandler = arenaHandlerSet;
			player = playerSet;
			AddState(idleState, this);
			AddState(snatchState, this);
			AddState(orbitState, this);

			// The pickup event only sets a flag, which the states check during their update.
			container.orbPickUpEvent += OnOrbPickup;

			ChangeState<IdleState>();
		}

		// ---------------------------------------------------------------------------------------------------------
		public void InitiateBattle()
		{
		}

		// ---------------------------------------------------------------------------------------------------------
		private void Update()
		{
			base.Update();
			// Cleared after the states update, so they see the flag as true only in the first
			// update after a pickup.
			playerPickedUpOrb = false;
		}

		// ---------------------------------------------------------------------------------------------------------
		public void SnatchOrb()
		{
			// Records the orb the player carries at this moment, before switching.
			orb = Globals.player.GetCarriedOrb();
			ChangeState<SnatchState>();
		}

		// ---------------------------------------------------------------------------------------------------------
		public void OrbitOrb()
		{
			ChangeState<GrabberOrbitState>();
		}

		// ---------------------------------------------------------------------------------------------------------
		public void Respawn()
		{
			// If the grabber has an orb that the player no longer carries, the cheat helper puts
			// it back on the player.
			if (orb && !Globals.player.GetCarriedOrb())
				Cheat.instance.CheatOrbToPlayer(orb);
			hand.gameObject.SetActive(false);
			ChangeState<IdleState>();
		}

		// ---------------------------------------------------------------------------------------------------------
		public Vector3 GetBossPosition()
		{
			return arenaHandler.boss.GetBossPosition();
		}

		// ---------------------------------------------------------------------------------------------------------
		private void OnOrbPickup()
		{
			playerPickedUpOrb = true;
		}

		private void OnDrawGizmos()
		{
			Color color = Color.blue;
			color.a = 0.3f;
			Gizmos.color = color;
			// Draws a translucent sphere at the container with its current radius.
			Gizmos.DrawSphere(container.transform.position, container.GetContainerRadius());
		}

		// ---------------------------------------------------------------------------------------------------------
		[Serializable]
		public class IdleState : MiniStateBase<SunBossOrbGrabber>
		{

		}
		// ---------------------------------------------------------------------------------------------------------
	}
}
