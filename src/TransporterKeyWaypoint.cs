/*
 * Per-waypoint speed multiplier that TransporterKey copies into its waypoint records.
 */
using UnityEngine;

public class TransporterKeyWaypoint : MonoBehaviour
{
    public float moveSpeed = 1f;
}
