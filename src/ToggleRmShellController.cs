/*
 * Caches the Animator on this GameObject when it wakes.
 */
using UnityEngine;

public class ToggleRmShellController : MonoBehaviour
{
    private Animator animCon;

    private bool _isActive;
    

    private void Awake()
    {
        animCon = GetComponent<Animator>();
    }
}
