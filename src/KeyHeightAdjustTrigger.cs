/*
 * Smoothly raises a Key while it is inside this trigger and lowers it again after it leaves. It
 * does this by easing a 0–1 fraction and passing heightAmount times that fraction to the key's
 * SetHeightOffset every frame.
 */
using UnityEngine;

public class KeyHeightAdjustTrigger : MonoBehaviour
{
    public float heightAmount = 2.0f;

    private bool doAdjustHeight = false;
    private float adjustFrac = 0;
    /// <summary>
    /// Holds the last key that entered. Exits only clear doAdjustHeight, so this key keeps being
    /// lowered after it leaves.
    /// </summary>
    private Key keyAdjusted;

    //optimization
    private bool isActive;

    void Start()
    {
    }

    void Update()
    {
        if (isActive)
        {
            if (doAdjustHeight)
            {
                // Moving 0.75 per second, a full rise takes about 1.33 s. With the default
                // heightAmount of 2, a fraction of 0.5 gives an offset of 1.0.
                adjustFrac = Mathf.MoveTowards(adjustFrac, 1f, Time.deltaTime * .75f);
            }
            else
            {
                adjustFrac = Mathf.MoveTowards(adjustFrac, 0f, Time.deltaTime * .75f);
            }

            keyAdjusted.SetHeightOffset(heightAmount * adjustFrac);

            // Once the key is fully down, Update stops doing work until the next key enters.
            if (!doAdjustHeight && adjustFrac <= 0)
            {
                isActive = false;
            }
        }
    }

    private void OnTriggerEnter(Collider coll)
    {
        var key = coll.GetComponent<Key>();
        if (key)
        {
            doAdjustHeight = true;
            keyAdjusted = key;
            isActive = true;
        }
    }

    private void OnTriggerExit(Collider coll)
    {
        if (coll.GetComponent<Key>())
        {
            doAdjustHeight = false;
        }
    }
}
