/*
 * Fetches the Animator on this GameObject when the component wakes; Update has an empty body.
 */
using UnityEngine;

public class HubBuildingAnim : MonoBehaviour
{
    // VARIABLES
    private Animator anim;
    private bool _activated = false;
    //____________________________________________________________________________________________________________________

    private void Awake ()
    {
        anim = GetComponent<Animator>();
    }

    private void Update ()
    {
    }
    
}
