/*
 * Lazily created singleton that caches each camera's CompositorParams and BridgeCamera components,
 * keyed by instance ID, so repeated lookups skip GetComponent. Entries persist until Cleanup
 * empties the whole map.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraCache
{
	public class CameraFeatures
	{
		public CompositorParams Params;
		public BridgeCamera BridgeCam;
	}

	static CameraCache _instance;
	public static CameraCache Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CameraCache();
			}

			return _instance;
		}
	}

	Dictionary<int, CameraFeatures> _cache = new Dictionary<int, CameraFeatures>();

	public void Cleanup()
	{
		_cache.Clear();
	}

	public CompositorParams GetParams(Camera cam)
	{
		return GetFeatures(cam).Params;
	}

	public CameraFeatures GetFeatures (Camera cam)
	{
		CameraFeatures properties;
		// A missing component is cached as null too, so one added later is seen only after
		// Cleanup.
		if (!_cache.TryGetValue(cam.GetInstanceID(), out properties))
		{
			properties = new CameraFeatures
			{
				Params = cam.GetComponent<CompositorParams>(),
				BridgeCam = cam.GetComponent<BridgeCamera>()
			};

			_cache[cam.GetInstanceID()] = properties;
		}
		return properties;
	}

	public BridgeCamera GetBridge(Camera cam)
	{
		return GetFeatures(cam).BridgeCam;
	}
}
