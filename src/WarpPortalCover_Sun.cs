/*
 * Animates a portal cover made of mineral plates opening and then hides it. Start gives each plate
 * its own material copy and records its rest pose and a random spin and fly direction. It then
 * sorts the plates from highest to lowest and staggers their delays by index. When the pedestal
 * logic raises OnOpenCover, the animator is triggered and each LateUpdate drives every plate
 * through a tilt wave, a fly-out with shrinking, an emission blink and a spin. The object
 * deactivates when all plates are done and the animator has left OpenCover. SetLoad_Finished jumps
 * straight to that end state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class WarpPortalCover_Sun : MonoBehaviour
{
	private void Start()
	{
		// Keeping the animator state means deactivating the object at the end does not reset its
		// pose.
		this.animator.keepAnimatorStateOnDisable = true;
		this.ch1HubMainPedestalAnimationLogic.OnOpenCover += this.OpenCover;
		this._plates = new List<WarpPortalCover_Sun.Plate>(this.mineralPlates.Length);
		Vector3 position = base.transform.position;
		for (int i = 0; i < this.mineralPlates.Length; i++)
		{
			// The material is copied per plate so emission changes touch only that plate.
			// OnDestroy destroys these copies.
			WarpPortalCover_Sun.Plate plate = new WarpPortalCover_Sun.Plate
			{
				transform = this.mineralPlates[i].transform,
				renderer = this.mineralPlates[i],
				material = new Material(this.mineralPlates[i].sharedMaterial),
				startPosition = this.mineralPlates[i].transform.localPosition,
				startRotation = this.mineralPlates[i].transform.localRotation,
				randomRotation = new Vector3(UnityEngine.Random.Range(-90f, 90f), UnityEngine.Random.Range(-90f, 90f), UnityEngine.Random.Range(-90f, 90f)),
				direction = UnityEngine.Random.onUnitSphere,
				height = this.mineralPlates[i].transform.position.y - position.y
			};
			plate.renderer.sharedMaterial = plate.material;
			this._plates.Add(plate);
		}
		// Sorting by descending height puts the top plate at index 0, so it starts first with zero
		// delay.
		this._plates.Sort((WarpPortalCover_Sun.Plate x, WarpPortalCover_Sun.Plate y) => y.height.CompareTo(x.height));
		for (int j = 0; j < this._plates.Count; j++)
		{
			// Delay is index times offset times a random factor in [1/(1+v), 1+v]. With v 0.3 and
			// offset 0.01, plate 10 waits between about 0.077 and 0.13 s.
			this._plates[j].waveDelay = j * this.firstWaveOffset * UnityEngine.Random.Range(1f / (1f + this.animationVariation), 1f + this.animationVariation);
			// The open-phase delay uses the same formula with animationOffset, e.g. plate 10 at
			// the 0.05 default waits about 0.38 to 0.65 s.
			this._plates[j].scaleDelay = j * this.animationOffset * UnityEngine.Random.Range(1f / (1f + this.animationVariation), 1f + this.animationVariation);
		}
		// Only strips 2 and 3 follow the pedestal graphics flags; lightStrips1 is left as placed.
		foreach (Renderer renderer in this.lightStrips2)
		{
			renderer.gameObject.SetActive(this.warpPedestalGfx.strip2Enabled);
		}
		foreach (Renderer renderer in this.lightStrips3)
		{
			renderer.gameObject.SetActive(this.warpPedestalGfx.strip3Enabled);
		}
	}

	private void OnDestroy()
	{
		// Unsubscribing stops the pedestal from calling OpenCover on a destroyed component.
		this.ch1HubMainPedestalAnimationLogic.OnOpenCover -= this.OpenCover;
		foreach (WarpPortalCover_Sun.Plate plate in this._plates)
		{
			UnityEngine.Object.Destroy(plate.material);
		}
	}

	private void LateUpdate()
	{
		// Short-circuiting means the plates only advance while opening. Hiding also waits for the
		// animator to leave the OpenCover state.
		if (this._isOpening && this.AnimatePlates() && this.animator.GetCurrentAnimatorStateInfo(0).shortNameHash != WarpPortalCover_Sun.OpenCoverState)
		{
			base.gameObject.SetActive(false);
			this._isOpening = false;
		}
	}

	public void SetLoad_Finished()
	{
		this.animator.keepAnimatorStateOnDisable = true;
		// Updating with zero time applies the IdleOpen pose at once, before the object is
		// deactivated.
		this.animator.Play("IdleOpen");
		this.animator.Update(0f);
		// This is float.Epsilon, the smallest positive float. It shrinks the plates to nothing
		// without a zero scale.
		Vector3 localScale = new Vector3(1.4E-45f, 1.4E-45f, 1.4E-45f);
		foreach (WarpPortalCover_Sun.Plate plate in this._plates)
		{
			plate.animationComplete = true;
			plate.renderer.enabled = false;
			plate.transform.localScale = localScale;
		}
		base.gameObject.SetActive(false);
	}

	private void OpenCover()
	{
		this.animator.SetTrigger(WarpPortalCover_Sun.OpenCoverTrigger);
		// A zero-time update makes the animator process the trigger now rather than on its next
		// update.
		this.animator.Update(0f);
		this._isOpening = true;
	}

	/// <summary>
	/// Each unfinished plate advances its own clock by deltaTime. The method returns true only when
	/// no plate is left running.
	/// </summary>
	private bool AnimatePlates()
	{
		bool result = true;
		float openStart = this.openDelay;
		float openEnd = openStart + this.openDuration;
		// With defaults, wave 0 + 0.5 and open 1 + 2, plates finish 3 s after their scaleDelay.
		float plateEndTime = Mathf.Max(this.firstWaveDelay + this.firstWaveDuration, this.openDelay + this.openDuration);
		foreach (WarpPortalCover_Sun.Plate plate in this._plates)
		{
			if (!plate.animationComplete)
			{
				float previousAnimationTime = plate.animationTime;
				plate.animationTime += Time.deltaTime;
				// The window is tested against the previous frame's time, so the frame that
				// crosses the wave end still runs with t clamped to 1. The plate therefore settles
				// at the curve's end value.
				if (plate.animationTime - plate.waveDelay >= this.firstWaveDelay && previousAnimationTime - plate.waveDelay < this.firstWaveDelay + this.firstWaveDuration)
				{
					float t = Mathf.InverseLerp(this.firstWaveDelay, this.firstWaveDelay + this.firstWaveDuration, plate.animationTime - plate.waveDelay);
					float waveAmount = this.firstWaveCurve.Evaluate(t);
					// The tilt is set relative to the rest rotation about local X, up to
					// firstWaveRotation degrees (5 by default).
					plate.transform.localRotation = plate.startRotation * Quaternion.Euler(waveAmount * this.firstWaveRotation, 0f, 0f);
				}
				if (plate.animationTime - plate.scaleDelay >= openStart)
				{
					float openFrac = Mathf.InverseLerp(openStart, openEnd, plate.animationTime - plate.scaleDelay);
					Vector3 flyOffset = plate.direction * (this.positionCurve.Evaluate(openFrac) * this.positionOffset);
					plate.transform.localPosition = plate.startPosition + flyOffset;
					// LerpUnclamped lets curve values outside 0..1 overshoot the 1 to 0.001 range.
					// At openFrac 0.5 with the default ease curve, Y and Z are about 0.5 while X
					// has already reached 0.001.
					float scaleYZ = Mathf.LerpUnclamped(1f, 0.001f, this.scaleCurve.Evaluate(openFrac));
					float scaleX = Mathf.LerpUnclamped(1f, 0.001f, this.scaleCurve.Evaluate(openFrac * 2f));
					plate.transform.localScale = new Vector3(scaleX, scaleYZ, scaleYZ);
					// Emission follows blinkCurve over only the first blinkDuration seconds of the
					// open phase.
					float t2 = Mathf.InverseLerp(openStart, openStart + this.blinkDuration, plate.animationTime - plate.scaleDelay);
					t2 = this.blinkCurve.Evaluate(t2);
					plate.material.SetFloat(WarpPortalCover_Sun.Emission, t2);
				}
				if (plate.animationTime - plate.scaleDelay >= openStart)
				{
					if (plate.animationTime - plate.scaleDelay <= openStart + this.rotationKickDuration)
					{
						// The fraction divides the full elapsed time by openStart plus the kick
						// duration. With defaults it is already 0.5 when the kick starts, giving
						// speed 2, and it reaches 1 at elapsed 2.
						float spinSpeed = Mathf.Lerp(this.rotationKickSpeed, this.rotationSpeed, Mathf.Clamp01((plate.animationTime - plate.scaleDelay) / (openStart + this.rotationKickDuration)));
						// Premultiplying rotates about parent-space axes, adding randomRotation
						// degrees per second times the speed each frame.
						plate.transform.localRotation = Quaternion.Euler(plate.randomRotation * (Time.deltaTime * spinSpeed)) * plate.transform.localRotation;
					}
					else
					{
						plate.transform.localRotation = Quaternion.Euler(plate.randomRotation * (Time.deltaTime * this.rotationSpeed)) * plate.transform.localRotation;
					}
				}
				// A finished plate is hidden and reset to its start position and a 0.001 scale,
				// and its emission is cleared.
				if (plate.animationTime - plate.scaleDelay > plateEndTime)
				{
					plate.animationComplete = true;
					plate.renderer.enabled = false;
					plate.transform.localPosition = plate.startPosition;
					plate.transform.localScale = Vector3.one * 0.001f;
					plate.material.SetFloat(WarpPortalCover_Sun.Emission, 0f);
				}
				else
				{
					result = false;
				}
			}
		}
		return result;
	}

	[SerializeField]
	private Ch1HUBMainPedestalAnimationLogic ch1HubMainPedestalAnimationLogic;

	[SerializeField]
	private WarpPedestalGfx warpPedestalGfx;

	[SerializeField]
	private Animator animator;

	[Space]
	[Header("Mineral Plates")]
	[SerializeField]
	private Renderer[] mineralPlates;

	/// <summary>
	/// Zero variation makes every delay exactly index times its offset.
	/// </summary>
	[Space]
	[Min(0f)]
	[SerializeField]
	private float animationVariation = 0.3f;

	[Space]
	[Min(0f)]
	[SerializeField]
	private float firstWaveOffset = 0.01f;

	[Min(0f)]
	[SerializeField]
	private float firstWaveDelay;

	/// <summary>
	/// The minimum keeps the wave duration above zero.
	/// </summary>
	[Min(float.Epsilon)]
	[SerializeField]
	private float firstWaveDuration = 0.5f;

	[SerializeField]
	private AnimationCurve firstWaveCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);

	[SerializeField]
	private float firstWaveRotation = 5f;

	[Space]
	[Min(0f)]
	[SerializeField]
	private float animationOffset = 0.05f;

	[SerializeField]
	private float openDuration = 2f;

	[SerializeField]
	private float openDelay = 1f;

	[Space]
	[SerializeField]
	private float positionOffset = 0.1f;

	[SerializeField]
	private AnimationCurve positionCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);

	[SerializeField]
	private AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	[Space]
	[SerializeField]
	private float rotationSpeed = 1f;

	[SerializeField]
	private float rotationKickSpeed = 3f;

	[SerializeField]
	private float rotationKickDuration = 1f;

	/// <summary>
	/// The trigger and the state are hashed from different names, "_OpenCover" and "OpenCover".
	/// </summary>
	private static readonly int OpenCoverTrigger = Animator.StringToHash("_OpenCover");

	private List<WarpPortalCover_Sun.Plate> _plates;

	public AnimationCurve blinkCurve;

	[Header("Blink")]
	[Space]
	public float blinkDuration = 1.5f;

	private Renderer[] allRenderers;

	private Material matInstance;

	private Collider[] pillarColliders;

	private bool playerInsidePillars;

	private static readonly int OpenCoverState = Animator.StringToHash("OpenCover");

	[Header("Light Strips")]
	[Space]
	[SerializeField]
	private Renderer[] lightStrips1;

	[SerializeField]
	private Renderer[] lightStrips2;

	[SerializeField]
	private Renderer[] lightStrips3;

	private bool _isOpening;

	private static readonly int Emission = Shader.PropertyToID("_Emission");

	/// <summary>
	/// A class rather than a struct lets the list elements be changed in place, as the delay loop
	/// in Start does.
	/// </summary>
	private class Plate
	{
		public Transform transform;

		public Renderer renderer;

		public Material material;

		public Vector3 startPosition;

		public Quaternion startRotation;

		public Vector3 direction;

		public bool animationComplete;

		public float animationTime;

		public float waveDelay;

		public float scaleDelay;

		public float height;

		public Vector3 randomRotation;
	}
}
