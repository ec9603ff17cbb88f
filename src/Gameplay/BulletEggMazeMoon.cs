/*
 * Lowers a lift once an orb sits fully in a covered switch, closing the cover while it moves, and
 * reopens the cover a second after the lift stops. A fence pillar then lowers when the player
 * enters a trigger carrying an orb. Update drives the first two steps, and the trigger handler
 * acts only in orbCoverOpened, which fixes the order.
 */
using System.Runtime.CompilerServices;

namespace Gameplay
{
	using UnityEngine;
	
	public class BulletEggMazeMoon : MonoBehaviour {
		
		private enum MyState
		{
			idle,
			moveDown,
			orbCoverOpened,
			moveFencePillarDown,
			finished
		}

		public VerticalOneWayLift verticalOneWayLift;
		public VerticalOneWayLift fencePillarLift;

		public OrbSwitchForLiftAnimation orbSwitchWithCover;
		public CollisionEvents moveFencePillarDownTrigger;

		MyState myState;

		float movedDownTimer;

		void Start () {
			moveFencePillarDownTrigger.OnTriggerEnterEvent += MoveFencePillarDownTrigger_OnTriggerEnterEvent;
		}

		void MoveFencePillarDownTrigger_OnTriggerEnterEvent (Collider coll) {
			if (coll == Globals.player.collider && myState == MyState.orbCoverOpened) {
				var carriedOrb = Globals.player.GetCarriedOrb ();
				if (carriedOrb != null) {
					myState = MyState.moveFencePillarDown;
					fencePillarLift.MoveToTarget ();
				}
			}
		}

		void Update () {
			switch (myState) {
				case MyState.idle:
					if (orbSwitchWithCover.orbContainer.OrbFullyInPlace ()) {
						verticalOneWayLift.MoveToTarget ();
						myState = MyState.moveDown;
						orbSwitchWithCover.Close ();
					}
					break;
				case MyState.moveDown:
					if (!verticalOneWayLift.IsMoving ()) {
						// Counts only while the lift is stopped and is never reset, so stops add
						// up toward the one-second wait.
						movedDownTimer += Time.deltaTime;
						if (movedDownTimer > 1f) {
							orbSwitchWithCover.Open ();
							myState = MyState.orbCoverOpened;
						}
					}
					break;
				case MyState.orbCoverOpened:
					break;
				case MyState.moveFencePillarDown:
					break;
				case MyState.finished:
					break;
			}
		}
	}
}
