/*
 * Destroys its own GameObject as soon as the component wakes.
 */
using UnityEngine;

[RemoveForBuild(DestroyGameObject = true)]
public class DestroyOnAwake : MonoBehaviour
{
    void Awake()
    {
        Destroy(gameObject);
    }
}
