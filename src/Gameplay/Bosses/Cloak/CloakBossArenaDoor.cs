/*
 * Toggles the arena door. The collider is enabled only while closed, animator triggers play the
 * motion, and the open and close events fire only on a real change of state.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses.Cloak
{
	public class CloakBossArenaDoor : MonoBehaviour
	{
		public Collider doorCollider;
		public Animator animator;

		static readonly int CloseDoorID = Animator.StringToHash("CloseDoors");
		static readonly int OpenDoorID = Animator.StringToHash("OpenDoors");

		bool _isOpen;

		public event Action evtDoorOpen;
		public event Action evtDoorClose;

		void Awake()
		{
			animator.keepAnimatorStateOnDisable = true;
		}

		public void CloseDoor()
		{
			// _isOpen starts false, so CloseDoor does nothing until the door has been opened once.
			if (!_isOpen)
				return;
			animator.SetTrigger(CloseDoorID);
			doorCollider.enabled = true;
			_isOpen = false;

			evtDoorClose?.Invoke();
		}

		public void OpenDoor()
		{
			if (_isOpen)
				return;
			doorCollider.enabled = false;
			animator.SetTrigger(OpenDoorID);
			_isOpen = true;

			evtDoorOpen?.Invoke();
		}
	}
}
