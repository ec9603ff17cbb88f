/*
 * Hides destination once source's up fraction falls below 0.5; nothing here shows it again.
 */
using UnityEngine;

public class KeyBarrierReflection : MonoBehaviour
{
    public KeyBarrier source;

    public GameObject destination;

    void Start()
    {
    }

    void Update()
    {
        if (source.GetIsUpFrac() >= 0.5 || !destination.activeSelf) return;
        destination.SetActive(false);
    }
}
