/*
 * Moves a set of bullet switches in one of two modes picked in the inspector. In Default mode,
 * Update orbits every switch about a pivot each frame and can reverse direction on each hit. In
 * WhenBulletFired mode, each shot the player fires inside a trigger turns this object by a 90°
 * step. Start wires switch events into handlers that fill _activeSwitches, and its count drives
 * the camera zoom, the one-at-a-time reveal and the completion spin. OnDestroy removes those
 * handlers, and Reset restores the switches from transforms captured in Start.
 */
using System;
using System.Collections.Generic;
using Gameplay;
using Gameplay.OrbAndAbilities;
using UnityEngine;

public class SunLiftTargetMovement : MonoBehaviour {
	public BulletSwitch[] bulletSwitches;
	public float rotationSpeed = 45f;
	public float speedIncreaseOnHit;
	public bool changeDirectionWhenSwitchHit;
	public bool everyOtherRotatesCounter;
	public bool revealSwitchesOneAtATime;
	public GuidReference camPivot_ref;
	[Space]
	[SerializeField]
	private Mode mode;
	[Header("MODE: When Bullet Fired")]
	public bool rotateWhenComplete = true;
	public CollisionEvents rotateWhenPlayerInsideTrigger;
	public float rotationTime = 0.5f;
	public AnimationCurve rotateCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

	/// <summary>
	/// A set, so a switch reported by both the activation and the reveal handler is counted once;
	/// its Count feeds the camera zoom, the reveal index and the completion check.
	/// </summary>
	private HashSet<BulletSwitch> _activeSwitches = new HashSet<BulletSwitch>();
	private float _speedFraction;
	private float _speedFractionTarget;
	/// <summary>
	/// Both lists line up with bulletSwitches by index and keep the exact lambda instances, because
	/// OnDestroy can only unsubscribe a delegate equal to the one added.
	/// </summary>
	private List<BulletSwitch.BulletSwitchEvent> _bulletSwitchDelegates = new();
	private List<BulletSwitch.BulletSwitchEvent> _bulletSwitchRevealDelegates = new();
	private Transform _rotationTransform;
	private bool _rotationActive;
	private float _rotationTimer;
	public AudioSourceController audAlreadyActiveHit;

	private class TinyTransform
	{
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Vector3 localScale;

		public TinyTransform(Transform t) {
			localPosition = t.localPosition;
			localRotation = t.localRotation;
			localScale = t.localScale;
		}
	}

	private TinyTransform[] _initialBulletSwitchesTransform;

	public float speedMultiplier { get; set; } = 1f;

	private CameraBlendBoxTranslateFromPivot camPivot;
	private bool camPivotZoomEnded;
	public SunLiftBoss optional_liftbossToTurnOffCameraZoom;

	private enum Mode {
		Default,
		WhenBulletFired
	}

	private void Awake() {
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start() {
		_rotationTransform = transform;
		_speedFraction = 1f;
		_speedFractionTarget = 1f;
		if (mode == Mode.WhenBulletFired) {
			rotateWhenPlayerInsideTrigger.OnTriggerEnterEvent += RotateWhenPlayerInsideTrigger_OnTriggerEnterEvent;
			rotateWhenPlayerInsideTrigger.OnTriggerExitEvent += RotateWhenPlayerInsideTrigger_OnTriggerExitEvent;
			foreach (BulletSwitch bulletSwitch in bulletSwitches) {
				bulletSwitch.switchActivated_alreadyActive += BulletSwitch_switchActivated_alreadyActive;
				var @delegate = (BulletSwitch.BulletSwitchEvent) (() => BulletSwitch_switchActivated(bulletSwitch));
				_bulletSwitchDelegates.Add(@delegate);
				bulletSwitch.switchActivated += @delegate;
			}
		}
		else if (mode == Mode.Default) {
			if (changeDirectionWhenSwitchHit) {
				foreach (BulletSwitch bulletSwitch in bulletSwitches) {
					bulletSwitch.switchActivated += BulletSwitch_switchActivated_changeDir;
				}
			}
		}

		if (revealSwitchesOneAtATime) {
			foreach (BulletSwitch bulletSwitch in bulletSwitches) {
				var @delegate = (BulletSwitch.BulletSwitchEvent) (() => BulletSwitch_switchActivated_reveal(bulletSwitch));
				_bulletSwitchRevealDelegates.Add(@delegate);
				bulletSwitch.switchActivated += @delegate;
			}
		}

		if (camPivot_ref.gameObject) {
			camPivot = camPivot_ref.gameObject.GetComponentNoAlloc<CameraBlendBoxTranslateFromPivot>();
		}


		// This snapshot is used only by Reset, so Reset depends on Start having run first.
		_initialBulletSwitchesTransform = new TinyTransform[bulletSwitches.Length];
		for (int i = 0; i < bulletSwitches.Length; i++) {
			_initialBulletSwitchesTransform[i] = new TinyTransform(bulletSwitches[i].transform);
		}
	}

	private int switchesOnCount => _activeSwitches.Count;

	private void BulletSwitch_switchActivated(BulletSwitch bulletSwitch = null) {
		_activeSwitches.Add(bulletSwitch);
	}


	private bool changeDirActive = false;

	private void BulletSwitch_switchActivated_changeDir() {
		changeDirActive = !changeDirActive;
	}

	/// <summary>
	/// The next switch revealed is chosen by how many are on, not by which was hit: with four
	/// switches the first hit reveals index 1, the third reveals index 3, and the fourth reveals
	/// nothing.
	/// </summary>
	private void BulletSwitch_switchActivated_reveal(BulletSwitch bulletSwitch = null) {
		_activeSwitches.Add(bulletSwitch);
		if (revealSwitchesOneAtATime && switchesOnCount < bulletSwitches.Length) {
			bulletSwitches[switchesOnCount].transform.localScale = Vector3.one;
			bulletSwitches[switchesOnCount].Reveal();
		}
	}

	/// <summary>
	/// Plays the already-active sound at every switch that is currently on, not just at the one
	/// that was hit.
	/// </summary>
	private void BulletSwitch_switchActivated_alreadyActive() {
		foreach (BulletSwitch bulletSwitch in bulletSwitches) {
			if (bulletSwitch.IsSwitchOn()) {
				Audio.PlayAtTransform(audAlreadyActiveHit, bulletSwitch.transform, this);
			}
		}
	}

	private void OnDestroy() {
		if (mode == Mode.WhenBulletFired) {
			rotateWhenPlayerInsideTrigger.OnTriggerEnterEvent -= RotateWhenPlayerInsideTrigger_OnTriggerEnterEvent;
			rotateWhenPlayerInsideTrigger.OnTriggerExitEvent -= RotateWhenPlayerInsideTrigger_OnTriggerExitEvent;
		}
		else if (mode == Mode.Default) {
			if (changeDirectionWhenSwitchHit) {
				foreach (BulletSwitch bulletSwitch in bulletSwitches) {
					bulletSwitch.switchActivated -= BulletSwitch_switchActivated_changeDir;
				}
			}
		}

		// Bounded by the list length because each list stays empty unless its mode or option
		// subscribed in Start.
		for (int i = 0; i < Math.Min(_bulletSwitchDelegates.Count, bulletSwitches.Length); i++) {
			bulletSwitches[i].switchActivated -= _bulletSwitchDelegates[i];
		}

		for (int i = 0; i < Math.Min(_bulletSwitchRevealDelegates.Count, bulletSwitches.Length); i++) {
			bulletSwitches[i].switchActivated -= _bulletSwitchRevealDelegates[i];
		}

		if (mode == Mode.Default) {
			if (changeDirectionWhenSwitchHit) {
				foreach (BulletSwitch bulletSwitch in bulletSwitches) {
					bulletSwitch.switchActivated -= BulletSwitch_switchActivated_changeDir;
				}
			}
		}
	}

	private void Update() {
		// The speed fraction moves by at most 1 per second; for example, a target of 1.5 from 1 is
		// reached after 0.5 s.
		_speedFraction = Mathf.MoveTowards(_speedFraction, _speedFractionTarget, 1f * Time.deltaTime);
		switch (mode) {
			case Mode.Default:
				UpdateModeDefault();
				break;
			case Mode.WhenBulletFired:
				UpdateModeWhenBulletFired();
				break;
		}

		if (!camPivotZoomEnded) {
			if (camPivot) {
				int cnt = switchesOnCount;
				if (cnt > 3) cnt = 3;
				// The zoom target grows with active switches and caps at three: two on gives
				// (2/3)*4 ≈ 2.67, three or more gives 4, approached at 6 units per second.
				camPivot.zoomOffset = Mathf.MoveTowards(camPivot.zoomOffset, (cnt / 3f) * 4f, Time.deltaTime * 6f);
			}

			// Once the boss's beam is active, the zoom snaps to 0 and camPivotZoomEnded stops any
			// further zoom changes from this object.
			if (camPivot && optional_liftbossToTurnOffCameraZoom != null &&
			    optional_liftbossToTurnOffCameraZoom.IsBulletBeamActive())
			{
				camPivotZoomEnded = true;
				camPivot.zoomOffset = 0f;
			}
		}
	}

	public void SwitchActivated() {
		_speedFractionTarget += speedIncreaseOnHit;
	}

	public void SetRotationTransform(Transform t) {
		if (t == null) {
			_rotationTransform = transform;
		}
		else {
			_rotationTransform = t;
		}
	}

	/// <summary>
	/// Returns rotation state, counters and speeds to their start values and puts every switch back
	/// at its captured local position and rotation, with unit scale, active but hidden.
	/// </summary>
	public void Reset() {
		_activeSwitches.Clear();
		_speedFraction = 1f;
		_speedFractionTarget = 1f;
		speedMultiplier = 1f;
		changeDirActive = false;
		useEven = false;
		rotCountEven = 0;
		rotCountOther = 0;
		_rotationActive = false;
		_rotationTimer = 0;
		transform.localRotation = Quaternion.identity;
		for (int i = 0; i < bulletSwitches.Length; i++) {
			bulletSwitches[i].transform.localPosition = _initialBulletSwitchesTransform[i].localPosition;
			bulletSwitches[i].transform.localRotation = _initialBulletSwitchesTransform[i].localRotation;
			bulletSwitches[i].transform.localScale = Vector3.one;
			bulletSwitches[i].gameObject.SetActive(true);
			bulletSwitches[i].Hide();
		}
	}

	float changeDirScale = 1f;
	private void UpdateModeDefault() {

		if (changeDirActive) {
			// Reversal is eased: changeDirScale crosses from 1 to -1 at 1.25 per second, taking
			// 1.6 s, and passes through zero so the orbit slows to a stop before turning.
			changeDirScale = Mathf.MoveTowards(changeDirScale, -1f, Time.deltaTime * 1.25f);
		}
		else {
			changeDirScale = Mathf.MoveTowards(changeDirScale, 1f, Time.deltaTime * 1.25f);
		}
		
		Vector3 pivotPosition = _rotationTransform.position;
		// Degrees to orbit this frame; for example, rotationSpeed 45 at full fraction and
		// multiplier over a 0.02 s frame gives 0.9°.
		float speed = rotationSpeed * _speedFraction * speedMultiplier * changeDirScale * Time.deltaTime;
		int count = 0;
		foreach (BulletSwitch bulletSwitch in bulletSwitches) {
			if (!everyOtherRotatesCounter) {
				bulletSwitch.transform.RotateAround(pivotPosition, Vector3.up, speed);
			}
			else {
				if (count % 2 == 0) {
					bulletSwitch.transform.RotateAround(pivotPosition, Vector3.up, speed);
				}
				else {
					bulletSwitch.transform.RotateAround(pivotPosition, Vector3.up, -speed);
				}

				count++;
			}
			
		}
	}

	private void UpdateModeWhenBulletFired() {
		// Once every switch is on, the object spins at 50° per second times speedMultiplier, and
		// the step rotation and bobbing below are skipped.
		if (rotateWhenComplete && switchesOnCount == bulletSwitches.Length) {
			transform.Rotate(0, 50f * Time.deltaTime * speedMultiplier, 0);
			return;
		}

		if (_rotationActive) {
			_rotationTimer += Time.deltaTime;
			float val = Mathf.InverseLerp(0, rotationTime, _rotationTimer);
			val = rotateCurve.Evaluate(val);
			// The two counters make successive shots swing between 0° and 90°: the first shot
			// (even 1, other 0) goes 0→90, the second (even 1, other 1) goes 90→0, and the third
			// (even 2, other 1) goes 0→90 again; Sign(rotationSpeed) flips the direction.
			if (useEven) {
				transform.localRotation = Quaternion.Euler(0,
					0 + Mathf.Sign(rotationSpeed) * ((val * 90) + (Mathf.Max(0, rotCountEven - 1) * 90) +
					                                 (Mathf.Max(0, rotCountOther) * -90)), 0);
			}
			else {
				transform.localRotation = Quaternion.Euler(0,
					0 + Mathf.Sign(rotationSpeed) * ((val * -90) + (Mathf.Max(0, rotCountEven) * 90) +
					                                 (Mathf.Max(0, rotCountOther - 1) * -90)), 0);
			}

			if (val >= 1) {
				_rotationActive = false;
			}
		}

		for (int i = 0; i < bulletSwitches.Length; i++) {
			Transform t = bulletSwitches[i].transform;
			Vector3 p = t.localPosition;
			// Bobs each switch vertically by ±0.33 with its index as a phase offset, so
			// neighbouring switches move out of step.
			p.y = Mathf.Sin(Time.time * 6f + i) * 0.33f;
			t.localPosition = p;
		}
	}

	private void RotateWhenPlayerInsideTrigger_OnTriggerExitEvent(Collider coll) {
		if (coll == Globals.player.collider) {
			Globals.bulletAbility.bulletFired -= BulletAbility_bulletFired;
		}
	}

	/// <summary>
	/// Listens to bulletFired only while the player is inside the trigger; leaving removes the
	/// handler again.
	/// </summary>
	private void RotateWhenPlayerInsideTrigger_OnTriggerEnterEvent(Collider coll) {
		if (coll == Globals.player.collider) {
			Globals.bulletAbility.bulletFired += BulletAbility_bulletFired;
		}
	}

	private void BulletAbility_bulletFired() {
		if (!_rotationActive) {
			_rotationActive = true;
			_rotationTimer = 0f;
			useEven = !useEven;
			if(useEven) rotCountEven++;
			else rotCountOther++;
		}
	}

	private bool useEven = false;
	int rotCountEven = 0, rotCountOther = 0;

	public bool IsBulletFiredMode() {
		return mode == Mode.WhenBulletFired;
	}
}
