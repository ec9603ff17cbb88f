/*
 * Cheat-only test: O fires the shell-opening trigger on every listed animator, and R snaps them
 * all back to the closed idle.
 */
using UnityEngine;

public class EvolutionPoolBehavior : MonoBehaviour
{
    public Animator[] animators = new Animator[3];

    private bool _isOpen;

    void Update()
    {
        // _isOpen makes each key act once per open and close cycle.
        if (_isOpen == false && Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.O))
        {
            _isOpen = true;
            for (int i = 0; i < animators.Length; i++)
            {
                animators[i].SetTrigger("_openShell");
            }
        }

        if (_isOpen && Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.R))
        {
            _isOpen = false;
            for (int i = 0; i < animators.Length; i++)
            {
                animators[i].CrossFade("shellClosedIdle", 0f);
            }
        }
    }
}
