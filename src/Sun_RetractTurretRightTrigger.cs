/*
 * The first time the player enters the referenced trigger, tells the turret translater
 * SetReadyCloseToTrue. Start subscribes through that object's CollisionEvents, and OnDestroy
 * unsubscribes.
 */
using UnityEngine;

public class Sun_RetractTurretRightTrigger : MonoBehaviour
{
    public GuidReference    trigger_ref;
    public OrbTurretTranslater orbTurretTranslater;

    bool retractCannonWhenPossible = false;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        trigger_ref.gameObject.GetComponent<CollisionEvents>().OnTriggerEnterEvent += Sun_RetractTurretRightTrigger_OnTriggerEnterEvent;
    }

    void OnDestroy()
    {
        // The referenced object may already be gone at teardown, so the lookup only runs while it
        // still exists.
        if (trigger_ref.gameObject)
        {
            trigger_ref.gameObject.GetComponent<CollisionEvents>().OnTriggerEnterEvent -= Sun_RetractTurretRightTrigger_OnTriggerEnterEvent;
        }
    }

    void Sun_RetractTurretRightTrigger_OnTriggerEnterEvent(Collider coll)
    {
        // The flag is never cleared, so the translater is told only once.
        if (retractCannonWhenPossible) return;

        if (coll == Globals.player.collider)
        {
            retractCannonWhenPossible = true;
            orbTurretTranslater.SetReadyCloseToTrue();
        }
    }
}
