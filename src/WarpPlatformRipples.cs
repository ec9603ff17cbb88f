using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteAlways]
public class WarpPlatformRipples : MonoBehaviour {

	public static void AddRipple(Vector3 pos) {
		if (instance) {
			instance.ripples[instance.currentRipple++ % 8] = new Vector4(pos.x, pos.y, pos.z, Time.time);
		}
	}
	
	public static void AddWave(Vector3 pos) {
		if (instance) {
			instance.waves[instance.currentWave++ % 8] = new Vector4(pos.x, pos.y, pos.z, Time.time);
		}
	}

	private Vector4[] ripples = new Vector4[] {
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue)
	};

	private Vector4[] waves = new Vector4[] {
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue),
		new Vector4(0f, 0f, 0f, float.MinValue)
	};

	private int currentRipple;
	private int currentWave;
	private static WarpPlatformRipples instance;

	private void OnEnable() {
		instance = this;
	}

	void LateUpdate() {
		Shader.SetGlobalVectorArray("_Ripples", ripples);
		Shader.SetGlobalVectorArray("_Waves", waves);
	}
}
