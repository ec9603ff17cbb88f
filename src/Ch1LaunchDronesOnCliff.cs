/*
 * Launches a group of drones once, on the player's first entry into this trigger, then stages a
 * look-at sequence and removes each drone when its launch animation ends. LaunchDrones fires every
 * animator's launch trigger, starts the drone look-at at the same index if one exists, and raises
 * a launch event at the same index of audioDroneTransforms, so that array must be at least as long
 * as animators. LateUpdate enables the look-at trigger 0.75 seconds after launch and deactivates
 * its LookAt components about 3 seconds later.
 */
using UnityEngine;

public class Ch1LaunchDronesOnCliff : MonoBehaviour
{
	public LookAt lookAtTrigger;
	public Animator[] animators;
	public Transform[] audioDroneTransforms;
	public Ch1LaunchDrones_DroneLookAt[] dronesLookAt;
	public ParticleSystem[] particleSystems;
	public UniverseEvent evtLaunch;

	bool _launched;
	readonly int _animID_launchTrigger = Animator.StringToHash("_Launch");
	readonly int _animID_launchAnim = Animator.StringToHash("Launched");

	public AudioSourceController triggerBeesAud;

	LookAt[] allLookAts;
	bool activateLookAtTrigger;
	float activateLookAtTriggerTimer;
	bool disableLookAtTimerActive;
	float lookAtTimerOutTimer;

	void Start()
	{
		if(lookAtTrigger != null)
		{
			lookAtTrigger.gameObject.SetActive(false);
			allLookAts = lookAtTrigger.GetComponentsInChildren<LookAt>();
		}
	}

	void LaunchDrones()
	{
		_launched = true;
		activateLookAtTrigger = true;
		Audio.Play(triggerBeesAud, this);

		for (int i = 0; i < animators.Length; i++)
		{
			Animator anim = animators[i];
			anim.SetTrigger(_animID_launchTrigger);
			// The launch state is kept when the drone object is deactivated instead of being
			// reset.
			anim.keepAnimatorStateOnDisable = true;

			if (dronesLookAt.Length > i)
			{
				dronesLookAt[i].Launch();
			}
			UniverseEvent.TriggerWithId(evtLaunch, audioDroneTransforms[i], this, "evtLaunch");
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (_launched) { return; }
		if (other == Globals.player.collider)
		{
			LaunchDrones();
		}
	}

	void LateUpdate()
	{
		if (!_launched) { return; }

		if(activateLookAtTrigger && lookAtTrigger != null)
		{
			activateLookAtTriggerTimer += Time.deltaTime;
			if (activateLookAtTriggerTimer > 0.75f)
			{
				lookAtTrigger.gameObject.SetActive(true);
				activateLookAtTrigger = false;
				disableLookAtTimerActive = true;
			}
		}
		if(disableLookAtTimerActive)
		{
			lookAtTimerOutTimer += Time.deltaTime;
			if(lookAtTimerOutTimer > 3)
			{
				if(allLookAts != null)
				{
					foreach (LookAt lookAt in allLookAts)
					{
						lookAt.DeactivateLookAt();
					}
				}
				disableLookAtTimerActive = false;
			}
		}

		for (int i = 0; i < animators.Length; i++)
		{
			Animator anim = animators[i];
			if (anim.gameObject.activeInHierarchy)
			{
				AnimatorStateInfo aInf = anim.GetCurrentAnimatorStateInfo(0);
				if (aInf.shortNameHash == _animID_launchAnim)
				{
					// Once the Launched state reaches normalized time 1, the particle system at
					// the same index is cleared and the drone is hidden; hidden drones are skipped
					// on later frames.
					if (aInf.normalizedTime >= 1)
					{
						particleSystems[i].Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
						anim.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
