/*
 * Writes this object's world-to-local matrix into the _Doodads_Cookie property of each listed
 * amber renderer, in edit mode and play mode alike. OnEnable creates the property block once and
 * bakes; Update bakes again only after the transform has changed.
 */
using UnityEngine;

[ExecuteAlways]
public class AmberDoodads : MonoBehaviour
{
    static readonly int cookieId = Shader.PropertyToID("_Doodads_Cookie");
    public Renderer[] ambers;

    MaterialPropertyBlock propertyBlock;

    void Awake()
    {
        if (Application.isPlaying)
        {
            if (!SceneActivator.IsWakeUpDone)
            {
                SceneActivator.SleepUntilScenesLoaded(this, null);
            }
        }
    }

    void OnEnable()
    {
        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }
        Bake();
    }

    void Bake()
    {
        propertyBlock.SetMatrix(cookieId, transform.worldToLocalMatrix);
        for (int i=0,l= ambers.Length; i < l; ++i)
        {
            Renderer amber = ambers[i];
            if (amber)
            {
                amber.SetPropertyBlock(propertyBlock);
            }
        }
    }

    // Executes in editor and in build
    void Update ()
    {
        if (transform.hasChanged)
        {
            Bake();
            // Clearing the flag makes the next bake wait for the next transform change.
            transform.hasChanged = false;
        }
    }
}
