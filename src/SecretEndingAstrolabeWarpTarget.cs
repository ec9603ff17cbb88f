/*
 * Exposes the world position of an assigned orb transform as orbPosition.
 */
using UnityEngine;

public class SecretEndingAstrolabeWarpTarget : MonoBehaviour
{
    [SerializeField] private Transform orb = default;

    public Vector3 orbPosition => orb.position;
}
