/*
 * Removes its whole GameObject as soon as play starts, leaving it in the edited scene.
 */
using UnityEngine;

public class DeactivateOnPlay : MonoBehaviour
{
    void Start()
    {
        Destroy(this.gameObject);
    }
}
