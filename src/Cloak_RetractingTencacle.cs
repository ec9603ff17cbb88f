/*
 * Plays a tentacle's retract animation, particles and sound, either when the player enters the
 * retract trigger or when Retract is called directly.
 */
using UnityEngine;

public class Cloak_RetractingTencacle : MonoBehaviour
{
	public CollisionEvents retractTrigger;
	public Animator animator;
	public string initialAnimState;

	public ParticleSystem particleSystem;

	public AudioSourceController aurTentacleRetract;

	void Start ()
	{
		animator.keepAnimatorStateOnDisable = true;

		// Plays the named state at start when one is set. An empty name leaves the controller's
		// default state.
		if (animator && !string.IsNullOrEmpty(initialAnimState))
		{
			animator.Play(initialAnimState);
		}

		if (retractTrigger)
		{
			retractTrigger.OnTriggerEnterEvent += RetractTrigger_OnTriggerEnterEvent;
		}
	}

	void RetractTrigger_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			Retract();
		}
	}

	/// <summary>
	/// Each part is optional: a missing animator, particle system or sound is skipped.
	/// </summary>
	public void Retract()
	{
		if (animator)
		{
			animator.SetTrigger("Retract");
		}

		if (particleSystem)
		{
			particleSystem.Play();
		}

		if (aurTentacleRetract)
		{
			Audio.Play(aurTentacleRetract, this);
		}
	}
}
