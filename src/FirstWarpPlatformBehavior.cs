/*
 * Cheat-only test: T fires the platform's activation trigger once, and nothing sets _isHidden back
 * afterwards.
 */
using UnityEngine;

public class FirstWarpPlatformBehavior : MonoBehaviour
{
    private Animator anim;

    private bool _isHidden = true;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        if (Cheat.cheatsEnabled)
        {
            if (_isHidden && Input.GetKeyDown(KeyCode.T))
            {
                _isHidden = false;
                anim.SetTrigger("_Activate");
            }
        }
    }
}
