/*
 * Opens and closes an iris door by pairing each Animator state change with a toggle of
 * doorCollider, so the collider blocks the way only while the door is closed. Start snaps to Open
 * or Closed according to _startOpen, with no animation. Close and Open fire triggers for the
 * animated change. SetLoad_Closed plays the load-closed state and then disables this component.
 */
using UnityEngine;

public class IrisDoorBehavior : MonoBehaviour
{
    // -------------------------------------------------------
    
    private Animator anim;
    
    public bool _startOpen = true;

    // Gameobjects to turn on/off
    public GameObject doorCollider;

    // -------------------------------------------------------

    private void Awake ()
    {
        anim = GetComponent<Animator>();
        // Keeps the animator's state while the object is disabled, so a door that is switched off
        // and on again doesn't go back to its default state.
        anim.keepAnimatorStateOnDisable = true;
    }

    private void Start ()
    {
        if (_startOpen)
        {
            anim.CrossFade("Open", 0);
            IrisOpen();
        }
        else if (!_startOpen)
        {
            anim.CrossFade("Closed", 0);
            IrisClosed();
        }
    }

    public void Close ()
    {
        anim.SetTrigger("_Close");
        IrisClosed();
    }

    public void Open ()
    {
        anim.SetTrigger("_Open");
        IrisOpen();
    }

    public void SetLoad_Closed ()
    {
        anim.Play("LoadClosed");
        _startOpen = false;
        doorCollider.SetActive(true);
        this.enabled = false;
    }

    private void IrisOpen()
    {
        // Turn  OFF  Colliders and "Mask Blocker" plane!!
        doorCollider.SetActive(false);
    }
    private void IrisClosed()
    {
        // Turn  ON  Colliders and "Mask Blocker" plane!!
        doorCollider.SetActive(true);
    }
}
