/*
 * Holds the cloak shifter area's player spawn point. It has no logic.
 */
using UnityEngine;


public class StateLoader_Bullet_CloakAbility_04CloakShifter : MonoBehaviour
{
    public Transform playerSpawnPos;
}
