/*
 * Blends per-channel global audio parameter values from a world default and the zones registered
 * through AddZone and RemoveZone. Update writes the blended values each frame while this mixer's
 * universe is the current one and no override is set. Init sizes the working arrays to
 * parameterChannels and binds each channel; it runs from Start or from the first AddZone. Channel
 * i reads index i of worldParameterPreset and of each zone's parameterPreset, so those lists need
 * at least as many entries as parameterChannels.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class AudioParameterZoneMixer : UniverseBehaviour
{
    [SerializeField]
    [Header("Boxes Visibility")]
    private bool alwaysDrawAllBoxes;

    public bool debugMe;

    [Space(20)]
    public List<ParameterChannel> parameterChannels;

    /// <summary>
    /// Zones that currently contribute to the mix; AddZone keeps it free of duplicates.
    /// </summary>
    private List<AudioParameterZone> _activeParameterZones = new();

    /// <summary>
    /// Per-channel scratch buffers rebuilt on every mix: the largest additive value and the largest
    /// subtractive value seen.
    /// </summary>
    private float[] _additiveMix;
    private float[] _subtractiveMix;

    [HideInInspector]
    public float[] finalMix;

    [HideInInspector]
    public int numberOfZonesInWorld;

    [HideInInspector]
    public int numberOfActiveZones;

    private int                                _worldPresetCount;
    [HideInInspector]
    public  List<AudioParameterZone.AudioParameterPresetSetting> worldParameterPreset;

    private AudioUniverseController _audioUniverseController;
    private Universe                _parentUniverse;

    /// <summary>
    /// While true, Update writes nothing, so values pushed by the Force methods stay in place.
    /// </summary>
    private bool isBeingOverridden;
    private bool hasBeenInitialized;

    [HideInInspector]
    public bool showDefaultsMixer = true;

    private bool _isInThisUniverse;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        // AddZone may already have run Init, and a second run would replace the active zone list
        // and drop the zones just added.
        if (hasBeenInitialized)
        {
            return;
        }
        Init();
    }

    private void Init()
    {
        _audioUniverseController = GetComponentInParent<AudioUniverseController>();

        _isInThisUniverse = Globals.warpManager.GetCurrentUniverse() == _audioUniverseController.GetUniverse();

        // One slot per channel in all three arrays; every mixing loop runs to this count.
        _worldPresetCount = parameterChannels.Count;
        _additiveMix      = new float[_worldPresetCount];
        _subtractiveMix   = new float[_worldPresetCount];
        finalMix          = new float[_worldPresetCount];
        foreach (ParameterChannel channel in parameterChannels)
        {
            channel.Setup();
        }

        _activeParameterZones = new List<AudioParameterZone>();

        hasBeenInitialized = true;

        if (debugMe)
            Debug.Log("Audio Debug: Finished initializing AudioParameterZoneMixer");
    }

    /// <summary>
    /// Editor hook that copies the inspector toggle onto every child zone so that all boxes show or
    /// hide together.
    /// </summary>
    private void OnValidate()
    {
        foreach (var zone in GetComponentsInChildren<AudioParameterZone>())
        {
            zone.alwaysDrawGizmo              = alwaysDrawAllBoxes;
        }
    }

    private void Update()
    {
        Universe currentLoadedUniverse = Globals.warpManager.GetCurrentUniverse();
        Universe thisUniverse = _audioUniverseController.GetUniverse();

        _isInThisUniverse = currentLoadedUniverse == thisUniverse;
        if (!_isInThisUniverse)
        {
            return;
        }

        if (isBeingOverridden)
        {
            return;
        }

        // Start each additive channel from the world default and each subtractive channel from
        // zero, so zones can only raise either side.
        for (int i = 0; i < _worldPresetCount; i++)
        {
            _additiveMix[i]    = worldParameterPreset[i].parameterValue;
            _subtractiveMix[i] = 0;
            finalMix[i]        = 0;
        }

        // Each side keeps its strongest contribution rather than a sum. Example: world 0.2, an
        // additive zone of 0.8 at mix 0.5 gives 0.4, and a subtractive zone of 0.6 at mix 1 gives
        // 0.6. The result is 0.4 - 0.6 = -0.2, which SetValue clamps to 0.
        foreach (AudioParameterZone parameterZone in _activeParameterZones)
        {
            for (int i = 0; i < _worldPresetCount; i++)
            {
                bool  subtractive = parameterZone.parameterPreset[i].subtractive;
                float mixValue    = parameterZone.parameterPreset[i].parameterValue * parameterZone.GetMixValue();

                if (!subtractive && mixValue > _additiveMix[i])
                {
                    _additiveMix[i] = mixValue;
                }

                if (subtractive && mixValue > _subtractiveMix[i])
                {
                    _subtractiveMix[i] = mixValue;
                }
            }
        }

        for (int i = 0; i < _worldPresetCount; i++)
        {
            finalMix[i] = _additiveMix[i] - _subtractiveMix[i];
            parameterChannels[i].SetValue(finalMix[i]);
        }
    }

    /// <summary>
    /// Ignores zones that are not in the list and refreshes the inspector counter either way.
    /// </summary>
    public void RemoveZone(AudioParameterZone parameterZone)
    {
        if (_activeParameterZones.Contains(parameterZone))
        {
            _activeParameterZones.Remove(parameterZone);
        }
        numberOfActiveZones = _activeParameterZones.Count;

        if (debugMe)
            Debug.Log("Audio Debug: Finished Removing Zone!");
    }

    public void AddZone(AudioParameterZone parameterZone)
    {
        if (_activeParameterZones == null)
        {
            _activeParameterZones = new List<AudioParameterZone>();
        }

        // Init must run before the add, because Init replaces the active list with an empty one.
        if (!hasBeenInitialized)
        {
            Init();
        }

        if (!_activeParameterZones.Contains(parameterZone))
        {
            _activeParameterZones.Add(parameterZone);
        }

        if (debugMe)
            Debug.Log("Audio Debug: Finished Adding Zone!");

        numberOfActiveZones = _activeParameterZones.Count;
    }

    /// <summary>
    /// Applies one zone at full weight, ignoring its mix value, and only when this mixer's universe
    /// is not the current one. It uses Update's max-then-subtract rule with the world default as
    /// the floor.
    /// </summary>
    public void ForceApplyZoneSettings(AudioParameterZone forcedParameterZone)
    {
        if (_isInThisUniverse)
        {
            return;
        }

        for (int i = 0; i < _worldPresetCount; i++)
        {
            _additiveMix[i]    = worldParameterPreset[i].parameterValue;
            _subtractiveMix[i] = 0;
            finalMix[i]        = 0;
        }

        for (int i = 0; i < _worldPresetCount; i++)
        {
            bool  subtractive = forcedParameterZone.parameterPreset[i].subtractive;
            float mixValue    = forcedParameterZone.parameterPreset[i].parameterValue;

            if (!subtractive && mixValue > _additiveMix[i])
            {
                _additiveMix[i] = mixValue;
            }

            if (subtractive && mixValue > _subtractiveMix[i])
            {
                _subtractiveMix[i] = mixValue;
            }
        }

        for (int i = 0; i < _worldPresetCount; i++)
        {
            finalMix[i] = _additiveMix[i] - _subtractiveMix[i];
            parameterChannels[i].SetValue(finalMix[i]);
        }
    }

    /// <summary>
    /// Writes the world default to every channel, with no universe or override check.
    /// </summary>
    public void ForceApplyDefaultSettings()
    {
        for (int i = 0; i < _worldPresetCount; i++)
        {
            parameterChannels[i].SetValue(worldParameterPreset[i].parameterValue);
        }
    }

    public string EditorInfo()
    {
        Universe currentLoadedUniverse = Globals.warpManager.GetCurrentUniverse();
        Universe cachedUniverse        = _audioUniverseController.GetUniverse();

        var result = $"WarpManager.GetCurrentUniverse: {currentLoadedUniverse}\n" +
                     $"cached AudioUniverseController universe: {cachedUniverse}";
        return result;
    }

    public void SetOverrideState(bool state)
    {
        isBeingOverridden = state;
    }

    public bool GetOverrideState()
    {
        return isBeingOverridden;
    }

    /// <summary>
    /// Binds one global audio parameter by name. Setup must run before SetValue, which clamps its
    /// input to the 0 to 1 range.
    /// </summary>
    [Serializable]
    public class ParameterChannel
    {
        [ParamRef]
        public string parameterName;

        private AudioParameterGlobal _audioParameter;

        public ParameterChannel(string parameterName)
        {
            this.parameterName = parameterName;
        }

        public void Setup()
        {
            _audioParameter = AudioGlobals.instance.system.GetGlobalParameter(parameterName);
        }

        public void SetValue(float v)
        {
            _audioParameter.Set(Mathf.Clamp01(v));
        }
    }
}
