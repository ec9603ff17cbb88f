/*
 * Plays or stops a set of particle systems, including their children, when the pressure plate goes
 * down or up. Start subscribes to the plate and OnDestroy unsubscribes, and both are skipped when
 * no plate is assigned.
 */
using UnityEngine;

public class OnPressurePlate : MonoBehaviour
{
    [SerializeField] private PressurePlateInteractive pressurePlate;
    [SerializeField] private ParticleSystem[] particles;
    [Space]
    [SerializeField] private bool enableParticlesOnDown = true;
    [SerializeField] private bool enableParticlesOnUp = false;

    private void Start()
    {
        if(pressurePlate != null)
        {
            pressurePlate.plateDown += OnPlateDown;
            pressurePlate.plateUp += OnPlateUp;
        }
    }

    private void OnDestroy()
    {
        if(pressurePlate != null)
        {
            pressurePlate.plateDown -= OnPlateDown;
            pressurePlate.plateUp -= OnPlateUp;
        }
    }

    private void OnPlateDown()
    {
        foreach(ParticleSystem particle in particles)
        {
            // Each event applies one setting to every system. By default, down plays them and up
            // stops them.
            if(enableParticlesOnDown)
                particle.Play(true);
            else
                particle.Stop(true);
        }
    }

    private void OnPlateUp()
    {
        foreach(ParticleSystem particle in particles)
        {
            if(enableParticlesOnUp)
                particle.Play(true);
            else
                particle.Stop(true);
        }
    }
}
