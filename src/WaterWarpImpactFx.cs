/*
 * Publishes warp timing to shaders. startTime resets to Time.time whenever a warp-in starts and is
 * sent every frame as _ShoreImpact. While a warp-in is active, startTime is also sent as the w of
 * _LastWarp, next to the target warp point's position.
 */
using UnityEngine;

public class WaterWarpImpactFx : MonoBehaviour
{
	private float startTime;

	private Vector3 posForLanbenia = Vector3.zero;

	public float shoreImpactSpeedScale = 1f;

	private bool _initialized;

	/// <summary>
	/// Subscription is deferred to Update, which checks that Globals.warpManager is not null.
	/// OnDisable clears _initialized, so re-enabling subscribes again.
	/// </summary>
	private void Init()
	{
		if (!_initialized)
		{
			Globals.warpManager.warpInStarted += Reset;
			Reset();
			_initialized = true;
		}
	}

	private void OnDisable()
	{
		if (Globals.warpManager != null)
		{
			Globals.warpManager.warpInStarted -= Reset;
		}
		_initialized = false;
	}

	private void Update()
	{
		if (Globals.warpManager != null && base.gameObject.activeInHierarchy)
		{
			Init();
		}
		if (Globals.warpManager != null && Globals.warpManager.IsWarpINActive())
		{
			Shader.SetGlobalVector("_LastWarp", new Vector4(Globals.warpManager.GetWarpTargetUniverse().GetCurrentWarpPoint().transform.position.x, Globals.warpManager.GetWarpTargetUniverse().GetCurrentWarpPoint().transform.position.y, Globals.warpManager.GetWarpTargetUniverse().GetCurrentWarpPoint().transform.position.z, startTime));
		}
		Shader.SetGlobalFloat("_ShoreImpact", startTime);
	}

	private void Reset()
	{
		startTime = Time.time;
	}
}
