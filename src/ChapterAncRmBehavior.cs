/*
 * Cheat-only control that opens a room animation with O and snaps it back to its closed idle with
 * R.
 */
using UnityEngine;

public class ChapterAncRmBehavior : MonoBehaviour
{
    private Animator anim;

    private bool _isOpen;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        if (Cheat.cheatsEnabled)
        {
            // _isOpen lets each key act only once per open or close. The zero-length crossfade
            // jumps straight to the closed state.
            if (!_isOpen && Input.GetKeyDown(KeyCode.O))
            {
                _isOpen = true;
                anim.SetTrigger("_OpenRoom");
            }

            if (_isOpen && Input.GetKeyDown(KeyCode.R))
            {
                _isOpen = false;
                anim.CrossFade("room closed Idle", 0f);
            }
        }
    }
}
