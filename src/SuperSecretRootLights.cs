/*
 * Lights a lamp that follows the player while they are inside a trigger volume, and fades it out
 * after they leave. Trigger events set a flag that Update reads each frame.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class SuperSecretRootLights : MonoBehaviour
{
    public CollisionEvents trigger;

    bool _playerInTrigger;

    [FormerlySerializedAs("lightTransform")] public Light thisLight;

    public Vector3 lightOffSet;

    public float lightIntensity;

    void Start()
    {
        trigger.OnTriggerEnterEvent += TriggerOnTriggerEnter;
        trigger.OnTriggerExitEvent += TriggerOnTriggerExit;
    }

    private void TriggerOnTriggerEnter(Collider coll)
    {
        if (coll != Globals.player.collider)
            return;

        _playerInTrigger = true;
    }

    private void TriggerOnTriggerExit(Collider coll)
    {
        if (coll != Globals.player.collider)
            return;

        _playerInTrigger = false;
    }

    void Update()
    {
        // Fades at 12 intensity units per second toward the target, so going from 6 to zero takes
        // half a second.
        thisLight.intensity = Mathf.MoveTowards(thisLight.intensity, _playerInTrigger ? lightIntensity : 0f, Time.deltaTime * 12f);

        if (_playerInTrigger)
        {
            thisLight.transform.position = Globals.player.orbCarryTransform.position + lightOffSet;
        }

        // The light stays enabled while it fades out so the decay is visible, and it turns off
        // once intensity reaches zero.
        thisLight.enabled = _playerInTrigger || thisLight.intensity > 0f;
    }
}
