/*
 * Scrolls the light's cookie by sliding the light along its own axes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DirectionalLightScroll : MonoBehaviour {
	
	public Vector2 speed;
	Light light;
	
	void OnEnable () {
		light = GetComponent<Light>();
	}
	
	void OnDisable () {
	}
	
	void Update () {
		// Each offset wraps from 0 to cookieSize and uses real time, which ignores timeScale.
		light.transform.position = (light.transform.right * Mathf.Repeat(Time.realtimeSinceStartup*speed.x,1) + light.transform.up * Mathf.Repeat(Time.realtimeSinceStartup*speed.y,1)) * light.cookieSize;
	}
}
