using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Query data for individual graphic features
/// Or allow switching them on/off at runtime
/// </summary>
public class GraphicFeaturesManager : MonoBehaviour
{
    /// <summary>
    /// The instance.
    /// </summary>
    private static GraphicFeaturesManager _instance;

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>
    /// The instance.
    /// </value>
    public static GraphicFeaturesManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// All particles.
    /// </summary>
    private List<ParticleSystem> _allParticleSystems;

    /// <summary>
    /// Gets all particles.
    /// </summary>
    /// <value>
    /// All particles.
    /// </value>
    public List<ParticleSystem> AllParticles
    {
        get { return _allParticleSystems; }
    }

    /// <summary>
    /// All renderers.
    /// </summary>
    private List<Renderer> _allRenderers;

    /// <summary>
    /// Gets all renderers.
    /// </summary>
    /// <value>
    /// All renderers.
    /// </value>
    public List<Renderer> AllRenderers
    {
        get { return _allRenderers; }
    }

    /// <summary>
    /// All animators.
    /// </summary>
    private List<Animator> _allAnimators;

    /// <summary>
    /// Gets all animators.
    /// </summary>
    /// <value>
    /// All animators.
    /// </value>
    public List<Animator> AllAnimators
    {
        get { return _allAnimators; }
    }

    /// <summary>
    /// Indicate to show/hide the info panel
    /// </summary>
    public bool ShowInfo;

    // Use this for initialization
    void Awake()
    {
        // Last constructed wins; InstantiateManager only creates one when none exists.
        _instance = this;

        // Keeps this component asleep until the scene set has finished loading, so scans see every
        // object.
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    /// <summary>
    /// Instances the manager.
    /// </summary>
    public static void InstantiateManager()
    {
        if (_instance != null)
        {
            return;
        }

        GameObject obj = new GameObject("GraphicFeaturesManager");
        _instance      = obj.AddComponent<GraphicFeaturesManager>();
    }

    /// <summary>
    /// Call it when you know that there were changes to the particle effects.
    /// </summary>
    public void RescanParticles()
    {
        _allParticleSystems = RescanObjects<ParticleSystem>();
    }

    /// <summary>
    /// Rescans the renderers.
    /// </summary>
    public void RescanRenderers()
    {
        _allRenderers = RescanObjects<Renderer>();
    }

    /// <summary>
    /// Rescans the animators.
    /// </summary>
    public void RescanAnimators()
    {
        _allAnimators = RescanObjects<Animator>();
    }

    /// <summary>
    /// Rescans the objects.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns> </returns>
    private List<T> RescanObjects<T>() where T : Component
    {
        // The true argument includes inactive objects, so systems that are switched off are still
        // counted and can be re-enabled.
        return new List<T>(FindObjectsOfType<T>(true));
    }

    /// <summary>
    /// Used to cache the data for the onGUI method.
    /// </summary>
    private struct DisplayData
    {
        internal int TotalCount;
        internal int ActiveCount;
        internal int NoiseActiveCount;
        internal int ActiveAndSimulatingCount;
        internal int NoiseActiveAndSimulatingCount;
    }

    /// <summary>
    /// The display data.
    /// </summary>
    private DisplayData _displayData;

    /// <summary>
    /// Update the data.
    /// </summary>
    void Update()
    {
        if (!ShowInfo)
        {
            return;
        }

        RefreshData();
    }

    /// <summary>
    /// Shows the data.
    /// </summary>
    void OnGUI()
    {
        if (!ShowInfo)
        {
            return;
        }

        if (GUILayout.Button("Refresh"))
        {
            RescanParticles();
            RefreshData();
        }

        GUILayout.Label("Total Particles:" + _displayData.TotalCount);
        GUILayout.Label("Active:" + _displayData.ActiveCount);
        GUILayout.Label("Active w/ Noise:" + _displayData.NoiseActiveCount);
        GUILayout.Label("Active & Simulating:" + _displayData.ActiveAndSimulatingCount);
        GUILayout.Label("Active & Simulating w/ Noise:" + _displayData.NoiseActiveAndSimulatingCount);
    }

    /// <summary>
    /// Indicate if particle noise is enabled or not.
    /// </summary>
    private bool _isNoiseEnabled = true;

    /// <summary>
    /// Switches on/off all particle noises.
    /// </summary>
    [ContextMenu("Toggle Noise Particles")]
    public void ToggleNoiseParticles()
    {
        // Applies the flipped state before storing it; the list is scanned on first use if needed.
        SetNoiseParticlesEnabled(!_isNoiseEnabled);
        _isNoiseEnabled = !_isNoiseEnabled;
    }

    /// <summary>
    /// Switches on/off all particle noises.
    /// </summary>
    /// <param name="enabled"> Should the noise be toggled? </param>
    public void SetNoiseParticlesEnabled(bool enabled)
    {
        if (_allParticleSystems == null)
        {
            RescanParticles();
        }

        // Iterates backwards so RemoveAt does not skip the next element.
        for (int i = _allParticleSystems.Count - 1; i >= 0; i--)
        {
            ParticleSystem ps = _allParticleSystems[i];
            if (!ps)
            {
                //remove destroyed particle systems
                _allParticleSystems.RemoveAt(i);
                continue;
            }

            // Only systems with the noise module are toggled, and only when their active state
            // differs, so other particles are left alone.
            if (!ps.noise.enabled || ps.gameObject.activeInHierarchy == enabled)
            {
                continue;
            }

            ps.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Sort all data for rendering
    /// </summary>
    void RefreshData()
    {
        // Scans lazily on first use, so the overlay works without an explicit rescan call.
        if (_allParticleSystems == null)
        {
            RescanParticles();
        }

        _displayData = new DisplayData();
        for (int i = _allParticleSystems.Count - 1; i >= 0; i--)
        {
            ParticleSystem ps = _allParticleSystems[i];
            if (!ps)
            {
                _allParticleSystems.RemoveAt(i);
                continue;
            }

            _displayData.TotalCount++;
            // The counts nest: total, then active in hierarchy, then active and playing; each
            // noise count is a subset of the count above it.
            if (!ps.gameObject.activeInHierarchy)
            {
                continue;
            }

            _displayData.ActiveCount++;
            if (ps.noise.enabled)
            {
                _displayData.NoiseActiveCount++;
            }

            if (!ps.isPlaying)
            {
                continue;
            }

            _displayData.ActiveAndSimulatingCount++;
            if (ps.noise.enabled)
            {
                _displayData.NoiseActiveAndSimulatingCount++;
            }
        }
    }
}
