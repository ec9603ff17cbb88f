using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a set of transforms and finds the two closest to a point within a distance.
/// </summary>
public class DistanceAnalyzer
{
    private readonly List<Transform> transforms = new List<Transform>();
    private int lastCount;
    private Transform lastClosest;
    private Transform lastSecondClosest;

    public void Register(Transform t)
    {
        if (t != null && !transforms.Contains(t))
        {
            transforms.Add(t);
        }
    }

    public void Unregister(Transform t)
    {
        transforms.Remove(t);
    }

    /// <summary>
    /// Returns how many registered transforms lie within maxDistance of pos; closest and
    /// secondClosest are always overwritten with the nearest two of them, null when there are
    /// fewer.
    /// </summary>
    public int Analyze2Closest(Vector3 pos, float maxDistance, ref Transform closest, ref Transform secondClosest)
    {
        closest = null;
        secondClosest = null;
        float bestSqr = float.PositiveInfinity;
        float secondSqr = float.PositiveInfinity;
        float maxSqr = maxDistance * maxDistance;
        int count = 0;

        for (int i = transforms.Count - 1; i >= 0; i--)
        {
            Transform t = transforms[i];
            if (t == null)
            {
                // Destroyed without unregistering.
                transforms.RemoveAt(i);
                continue;
            }
            float sqr = (t.position - pos).sqrMagnitude;
            if (sqr > maxSqr)
            {
                continue;
            }
            count++;
            if (sqr < bestSqr)
            {
                secondSqr = bestSqr;
                secondClosest = closest;
                bestSqr = sqr;
                closest = t;
            }
            else if (sqr < secondSqr)
            {
                secondSqr = sqr;
                secondClosest = t;
            }
        }

        lastCount = count;
        lastClosest = closest;
        lastSecondClosest = secondClosest;
        return count;
    }

    public string ToDebugString()
    {
        return string.Format("DistanceAnalyzer: {0} registered\nlast: {1} within range\nclosest: {2}\nsecond: {3}",
            transforms.Count, lastCount,
            lastClosest != null ? lastClosest.name : "none",
            lastSecondClosest != null ? lastSecondClosest.name : "none");
    }
}
