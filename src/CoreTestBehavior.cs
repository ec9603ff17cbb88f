/*
 * Cheat-driven core test sequence. K accepts a key, the pool cover opens 2.5 s later, and after 2
 * s more C can play the amplifier opening once.
 */
using System.Collections;
using UnityEngine;

public class CoreTestBehavior : MonoBehaviour
{
    private Animator anim;

    private bool _hasKey;
    private bool _canCharge;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        if (!_hasKey)
        {
            if (Cheat.cheatsEnabled)
            {
                if (Input.GetKeyDown(KeyCode.K))
                {
                    // The coroutine sets _hasKey before its first wait, so a single press starts
                    // only one sequence.
                    StartCoroutine("ReceiveKeyAnim");
                }
            }
        }

        if (_hasKey && _canCharge)
        {
            if (Cheat.cheatsEnabled)
            {
                if (Input.GetKeyDown(KeyCode.C))
                {
                    // The state name is prefixed with its layer name to select that layer.
                    anim.Play("AmplifiersLayer.amplifiers_openingAnim");
                    _canCharge = false;
                }
            }
        }
    }

    private IEnumerator ReceiveKeyAnim()
    {
        anim.SetTrigger("_acceptKey");
        _hasKey = true;
        yield return new WaitForSeconds(2.5f);
        anim.Play("PoolCoverLayer.pool cover_openingAnim");
        yield return new WaitForSeconds(2f);
        _canCharge = true;
    }
}
