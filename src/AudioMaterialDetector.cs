/*
 * Finds which audio surface material sits under this object by overlapping a small sphere with
 * every collider, including triggers, and ranking the enabled AudioMaterial components it touches.
 * GetCurrentMaterial runs the detection at most once per frame and caches the result, so several
 * callers in one frame share one physics query. Surfaces marked onlyBelowLevel also update a 0..1
 * water depth, read through GetLocalWaterDepth.
 */
using UnityEngine;

public class AudioMaterialDetector : UniverseBehaviour
{
  public enum CastType
  {
    SphereCast,
    OverlapSphere,
  };

  const float maxDistance = 1f;

  const int raycastMask = ~0; // Hit everything. Ignored layers are handled in colliders[].
  const CastType castType = CastType.OverlapSphere;
  static float radius = 0.2f;
  [ReadOnly]
  public AudioMaterial.Material lastDetectedMaterial;

  RaycastHit[] raycastHits = new RaycastHit[32];
  /// <summary>
  /// Buffer for the overlap query; when more than 32 colliders touch the sphere, the rest are
  /// dropped.
  /// </summary>
  Collider[] colliders = new Collider[32];

  int lastDetectionFrame = -1;

  public float maxWaterDepth = 0.5f;
  float waterDepth;

  void Start()
  {
    // The negated test also catches zero, negative and NaN values, which keeps the later division
    // by maxWaterDepth finite.
    if (!(maxWaterDepth > 0))
      maxWaterDepth = 0.5f;
  }

  public AudioMaterial.Material GetCurrentMaterial()
  {
    int currentFrame = Time.frameCount;

    // Time.frameCount is the cache key; lastDetectionFrame starts at -1, so the first call always
    // detects.
    if (lastDetectionFrame == currentFrame)
    {
      // If the detector just ran on this frame, then return that
      return lastDetectedMaterial;
    }
    else
    {
      lastDetectedMaterial = DetectMaterial();
      lastDetectionFrame = Time.frameCount;
      return lastDetectedMaterial;
    }
  }

  public float GetLocalWaterDepth() { return waterDepth; }

  AudioMaterial.Material DetectMaterial()
  {
    // Each detectioon mode has its merits!
    // Simple sphere cast works, but does not ignore colliders inside walls
    // Two-stage sphere cast from each corner fans out and rejects colliders inside walls
    // Sphere overlap has no false negatives, but self-intersects frequently.

    AudioMaterial.Material newMaterial = AudioMaterial.Material.Unknown;

    Vector3 detectorPosition = transform.position;

    float detectorPositionY = detectorPosition.y;

    int count = 0;

    count = Physics.OverlapSphereNonAlloc(detectorPosition, radius,
      colliders, raycastMask, QueryTriggerInteraction.Collide);

    AudioMaterial borderMaterial = null;
    AudioMaterial borderTriggerMaterial = null;
    AudioMaterial triggerMaterial = null;
    AudioMaterial normalMaterial = null;

    for (int i = 0; i < count; ++i)
    {
      Collider onCol = colliders[i];
      AudioMaterial mat = onCol.GetComponentNoAlloc<AudioMaterial>();

      if (mat != null && mat.materialEnabled)
      {
        if (mat.onlyBelowLevel)
        {
          float l = mat.GetLevelWorldSpace();

          // The surface only counts while the detector is at or below its level.
          if (detectorPositionY > l)
          {
            continue;
          }

          waterDepth = 0;
          // Depth is measured from the player's position, not the detector's, then scaled to 0..1.
          // For example, level 10, player at 9.8 and maxWaterDepth 0.5 give 0.2 / 0.5 = 0.4. If no
          // such surface is touched, the previous depth remains.
          waterDepth = mat.GetLevelWorldSpace() - Globals.player.transform.position.y;
          waterDepth = Mathf.Clamp(waterDepth, 0, maxWaterDepth);
          waterDepth /= maxWaterDepth;
        }

        // Within each category a later collider replaces an earlier one, while a high-priority
        // trigger ends the scan at once.
        if (mat.highPriority)
        {
          if (onCol.isTrigger)
          {
            borderTriggerMaterial = mat;
            break;
          }
          else
          {
            borderMaterial = mat;
          }
        }
        else if (onCol.isTrigger)
        {
          triggerMaterial = mat;
        }
        else
        {
          normalMaterial = mat;
        }
      }
    }

    // Precedence is high-priority trigger, then high-priority solid, then ordinary trigger, then
    // ordinary solid, else Unknown.
    if (borderTriggerMaterial != null)
    {
      newMaterial = borderTriggerMaterial.material;
    }
    else if (borderMaterial != null)
    {
      newMaterial = borderMaterial.material;
    }
    else if (triggerMaterial != null)
    {
      newMaterial = triggerMaterial.material;
    }
    else if (normalMaterial != null)
    {
      newMaterial = normalMaterial.material;
    }
    else
    {
      newMaterial = AudioMaterial.Material.Unknown;
    }

    return newMaterial;
  }
}
