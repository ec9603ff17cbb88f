/*
 * Drives a room's table, door and ramp animations from cheat keys. Each part's state lives in a
 * flag, so every key fires only from the matching state. The table has a one-way uncover step and
 * a reset that snaps its animator back without blending.
 */
using UnityEngine;

public class AncestorRmINTBehavior : MonoBehaviour
{
    #region Fields

    private Animator anim;
    private bool _tableHidden = true;
    private bool _tableIsOpen;
    private bool _doorIsOpen;
    private bool _rampIsExtended;

    #endregion

    #region Unity Functions

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        // Every key is ignored unless cheats are enabled.
        if (!Cheat.cheatsEnabled)
            return;

        // G works only once, because nothing sets _tableHidden back to true.
        if (_tableHidden && Input.GetKeyDown(KeyCode.G))
        {
            _tableHidden = false;
            _tableIsOpen = true;
            anim.SetTrigger("_uncoverTable");
        }

        if (_tableIsOpen && Input.GetKeyDown(KeyCode.T))
        {
            _tableIsOpen = false;
            anim.SetTrigger("_retractTable");
        }

        // R jumps straight to the hidden idle state with no blend, yet marks the table open, so T
        // can retract it again.
        if (!_tableIsOpen && Input.GetKeyDown(KeyCode.R))
        {
            _tableIsOpen = true;
            anim.CrossFade("orbtable_Hidden Idle",0f);
        }

        if (!_doorIsOpen && Input.GetKeyDown(KeyCode.D))
        {
            _doorIsOpen = true;
            anim.SetTrigger("_openDoor");
        }

        if (_doorIsOpen && Input.GetKeyDown(KeyCode.F))
        {
            _doorIsOpen = false;
            anim.SetTrigger("_closeDoor");
        }

        if (!_rampIsExtended && Input.GetKeyDown(KeyCode.N))
        {
            _rampIsExtended = true;
            anim.SetTrigger("_extendRamp");
        }

        if (_rampIsExtended && Input.GetKeyDown(KeyCode.M))
        {
            _rampIsExtended = false;
            anim.SetTrigger("_retractRamp");
        }
    }

    #endregion
}
