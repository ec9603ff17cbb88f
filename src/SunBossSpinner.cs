/*
 * Holds inspector settings for a spinning sun boss sphere: trigger, on and off materials, spin
 * impulse and duration with weak variants, friction, attraction, tail alignment and a completion
 * arc. This class defines no methods of its own.
 */
using System.Collections.Generic;
using Gameplay.Bosses.Sun;
using UnityEngine;


public class SunBossSpinner : MonoBehaviour {
	/// <summary>
	/// Static and shared by all instances; nothing in this class adds to or removes from it.
	/// </summary>
	public static List<SunBossSpinner> powerSpheres = new List<SunBossSpinner>();

	public CollisionEvents trigger;
	[Space]
	public MeshRenderer meshRenderer;
	public Material onMaterial;
	public Material offMaterial;
	
	public GameObject particles;

	public GameObject shield;
	public Transform powerSphere;
	
	public float spinImpulse = 3;
	public float spinFriction = 0.07f;
	public float spinDuration = 10;

	[Space]
	public float spinImpulseWeak = 3;
	public float spinDurationWeak = 10;
	
	public float sphereFriction = 0.2f;
	public float impactImpulseFactor = 1;

	public float orbAttractForce = 1;
	
	public float distanceAlongTail = 2.5f;
	public float alignDuration = 3;
	public float offsetAmount = -0.3f;
	
	public AnimationCurve completeHeightCurve;
	public float completeDuration = 3;

	[HideInInspector] public bool insideOrb;

}
