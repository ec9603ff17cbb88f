/*
 * Ties a scene path to a set of loading bounds and registers it with the dynamic loading system.
 */
using Welbelor.DynamicLoading;
using UnityEngine;

public class SceneRequiredZone : LoadContentBounds
{
	[SerializeField]
	private bool _waitForSafeZone = false;
	[SerializeField]
	[SceneReference]
	private string _targetScene;

	private string _scenePath;
	private Universe _universe;
	public bool IsCrossUniverse { get; private set; } = false;
	public string ScenePath => _scenePath;
	public bool ShouldWaitForSafeZone => _waitForSafeZone;
	public Universe Universe => _universe;
	public string TargetScenePath => _targetScene;

	protected override void Awake()
	{
		base.Awake();
		// A target scene makes the zone cross-universe and replaces the zone's own scene path;
		// otherwise the zone drives the scene it lives in.
		if (!string.IsNullOrEmpty(_targetScene))
		{
			_scenePath = _targetScene;
			IsCrossUniverse = true;
		}
		else
		{
			_scenePath = gameObject.scene.path;
		}

		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		// The universe is resolved before registration, so the system sees it already set.
		_universe = Universe.GetUniverseInParent(this);
		Globals.instance.dynamicLoadingSystem.RegisterSceneZone(this);
	}

	private void OnDestroy()
	{
		if (Globals.instance != null && Globals.instance.dynamicLoadingSystem != null)
		{
			Globals.instance.dynamicLoadingSystem.UnregisterSceneZone(this);
		}
	}
}
