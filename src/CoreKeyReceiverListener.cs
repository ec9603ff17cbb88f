/*
 * Cheat-only closing of a key receiver, handing off to the platform once the receiver reports it
 * is closed.
 */
using UnityEngine;

public class CoreKeyReceiverListener : MonoBehaviour
{
    public CorePlatformBehavior platformRef;

    private Animator anim;

    private bool _isOpen = true;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        if (Cheat.cheatsEnabled)
        {
            // Only ReceiverClosed clears _isOpen, so K keeps firing the trigger until that call
            // arrives.
            if (_isOpen && Input.GetKeyDown(KeyCode.K))
            {
                anim.SetTrigger("_CloseReceiver");
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                anim.Play("receiver_openIdle");
                _isOpen = true;
            }
        }
    }

    /// <summary>
    /// Starts the platform's retract timer.
    /// </summary>
    public void ReceiverClosed()
    {
        platformRef.KeyRecHolderTimer();
        _isOpen = false;
    }
}
