/*
 * Drives a docking station's Animator through two hashed triggers and swaps a light between two
 * materials; only LockClamps turns the light on.
 */
using UnityEngine;

public class LiftDockAnimBehavior : MonoBehaviour {
    public MeshRenderer lightMesh;
    public Material lightOn;
    public Material lightOff;

    Animator anim;

    /// <summary>
    /// nameof makes the trigger parameter names match the field names, "_close" and "_release".
    /// </summary>
    static int _close = Animator.StringToHash(nameof(_close));
    static int _release = Animator.StringToHash(nameof(_release));

    void Awake() {
        anim = GetComponent<Animator>();
        anim.keepAnimatorStateOnDisable = true;

        lightMesh.material = lightOff;
    }

    public void SetState(bool doorOpen) {
        if (doorOpen) {
            // A normalized time of 1 jumps straight to the end of the idle state on layer 0, with
            // no transition.
            anim.Play("DockingStation_idleClosed", 0, 1f);
        } else {
            anim.Play("DockingStation_idleOpen", 0, 1f);
        }
        lightMesh.material = lightOff;
    }

    public void Close() {
        anim.SetTrigger(_close);
    }

    public void Release() {
        anim.SetTrigger(_release);
        lightMesh.material = lightOff;
    }

    public void LockClamps() {
        lightMesh.material = lightOn;
    }

}
