/*
 * Invokes the assigned onActivate callback on DoActivate, skipping it when unset.
 */
using System;

using UnityEngine;

public class GenericActivator : MonoBehaviour
{
    public Action onActivate;

    public void DoActivate()
    {
        if (this.onActivate != null)
        {
            this.onActivate();
        }
    }
}
