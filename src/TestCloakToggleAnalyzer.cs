/*
 * Each frame, asks the distance analyzer shared through CloakToggleObject for the two nearest
 * objects within maxDistance of the player. The two objects and the count it returns go into
 * read-only inspector fields.
 */
using System;
using UnityEngine;

/// <summary>
/// Test CloakToggleObject.distanceAnalyzer
/// </summary>
public class TestCloakToggleAnalyzer : UniverseBehaviour
{
    [Header("Config")]
    [Range(0,100)]
    public float maxDistance = 10;

    [Header("Results")]
    [ReadOnly] public Transform closest;
    [ReadOnly] public Transform secondClosest;
    [ReadOnly] public int closeObjectCount;

    void Update()
    {
        Vector3 playerPos = Globals.player.transform.position;
        DistanceAnalyzer dd = CloakToggleObject.distanceAnalyzer;
        closeObjectCount = dd.Analyze2Closest(playerPos, maxDistance, ref closest, ref secondClosest);
    }

    [RuntimeInfo]
    string ToDebugString()
    {
        return CloakToggleObject.distanceAnalyzer.ToDebugString();
    }
}
