/*
 * Plays a lift dock's opening, release and catch animations when the lift controller asks for
 * them.
 */
using UnityEngine;

public class Cloak_WarpPointLiftDock : MonoBehaviour
{
	public bool startOpen;

	public Animator animator;

	private bool isOpen;

	void Start () {
	
		if (startOpen)
		{
			isOpen = true;
		}

		// Keeps the animator's state when the object is disabled, so the dock's pose is not reset.
		animator.keepAnimatorStateOnDisable = true;
	}

	public void Open()
	{
		stateTimer = 0;
		isOpen = true;
		animator.Play("dockingStation_liftPods_Opening_anim");
	}

	public void Close()
	{
		stateTimer = 0;
		isOpen = false;
		animator.Play("dockingStation_liftPods_release_anim");
	}


	public void LiftHasDocked()
	{
		animator.CrossFade("dockingStation_liftPods_liftCatch_anim", 0.2f);
	}


	private float stateTimer = 100.0f;
}
