/*
 * Hides endPieceToToggle's GameObject while this object is within 2 units of either rotater attach
 * point, and shows it again once both are farther away.
 */
using UnityEngine;

public class InvisibleBridgeConnector : MonoBehaviour
{
    public InvisibleBridgeRotater invBridgeRotater;
    public InvisibleBridge endPieceToToggle;

    bool endPieceEnabled = true;

    void Start()
    {
        
    }


    void Update()
    {
        float length = float.MaxValue;

        length = (invBridgeRotater.attachPoint1.position - transform.position).sqrMagnitude;
        length = Mathf.Min(length,  (invBridgeRotater.attachPoint2.position - transform.position).sqrMagnitude);

        // Compares squared distances with 2*2; a distance of exactly 2 changes nothing, and the
        // flag stops SetActive from repeating every frame.
        if( length > 2*2 && !endPieceEnabled)
        {
            endPieceEnabled = true;
            endPieceToToggle.gameObject.SetActive(true);
            return;
        }
        
        if( length < 2*2 && endPieceEnabled)
        {
            endPieceEnabled = false;
            endPieceToToggle.gameObject.SetActive(false);
        }

    }
}
