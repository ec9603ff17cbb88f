/*
 * Each frame keeps destination at source's local position plus a fixed offset.
 */
using UnityEngine;

public class LaserReflection : MonoBehaviour
{
    public Transform source;
    public Transform destination;
    public Vector3 offset;

    void Start()
    {
    }

    void Update()
    {
        destination.localPosition = source.localPosition + offset;
    }
}
