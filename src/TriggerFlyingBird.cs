/*
 * Starts a bird's flight animation at once when autoStart is set, or when the player's collider
 * enters a trigger, either its own or a CollisionEvents relay. Both trigger paths ignore entries
 * once the flight has started. Shadows start off and are switched on a quarter second into the
 * flight.
 */
using System;
using UnityEngine;

public class TriggerFlyingBird : MonoBehaviour
{
	static readonly int Path01 = Animator.StringToHash("Path01");
	static readonly int CycleOffset = Animator.StringToHash("_CycleOffset");

	public Animator animator;
	public bool autoStart;
	public CollisionEvents startTrigger;
	public SkinnedMeshRenderer meshRenderer;

	[Header("Audio")]
	public AudioSourceController audBirdCall;
	public AudioSourceController audFeatherWind;

	private bool birdStarted;
	private bool turnOnShadowsNextFrame;
	private float birdActiveTime;

	void Start() {

		if (meshRenderer) {
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}

		if (autoStart) {
			// Layer 1 starts at a random point from 0 to 1 s into the state, so the birds are out
			// of step.
			animator.PlayInFixedTime(Path01, 1, UnityEngine.Random.Range(0f, 1f));
			this.birdStarted = true;
			this.turnOnShadowsNextFrame = true;
		}

		// Keeps animation state and progress when the object is disabled.
		animator.keepAnimatorStateOnDisable = true;
		animator.SetFloat(CycleOffset, UnityEngine.Random.Range(0f, 1f));

		if (startTrigger) {
			startTrigger.OnTriggerEnterEvent += StartTrigger_OnTriggerEnterEvent;
		}
	}

	void StartTrigger_OnTriggerEnterEvent(Collider coll) {
		if (birdStarted) {
			return;
		}

		if (coll == Globals.player.collider) {
			animator.enabled = true;
			animator.PlayInFixedTime(Path01, 1, UnityEngine.Random.Range(0f, 1f));
			this.birdStarted = true;
			Audio.Play(audFeatherWind, this);
			Audio.Play(audBirdCall, this);
			this.turnOnShadowsNextFrame = true;
		}
	}

	void Update() {

		if (this.birdStarted) {
			this.birdActiveTime += Time.deltaTime;
		}

		// birdActiveTime only grows after the start, so shadows turn on once 0.25 s of flight has
		// passed, and the flag makes this a single switch.
		if (turnOnShadowsNextFrame && birdActiveTime > 0.25f) {
			if (meshRenderer) {
				meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
			}
			turnOnShadowsNextFrame = false;
		}
	}

	void OnTriggerEnter(Collider other) {
		if (birdStarted) {
			return;
		}

	 	if (other == Globals.player.collider) {
			animator.enabled = true;
			animator.PlayInFixedTime(Path01, 1, UnityEngine.Random.Range(0f, 1f));
			this.birdStarted = true;
			Audio.Play(audFeatherWind, this);
			Audio.Play(audBirdCall, this);
			this.turnOnShadowsNextFrame = true;
		}
	}

	/// <summary>
	/// Starts the flight with no sounds and no delayed shadow switch-on, unlike the trigger paths.
	/// </summary>
	public void LoadFlying() {
		animator.enabled = true;
		animator.PlayInFixedTime(Path01, 1, UnityEngine.Random.Range(0f, 1f));
		this.birdStarted = true;
		this.turnOnShadowsNextFrame = false;
	}

}
