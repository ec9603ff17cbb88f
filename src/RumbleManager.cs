/*
 * Drives controller vibration from a list of active rumble instances, each pairing a
 * RumbleSettings asset with the GameObject that started it. The static Rumble and StopRumble
 * methods reach the list through the singleton set in Awake. Each frame, Update advances every
 * instance's timer with scaled or unscaled time and scales its intensity by distance to the
 * player. It then takes the maximum heavy and light values across instances, removes finished
 * ones, and sends the result to the first input device only when it changes. A debug GUI and
 * gizmos can display the active instances.
 */
using System.Collections.Generic;
using InControl;
using Welbelor.Platform;
using UnityEngine;

public class RumbleManager : MonoBehaviour {
	[System.Serializable]
	public class RumbleInstance {
		public float timer;

		float duration;
		float distanceFraction;

		RumbleSettings rumbleSettings;
		UnityEngine.GameObject owner;
		bool useUnscaledTime;

		public RumbleInstance(RumbleSettings rumbleSettings, UnityEngine.GameObject owner) {
			this.rumbleSettings = rumbleSettings;
			this.owner = owner;
			this.timer = 0.0f;
			// Duration is read once here, so later edits to the settings asset do not change a
			// running instance's length.
			this.duration = rumbleSettings.GetDuration(owner);
		}

		public void Update(float dt, UnityEngine.Vector3 playerPos) {
			timer += dt;
			// Recomputed on every Update; until the first Update the fraction is 0, so intensities
			// read as 0.
			distanceFraction = rumbleSettings.GetDistanceFraction(playerPos, owner);
		}

		public float GetHeavyIntensity() {
			return rumbleSettings.GetHeavyIntensity(timer) * distanceFraction;
		}

		public float GetLightIntensity() {
			return rumbleSettings.GetLightIntensity(timer) * distanceFraction;
		}

		public bool IsComplete() {
			// Strictly greater: an instance with duration 0 completes on its first Update with a
			// nonzero dt.
			return timer > duration;
		}

		public bool UseUnscaledTime() {
			return useUnscaledTime;
		}

		public void SetUseUnscaledTime(bool value) {
			useUnscaledTime = value;
		}

		public bool Compare(RumbleSettings rumbleSettings, UnityEngine.GameObject owner) {
			// Matches on both the settings asset's instance ID and the owner, so StopRumble
			// removes every duplicate of that pair.
			return this.rumbleSettings.GetInstanceID() == rumbleSettings.GetInstanceID() && this.owner == owner;
		}

		public string GetGUI() {
			string str = rumbleSettings + " \n";
			str += "heavy " + GetHeavyIntensity().ToString("0.00") + "  light " + GetLightIntensity().ToString("0.00");
			str += " timer " + timer.ToString("0.00") + " duration " + duration.ToString("0.00") + "\n";
			str += owner.name + " (" + owner.scene.name + ")";
			return str;
		}

		public void DrawGizmos() {
			if (rumbleSettings.useDistance) {
				Color c = Color.green;
				c.a = 0.5f;
				UnityEngine.Gizmos.color = c;
				UnityEngine.Gizmos.DrawSphere(owner.transform.position, rumbleSettings.innerThreshold);

				c = Color.red;
				c.a = 0.2f;
				UnityEngine.Gizmos.color = c;
				UnityEngine.Gizmos.DrawSphere(owner.transform.position, rumbleSettings.outerThreshold);
			} else {
				Color c = Color.blue;
				c.a = 0.5f;
				UnityEngine.Gizmos.color = c;
				UnityEngine.Gizmos.DrawSphere(owner.transform.position, 2.0f);
			}
		}
	}

	public bool isRumbleEnabled;
	public bool disableHeavy;
	public bool disableLight;
	public bool showErrors;

	public bool showGUI = false;
	public bool showGizmos = false;

	/// <summary>
	/// Assigned in Awake; the static Rumble and StopRumble methods dereference it, so they require
	/// a manager that has already awakened.
	/// </summary>
	public static RumbleManager instance;

	/// <summary>
	/// These hold the last values sent to the device; they suppress redundant device calls and are
	/// shown by OnGUI.
	/// </summary>
	float previousHeavy = 0;
	float previousLight = 0;

	void Awake() {
		instance = this;
	}

	List<RumbleInstance> rumbleInstances = new List<RumbleInstance>();

	// Update is called once per frame
	void Update() {
		float heavy = 0.0f;
		float light = 0.0f;

		int rumbleInstanceCount = rumbleInstances.Count;

		if (rumbleInstanceCount > 0) {
			float dt = Time.deltaTime;
			float dtUnscale = Time.unscaledDeltaTime;

			// When time scale is 0, scaled instances still tick with Time.deltaTime but contribute
			// nothing, while unscaled instances keep rumbling.
			bool isPaused = Time.timeScale <= 0.0f;

			// Sampled one unit above the player's transform for distance falloff.
			UnityEngine.Vector3 playerPos = Globals.player.transform.position + UnityEngine.Vector3.up;

			// iterate backwards
			for (int i = rumbleInstanceCount - 1; i >= 0; i--) {
				// Iterating backwards lets RemoveAt drop an instance without skipping the next
				// one.
				var ri = rumbleInstances[i];
				if (ri.UseUnscaledTime()) {
					ri.Update(dtUnscale, playerPos);
				} else {
					ri.Update(dt, playerPos);
				}

				// Take max of each individual component (so light and heavy change curves can stack)
				if (!isPaused || ri.UseUnscaledTime()) {
					heavy = Mathf.Max(ri.GetHeavyIntensity(), heavy);
					light = Mathf.Max(ri.GetLightIntensity(), light);
				}

				// Removal comes after the intensity is counted, so an instance still contributes
				// on the frame it finishes.
				if (ri.IsComplete()) {
					rumbleInstances.RemoveAt(i);
				}
			}

			// Clamped because settings values or curves can go above 1 or below 0.
			heavy = Mathf.Clamp01(heavy);
			light = Mathf.Clamp01(light);
		}

		// Debug Stuff
		var dbgNotUsingValidController = PlayerInput.Actions.LastInputType == BindingSourceType.KeyBindingSource;
		if (disableHeavy || dbgNotUsingValidController) {
			heavy = 0;
		}
		if (disableLight || dbgNotUsingValidController) {
			light = 0;
		}

		// Set the rumble values
		if (!Mathf.Approximately(heavy, previousHeavy) || !Mathf.Approximately(light, previousLight)) {
			SetRumbleIntensity(heavy, light);
			previousHeavy = heavy;
			previousLight = light;
		}
	}

	public static void Rumble(RumbleSettings rumbleSettings, GameObject owner, bool useUnscaledTime = false) {
		if (rumbleSettings == null) {
			if (instance.showErrors) {
				string errorStr = "#Rumble#Rumble with no settings ";
				if (owner) {
					errorStr += "owner " + owner.name + " (" + owner.scene.name + ")";
				}
			}
			// A rumble with null settings or a null owner is dropped without adding an instance.
			return;
		}

		if (owner == null) {
			if (instance.showErrors) {
				string errorStr = "#Rumble#Rumble with no owner";
				if (rumbleSettings) {
					errorStr += " with settings " + rumbleSettings;
				}
			}
			return;
		}

		RumbleInstance instanceToStart = new RumbleInstance(rumbleSettings, owner);
		instanceToStart.SetUseUnscaledTime(useUnscaledTime);
		instance.rumbleInstances.Add(instanceToStart);
	}

	public static void StopRumble(RumbleSettings rumbleSettings, GameObject owner) {
		instance.StopRumbleInternal(rumbleSettings, owner);
	}

	void StopRumbleInternal(RumbleSettings rumbleSettings, GameObject owner) {
		// iterate backwards
		for (int i = rumbleInstances.Count - 1; i >= 0; i--) {
			if (rumbleInstances[i].Compare(rumbleSettings, owner)) {
				rumbleInstances.RemoveAt(i);
			}
		}
	}

	// 0.0 to 1.0 values
	public void SetRumbleIntensity(float heavy, float light) {
		// A stop request still goes through when rumble is disabled, so disabling cannot leave a
		// device vibrating.
		bool stop = heavy <= 0 && light <= 0;
		if (!isRumbleEnabled && !stop) {
			return; // don't vibrate if it's disabled.
		}

		if (InputManager.Devices.Count <= 0) {
			return;
		}

		// Only the first input device is driven.
		var device = InputManager.Devices[0];
		if (stop) {
			device.StopVibration();
			return;
		}

		// The platform layer may adjust both values by ref before they reach the device.
		PlatformManager.Instance.SetRumbleIntensity(ref heavy, ref light);
		device.Vibrate(heavy, light);
	}
	
	void OnDrawGizmos() {
		if (!showGizmos) {
			return;
		}
		// Saves the gizmo color and restores it after the instances have changed it.
		Color originalGizmoColor = UnityEngine.Gizmos.color;
		for (int i = 0, n = rumbleInstances.Count; i < n; i++) {
			rumbleInstances[i].DrawGizmos();
		}
		UnityEngine.Gizmos.color = originalGizmoColor;
	}

	void OnGUI() {
		if (!showGUI) {
			return;
		}
		Vector2 guiPos = new Vector2(10.0f, 10.0f);
		var str = "---- Rumble Manager ----";
		if (!isRumbleEnabled) {
			str += "   (DISABLED)";
		}
		str += "   heavy " + previousHeavy.ToString("0.00") + "   light " + previousLight.ToString("0.00");
		guiPos = DrawLabel(str, guiPos);
		guiPos.y += 15;

		for (int i = 0, n = rumbleInstances.Count; i < n; i++) {
			var ri = rumbleInstances[i];
			string contentStr = ri.GetGUI();
			guiPos = DrawLabel(contentStr, guiPos, 60);
			guiPos.y += 15;
		}
	}

	private Vector2 DrawLabel(string text, Vector2 guiPos, float height = 20) {
		// Each label rect is 20 units taller than the step that follows it, so long text can spill
		// into the gap left by the extra 15 units.
		GUI.Label(new Rect(guiPos.x, guiPos.y, 800, height + 20), text);
		guiPos.y += height;
		return guiPos;
	}
}
