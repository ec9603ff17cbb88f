/*
 * Extends or retracts a bridge depending on whether an orb is attached, as reported by the
 * switch's events or polled from the covered container. Update eases scaleFrac toward 1 or 0 and
 * drives the animator's _NormalizedTime through scaleAnimCurve. It fires the activate or
 * deactivate event on the frame the attachment changes, and flips the door colliders at the
 * halfway point.
 */
using UnityEngine;
using UnityEngine.AI;

public class OrbPoweredBridge : MonoBehaviour
{
	public OrbSwitch orbSwitch;

	public OrbSwitchForLiftAnimation orbContainerWithCover;

	public Animator animator;

	public Collider[] doors;

	public AnimationCurve scaleAnimCurve;

	public UniverseEvent evtActivate;

	public UniverseEvent evtDeactivate;

	public NavMeshObstacle navMeshObstacle;

	private int _normalizedTime = Animator.StringToHash("_NormalizedTime");

	private bool lastOrbIsAttached;

	private bool orbIsAttached;

	private float scaleFrac;

	private bool connectedToOrbContainerWithCover = true;

	private void Start()
	{
		animator.keepAnimatorStateOnDisable = true;
		if ((bool)orbSwitch)
		{
			orbSwitch.orbAttached += OnOrbAttached;
			orbSwitch.orbDetached += OnOrbDetached;
		}
		if (navMeshObstacle != null)
		{
			navMeshObstacle.GetComponent<Renderer>().enabled = false;
		}
	}

	private void OnOrbAttached()
	{
		orbIsAttached = true;
	}

	private void OnOrbDetached()
	{
		orbIsAttached = false;
	}

	public void SetConnectedToOrbContainerWithCoverBool(bool b)
	{
		connectedToOrbContainerWithCover = b;
	}

	private void Update()
	{
		if (orbContainerWithCover != null)
		{
			// The connection flag gates only attaching through the container; removing the orb
			// detaches it regardless.
			if (!orbIsAttached && orbContainerWithCover.orbContainer.OrbFullyInPlace() && connectedToOrbContainerWithCover)
			{
				orbIsAttached = true;
			}
			else if (orbIsAttached && !orbContainerWithCover.orbContainer.OrbFullyInPlace())
			{
				orbIsAttached = false;
			}
		}
		if (orbIsAttached)
		{
			// Extending from 0 takes about 0.67 s, and retracting from 1 takes 0.8 s.
			scaleFrac = Mathf.MoveTowards(scaleFrac, 1f, Time.deltaTime * 1.5f);
			if (orbIsAttached != lastOrbIsAttached)
			{
				UniverseEvent.Trigger(evtActivate, this, "evtActivate");
			}
		}
		else
		{
			scaleFrac = Mathf.MoveTowards(scaleFrac, 0f, Time.deltaTime * 1.25f);
			if (orbIsAttached != lastOrbIsAttached)
			{
				UniverseEvent.Trigger(evtDeactivate, this, "evtDeactivate");
			}
		}
		float normalizedTime = scaleAnimCurve.Evaluate(scaleFrac);
		animator.SetFloat(_normalizedTime, normalizedTime);
		// Below half extension the doors block and the nav obstacle is on; above half they become
		// triggers and the obstacle turns off. doors[0] stands for the whole set, so at least one
		// door is required.
		if (doors[0].isTrigger && scaleFrac < 0.5f)
		{
			for (int i = 0; i < doors.Length; i++)
			{
				doors[i].isTrigger = false;
			}
			if (navMeshObstacle != null)
			{
				navMeshObstacle.enabled = true;
			}
		}
		else if (!doors[0].isTrigger && scaleFrac > 0.5f)
		{
			for (int j = 0; j < doors.Length; j++)
			{
				doors[j].isTrigger = true;
			}
			if (navMeshObstacle != null)
			{
				navMeshObstacle.enabled = false;
			}
		}
		lastOrbIsAttached = orbIsAttached;
	}
}
