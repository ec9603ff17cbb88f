/*
 * Resolves a Universe from the GUID reference on first call and caches it in universe.
 */
using UnityEngine;

public class UniverseReference : MonoBehaviour
{
    public GuidReference universeRef;
    public Universe universe;

    public Universe GetUniverse()
    {
        if (universe == null)
        {
            universe = universeRef.gameObject.GetComponent<Universe>();
        }
        return universe;
    }
}
