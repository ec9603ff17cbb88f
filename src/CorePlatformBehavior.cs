/*
 * Sequences a platform's key receiver and two emitters for cheat testing. KeyRecHolderTimer waits
 * waitToRetractKeyReceiver seconds and then retracts the receiver, and only after that can L
 * extend both emitters.
 */
using System.Collections;
using UnityEngine;

public class CorePlatformBehavior : MonoBehaviour
{
    public Animator keyReceiverHolder;
    public Animator emitterL;
    public Animator emitterR;

    private bool _keyRecvAnimDone;
    private bool _keyRecvExtended = true;
    private bool _emittersRetracted = true;

    public float waitToRetractKeyReceiver = 1.5f;

    private void Update()
    {
        if (Cheat.cheatsEnabled)
        {
            // Both flags must have changed. The timer call sets _keyRecvAnimDone at once, while
            // _keyRecvExtended clears only when the coroutine finishes.
            if (_keyRecvAnimDone && !_keyRecvExtended && Input.GetKeyDown(KeyCode.L))
            {
                emitterL.SetTrigger("_ExtendEmitter");
                emitterR.SetTrigger("_ExtendEmitter");
                _emittersRetracted = false;
            }

            // R snaps all three animators to their starting idles and restores the initial flags.
            if (Input.GetKeyDown(KeyCode.R))
            {
                keyReceiverHolder.Play("keyReceiver_extendedIdle");
                emitterL.Play("emitter_retractedIdle");
                emitterR.Play("emitter_retractedIdle");
                _keyRecvAnimDone = false;
                _keyRecvExtended = true;
                _emittersRetracted = true;
            }
        }
    }

    public void KeyRecHolderTimer()
    {
        _keyRecvAnimDone = true;
        StartCoroutine(KeyRecRetractTimer(waitToRetractKeyReceiver));
    }

    private IEnumerator KeyRecRetractTimer(float t)
    {
        yield return new WaitForSeconds(t);
        keyReceiverHolder.SetTrigger("_RetractReceiver");
        _keyRecvExtended = false;
    }
}
