/*
 * Drives a six-stage orb warp sequence, in play mode and in the editor, by orbiting cameras around
 * anchored orbs and fading the orbs' graphics. OnEnable caches the cameras and each layer's orb
 * graphics before LateUpdate uses them, and registers a per-camera render callback that sets
 * exposure and vignette. Each LateUpdate can first sample a legacy Animation clip at a time
 * derived from a timer. It then decides which layer the main camera renders and which the warp
 * camera renders, and runs ComputeWarpLayer on layers a through f in order. A stitch stage then
 * blends the main and space cameras toward reference CompositorParams.
 */
using System;
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// ExecuteAlways runs LateUpdate, OnEnable and OnDisable in edit mode too, which is why each of
/// them branches on Application.isPlaying.
/// </summary>
[ExecuteAlways]
public class TrailerWarpAnimation : MonoBehaviour {
	/// <summary>
	/// Each of the six layers a to f has four sliders: Lerp is its progress along the camera path,
	/// Open fades its orb from opaque to transparent, and Warp and Blur are handed to
	/// ComputeWarpLayer. LateUpdate clamps all of them to 0..1 before use.
	/// </summary>
	[Range (0f, 1f)] public float ALerp;

	[Range (0f, 1f)] public float AOpen;

	//Warp
	[Range (0f, 1f)] public float AWarp;

	//Blur
	[Range (0f, 1f)] public float ABlur;

	[Range (0f, 1f)] public float BLerp;
	[Range (0f, 1f)] public float BOpen;
	[Range (0f, 1f)] public float BWarp;
	[Range (0f, 1f)] public float BBlur;

	[Range (0f, 1f)] public float CLerp;
	[Range (0f, 1f)] public float COpen;
	[Range (0f, 1f)] public float CWarp;
	[Range (0f, 1f)] public float CBlur;

	[Range (0f, 1f)] public float DLerp;
	[Range (0f, 1f)] public float DOpen;
	[Range (0f, 1f)] public float DWarp;
	[Range (0f, 1f)] public float DBlur;

	[Range (0f, 1f)] public float ELerp;
	[Range (0f, 1f)] public float EOpen;
	[Range (0f, 1f)] public float EWarp;
	[Range (0f, 1f)] public float EBlur;

	[Range (0f, 1f)] public float FLerp;
	[Range (0f, 1f)] public float FOpen;
	[Range (0f, 1f)] public float FWarp;
	[Range (0f, 1f)] public float FBlur;

	/// <summary>
	/// Blend weight from the current camera pose and FOV toward the computed orbit pose: 0 leaves
	/// the camera where it is, 1 snaps it to the orbit. While playing and animating, LateUpdate
	/// overwrites it every frame with a smoothstep ramp over fadeInTimer.
	/// </summary>
	[Range (0f, 1f)] public float cameraBlendFrac = 0.5f;
	/// <summary>
	/// Near clip planes scale with orbit distance but never drop below fogClipMin or clipMin. For
	/// example, distance 10 with clipFrac 0.05 gives 0.5, while clipFrac 0.005 gives 0.05, which is
	/// raised to clipMin 0.1.
	/// </summary>
	[Range (0f, 1f)] public float fogClipFrac;
	[Range (0f, 1f)] public float clipFrac;

	public float exposure;
	/// <summary>
	/// Exponents of two used in BeginCameraRendering. Cameras on the Orb layer have their exposure
	/// multiplied by 2^exposure2, so 1 doubles it; every other camera with CompositorParams gets
	/// exposure set to 2^exposure3, so 0 gives 1.
	/// </summary>
	public float exposure2 = 1f;
	public float exposure3;
	public float globalWarp = 0f;
	public float globalBlur = 0f;

	public bool globalUseShadows = false;
	public Color globalVignette = Color.clear;

	public float fogClipMin = 0f;
	public float fogClipMax = 1f;
	public float clipMin = 0.1f;

	/// <summary>
	/// Multiplier on the next layer's progress when sizing the FOV: with scaleIn 5, the framed
	/// height grows from 1x to 6x the bezier scale as that progress goes from 0 to 1. powerPrevLerp
	/// chooses whether that progress is first eased with powerIn and powerOut.
	/// </summary>
	public float scaleIn = 5f;
	public bool powerPrevLerp = true;

	/// <summary>
	/// When useCuve is set, the curve maps elapsed seconds to the clip time of state, and the time
	/// of its last key marks the end of the sequence.
	/// </summary>
	public AnimationCurve curve;
	public bool useCuve;

	public bool doAnimate;
	/// <summary>
	/// In the editor, testDoAnimate pins the timer to testDoAnimateTime instead of the real clock,
	/// so a single moment of the sequence can be inspected.
	/// </summary>
	public bool testDoAnimate;
	public float testDoAnimateTime;

	[Space] public RumbleSettings rumble;

	[Space]
	[Range (0f, 1f)] public float stitchFade;
	public float stitchTime;
	/// <summary>
	/// Only compared with zero: a positive value lets the space director start once while playing.
	/// </summary>
	public float directorTime;
	public bool flip;
	public string stitchState;
	public Animation stitchAnimation;
	public CompositorParams finalRoomStitch;
	public GuidReference spaceDirector;
	public GuidReference spaceCamera;
	public GuidReference universeBridge;
	public GuidReference badLightVolume;
	public CompositorParams spaceStitch;

	public WarpLayer a;
	public WarpLayer b;
	public WarpLayer c;
	public WarpLayer d;
	public WarpLayer e;
	public WarpLayer f;

	public GuidReference spaceEnding;
	public GuidReference towerDeactivate;

	/// <summary>
	/// Seconds since Play while playing; in the editor it is overwritten every frame with the real
	/// clock.
	/// </summary>
	private float timer;
	private double prevDirectorTime;
	/// <summary>
	/// Latch set the first time the space director is started, so later frames do not restart it;
	/// nothing in this class clears it.
	/// </summary>
	private bool resumeDirector;

	public bool enabledStitch;
	public bool scrubDirector;

	public bool compromise;
	public Transform finalOrbPlacement;
	public float finalOrbLerp;
	public float2 finalDist;

	/// <summary>
	/// Camera and component caches filled in OnEnable. In the editor, LateUpdate refills them when
	/// either camera reference is lost.
	/// </summary>
	private Camera main;
	private CompositorParams _mainCompositorParams;
	private UniversalAdditionalCameraData _mainCamData;
	private Camera sub;
	private CompositorParams _subCompositorParams;
	private Animation _animation;

	[SceneReference] public string[] scenePaths;
	/// <summary>
	/// Fog volumes whose color alpha is zeroed on enable in play mode.
	/// </summary>
	public FogVolume[] fogVolumes;

	/// <summary>
	/// Holds up to four control transforms. Only those that are assigned and flagged with their use
	/// toggle take part, packed in order, so switching one off shortens the curve instead of
	/// leaving a gap.
	/// </summary>
	[Serializable]
	public struct TransformBezier {
		public Transform a;
		public Transform b;
		public Transform c;
		public Transform d;

		public bool useA;
		public bool useB;
		public bool useC;
		public bool useD;
		
		/// <summary>
		/// Evaluates the local rotations as a Bezier curve by repeated Slerp: zero points give
		/// identity, one gives that rotation, two a plain Slerp, three a quadratic and four a
		/// cubic. With only A and C enabled, t 0.5 gives the halfway Slerp between A and C.
		/// </summary>
		public Quaternion interpolateRotation (float t) {
			Quaternion[] quaternions = new Quaternion[4];
			int size = 0;

			if (a && useA) {
				quaternions[size++] = a.localRotation;
			}

			if (b && useB) {
				quaternions[size++] = b.localRotation;
			}

			if (c && useC) {
				quaternions[size++] = c.localRotation;
			}

			if (d && useD) {
				quaternions[size++] = d.localRotation;
			}

			Quaternion quaternion = Quaternion.identity;

			// For three points at t 0.5, the result is the Slerp of the A-B and B-C midpoints, so
			// the middle point pulls the curve without the result passing through it.
			switch (size) {
				case 0:
					quaternion = Quaternion.identity;
					break;
				case 1:
					quaternion = quaternions[0];
					break;
				case 2:
					quaternion = Quaternion.Slerp (quaternions[0], quaternions[1], t);
					break;
				case 3:
					Quaternion ab = Quaternion.Slerp (quaternions[0], quaternions[1], t);
					Quaternion bc = Quaternion.Slerp (quaternions[1], quaternions[2], t);

					quaternion = Quaternion.Slerp (ab, bc, t);
					break;
				case 4:
					Quaternion ab1 = Quaternion.Slerp (quaternions[0], quaternions[1], t);
					Quaternion bc1 = Quaternion.Slerp (quaternions[1], quaternions[2], t);
					Quaternion cd = Quaternion.Slerp (quaternions[2], quaternions[3], t);

					Quaternion ai = Quaternion.Slerp (ab1, bc1, t);
					Quaternion ii = Quaternion.Slerp (bc1, cd, t);

					quaternion = Quaternion.Slerp (ai, ii, t);
					break;
			}

			return quaternion;
		}
		
		/// <summary>
		/// Same curve scheme applied to local scales with Lerp. With no usable point the result is
		/// Vector3.one, so the FOV and orb placement that read it fall back to unit scale.
		/// </summary>
		public Vector3 interpolateScale (float t) {
			Vector3[] positions = new Vector3[4];
			int size = 0;

			if (a && useA) {
				positions[size++] = a.localScale;
			}

			if (b && useB) {
				positions[size++] = b.localScale;
			}

			if (c && useC) {
				positions[size++] = c.localScale;
			}

			if (d && useD) {
				positions[size++] = d.localScale;
			}

			Vector3 position = Vector3.one;

			switch (size) {
				case 0:
					position = Vector3.one;
					break;
				case 1:
					position = positions[0];
					break;
				case 2:
					position = Vector3.Lerp (positions[0], positions[1], t);
					break;
				case 3:
					Vector3 ab = Vector3.Lerp (positions[0], positions[1], t);
					Vector3 bc = Vector3.Lerp (positions[1], positions[2], t);
					
					position = Vector3.Lerp (ab, bc, t);
					break;
				case 4:
					Vector3 ab1 = Vector3.Lerp (positions[0], positions[1], t);
					Vector3 bc1 = Vector3.Lerp (positions[1], positions[2], t);
					Vector3 cd = Vector3.Lerp (positions[2], positions[3], t);

					Vector3 ai = Vector3.Lerp (ab1, bc1, t);
					Vector3 ii = Vector3.Lerp (bc1, cd, t);

					position = Vector3.Lerp (ai, ii, t);
					break;
			}
 
			return position;
		}
	}

	/// <summary>
	/// One stage of the sequence: an orb anchor, a center the camera orbits, and control
	/// transforms. Their world positions define the orbit, and their local rotations and scales
	/// shape the camera's view.
	/// </summary>
	[Serializable]
	public class WarpLayer {
		public GuidReference anchor;
		public Transform center;

		public TransformBezier cameraBezier;

		public float orbSpin;
		public float orbRotation;

		public int prototypeIndex;
		public Transform[] prototypeOrbPositions;

		public OrbGraphics OrbGraphics { get; private set; }

		/// <summary>
		/// Caches the anchor's OrbGraphics, which LateUpdate hands to the warp camera as maskOrb,
		/// so Init must run before the first LateUpdate, as OnEnable does.
		/// </summary>
		public void Init () {
			if (anchor.gameObject != null) {
				OrbGraphics = anchor.gameObject.GetComponentInChildren<OrbGraphics> ();
			}
		}

		/// <summary>
		/// Turns each enabled control point into the rotation that looks from that point toward
		/// center with world up, then blends these on the same Bezier scheme. The camera therefore
		/// swings around the orb instead of moving in a straight line.
		/// </summary>
		public Quaternion interpolateOrbitRotation (float t) {
			Quaternion[] quaternions = new Quaternion[4];
			int size = 0;

			if (cameraBezier.a && cameraBezier.useA) {
				quaternions[size++] = Quaternion.LookRotation (center.position - cameraBezier.a.position, Vector3.up);
			}

			if (cameraBezier.b && cameraBezier.useB) {
				quaternions[size++] = Quaternion.LookRotation (center.position - cameraBezier.b.position, Vector3.up);
			}

			if (cameraBezier.c && cameraBezier.useC) {
				quaternions[size++] = Quaternion.LookRotation (center.position - cameraBezier.c.position, Vector3.up);
			}

			if (cameraBezier.d && cameraBezier.useD) {
				quaternions[size++] = Quaternion.LookRotation (center.position - cameraBezier.d.position, Vector3.up);
			}
			
			Quaternion quaternion = Quaternion.identity;

			switch (size) {
				case 0:
					quaternion = Quaternion.identity;
					break;
				case 1:
					quaternion = quaternions[0];
					break;
				case 2:
					quaternion = Quaternion.Slerp (quaternions[0], quaternions[1], t);
					break;
				case 3:
					Quaternion ab = Quaternion.Slerp (quaternions[0], quaternions[1], t);
					Quaternion bc = Quaternion.Slerp (quaternions[1], quaternions[2], t);

					quaternion = Quaternion.Slerp (ab, bc, t);
					break;
				case 4:
					Quaternion ab1 = Quaternion.Slerp (quaternions[0], quaternions[1], t);
					Quaternion bc1 = Quaternion.Slerp (quaternions[1], quaternions[2], t);
					Quaternion cd = Quaternion.Slerp (quaternions[2], quaternions[3], t);

					Quaternion ai = Quaternion.Slerp (ab1, bc1, t);
					Quaternion ii = Quaternion.Slerp (bc1, cd, t);

					quaternion = Quaternion.Slerp (ai, ii, t);
					break;
			}

			return quaternion;
		}
		
		/// <summary>
		/// Blends the distances from each enabled control point to center; with none enabled it
		/// returns 0, which puts the camera on the center.
		/// </summary>
		public float interpolateOrbitPosition (float t) {
			float[] positions = new float[4];
			int size = 0;

			if (cameraBezier.a && cameraBezier.useA) {
				positions[size++] = Vector3.Distance (cameraBezier.a.position, center.position);
			}

			if (cameraBezier.b && cameraBezier.useB) {
				positions[size++] = Vector3.Distance (cameraBezier.b.position, center.position);
			}

			if (cameraBezier.c && cameraBezier.useC) {
				positions[size++] = Vector3.Distance (cameraBezier.c.position, center.position);
			}

			if (cameraBezier.d && cameraBezier.useD) {
				positions[size++] = Vector3.Distance (cameraBezier.d.position, center.position);
			}

			float position = 0f;

			switch (size) {
				case 0:
					position = 0f;
					break;
				case 1:
					position = positions[0];
					break;
				case 2:
					position = Mathf.Lerp (positions[0], positions[1], t);
					break;
				case 3:
					float ab = Mathf.Lerp (positions[0], positions[1], t);
					float bc = Mathf.Lerp (positions[1], positions[2], t);
					
					position = Mathf.Lerp (ab, bc, t);
					break;
				case 4:
					float ab1 = Mathf.Lerp (positions[0], positions[1], t);
					float bc1 = Mathf.Lerp (positions[1], positions[2], t);
					float cd = Mathf.Lerp (positions[2], positions[3], t);

					float ai = Mathf.Lerp (ab1, bc1, t);
					float ii = Mathf.Lerp (bc1, cd, t);

					position = Mathf.Lerp (ai, ii, t);
					break;
			}

			return position;
		}
	}

	/// <summary>
	/// Poses one layer's orb and, when cam is given, its camera and compositor. lerp is this
	/// layer's progress and prevLerp is the next layer's progress, used only for the FOV.
	/// overridePosition pulls center toward xyz by weight w, and overrideDistance pulls the orbit
	/// distance toward x by weight y; zero weights leave both unchanged.
	/// </summary>
	private void ComputeWarpLayer (WarpLayer layer, Camera cam, CompositorParams compositorParams, float lerp, float open, float warp, float blur, float prevLerp, float4 overridePosition, float2 overrideDistance) {
		// Eases progress as 1 - (1 - t^in)^out: in 1 and out 2 turn 0.5 into 0.75 (fast start),
		// while in 2 and out 1 turn it into 0.25 (slow start). The pan easing uses its own powers
		// and drives only the bezier rotation.
		float newLerp = 1f - Mathf.Pow (1f - Mathf.Pow (lerp, powerIn), powerOut);
		float newCamLerp = 1f - Mathf.Pow (1f - Mathf.Pow (lerp, powerInPan), powerOutPan);

		Orb lastAOrb = null;
		OrbGraphics lastAOrbGraphics = null;

		// Hides the volume light rotation parent of the anchor orb's visuals.
		if (layer.anchor != null && layer.anchor.gameObject) {
			lastAOrb = layer.anchor.gameObject.GetComponent<Orb> ();
			OrbVisuals volume = lastAOrb.GetOrbVisuals ();

			if (!volume) {
				volume = lastAOrb.GetComponentInChildren<OrbVisuals> ();
			}

			if (!volume) {
				Debug.Log ("huh??", lastAOrb);
			}

			if (!volume.volumeLightRotParent) {
				Debug.Log ("huh?", volume);
			}

			volume.volumeLightRotParent.gameObject.SetActive (false);
		}

		// A valid prototype index moves center, and the orb with it, to that prototype position;
		// otherwise center follows the anchor.
		if (layer.prototypeOrbPositions != null && 0 <= layer.prototypeIndex && layer.prototypeIndex < layer.prototypeOrbPositions.Length && layer.prototypeOrbPositions[layer.prototypeIndex] != null) {
			layer.center.position = layer.prototypeOrbPositions[layer.prototypeIndex].position;
			if (lastAOrb) {
				lastAOrb.transform.position = layer.center.position;
			}
		} else if (layer.anchor != null && layer.anchor.gameObject) {
			layer.center.position = layer.anchor.gameObject.transform.position;
		}

		layer.center.position = Vector3.Lerp (layer.center.position, overridePosition.xyz, overridePosition.w);

		Vector3 orbitPosition = layer.center.position;
		Quaternion orbitRotation = layer.interpolateOrbitRotation (newLerp);
		float distance = layer.interpolateOrbitPosition (newLerp);
		
		Quaternion bezierRotation = layer.cameraBezier.interpolateRotation (newCamLerp);
		Vector3 bezierScale = layer.cameraBezier.interpolateScale (newLerp);

		distance = Mathf.Lerp (distance, overrideDistance.x, overrideDistance.y);

		if (cam) {
			// The camera target sits distance units behind center along the orbit rotation, so it
			// faces the orb. The bezier's local rotation is applied on top of the orbit rotation.
			cam.transform.position = Vector3.Lerp (cam.transform.position, orbitPosition + orbitRotation * Vector3.back * distance, cameraBlendFrac);
			cam.transform.rotation = Quaternion.Slerp (cam.transform.rotation, orbitRotation * bezierRotation, cameraBlendFrac);

			// The FOV frames a height of bezierScale.x times (eased next-layer progress times
			// scaleIn, plus 1) at the orbit distance, and the fog FOV receives the same value.
			// Example: scale 2, next progress 0 and distance 1 give 90 degrees.
			compositorParams.fieldOfView = compositorParams.defaultFogFieldOfView = Mathf.Lerp (compositorParams.fieldOfView, FOVForHeightAndDistance (bezierScale.x * (((powerPrevLerp ? 1f - Mathf.Pow (1f - Mathf.Pow (prevLerp, powerIn), powerOut) : prevLerp) * scaleIn) + 1f), distance), cameraBlendFrac);
			compositorParams.strength = -warp * .0f - globalWarp;
			compositorParams.motionBlur = blur * .0f + globalBlur;
			compositorParams.defaultFogNearClipPlane = Mathf.Max (fogClipMin, distance * fogClipFrac);
			compositorParams.nearClipPlane = Mathf.Max (clipMin, distance * clipFrac);
			compositorParams.defaultFogFarClipPlane = fogClipMax;
			compositorParams.staticShadowGroundPlaneFix = false;
		}

		if (lastAOrb) {
			lastAOrbGraphics = lastAOrb.GetComponentInChildren<OrbGraphics> ();

			if (lastAOrbGraphics) {
				// Open from 0 to 0.5 raises opaque from 0 to 1, and open from 0.5 to 1 raises
				// transparent, so at open 0.25 opaque is 0.5 and transparent is 0.
				lastAOrbGraphics.opaque = math.smoothstep (0f, 0.5f, open);
				lastAOrbGraphics.transparent = math.smoothstep (0.5f, 1f, open);
				lastAOrbGraphics.unlock = 0f;
				lastAOrbGraphics.active = 0f;

				// Yaw equals orbRotation at progress 0.5 and swings by half of orbSpin either
				// side; orbSpin 40 gives -20 to +20 degrees around orbRotation.
				lastAOrbGraphics.transform.rotation = Quaternion.Euler (0f, layer.orbRotation + layer.orbSpin * (lerp - 0.5f), 0f);
				// bezierScale.y places the orb between center (at 1) and the camera target (at 0).
				lastAOrbGraphics.transform.position = Vector3.Lerp (orbitPosition, orbitPosition + orbitRotation * Vector3.back * distance, 1f - bezierScale.y);
			}
		}
	}

	/// <summary>
	/// Powers for the per-layer easing in ComputeWarpLayer; values of 1 and 1 leave progress
	/// linear.
	/// </summary>
	public float powerIn = 1f;
	public float powerOut = 1f;
	public float powerInPan = 1f;
	public float powerOutPan = 1f;

	/// <summary>
	/// Powers that ease the whole clip when it is driven by duration rather than by the curve.
	/// </summary>
	public float powerInWhole = 1f;
	public float powerOutWhole = 1f;

	public float duration = 5.75f;
	public string state = "Trailer Warp - Copy";
	/// <summary>
	/// Seconds over which cameraBlendFrac ramps from 0 to 1 after Play; with 2, one second in gives
	/// smoothstep(0.5) = 0.5.
	/// </summary>
	public float fadeInTimer = 2f;

	/// <summary>
	/// Restarts the sequence from time zero. When they are set, it also triggers the space ending,
	/// hides the universe bridge and light volume, and fires the rumble.
	/// </summary>
	public void Play () {
		timer = 0f;
		doAnimate = true;

		if (spaceEnding != null && spaceEnding.gameObject) {
			spaceEnding.gameObject.GetComponent<Welbelor.SpaceEndingWrapper> ().ActivateSpaceEnding ();
		}

		if (universeBridge != null) {
			if (universeBridge.gameObject) {
				universeBridge.gameObject.SetActive (false);
			}
		}

		if (badLightVolume != null) {
			if (badLightVolume.gameObject) {
				badLightVolume.gameObject.SetActive (false);
			}
		}

		if (rumble != null) {
			RumbleManager.Rumble (rumble, gameObject, false);
		}
	}

	//UpdateAlways in the editor
	private void LateUpdate () {
		// In the editor the cached cameras can be lost, so they are looked up again when either
		// one is missing.
		if (!Application.isPlaying) {
			if (!main || !sub) {
				main = FindObjectOfType<CameraScript> (true).cameraComponent;
				sub = FindObjectOfType<WarpManager> (true).warpCamera;

				_mainCompositorParams = main.GetComponentInChildren<CompositorParams> (true);
				_mainCamData = main.GetComponent<UniversalAdditionalCameraData> ();

				_subCompositorParams = sub.GetComponentInChildren<CompositorParams> (true);
			}
		}

		// Drives the legacy Animation clip from the timer and samples it, so its animated values
		// are applied before the layers are read below.
		if (doAnimate) {
			if (Application.isPlaying) {
				_animation.Play ();
				timer += Time.deltaTime;

				float editorAlpha = 0f;

				if (useCuve) {
					editorAlpha = curve.Evaluate (timer);
					_animation[state].time = editorAlpha;

					if (spaceEnding != null && spaceEnding.gameObject) {
						// Once the timer passes the curve's last key, the ending is triggered and
						// both cameras and this object are deactivated.
						if (timer > curve[curve.length - 1].time) {
							spaceEnding.gameObject.GetComponent<Welbelor.SpaceEndingWrapper> ().ActivateSpaceEnding ();

							main.gameObject.SetActive (false);
							sub.gameObject.SetActive (false);
							gameObject.SetActive (false);
						}
					}
				} else {
					// Without a curve, elapsed time over duration is clamped and then eased;
					// powers 1 and 2 with duration 5.75 and timer 2.875 give normalized time 0.75.
					editorAlpha = Mathf.Clamp01 (timer / duration);
					editorAlpha = 1f - Mathf.Pow (1f - Mathf.Pow (editorAlpha, powerInWhole), powerOutWhole);
					_animation[state].normalizedTime = editorAlpha;
				}

				// Fades the camera in from wherever it was toward the orbit pose.
				cameraBlendFrac = Mathf.SmoothStep (0f, 1f, Mathf.Clamp01 (timer / fadeInTimer));

				_animation.Sample ();
			} else {
				_animation.Play ();
				float editorAlpha = 0f;

				// The editor preview loops on the real clock: with duration 5.75 and a clock of
				// 12, Repeat gives 0.5 seconds, about 0.087 of the clip before easing.
				timer = Time.realtimeSinceStartup;

				if (testDoAnimate) {
					timer = testDoAnimateTime;
				}

				if (useCuve) {
					editorAlpha = curve.Evaluate (Mathf.Repeat (timer, curve[curve.length - 1].time));
					_animation[state].time = editorAlpha;
				} else {
					editorAlpha = Mathf.Repeat (timer, duration) / duration;
					editorAlpha = 1f - Mathf.Pow (1f - Mathf.Pow (editorAlpha, powerInWhole), powerOutWhole);
					_animation[state].normalizedTime = editorAlpha;
				}

				_animation.Sample ();
			}
		}

		#region Actual Stuffssssss

		// A stage counts as active when its own progress is nonzero and the next layer's Open is
		// past 0.5. The first stage checks only B's Open, and the last checks only F's progress.
		bool aOpen = BOpen > 0.5f;
		bool bOpen = BLerp != 0f && COpen > 0.5f;
		bool cOpen = CLerp != 0f && DOpen > 0.5f;
		bool dOpen = DLerp != 0f && EOpen > 0.5f;
		bool eOpen = ELerp != 0f && FOpen > 0.5f;
		bool fOpen = FLerp != 0f;

		// Layers left without a camera still pose their orbs in ComputeWarpLayer but move no
		// camera.
		Camera backCam = null;
		Camera camA = null, camB = null, camC = null, camD = null, camE = null, camF = null;
		CompositorParams backComp = null;
		CompositorParams compA = null, compB = null, compC = null, compD = null, compE = null, compF = null;

		// The latest active stage wins: the main camera renders that layer, and the warp camera
		// renders the following one, masked by this layer's orb, but only when the preceding stage
		// is also active. Otherwise the warp camera is turned off. Only the first stage keeps
		// shadows, per globalUseShadows, and with no active stage the warp camera keeps its
		// current state.
		if (fOpen) {
			camF = main;
			compF = _mainCompositorParams;

			sub.gameObject.SetActive (false);
			_mainCamData.renderShadows = false;
		} else if (eOpen) {
			camE = main;
			compE = _mainCompositorParams;
			camF = sub;
			compF = _subCompositorParams;

			sub.gameObject.SetActive (dOpen);
			_mainCamData.renderShadows = false;

			if (dOpen) {
				_subCompositorParams.maskOrb = e.OrbGraphics;
			}
		} else if (dOpen) {
			camD = main;
			compD = _mainCompositorParams;
			camE = sub;
			compE = _subCompositorParams;

			sub.gameObject.SetActive (cOpen);
			_mainCamData.renderShadows = false;

			if (cOpen) {
				_subCompositorParams.maskOrb = d.OrbGraphics;
			}
		} else if (cOpen) {
			camC = main;
			compC = _mainCompositorParams;
			camD = sub;
			compD = _subCompositorParams;

			sub.gameObject.SetActive (bOpen);
			_mainCamData.renderShadows = false;

			if (bOpen) {
				_subCompositorParams.maskOrb = c.OrbGraphics;
			}
		} else if (bOpen) {
			camB = main;
			compB = _mainCompositorParams;
			camC = sub;
			compC = _subCompositorParams;

			sub.gameObject.SetActive (aOpen);
			_mainCamData.renderShadows = false;

			if (aOpen) {
				_subCompositorParams.maskOrb = b.OrbGraphics;
			}
		} else if (aOpen) {
			camA = main;
			compA = _mainCompositorParams;

			_mainCamData.renderShadows = globalUseShadows;
			sub.gameObject.SetActive (false);
		}

		// Layers are computed in order a to f after the camera choice, and each receives the next
		// layer's progress as prevLerp. Only layer e gets the final orb placement and, with
		// compromise, the finalDist override.
		ComputeWarpLayer (a, camA, compA, Mathf.Clamp01 (ALerp), Mathf.Clamp01 (AOpen), Mathf.Clamp01 (AWarp), Mathf.Clamp01 (ABlur), Mathf.Clamp01 (BLerp), 0f, 0f);
		ComputeWarpLayer (b, camB, compB, Mathf.Clamp01 (BLerp), Mathf.Clamp01 (BOpen), Mathf.Clamp01 (BWarp), Mathf.Clamp01 (BBlur), Mathf.Clamp01 (CLerp), 0f, 0f);
		ComputeWarpLayer (c, camC, compC, Mathf.Clamp01 (CLerp), Mathf.Clamp01 (COpen), Mathf.Clamp01 (CWarp), Mathf.Clamp01 (CBlur), Mathf.Clamp01 (DLerp), 0f, 0f);
		ComputeWarpLayer (d, camD, compD, Mathf.Clamp01 (DLerp), Mathf.Clamp01 (DOpen), Mathf.Clamp01 (DWarp), Mathf.Clamp01 (DBlur), Mathf.Clamp01 (ELerp), 0f, 0f);
		ComputeWarpLayer (e, camE, compE, Mathf.Clamp01 (ELerp), Mathf.Clamp01 (EOpen), Mathf.Clamp01 (EWarp), Mathf.Clamp01 (EBlur), Mathf.Clamp01 (FLerp), finalOrbPlacement ? new float4 (finalOrbPlacement.position, finalOrbLerp) : new float4 (0f, 0f, 0f, 0f), compromise ? finalDist : new float2(0f, 0f));
		ComputeWarpLayer (f, camF, compF, Mathf.Clamp01 (FLerp), Mathf.Clamp01 (FOpen), Mathf.Clamp01 (FWarp), Mathf.Clamp01 (FBlur), 0f, 0f, 0f);

		// The stitch runs after the layers, so its FOV blend overrides theirs; it samples the
		// stitch clip at stitchTime every frame.
		if (stitchAnimation && finalRoomStitch && spaceStitch) {
			stitchAnimation.Play ();
			stitchAnimation[stitchState].time = stitchTime;

			stitchAnimation.Sample ();

			if (enabledStitch) {
				_mainCompositorParams.fieldOfView = math.lerp (_mainCompositorParams.fieldOfView, finalRoomStitch.fieldOfView, stitchFade);
				_mainCompositorParams.defaultFogFieldOfView = math.lerp (_mainCompositorParams.defaultFogFieldOfView, finalRoomStitch.defaultFogFieldOfView, stitchFade);
			}

			if (spaceDirector != null && spaceCamera != null) {
				if (spaceDirector.gameObject && spaceCamera.gameObject) {
					if (spaceDirector.gameObject != null && spaceCamera.gameObject != null) {
						PlayableDirector so = spaceDirector.gameObject.GetComponent<PlayableDirector> ();
						CompositorParams comp = spaceCamera.gameObject.GetComponent<CompositorParams> ();
						Camera cam = spaceCamera.gameObject.GetComponent<Camera> ();

						if (so != null && comp != null) {
							// flip picks whether the space camera or the main camera renders.
							if (flip) {
								main.enabled = false;
								cam.enabled = true;
							} else {
								main.enabled = true;
								cam.enabled = false;
							}

							// Starts the director one second into its timeline, only once, because
							// resumeDirector stays set.
							if (Application.isPlaying && !resumeDirector && directorTime > 0f) {
								resumeDirector = true;
								so.time = 1d;

								so.Play ();
							}

							if (enabledStitch) {
								comp.transform.position = math.lerp (comp.transform.position, spaceStitch.transform.position, stitchFade);
								// The FOV blends from a fixed 32.3 rather than from its current
								// value, so at stitchFade 0 it is reset to 32.3 every frame.
								comp.fieldOfView = math.lerp (32.3f, spaceStitch.fieldOfView, stitchFade);
								comp.nearClipPlane = math.lerp (comp.nearClipPlane, spaceStitch.nearClipPlane, stitchFade);
								comp.defaultFogFieldOfView = math.lerp (comp.defaultFogFieldOfView, spaceStitch.defaultFogFieldOfView, stitchFade);
								comp.defaultFogNearClipPlane = math.lerp (comp.defaultFogNearClipPlane, spaceStitch.defaultFogNearClipPlane, stitchFade);
							}
						}
					}
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Registers the render callback, sets the static noise fade and warp flag that OnDisable
	/// restores, and caches the cameras (from Globals in play mode, by search in the editor). It
	/// then initialises all six layers. In play mode it also activates the sun and hides the fog
	/// volumes by zeroing their alpha.
	/// </summary>
	private void OnEnable () {
		RenderPipelineManager.beginCameraRendering += BeginCameraRendering;
		OrbGraphics.noiseOffsetFade = 0f;
		BlitRendererFeature.isSuperWarping = true;

		main = (Application.isPlaying ? Globals.cameraScript : FindObjectOfType<CameraScript> (true)).cameraComponent;
		sub = (Application.isPlaying ? Globals.warpManager : FindObjectOfType<WarpManager> (true)).warpCamera;
		_animation = GetComponent<Animation> ();

		_mainCompositorParams = main.GetComponentInChildren<CompositorParams> (true);
		_mainCamData = main.GetComponent<UniversalAdditionalCameraData> ();
		_subCompositorParams = sub.GetComponentInChildren<CompositorParams> (true);

		a.Init ();
		b.Init ();
		c.Init ();
		d.Init ();
		e.Init ();
		f.Init ();

		if (Application.isPlaying) {
			spaceEnding.gameObject.GetComponent<Welbelor.SpaceEndingWrapper> ().ActivateSun ();

			for (int i = 0, count = fogVolumes.Length; i < count; i += 1) {
				fogVolumes[i].color.a = 0f;
			}
		}

		if (towerDeactivate != null && towerDeactivate.gameObject) {
			towerDeactivate.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Undoes the callback and static flags set in OnEnable.
	/// </summary>
	private void OnDisable () {
		RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;
		OrbGraphics.noiseOffsetFade = 1f;
		BlitRendererFeature.isSuperWarping = false;
	}

	/// <summary>
	/// Called for every camera the render pipeline renders; cameras without CompositorParams are
	/// ignored. Orb-layer cameras have their exposure scaled on top of whatever was already set,
	/// while all others have filter, gradient, vignette and exposure overwritten.
	/// </summary>
	public void BeginCameraRendering (ScriptableRenderContext context, Camera camera) {
		CompositorParams compositorParams = camera.GetComponent<CompositorParams> ();

		if (compositorParams == null) {
			return;
		}

		if (camera.gameObject.layer == LayerMask.NameToLayer ("Orb")) {
			compositorParams.exposure *= Mathf.Pow (2f, exposure2);
			return;
		}

		compositorParams.filter = Color.clear;
		compositorParams.gradient = Color.clear;
		compositorParams.vignette = globalVignette;
		compositorParams.exposure = Mathf.Pow (2f, exposure3);
	}
	
	/// <summary>
	/// Returns the vertical FOV in degrees that exactly fits height at distance, 2*atan(h/2/d):
	/// height 2 at distance 1 gives 90. A distance of 0 with positive height gives 180.
	/// </summary>
	float FOVForHeightAndDistance (float height, float distance) {
		return 2f * Mathf.Atan (height * .5f / distance) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Maps the current sliders to a stage index 0 to 5, using nonzero tests rather than the 0.5
	/// thresholds in LateUpdate. It returns 0 when not animating or when BOpen is nonzero. Nonzero
	/// FLerp returns 5 before the stage 4 test, and 5 is also returned when nothing matches.
	/// </summary>
	public int GetSequenceIndex () {
		if (!doAnimate) {
			return 0;
		}

		if (BOpen != 0f) {
			return 0;
		}

		if (BLerp != 0f && COpen != 0f) {
			return 1;
		}

		if (CLerp != 0f && DOpen != 0f) {
			return 2;
		}

		if (DLerp != 0f && EOpen != 0f) {
			return 3;
		}

		if (FLerp != 0f) {
			return 5;
		}

		if (ELerp != 0f && FOpen != 0f) {
			return 4;
		}

		return 5;
	}
}
