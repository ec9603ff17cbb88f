/*
 * Holds the trench spawn points, the door's orb container and the iris door. It has no logic.
 */
using UnityEngine;

public class StateLoader_Bullet_02Trenches : MonoBehaviour
{
    public Transform spawnPos_trenches;
    public Transform spawnPos;

    public OrbContainer orbContainerAtDoor;

    public Ch1IrisDoor irisDoor;
}
