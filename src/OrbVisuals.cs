/*
 * Drives an orb's visuals each frame: it spins a landscape transform and fades a volume-light
 * material colour and two cookie light intensities toward on or off targets, with SmoothStep
 * easing. Awake records the starting colour and intensities as the fully-on values. Several public
 * setters write the material colour directly for switch, fade-out and unlock effects.
 * UpdateVolumeLight also writes that colour while a transition runs, so whichever write comes last
 * in a frame wins.
 */
using UnityEngine;
public class OrbVisuals : MonoBehaviour
{
	public Transform landscape;
	public Light cookieLightUp;
	public Light cookieLightDown;
	public Transform volumeLightRotParent;
	private Renderer[] allRenderers;
	private Renderer volumeLightRenderer;
	private Material volumeLightMatInstance;
	private Color volumeLightStartColor;
	private Coroutine _animateVolumeColor;
	private float _cookieLightUpIntensity;
	private float _cookieLightDownIntensity;
	private float _volumeLightTransitionDuration;
	private float _cookieLightTransitionDuration;
	public Color onSwitchColor;
	public Color volume_unlockColor;
	private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
	private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
	private void Awake()
	{
		allRenderers = GetComponentsInChildren<Renderer>();
		if (cookieLightUp != null)
		{
			volumeLightRenderer = cookieLightUp.GetComponentNoAlloc<Renderer>();
			// The renderer gets its own copy of the material, so colour changes don't reach other
			// objects that use the original shared material.
			volumeLightMatInstance = new Material(volumeLightRenderer.sharedMaterial);
			cookieLightUp.GetComponentNoAlloc<Renderer>().sharedMaterial = volumeLightMatInstance;
			volumeLightStartColor = volumeLightMatInstance.color;
			_cookieLightUpIntensity = cookieLightUp.intensity;
		}
		if (cookieLightDown != null)
		{
			_cookieLightDownIntensity = cookieLightDown.intensity;
		}
		// Both fractions start at their targets, so the lights begin fully on and the update
		// methods do nothing until a setter changes a target.
		_volumeLightFrac = 1f;
		_volumeLightTarget = 1f;
		_cookieLightFrac = 1f;
		_cookieLightTarget = 1f;
	}
	private void OnDestroy()
	{
		if ((bool)volumeLightMatInstance)
		{
			Object.Destroy(volumeLightMatInstance);
		}
	}
	/// <summary>
	/// For s from 0 to 1 the colour rises from black to the start colour. Above 1 it blends toward
	/// onSwitchColor: s = 1.5 gives the midpoint between the start colour and onSwitchColor. The
	/// renderer is hidden at s &lt;= 0.
	/// </summary>
	public void SetVolumeLightColorScaleInOrbSwitch(float s)
	{
		if (volumeLightMatInstance != null)
		{
			if (s > 1f)
			{
				volumeLightMatInstance.color = Color.Lerp(volumeLightStartColor, onSwitchColor, s - 1f);
			}
			else
			{
				volumeLightMatInstance.color = Color.Lerp(Color.black, volumeLightStartColor, s);
			}
			if (s <= 0f)
			{
				volumeLightRenderer.enabled = false;
			}
			else
			{
				volumeLightRenderer.enabled = true;
			}
		}
	}
	/// <summary>
	/// At s = 0 the colour is the start colour. At s = 1 it is black and the renderer is disabled.
	/// </summary>
	public void SetVolumeLightFadeOutScale(float s)
	{
		if (volumeLightMatInstance != null)
		{
			volumeLightMatInstance.color = Color.Lerp(volumeLightStartColor, Color.black, s);
			if (s >= 1f)
			{
				volumeLightRenderer.enabled = false;
			}
			else
			{
				volumeLightRenderer.enabled = true;
			}
		}
	}
	public void SetVolumeLightUnlockAbilityColorLerpValue(float lerpValue, Color extraColorToAdd)
	{
		if (volumeLightMatInstance != null)
		{
			// The extra colour is added before lerping, and colour addition is not clamped.
			volumeLightMatInstance.color = Color.Lerp(volumeLightStartColor, volume_unlockColor + extraColorToAdd, lerpValue);
		}
	}
	public void SetUNLOCKEDVolumeLightFadeOutScale(float s)
	{
		if (volumeLightMatInstance != null)
		{
			volumeLightMatInstance.color = Color.Lerp(volume_unlockColor, Color.black, s);
		}
	}
	public Renderer[] GetRenderers()
	{
		return allRenderers;
	}
	public float rotationSpeed = 1.5f;
	private void Update()
	{
		if (landscape != null)
		{
			// Rotate takes degrees, so rotationSpeed is in degrees per second.
			landscape.Rotate(Vector3.up * (rotationSpeed * Time.deltaTime));
		}
		UpdateVolumeLight();
		UpdateCookieLights();
	}
	private float _volumeLightFrac = 1f;
	private float _volumeLightTarget = 1f;
	public void SetVolumeLightActive(bool enable, float transitionDuration)
	{
		_volumeLightTarget = (enable ? 1f : 0f);
		// A negative duration is clamped to zero, which makes the update snap straight to the
		// target.
		_volumeLightTransitionDuration = Mathf.Max(0f, transitionDuration);
		UpdateVolumeLight();
	}
	private void UpdateVolumeLight()
	{
		if (!Mathf.Approximately(_volumeLightFrac, _volumeLightTarget))
		{
			if (_volumeLightTransitionDuration <= 0f)
			{
				_volumeLightFrac = _volumeLightTarget;
			}
			else
			{
				// Each frame advances by deltaTime / duration. A 2 s duration at 60 fps moves
				// 1/120 per frame, so a full swing takes 2 s.
				_volumeLightFrac = Mathf.MoveTowards(_volumeLightFrac, _volumeLightTarget, Time.deltaTime / _volumeLightTransitionDuration);
			}
			float easedFrac = Mathf.SmoothStep(0f, 1f, _volumeLightFrac);
			if (volumeLightMatInstance != null)
			{
				// Lerping from clear fades alpha as well as RGB.
				volumeLightMatInstance.color = Color.LerpUnclamped(Color.clear, volumeLightStartColor, easedFrac);
			}
		}
	}
	private float _cookieLightFrac = 1f;
	private float _cookieLightTarget = 1f;
	public void SetCookieLightsActive(bool enable, float transitionDuration)
	{
		_cookieLightTarget = (enable ? 1f : 0f);
		_cookieLightTransitionDuration = Mathf.Max(0f, transitionDuration);
		UpdateCookieLights();
	}
	private void UpdateCookieLights()
	{
		// Once the target is reached the intensities are no longer written, so other code can
		// change them freely.
		if (Mathf.Approximately(_cookieLightFrac, _cookieLightTarget))
		{
			return;
		}
		if (_cookieLightTransitionDuration <= 0f)
		{
			_cookieLightFrac = _cookieLightTarget;
		}
		else
		{
			_cookieLightFrac = Mathf.MoveTowards(_cookieLightFrac, _cookieLightTarget, Time.deltaTime / _cookieLightTransitionDuration);
		}
		float easedFrac = Mathf.SmoothStep(0f, 1f, _cookieLightFrac);
		if (cookieLightUp != null)
		{
			// Intensity is scaled from the value recorded in Awake, so fully on restores the
			// original intensity.
			cookieLightUp.intensity = Mathf.LerpUnclamped(0f, _cookieLightUpIntensity, easedFrac);
		}
		if (cookieLightDown != null)
		{
			cookieLightDown.intensity = Mathf.LerpUnclamped(0f, _cookieLightDownIntensity, easedFrac);
		}
	}
}
