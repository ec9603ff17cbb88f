/*
 * Keeps a shared static list of enabled sun energy volumes with inner and outer radii, which can
 * be sorted nearest first by distance to a camera position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SunEnergy : MonoBehaviour, IComparable<SunEnergy>
{
    public float inner;
    public float outter;
    public static List<SunEnergy> energies = new List<SunEnergy>();
    private void OnEnable()
    {
        energies.Add(this);
    }

    private void OnDisable()
    {
        energies.Remove(this);
    }
    /// <summary>
    /// Static because List.Sort compares pairs through CompareTo, which takes no camera argument;
    /// SortForCameraPosition sets it right before sorting.
    /// </summary>
    static Vector3 sortCameraPosition;
    public int CompareTo(SunEnergy other)
    {
        return Vector3.Distance(sortCameraPosition, transform.position)
            .CompareTo(Vector3.Distance(sortCameraPosition, other.transform.position));
    }

    public static void SortForCameraPosition(Vector3 cameraPosition)
    {
        sortCameraPosition = cameraPosition;
        energies.Sort();
    }
}
