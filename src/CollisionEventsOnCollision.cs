/*
 * Rebroadcasts Unity's physics collision enter and exit callbacks, not trigger callbacks, as C#
 * events. Each callback raises the plain event first and then the id-tagged one, and ?. skips an
 * event that has no subscribers.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CollisionEventsOnCollision : MonoBehaviour {
    public delegate void OnCollisionEvent(Collision collision);
    public event OnCollisionEvent OnCollisionEnterEvent;
    public event OnCollisionEvent OnCollisionExitEvent;

    public delegate void OnCollisionEventWithId(Collision collision, int id);
    public event OnCollisionEventWithId OnCollisionEnterEventWithId;
    public event OnCollisionEventWithId OnCollisionExitEventWithId;

#pragma warning disable CS0414, CS0649
    /// <summary>
    /// The id is set only from the Inspector and is passed to the WithId events.
    /// </summary>
    [Space]
    [HelpBox("Responds to collision events and NOT trigger events like the CollisionEvents class.", HelpBoxMessageType.None)]
    [SerializeField]
    private int id;
#pragma warning restore CS0414, CS0649

    void OnCollisionEnter(Collision collision) {
        OnCollisionEnterEvent?.Invoke(collision);
        OnCollisionEnterEventWithId?.Invoke(collision, id);
    }

    void OnCollisionExit(Collision collision) {
        OnCollisionExitEvent?.Invoke(collision);
        OnCollisionExitEventWithId?.Invoke(collision, id);
    }
}
