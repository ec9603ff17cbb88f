/*
 * Records when particles enter and exit triggers, keyed by their randomSeed. LateUpdate adds
 * gravity to every particle that has an exit record. Initialize runs from OnEnable and must size
 * the buffers and dictionaries before LateUpdate or the trigger callback uses them.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ParticleCollisionTest : MonoBehaviour {

    /// <summary>
    /// These start empty and are replaced in Initialize by lists presized to maxParticles.
    /// </summary>
    List<ParticleSystem.Particle> inside = new List<ParticleSystem.Particle>();
    List<ParticleSystem.Particle> outside = new List<ParticleSystem.Particle>();
    List<ParticleSystem.Particle> enter = new List<ParticleSystem.Particle>();
    List<ParticleSystem.Particle> exit = new List<ParticleSystem.Particle>();
    List<ParticleCollisionEvent> collisions = new List<ParticleCollisionEvent>();

    public Transform plane;
    public float dither;

    ParticleSystem particleSystem;
    ParticleSystem.Particle[] particles;
    /// <summary>
    /// Both maps hold realtimeSinceStartup of a particle's latest event; repeat events overwrite
    /// the value, and nothing here removes entries.
    /// </summary>
    Dictionary<uint, float> enterTime;
    Dictionary<uint, float> exitTime;

    void Initialize() {

        particleSystem = GetComponent<ParticleSystem>();
        // The array is sized to maxParticles so GetParticles can fill it with every live particle.
        particles = new ParticleSystem.Particle[particleSystem.main.maxParticles];
        inside = new List<ParticleSystem.Particle>(particleSystem.main.maxParticles);
        outside = new List<ParticleSystem.Particle>(particleSystem.main.maxParticles);
        enter = new List<ParticleSystem.Particle>(particleSystem.main.maxParticles);
        exit = new List<ParticleSystem.Particle>(particleSystem.main.maxParticles);
        collisions = new List<ParticleCollisionEvent>(particleSystem.main.maxParticles);

        enterTime = new Dictionary<uint, float>(particleSystem.main.maxParticles);
        exitTime = new Dictionary<uint, float>(particleSystem.main.maxParticles);

    }

    void OnEnable() {

        Initialize();

    }

    void LateUpdate() {

        // Only the first count entries hold live particles; the rest are left untouched.
        int count = particleSystem.GetParticles(particles);

        for (int i = 0; i < count; i++) {

            particles[i] = ParticleUpdate(particles[i]);

        }

        // Particle is a struct, so the edits made on copies take effect only when written back
        // here.
        particleSystem.SetParticles(particles, count);

    }

    void OnParticleTrigger() {

        // These locals shadow the list fields and hold counts of entering and exiting particles.
        int inside = particleSystem.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);
        int outside = particleSystem.GetTriggerParticles(ParticleSystemTriggerEventType.Exit, exit);

        for (int i = 0; i < inside; i++) {

            ParticleEnter(enter[i]);

        }

        for (int i = 0; i < outside; i++) {

            ParticleExit(exit[i]);

        }

        particleSystem.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);
        particleSystem.SetTriggerParticles(ParticleSystemTriggerEventType.Exit, exit);

    }

    void OnParticleCollision(GameObject other) {

        // Fills collisions with this frame's events against other and returns how many there are.
        int count = particleSystem.GetCollisionEvents(other, collisions);

        for (int i = 0; i < count; i++) {

            ParticleCollision(collisions[i]);

        }

    }

    ParticleSystem.Particle ParticleUpdate(ParticleSystem.Particle particle) {

        // Per-frame velocity change: gravity (0,-9.81,0) at deltaTime 0.02 adds about -0.196 to y.
        Vector3 gravity = Physics.gravity * Time.deltaTime;
        // Only particles that have ever exited a trigger start falling; all others keep their
        // velocity.
        particle.velocity += exitTime.ContainsKey(particle.randomSeed) ? gravity : Vector3.zero;

        return particle;

    }

    /// <summary>
    /// ParticleInside and ParticleOutside return the particle unchanged.
    /// </summary>
    ParticleSystem.Particle ParticleInside(ParticleSystem.Particle particle) {

        return particle;

    }

    ParticleSystem.Particle ParticleOutside(ParticleSystem.Particle particle) {

        return particle;

    }

    ParticleSystem.Particle ParticleEnter(ParticleSystem.Particle particle) {

        enterTime[particle.randomSeed] = Time.realtimeSinceStartup;

        return particle;

    }

    ParticleSystem.Particle ParticleExit(ParticleSystem.Particle particle) {

        exitTime[particle.randomSeed] = Time.realtimeSinceStartup;

        return particle;

    }

    void ParticleCollision(ParticleCollisionEvent particle) {
    }

}
