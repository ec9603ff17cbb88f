/*
 * With cheats on, A fires the iris's _activate trigger once, and R jumps the animator back to its
 * closed idle state so that A works again.
 */
using UnityEngine;

public class WarpIrisBehavior : MonoBehaviour
{
    private Animator anim;
    private bool _isClosed = true;

    private void Awake()
    {
        anim = GetComponentInChildren<Animator>();
    }

    private void Update()
    {
        if (Cheat.cheatsEnabled && _isClosed == true && Input.GetKeyDown(KeyCode.A))
        {
            anim.SetTrigger("_activate");
            _isClosed = false;
        }

        if (Cheat.cheatsEnabled && !_isClosed && Input.GetKeyDown(KeyCode.R))
        {
            // A zero-length CrossFade switches state instantly.
            anim.CrossFade("Orb Pedestal Closed Idle", 0f);
            _isClosed = true;
        }
    }
}
