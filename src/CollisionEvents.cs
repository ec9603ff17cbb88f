/*
 * Rebroadcasts Unity trigger enter and exit callbacks as C# events in three forms: the collider
 * alone, the collider with this component's id, and the sender with the collider. Each callback
 * raises all three in that order and skips any that has no subscribers.
 */
using UnityEngine;
 
public class CollisionEvents : MonoBehaviour {
    public delegate void TriggerEvent(Collider coll);
    public event TriggerEvent OnTriggerEnterEvent;
    public event TriggerEvent OnTriggerExitEvent;

    public delegate void TriggerEventWithId(Collider coll, int id);
    public event TriggerEventWithId OnTriggerEnterEventWithId;
    public event TriggerEventWithId OnTriggerExitEventWithId;

    public delegate void TriggerEventWithSender(CollisionEvents sender, Collider coll);
    public event TriggerEventWithSender OnTriggerEnterEventWithSender;
    public event TriggerEventWithSender OnTriggerExitWithSender;

    /// <summary>
    /// Passed to the WithId events so a handler subscribed to several triggers can tell them apart.
    /// </summary>
    public int id;
    public bool testPrint;

    void OnTriggerEnter(Collider coll) {
        if (OnTriggerEnterEvent != null)
            OnTriggerEnterEvent(coll);
        if (OnTriggerEnterEventWithId != null)
            OnTriggerEnterEventWithId(coll, id);
        if (OnTriggerEnterEventWithSender != null)
            OnTriggerEnterEventWithSender(this, coll);
    }

    void OnTriggerExit(Collider coll) {
        if (OnTriggerExitEvent != null)
            OnTriggerExitEvent(coll);
        if (OnTriggerExitEventWithId != null)
            OnTriggerExitEventWithId(coll, id);
        if (OnTriggerExitWithSender != null)
            OnTriggerExitWithSender(this, coll);
    }
}
