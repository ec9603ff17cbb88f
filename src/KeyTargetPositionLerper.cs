/*
 * Slides keyTargetTransform toward a point between two anchors, chosen by where the player stands
 * across a trigger, at up to 10 units per second. Collision events set a flag on entry and clear
 * it on exit, and the last weight is kept after the player leaves.
 */
using UnityEngine;

public class KeyTargetPositionLerper : MonoBehaviour {
    public Transform keyTargetTransform;
    public Transform keyTargetPosition1;
    public Transform keyTargetPosition2;
    public Transform triggerTransform;
    public CollisionEvents collisionEvents;

    bool _playerIsInTrigger;
    float _positionWeight;
    void Start() {
        collisionEvents.OnTriggerEnterEvent += CollisionEventsOnEnterEvent;
        collisionEvents.OnTriggerExitEvent += CollisionEventsOnExitEvent;
    }

    void CollisionEventsOnExitEvent(Collider coll) {
        if (coll != Globals.player.collider)
            return;
        _playerIsInTrigger = false;
    }

    void CollisionEventsOnEnterEvent(Collider coll) {
        if (coll != Globals.player.collider)
            return;
        _playerIsInTrigger = true;

    }

    void Update() {
        keyTargetTransform.position = Vector3.MoveTowards(keyTargetTransform.position,
            Vector3.Lerp(keyTargetPosition1.position, keyTargetPosition2.position, _positionWeight),
            Time.deltaTime * 10f);
        
        if (!_playerIsInTrigger)  
            return;
        
        // A local x of -0.5 gives weight 0 (anchor 1) and 0.5 gives weight 1 (anchor 2);
        // Vector3.Lerp clamps anything beyond.
        var localPos = triggerTransform.InverseTransformPoint(Globals.player.transform.position);
        _positionWeight = localPos.x + 0.5f;
    }

}
