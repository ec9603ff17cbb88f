/*
 * Holds an inspector array of animators; its Start has an empty body.
 */
using UnityEngine;

public class Tel_LandingAnimOptimization : MonoBehaviour
{
	public Animator[] animationsToDisable;

	private void Start()
	{
	}
}
