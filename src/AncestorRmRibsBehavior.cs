/*
 * Plays the same rib animation on an inspector-filled set of Animators. The start methods first
 * snap each animator to the opposite idle state and then fire the trigger. The reset methods only
 * snap to an idle state.
 */
using UnityEngine;

public class AncestorRmRibsBehavior : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Every slot must be assigned, because each loop calls into every entry.
    /// </summary>
    public Animator[] anim = new Animator[8];
    #endregion
    public void StartOpening()
    {
        for (int i = 0; i < anim.Length; i++)
        {
            anim[i].CrossFade("ribClosedIdle", 0f);
            anim[i].SetTrigger("_openRibs");
        }
    }

    public void StartClosing()
    {
        for (int i = 0; i < anim.Length; i++)
        {
            anim[i].CrossFade("ribOpenIdle", 0f);
            anim[i].SetTrigger("_closeRibs");
        }
    }

    public void ResetOpen()
    {
        for (int i = 0; i < anim.Length; i++)
        {
            anim[i].CrossFade("ribOpenIdle", 0f);
        }
    }

    public void ResetClosed()
    {
        for (int i = 0; i < anim.Length; i++)
        {
            anim[i].CrossFade("ribClosedIdle", 0f);
        }
    }

}
