/*
 * Sways a chain of pivots on a sine wave with an 8 second cycle, each pivot 0.125 radians behind
 * the previous one and with its own amplitude. Every pivot after the first is placed at the top
 * pivot of the one before, so the chain stays joined.
 */
using UnityEngine;

public class OrbGrabberTowerForSwitch : MonoBehaviour
{
	[SerializeField]
	private Transform[] pivots;

	[SerializeField]
	private Transform[] topPivots;

	private readonly float[] _swayAmount = new float[3] { 3.182f, 4.224f, 4.979f };

	private const float cycleDuration = 8f;

	private float _timeOffset;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		_timeOffset = Random.Range(0f, cycleDuration);
	}

	private void Update()
	{
		float swayPhase = (Time.time + _timeOffset) * Mathf.PI * 2f / cycleDuration;
		for (int i = 0; i < pivots.Length; i++)
		{
			float z = Mathf.Sin(swayPhase - i * 0.125f) * _swayAmount[i];
			pivots[i].localRotation = Quaternion.Euler(0f, 0f, z);
			if (i > 0)
			{
				pivots[i].position = topPivots[i - 1].position;
			}
		}
	}
}
