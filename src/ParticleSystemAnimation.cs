/*
 * Every frame, also in the editor, sets the named animation state's time to the particle system's
 * time and samples it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParticleSystemAnimation : MonoBehaviour {
	public ParticleSystem particleSystem;
	public Animation animation;
	public string state;

	// Update is called once per frame
	void Update () {
		animation.Play();
		animation[state].time = particleSystem.time;
		animation.Sample();
	}
}
