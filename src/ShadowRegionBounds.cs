/*
 * Content bounds that also carry a serialized shadow box, and at start look up the sun light
 * volume's direct chart, disabling this component if the volume or chart is missing.
 */
using Welbelor.DynamicLoading;
using UnityEngine;

public class ShadowRegionBounds : LoadContentBounds
{
	[SerializeField] private Bounds _shadowBounds;
	private bool _initialized = false;
	private DirectChart _directChart;

	private void Start()
	{
		var sunVolume = LightVolume.GetVolume(transform.position);
		if (sunVolume == null)
		{
			enabled = false;
			return;
		}
		_directChart = sunVolume.direct;
		if (_directChart == null)
		{
			enabled = false;
			return;
		}
	}
	/// <summary>
	/// Only waits for the chart to report ready, then sets the flag once and returns early from
	/// then on.
	/// </summary>
	private void Update()
	{
		if (_initialized)
			return;

		if (_directChart.Initialized)
			_initialized = true;
	}

	public Bounds GetShadowBounds() => _shadowBounds;
	public void SetShadowBounds(Bounds bounds) => _shadowBounds = bounds;
}
