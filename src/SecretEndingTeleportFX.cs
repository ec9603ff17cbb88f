/*
 * Play clones this whole GameObject under space, keeping its world pose, and restarts the clone's
 * particle systems. Only the clone gets isPlaying set, so the original stays idle and can be
 * played again. Each clone follows the camera at the offset it had when spawned, and destroys
 * itself after lifetime seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class SecretEndingTeleportFX : MonoBehaviour
{
    [SerializeField] private ParticleSystem[] particles = default;
    [SerializeField] private Transform camera = default;
    [SerializeField] private Transform space = default;
    [SerializeField, Min(0)] private float lifetime = 10;

    private List<GameObject> _instances = new List<GameObject>();

    private bool isPlaying;
    private Vector3 cameraOffset;
    private float timeAlive;


    public void Play()
    {
        var obj = Instantiate(gameObject, transform.parent);
        obj.transform.SetParent(space, true);
        obj.transform.name += " (Instance)";
        _instances.Add(obj);

        var behavior = obj.GetComponent<SecretEndingTeleportFX>();
        behavior.isPlaying = true;
        behavior.cameraOffset = obj.transform.position - camera.position;

        // Uses the clone's particle list, which Instantiate points at the clone's own particle
        // systems.
        foreach (var particle in behavior.particles)
        {
            particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            particle.Play(true);
        }
    }
    
    
    private void LateUpdate()
    {
        if (!isPlaying) return;

        timeAlive += Time.deltaTime;

        // The offset is a plain position delta, so the clone moves with the camera but does not
        // turn with it.
        transform.position = camera.position + cameraOffset;

        if (timeAlive > lifetime)
        {
            Destroy(gameObject);
        }
    }
}
