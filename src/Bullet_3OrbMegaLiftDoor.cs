/*
 * Darkens every renderer in the light groups at start and, once TurnOnLights is called, relights
 * them in a timed cascade using colors read from the first group's first renderer. Start must run
 * before the cascade, because it allocates the per-light flags that UpdateLights reads. OpenDoor
 * plays the door animation separately.
 */
using System.Linq;
using UnityEngine;

public class Bullet_3OrbMegaLiftDoor : MonoBehaviour
{
    [System.Serializable]
    private class LightGroup
    {
        public Renderer[] renderers;
        [System.NonSerialized] public bool[] enabled;
    }

    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    
    public Animator doorAnimator;
    [SerializeField] private LightGroup[] lightGroups;
    [SerializeField] private Color lightOffColor = Color.black;
    
    private Color _initialBaseColor;
    private Color _initialEmissionColor;
    
    private bool _turnOnLights;
    private float _turnOnLightsTimer;

    private int lightCount;
    private int totalLights;

    private void Start()
    {
        // Every light is later restored to this one renderer's colors.
        _initialBaseColor = lightGroups[0].renderers[0].material.GetColor(BaseColor);
        _initialEmissionColor = lightGroups[0].renderers[0].material.GetColor(EmissionColor);
        
        // Turn off lights
        foreach (LightGroup group in lightGroups)
        {
            // One flag per renderer, all false, so each light is counted only once.
            group.enabled = new bool[group.renderers.Length];
            foreach (Renderer renderer in group.renderers)
            {
                renderer.material.SetColor(BaseColor, lightOffColor);
                renderer.material.SetColor(EmissionColor, lightOffColor);
            }
        }
    }

    private void Update()
    {
        if (_turnOnLights)
        {
            UpdateLights();
        }
    }

    private void UpdateLights()
    {
        _turnOnLightsTimer += Time.deltaTime;

        for (int i = 0; i < lightGroups.Length; i++)
        {
            // Groups start 0.3 s apart and lights within a group 0.1 s apart; for example, group
            // 2's light j = 3 turns on once the timer reaches 0.6 + 0.3 = 0.9 s.
            float groupTimer = _turnOnLightsTimer - i * 0.3f;
            if (groupTimer < 0)
            {
                continue;
            }

            // Turn on all lights
            for (int j = 0; j < lightGroups[i].renderers.Length; j++)
            {
                if (!lightGroups[i].enabled[j] && !(groupTimer < j * 0.1f))
                {
                    lightGroups[i].renderers[j].material.SetColor(BaseColor, _initialBaseColor);
                    lightGroups[i].renderers[j].material.SetColor(EmissionColor, _initialEmissionColor);
                    lightGroups[i].enabled[j] = true;
                    lightCount++;
                }
            }
        }

        // Ends per-frame updates once every renderer counted by TurnOnLights is lit.
        if (lightCount == totalLights)
        {
            _turnOnLights = false;
        }
    }

    public void TurnOnLights()
    {
        lightCount = 0;
        // Counts renderers across all groups as the target UpdateLights stops at.
        totalLights = lightGroups.SelectMany(group => group.renderers).Count();
        
        _turnOnLights = true;
    }
    
    public void OpenDoor()
    {
        // Starts the animation regardless of the light cascade.
        doorAnimator.Play("OrganicHatch@Open");
    }
}
