/*
 * Cheat-only test: O opens and C closes a pair of door animators together.
 */
using UnityEngine;

public class DoorIndusABehavior : MonoBehaviour
{
    public Animator doorAnimL;
    public Animator doorAnimR;

    private bool _isOpen;

    private void Update()
    {
        // _isOpen makes the keys alternate, so each trigger is sent once per open or close.
        if (Cheat.cheatsEnabled)
        {
            if (!_isOpen && Input.GetKeyDown(KeyCode.O))
            {
                doorAnimL.SetTrigger("_OpenDoor");
                doorAnimR.SetTrigger("_OpenDoor");
                _isOpen = true;
            }

            if (_isOpen && Input.GetKeyDown(KeyCode.C))
            {
                doorAnimL.SetTrigger("_CloseDoor");
                doorAnimR.SetTrigger("_CloseDoor");
                _isOpen = false;
            }
        }
    }
}
