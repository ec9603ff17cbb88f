/*
 * With cheat key B, lowers a bridge made of several animators; with R, snaps all of them back to
 * the bridgeClosed state. _closed makes the two keys alternate.
 */
using UnityEngine;


public class KeyBridgeBehavior : MonoBehaviour
{
    public Animator[] animators;

    private bool _closed = true;

    void Update()
    {
        if( Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.B) && _closed)
        {
            _closed = false;
            for (int i=0; i < animators.Length; i++) {
                animators[i].SetTrigger("_lowerBridge");
            }
            
        }

        if( Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.R) && !_closed)
        {
            _closed = true;
            for (int i=0; i < animators.Length; i++) {
                animators[i].CrossFade("bridgeClosed", 0);
            }

        }

    }

}
