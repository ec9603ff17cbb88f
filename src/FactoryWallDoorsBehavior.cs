/*
 * Cheat-only test: O opens all listed door animators, and C instantly crossfades them back to the
 * closed state.
 */
using UnityEngine;

public class FactoryWallDoorsBehavior : MonoBehaviour
{
    public Animator[] anims;

    private bool _isOpen;

    private void Update()
    {
        // _isOpen keeps each key from firing twice in a row.
        if (Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.O) && !_isOpen)
        {
            _isOpen = true;
            for (int i = 0; i < anims.Length; i++)
            {
                anims[i].SetTrigger("_OpenDoors");
            }
        }

        if (Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.C) && _isOpen)
        {
            _isOpen = false;
            for (int i = 0; i < anims.Length; i++)
            {
                anims[i].CrossFade("Doors Closed", 0f);
            }
        }
    }
}
