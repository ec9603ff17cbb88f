/*
 * Picks the current footstep surface on each update and writes it into FMOD parameters on an audio
 * source. Water from the global ripple effect wins first, then the detector's result, then the
 * current universe's default. Depending on useNewFootstepSystem it either sets one labelled
 * material_type parameter or sets per-material parameters to 1 or 0, and it fires
 * materialChangeEvent when the choice changes. Parameters are created lazily once the source
 * reports ready.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using UnityEngine;

public class AudioMaterialSelector : MonoBehaviour
{
  [Serializable]
  public class MaterialParameter
  {
    public AudioMaterial.Material material;
    public string parameterName;

    [NonSerialized]
    public AudioParameter param;
  }

  public bool useNewFootstepSystem;

  // Public members
  [Header("Parameters")]
  public MaterialParameter[] materialParameters;
  [Range(-0.2f, 0.2f)]
  public float waterLevelOffset;
  public bool setWaterDepthParam;

  [Header("Detector")]
  public AudioMaterialDetector detector;
  public AudioParameter paramWaterDepth;
  AudioParameter paramMaterialType;
  public GuidReference guidRefDetector;

  [Header("Events")]
  public UniverseEvent materialChangeEvent;
  // Privates
  AudioMaterial.Material m_LastMaterial;
  bool isInitialized;

  const string paramWaterName = "water_depth";
  const string paramMaterialTypeName = "material_type";

  // Methods
  public void Init(AudioSourceController asc)
  {
    // When a GUID reference is assigned, its detector replaces any detector set in the inspector.
    if (guidRefDetector != null)
    {
      GameObject go = guidRefDetector.gameObject;
      detector = go.GetComponent<AudioMaterialDetector>();
    }
  }

  public void UpdateParameters(AudioSourceController asc, EventInstance instance)
  {
    AudioMaterial.Material material = AudioMaterial.Material.Unknown;
    AudioGlobals globals = AudioGlobals.instance;


    // Until the source is ready nothing is updated, and this check repeats on every call.
    if(!isInitialized)
      LazyInit(asc);
    if (!isInitialized)
      return;

    float waterDepth;
    if (GetWaterDepth(out waterDepth))
    {
      // Here depth is the world-space distance of the detector below the offset surface, always
      // greater than zero.
      paramWaterDepth.Set(waterDepth);
      material = AudioMaterial.Material.Water;
    }
    else
    {
      material = detector.GetCurrentMaterial();

      // Detector can also detect water - if this is the case, use the detector's depth
      if (material == AudioMaterial.Material.Water)
      {
        paramWaterDepth.Set(detector.GetLocalWaterDepth());
      }

      if (material == AudioMaterial.Material.Unknown)
      {
        // With AudioGlobals present but no universe controller, the material stays Unknown; Dirt
        // is used only when AudioGlobals itself is missing.
        if (globals != null)
        {
          // If detector couldn't find a material to respond to, use the current universe's
          // default.
          if (AudioGlobals.instance.GetCurrentAudioUniverseController() != null)
          {
            material = AudioGlobals.instance.GetCurrentAudioUniverseController().defaultMaterial;
          }
        }
        else
        {
          material = AudioMaterial.Material.Dirt;
        }
      }
    }

    // Fade the currently selected material param to 1, others to 0
    for (int i = 0, imax = materialParameters.Length; i < imax; ++i)
    {
      MaterialParameter param = materialParameters[i];

      float paramValue = 0;
      if (param.material == material)
      {
        paramValue = 1;
      }

      if (useNewFootstepSystem)
      {
        // The label is the matching entry's parameterName; if several entries share the material,
        // the last one set wins.
        if (paramValue > 0.5f)
        {
          paramMaterialType.SetByLabel(materialParameters[i].parameterName);
        }
      }
      else
      {
        // Slow fade should ideally be controlled inside FMOD
        param.param.Set(paramValue);
      }
    }

    // m_LastMaterial starts as Unknown, so the first non-Unknown result also fires the event.
    if (m_LastMaterial != material)
    {
      UniverseEvent.Trigger(materialChangeEvent, this);
      m_LastMaterial = material;
    }
  }

  void LazyInit(AudioSourceController asc)
  {
    if (!asc.isReady)
      return;

    // Per-material parameters exist only for the older system; the water and material_type
    // parameters are created in both modes.
    if (!useNewFootstepSystem)
    {
      for (int i = 0, imax = materialParameters.Length; i < imax; ++i)
      {
        MaterialParameter param = materialParameters[i];
        param.param = new AudioParameter(asc, param.parameterName, this);
      }
    }

    paramWaterDepth = new AudioParameter(asc, paramWaterName, this);
    paramMaterialType = new AudioParameter(asc, paramMaterialTypeName, this);

    isInitialized = true;
  }

  bool GetWaterDepth(out float depth)
  {
    WaterRipplesFx fx = Globals.waterRipplesFx;

    if (fx != null)
    {
      if (fx.areParticlesOn)
      {
        float waterSurfaceYCoord = fx.GetWaterLevelY() + waterLevelOffset;
        float player2DYcoord = detector.transform.position.y;
        depth = waterSurfaceYCoord - player2DYcoord;
        // Returns true only while the offset water surface is above the detector; when the ripple
        // effect is absent or its particles are off, depth is 0 and the result is false.
        return depth > 0;
      }
      else
      {
        depth = 0;
        return false;
      }
    }
    else
    {
      depth = 0;
      return false;
    }
  }

  public MaterialParameter[] GetMaterialParams()
  {
    return materialParameters;
  }
}
