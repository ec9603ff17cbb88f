/*
 * Sends _StepOn when a collider on layer 8 enters the trigger and _StepOff when it leaves, with
 * _hoverActive keeping the two triggers alternating.
 */
using UnityEngine;

public class WarpExitBehavior : MonoBehaviour
{
    private Animator anim;

    private bool _hoverActive;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }
    
    private void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.layer == 8 && !_hoverActive)
        {
            _hoverActive = true;
            anim.SetTrigger("_StepOn");
        }
    }
    
    private void OnTriggerExit(Collider col)
    {
        if (col.gameObject.layer == 8 && _hoverActive)
        {
            _hoverActive = false;
            anim.SetTrigger("_StepOff");
        }
    }
}
