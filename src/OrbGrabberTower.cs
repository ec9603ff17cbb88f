/*
 * Runs a stack of animated grabbers that idles, reacts on request, and launches its top grabber
 * along a path. A player entering the trigger without a carried orb moves it through Tower,
 * WaitForLaunch, Launch, Fly and Finished. KeyReleaseReact switches it to React, and LoadCompleted
 * jumps straight to Finished. ChangeState resets the shared timer and does each state's entry
 * work. LateUpdate advances the timed states and then seats each grabber on the stack point of the
 * one below it.
 */
using System;
using BitCode;
using UnityEngine;

public class OrbGrabberTower : MonoBehaviour
{
	public enum State
	{
		Tower,
		React,
		WaitForLaunch,
		Launch,
		Fly,
		Finished
	}

	/// <summary>
	/// The clip lookups map stack slots 0 to 2 to a hash and return 0 for any other index.
	/// </summary>
	private static class Anims
	{
		private static readonly int TowerIdle01 = Animator.StringToHash("TowerIdle01");

		private static readonly int TowerIdle02 = Animator.StringToHash("TowerIdle02");

		private static readonly int TowerIdle03 = Animator.StringToHash("TowerIdle03");

		private static readonly int TowerReact01 = Animator.StringToHash("TowerReact01");

		private static readonly int TowerReact02 = Animator.StringToHash("TowerReact02");

		private static readonly int TowerReact03 = Animator.StringToHash("TowerReact03");

		private static readonly int TowerLaunch01 = Animator.StringToHash("TowerLaunch01");

		private static readonly int TowerLaunch02 = Animator.StringToHash("TowerLaunch02");

		private static readonly int TowerLaunch03 = Animator.StringToHash("TowerLaunch03");

		public static readonly int Idle = Animator.StringToHash("Idle");

		public static readonly int Offset = Animator.StringToHash("Offset");

		public static int GetTowerIdle(int index)
		{
			return index switch
			{
				0 => TowerIdle01, 
				1 => TowerIdle02, 
				2 => TowerIdle03, 
				_ => 0, 
			};
		}

		public static int GetTowerReact(int index)
		{
			return index switch
			{
				0 => TowerReact01, 
				1 => TowerReact02, 
				2 => TowerReact03, 
				_ => 0, 
			};
		}

		public static int GetTowerLaunch(int index)
		{
			return index switch
			{
				0 => TowerLaunch01, 
				1 => TowerLaunch02, 
				2 => TowerLaunch03, 
				_ => 0, 
			};
		}
	}

	public SmoothPath flyPath;

	public CollisionEvents trigger;

	public float flyTime = 12f;

	public AnimationCurve flyCurve;

	public float delay;

	[Space]
	public Animator[] animators;

	public Transform[] orbGrabberTransforms;

	public Transform[] orbGrabberStackTransforms;

	public KeySpawnPoint keySpawnPoint;

	public LookAt lookAt;

	[Header("Audio")]
	public AudioSourceController audLaunch;

	public AudioSourceController audFlight;

	public AudioSourceController audReaction;

	private Vector3 _startEuler;

	private Animator _flyAnimator;

	private Vector3 _flyStartPos;

	private Transform _orbGrabberFlyerTransform;

	private bool _returnedToIdleAnim;

	private int _animIndexOffset;

	private float _animTowerOffset;

	/// <summary>
	/// One flag per animator, so React starts each animator's clip only once.
	/// </summary>
	private bool[] _hasReacted;

	private State _state;

	private float _stateTimer;

	private void Start()
	{
		if (animators.Length == 0)
		{
			animators = GetComponentsInChildren<Animator>();
		}
		foreach (Animator animator in animators)
		{
			animator.keepAnimatorStateOnDisable = true;
		}
		_hasReacted = new bool[animators.Length];
		if ((bool)trigger)
		{
			trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
			// The flyer is the last animator and the last grabber transform; the Fly and Finished
			// states use these references.
			_flyAnimator = animators[animators.Length - 1];
			_orbGrabberFlyerTransform = orbGrabberTransforms[orbGrabberTransforms.Length - 1].gameObject.transform;
		}
		// Only the last three animators land on slots 0 to 2. With 5 animators the offset is 2, so
		// animators 0 and 1 get indices -2 and -1, which yield hash 0.
		_animIndexOffset = animators.Length - 3;
		_animTowerOffset = UnityEngine.Random.Range(0f, 1f);
		for (int j = 0; j < animators.Length; j++)
		{
			animators[j].Play(Anims.GetTowerIdle(j - _animIndexOffset));
			// Each animator's Offset trails the one below it by 0.125, wrapped into [0,1); a
			// random base of 0.1 gives animator 1 a value of 0.975.
			animators[j].SetFloat(Anims.Offset, Mathf.Repeat(_animTowerOffset - j * 0.125f, 1f));
		}
		if ((bool)keySpawnPoint)
		{
			keySpawnPoint.AddOrbGrabberTower(this);
		}
		if ((bool)lookAt)
		{
			lookAt.isActive = false;
		}
	}

	public void LoadCompleted()
	{
		trigger.gameObject.SetActive(false);
		ChangeState(State.Finished);
	}

	private void ChangeState(State newState)
	{
		// The timer resets before the entry work, so each timed state counts from its own start.
		_stateTimer = 0f;
		switch (newState)
		{
		case State.Launch:
			for (int j = 0; j < animators.Length; j++)
			{
				animators[j].CrossFadeInFixedTime(Anims.GetTowerLaunch(j - _animIndexOffset), 0.3f);
			}
			if ((bool)lookAt)
			{
				lookAt.isActive = true;
			}
			break;
		case State.Fly:
			// The flight blends away from this captured position and spins relative to this
			// captured rotation.
			_flyStartPos = _flyAnimator.transform.position;
			_startEuler = _flyAnimator.transform.localRotation.eulerAngles;
			break;
		case State.Finished:
			_orbGrabberFlyerTransform.gameObject.SetActive(false);
			if ((bool)lookAt)
			{
				lookAt.isActive = false;
			}
			break;
		case State.React:
		{
			for (int k = 0; k < _hasReacted.Length; k++)
			{
				_hasReacted[k] = false;
			}
			if (audReaction != null)
			{
				Audio.Play(audReaction, this);
			}
			break;
		}
		}
		_state = newState;
	}

	private void Trigger_OnTriggerEnterEvent(Collider coll)
	{
		// Only an idle tower can launch; trigger entries in any later state are ignored.
		if (_state != State.Tower)
		{
			return;
		}
		bool isPlayerWithoutOrb = false;
		if (coll == Globals.player.collider)
		{
			isPlayerWithoutOrb = Globals.player.GetCarriedOrb() == null;
		}
		if (isPlayerWithoutOrb)
		{
			ChangeState(State.WaitForLaunch);
		}
	}

	public void KeyReleaseReact()
	{
		ChangeState(State.React);
	}

	private void LateUpdate()
	{
		_stateTimer += Time.deltaTime;
		switch (_state)
		{
		case State.React:
			for (int l = 0; l < animators.Length; l++)
			{
				// Animator l reacts once the timer reaches l * 0.12 s, so the reaction ripples up
				// the stack; the fourth animator starts at 0.36 s.
				if (!_hasReacted[l] && !(_stateTimer < l * 0.12f))
				{
					animators[l].CrossFadeInFixedTime(Anims.GetTowerReact(l - _animIndexOffset), 0.05f);
					_hasReacted[l] = true;
				}
			}
			break;
		case State.WaitForLaunch:
			// With delay 0, the launch starts on the next LateUpdate.
			if (!(_stateTimer < delay))
			{
				ChangeState(State.Launch);
				if (audLaunch != null)
				{
					Audio.Play(audLaunch, this);
				}
				if (audFlight != null)
				{
					Audio.Play(audFlight, this);
				}
			}
			break;
		case State.Launch:
			if (!(_stateTimer < 1f))
			{
				ChangeState(State.Fly);
			}
			break;
		case State.Fly:
		{
			if (!_returnedToIdleAnim && _stateTimer >= 2f)
			{
				_returnedToIdleAnim = true;
				for (int k = 0; k < animators.Length; k++)
				{
					// After 2 s of flight, each animator crossfades to the idle of the slot above
					// it; the last animator's index becomes 3, which yields hash 0.
					animators[k].CrossFadeInFixedTime(Anims.GetTowerIdle(k + 1 - _animIndexOffset), 1.5f);
				}
			}
			// Example: flyTime 12 with 6 s elapsed gives 0.5 before flyCurve reshapes it;
			// InverseLerp holds the value at 1 once flyTime has passed.
			float flyProgress = Mathf.InverseLerp(0f, flyTime, _stateTimer);
			flyProgress = flyCurve.Evaluate(flyProgress);
			// The weight _stateTimer * 0.25 eases the flyer from its start point onto the path
			// over 4 s, so at 2 s it sits halfway.
			_orbGrabberFlyerTransform.position = Vector3.Lerp(_flyStartPos, flyPath.GetPosition(flyProgress), _stateTimer * 0.25f);
			float t = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 5f, _stateTimer));
			float t2 = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 25f, _stateTimer));
			// One eased turn on x and y completes over 5 s and a second over 25 s, while z keeps
			// its start value.
			_orbGrabberFlyerTransform.localRotation = Quaternion.Euler(_startEuler.x + t * 360f + t2 * 360f, _startEuler.y + t * 360f + t2 * 360f, _startEuler.z);
			// The flight ends when the curved progress, not the raw time, reaches 1.
			if (!(flyProgress < 1f))
			{
				Audio.Stop(audFlight, this);
				ChangeState(State.Finished);
			}
			break;
		}
		case State.Tower:
			break;
		}
		for (int i = 0; i < animators.Length; i++)
		{
			// The base grabber never moves, and during Fly the flyer is left to the path code
			// above.
			if (i <= 0 || (_state == State.Fly && i == animators.Length - 1))
			{
				continue;
			}
			int belowIndex = i - 1;
			Transform grabberTransform = orbGrabberTransforms[i];
			Transform belowStackTransform = orbGrabberStackTransforms[belowIndex];
			Vector3 up = orbGrabberStackTransforms[belowIndex].up;
			// Each grabber sits 1.3 units up from the stack point below it and copies that point's
			// rotation.
			grabberTransform.position = belowStackTransform.position + up * 1.3f;
			orbGrabberTransforms[i].rotation = orbGrabberStackTransforms[belowIndex].rotation;
		}
	}
}
