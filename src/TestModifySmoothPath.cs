/*
 * Moves every point of the required SmoothPath around a circle of radius animDist, centred on the
 * point's position recorded in Start. The entry and exit directions turn with the same angle as
 * point 0 and always point opposite ways. Start must fill originalPositions before Update uses it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SmoothPath))]
public class TestModifySmoothPath : MonoBehaviour
{
	[Range(0f, 10f)]
	public float moveSpeed = 1;
	[Range(0f, 1f)]
	public float animDist = 0.5f;

	private SmoothPath path;
	private Vector3[] originalPositions;

	void Awake()
    {
		path = GetComponent<SmoothPath>();
	}

	void Start()
    {
		int ptCount = path.GetPointCount();
		originalPositions = new Vector3[ptCount];
		for(int i = 0; i < ptCount; ++i)
		{
			originalPositions[i] = path.GetPointPosition_w(i);
		}
	}

    void Update()
    {
		int ptCount = path.GetPointCount();
		float posX, posZ, oldX, oldZ;
		for(int i = 0; i < ptCount; ++i)
		{
			// Adding i shifts each point's angle by i radians, so point 2 is 2 radians ahead of
			// point 0.
			float t = Time.time * moveSpeed + i;
			posX = Mathf.Cos(t);
			posZ = Mathf.Sin(t);
			path.SetPointPosition(i, originalPositions[i] + new Vector3(posX, 0, posZ) * animDist);
		}
		float t2 = Time.time * moveSpeed;
		posX = Mathf.Cos(t2);
		posZ = Mathf.Sin(t2);
		oldX = -posX;
		oldZ = -posZ;
		path.SetEntryDirection(new Vector3(posX, 0, posZ) * animDist);
		path.SetExitDirection(new Vector3(oldX, 0, oldZ) * animDist);
	}
}
