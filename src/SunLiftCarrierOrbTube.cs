/*
 * Follows the sphere's world position each frame until the Animator's base-layer clip reaches 80%
 * of its normalized time. It derives velocity from the change in position between frames. After
 * that point it stops reading the transform and moves the reported position forward with a slowly
 * damped velocity.
 */
using UnityEngine;

public class SunLiftCarrierOrbTube : MonoBehaviour
{
	public Transform sphere;

	public Vector3 spherePosition { get; private set; }

	public Vector3 sphereVelocity { get; private set; }

	public float timeSinceRelease { get; private set; }

	public bool isComplete { get; set; }

	private Vector3 _position;

	private Animator _animator;

	private void OnEnable()
	{
		_position = sphere.position;
		sphereVelocity = Vector3.zero;
		timeSinceRelease = 0f;
		_animator = GetComponent<Animator>();
	}

	private void LateUpdate()
	{
		if (!IsReleased())
		{
			Vector3 position = sphere.position;
			if (Time.deltaTime > 0f)
			{
				// Finite difference between frames: a 0.1-unit move over a 0.02 s frame gives 5
				// units per second.
				sphereVelocity = (position - _position) / Time.deltaTime;
			}
			else
			{
				sphereVelocity = Vector3.zero;
			}
			spherePosition = position;
			_position = position;
		}
		else
		{
			// Per-frame damping factor: at 60 fps it is about 0.9917, so velocity decays smoothly
			// rather than stopping.
			sphereVelocity *= 1f - 0.5f * Time.deltaTime;
			spherePosition += sphereVelocity * Time.deltaTime;
			timeSinceRelease += Time.deltaTime;
		}
	}

	public bool IsReleased()
	{
		return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f;
	}

	public bool IsAppearOrb()
	{
		// 200/360 is about 0.556 of the clip's normalized time.
		return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 200f / 360f;
	}
}
