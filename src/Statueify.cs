/*
 * Stores a statueify amount, limited to -1..1 in the inspector, and a color.
 */
using UnityEngine;

public class Statueify : MonoBehaviour
{
    [Range(-1f, 1f)]
    public float statueify;

    public Color color;
}
