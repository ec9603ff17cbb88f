/*
 * Plays particle systems when animator layer 0 reaches set frames of named states. Start hashes
 * each state name once. Update turns the state's normalized time into a frame number and fires the
 * events of the current state whose frame lies after the last frame seen and at or before the
 * current one.
 */
using System;
using UnityEngine;

public class AnimationParticleEvents : MonoBehaviour {

	[Serializable]
	public class Event {

		[HideInInspector] public string name;
		public string animatorStateName;
		public string description;
		public int frame;
		public ParticleSystem particleSystem;

		[NonSerialized] public int shortNameHash;
	}

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Event[] events = new Event[0];

	private int _previousFrame = -1;
	private int _previousHash;

	void Start () {
		foreach (var anim in events) {
			anim.shortNameHash = Animator.StringToHash (anim.animatorStateName);
		}

		_previousHash = animator.GetCurrentAnimatorStateInfo (0).shortNameHash;
	}

	void Update () {
		var cLipInfos = animator.GetCurrentAnimatorClipInfo (0);
		if (cLipInfos.Length == 0) {
			return;
		}

		var cLipInfo = cLipInfos [0];

		if (cLipInfo.clip == null) {
			return;
		}

		var info = animator.GetCurrentAnimatorStateInfo (0);
		// A state change resets the last frame to -1, so an event at frame 0 can fire on the
		// state's first tick.
		if (_previousHash != info.shortNameHash) {
			_previousFrame = -1;
			_previousHash = info.shortNameHash;
		}
		// Floor of normalizedTime * length * frameRate; for example 0.5 * 2 s * 30 fps gives frame
		// 30.
		var currentFrame = Mathf.FloorToInt (info.normalizedTime * info.length * cLipInfo.clip.frameRate);

		foreach (var anim in events) {
			if (anim.shortNameHash != info.shortNameHash) {
				continue;
			}

			if (_previousFrame < anim.frame && currentFrame >= anim.frame) {
				anim.particleSystem.Play(true);
			}
		}

		_previousFrame = currentFrame;
	}
}
