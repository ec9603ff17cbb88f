/*
 * Scales and positions an aim marker that follows an orb. Init binds the orb transform and resets
 * the marker's flags. SetActive picks a base scale and the inactive material, while Charge grows
 * the target scale from 0.2 to 0.4, places the marker along the aim direction and switches to
 * activeMaterial at full charge. Update eases the scale toward its target and, until the marker is
 * unlocked, pins it to the orb.
 */
using UnityEngine;

public class BulletAbilityAimMarker : MonoBehaviour
{
	public Renderer aimRenderer;

	public Material activeMaterial;

	public Material inActiveMaterial;

	public float scaleSpeed = 1f;

	public float wobbleAmount = 0.075f;

	public float aimDistance = 0.3f;

	private Transform _orbTransform;

	private Vector3 _aimDir;

	private bool _aimIsRotating;

	private Vector3 _currentAim;

	private bool _isInUse;

	/// <summary>
	/// Starts true so that Init's SetActive(false) passes the change check and applies the inactive
	/// scale and material.
	/// </summary>
	private bool _isActive = true;

	private Vector3 _currentScale;

	private float _currentWobbleSpeed = 1f;

	private bool _isCharging;

	private bool _isUnlocked;

	private bool _isFullyCharged;

	public void Init(Transform orb)
	{
		_orbTransform = orb;
		SetActive(false);
		SetIsInUse(false);
		SetIsUnlocked(false);
	}

	public void SetIsUnlocked(bool state)
	{
		if (state != _isUnlocked)
		{
			_isUnlocked = state;
		}
	}

	public void SetIsInUse(bool state)
	{
		if (state != _isInUse)
		{
			_isInUse = state;
		}
	}

	public void SetActive(bool state)
	{
		if (state != _isActive)
		{
			_isActive = state;
			aimRenderer.material = inActiveMaterial;
			_currentWobbleSpeed = (_isActive ? 9 : 1);
			_currentScale = ((!_isActive) ? (Vector3.one * 0.1f) : (Vector3.one * 0.2f));
		}
	}

	public void SetAimDirection(Vector3 aimDirection)
	{
		_aimDir = aimDirection;
	}

	private void Update()
	{
		// MoveTowards moves the whole scale vector scaleSpeed units per second: going from 0.1 to
		// 0.2 on every axis covers about 0.17 units, so it takes about 0.17 s at speed 1.
		base.transform.localScale = Vector3.MoveTowards(base.transform.localScale, _currentScale, Time.deltaTime * scaleSpeed);
		if (!_isUnlocked)
		{
			base.transform.position = _orbTransform.position;
		}
		UpdateAimRotation();
	}

	public void Charge(float amount)
	{
		SetFullyCharged(amount >= 1f);
		// An amount of 0.5 gives a target scale of 0.3; amounts of 1 or more count as fully
		// charged.
		_currentScale = Vector3.Lerp(Vector3.one * 0.2f, Vector3.one * 0.4f, amount);
		base.transform.position = _orbTransform.position + _aimDir * 0.95f;
	}

	private void SetFullyCharged(bool state)
	{
		if (state != _isFullyCharged)
		{
			_isFullyCharged = state;
			aimRenderer.material = (_isFullyCharged ? activeMaterial : inActiveMaterial);
		}
	}

	private void UpdateAimRotation()
	{
		if (_aimIsRotating)
		{
			// Turns at up to 4π radians per second, and snaps exactly onto the target once within
			// one degree of it.
			_aimDir = Vector3.RotateTowards(_aimDir, _currentAim, Mathf.PI * 4f * Time.deltaTime, 0.01f);
			_aimDir.Normalize();
			if (Mathf.Abs(Vector3.Angle(_aimDir, _currentAim)) < 1f)
			{
				_aimIsRotating = false;
				_aimDir = _currentAim;
			}
		}
	}
}
