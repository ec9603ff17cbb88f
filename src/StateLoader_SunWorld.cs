/*
 * Holds the sun world's cloak, transversium and teleport orb container references.
 */
using UnityEngine;

public class StateLoader_SunWorld : MonoBehaviour
{
    public OrbContainer orbContainerCloak;
    public OrbContainer orbContainerTransversium;
    public OrbContainer orbContainerTeleport;
}
