/*
 * Exposes one inspector-assigned Transform, spawnPos, and has no behaviour of its own.
 */
using UnityEngine;

public class StateLoader_BuildingWithLift : MonoBehaviour
{
    public Transform spawnPos;
}
