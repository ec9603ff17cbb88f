/*
 * Animates a loading symbol made of pre-generated ray transforms arranged in a ring. Start caches
 * each ray's starting local rotation and a random per-ray speed factor, hides the template ray,
 * and fades the canvas group in. Every frame Update sways the whole symbol around Z, wobbles each
 * ray on all three axes, and stretches each ray's Y scale using two sine waves whose phase
 * advances around the ring. The editor-only hooks place the template ray at the radius and draw
 * the ring as gizmos.
 */
using System;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;


public class LoadingSymbolAnimation : MonoBehaviour
{
	[SerializeField] private CanvasGroup canvas = default;
	[SerializeField] private RectTransform ray = default;
	[SerializeField] private float bodySway;
	[SerializeField] private float raySway;
	[SerializeField] private float raySwayOffset;
	
	[Header("ROTATION")]
	[Space]
	[SerializeField] private Vector3 rotationAmount;
	[SerializeField] private Vector3 rotationFrequency;
	[SerializeField] private Vector3 rotationOffset;
	[SerializeField] private float subWaveSpeed;
	
	[Header("FADE")]
	[SerializeField] private float fadeTime;
	
	[SerializeField, Range(1, 64)] private int rayCount = 32;
	[SerializeField, Min(0)] private float radius = 0.55f;
	
	[Header("SWAY")]
	[Space]
	[SerializeField] private float swayFrequency = 1;
	
	[Header("SCALE")]
	[Space]
	[SerializeField] private MinMax scale = new MinMax(0.5f, 2);
	
	[Space]
	[SerializeField, Range(1, 10)] private int waveRevolutions = 3;
	[SerializeField] private float waveSpeed = 1;
	
	[Space]
	[SerializeField, Range(1, 10)] private int subWaveRevolutions = 6;
	
	[Header("GENERATED SYMBOL")]
	[Space]
	[SerializeField, ReadOnly] private RectTransform root = default;
	/// <summary>
	/// Read-only in the inspector; Start sizes both cached arrays to this length, and Update
	/// indexes them with the same index.
	/// </summary>
	[SerializeField, ReadOnly] private RectTransform[] rays = default;
	
	/// <summary>
	/// Stay empty until Start, so the arrays always match rays.Length once Update runs.
	/// </summary>
	private Quaternion[] _startRotations = Array.Empty<Quaternion>();
	private float[] _rotationTimeFactor = Array.Empty<float>();


	
	
	private void Start()
	{
		_startRotations = new Quaternion[rays.Length];
		_rotationTimeFactor = new float[rays.Length];
		
		for (var i = 0; i < rays.Length; i++)
		{
			rays[i].gameObject.SetActive(true);
			
			_startRotations[i] = rays[i].localRotation;
			// A factor between 0.75 and 1.25 scales time for this ray only, so the rays wobble out
			// of step with each other.
			_rotationTimeFactor[i] = UnityEngine.Random.Range(0.75f, 1.25f);
		}
		
		ray.gameObject.SetActive(false);
		
		if (canvas != null && fadeTime > 0)
		{
			canvas.alpha = 0;
			// SetUpdate(true) makes the DOTween fade run on unscaled time, so it still completes
			// while Time.timeScale is zero.
			canvas.DOFade(1, fadeTime).SetEase(Ease.InOutQuad).SetUpdate(true);
		}
	}


	private void Update()
	{
		var swayTime = Time.time * swayFrequency;
		transform.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(swayTime) * bodySway);
		// One sway value shared by all rays and added to each ray's Z angle below, phase-shifted
		// from the body sway by raySwayOffset.
		var raySwayScaled = Mathf.Sin(swayTime + raySwayOffset) * raySway;

		for (var i = 0; i < rays.Length; i++)
		{
			var rayTransform = rays[i];
			var startRotation = _startRotations[i];
			var rotationTimeFactor = _rotationTimeFactor[i];

			var rotationTime = Time.time * rotationTimeFactor;
			var additionalRotation = Quaternion.Euler(
				Mathf.Sin(rotationTime * rotationFrequency.x) * rotationAmount.x + rotationOffset.x,
				Mathf.Sin(rotationTime * rotationFrequency.y) * rotationAmount.y + rotationOffset.y,
				Mathf.Sin(rotationTime * rotationFrequency.z) * rotationAmount.z + rotationOffset.z + raySwayScaled
			);
			// The wobble is applied after the cached start rotation, so it works in each ray's own
			// orientation around the ring.
			rayTransform.localRotation = startRotation * additionalRotation;
			
			// The phase advances with the ray's position in the ring; with waveRevolutions 3 and
			// 32 rays, ray 8 is at 8/32 of the ring and gets 3·2π·0.25 = 1.5π, so three wave
			// crests run around the ring.
			var waveAmount = Time.time * waveSpeed + waveRevolutions * math.PI * 2 * ((float) i / rays.Length);
			var subWaveAmount = Time.time * subWaveSpeed + subWaveRevolutions * math.PI * 2 * ((float) i / rays.Length);
			
			var waveSample = Mathf.Sin(waveAmount) * 0.5f + 0.5f;
			var subWaveSample = Mathf.Sin(subWaveAmount) * 0.5f + 0.5f;
			// Both samples lie in 0..1 and their mean is mapped to scale.min..scale.max; with the
			// defaults 0.5..2 and samples 1 and 0 the Y scale is 0.5·1.5 + 0.5 = 1.25.
			rayTransform.localScale = new Vector3(1, (waveSample + subWaveSample) * 0.5f * (scale.max - scale.min) + scale.min, 1);
		}
	}
	
	
	private void OnValidate()
	{
		// Runs only outside play mode and moves the template ray to the edited radius.
		if (!Application.isPlaying && ray != null) ray.localPosition = new Vector3(0, radius, 0);
	}


	private void OnDrawGizmosSelected()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		
		// Uses the height of the template's child Image, or 100 units when no template is
		// assigned.
		var rayHeight = ray == null ? 100 : ray.GetComponentInChildren<Image>().rectTransform.rect.height;
		
		for (var i = 0; i < rayCount; i++)
		{
			// Because x = sin and y = cos, angles start at +Y and go clockwise; with 32 rays each
			// segment spans 2π/32.
			var angle1 = (float) i / rayCount * math.PI * 2;
			var angle2 = (float) (i + 1) / rayCount * math.PI * 2;
			var start = new Vector3(Mathf.Sin(angle1), Mathf.Cos(angle1), 0);
			var end = new Vector3(Mathf.Sin(angle2), Mathf.Cos(angle2), 0);
			
			Gizmos.color = Color.red;
			Gizmos.DrawLine(start * radius, end * radius);
			// Draws the ring segment, then a spoke from the ring out to radius + rayHeight, in the
			// symbol's local space.
			Gizmos.DrawLine(start * radius, start * (rayHeight + radius));
		}
	}
	
	
	[Serializable]
	private struct MinMax
	{
		[Range(0, 2)] public float min;
		[Range(0, 2)] public float max;
		
		public MinMax(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}
}
