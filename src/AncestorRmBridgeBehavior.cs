/*
 * A cheat-key toggle for a bridge animation with an indicator light. B extends the bridge and
 * switches the light to the on material, and R retracts it. An animation event then turns the
 * light off once the bridge is no longer extended.
 */
using UnityEngine;

public class AncestorRmBridgeBehavior : MonoBehaviour
{
    #region Fields

    private Animator anim;
    private bool _bridgeExtended = false;
    public Material lightOnMat;
    public Material lightOffMat;
    public Renderer lightRenderer;
    
    #endregion



    #region Unity Functions

    private void Awake()
    {
        anim = GetComponent<Animator>();
        lightRenderer.material = lightOffMat;

    }

    private void Update()
    {

        if (Cheat.cheatsEnabled && ! _bridgeExtended && Input.GetKeyDown(KeyCode.B))
        {
            _bridgeExtended = true;
            anim.SetTrigger("_extendBridge");
            lightRenderer.material = lightOnMat;
        }
        //Debug purposes to see it not extended.
        if (Cheat.cheatsEnabled && _bridgeExtended && Input.GetKeyDown(KeyCode.R))
        {
            anim.SetTrigger("_retractBridge");
            _bridgeExtended = false;
        }
    }
    #endregion

    #region Animation Events
    /// <summary>
    /// Called from the animation. The light goes off only when the bridge is no longer extended, so
    /// it stays lit at the end of an extension.
    /// </summary>
    public void EndOfExtension()
    {
        if (!_bridgeExtended)
        {
            lightRenderer.material = lightOffMat;
        }
    }
    #endregion
}
