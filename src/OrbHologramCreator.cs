/*
 * Only logs a warning, with its transform as context, on Start.
 */
using UnityEngine;

public class OrbHologramCreator : MonoBehaviour
{
    void Start()
    {
        Debug.LogWarning("OrbHologramCreator should be removed from scenes", transform);
    }
}
