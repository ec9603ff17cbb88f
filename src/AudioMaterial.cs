using UnityEngine;

/// <summary>
/// Tags a collider with a footstep material for AudioMaterialDetector.
/// </summary>
public class AudioMaterial : MonoBehaviour
{
  public enum Material
  {
    Unknown,
    Dirt,
    Concrete,
    Metal,
    Mud,
    Transversium,
    /// <summary>
    /// Values are matched to FMOD labels or parameters by name, so reordering or renaming must stay
    /// in step with the sound banks.
    /// </summary>
    Water,  // Water enum will be *set by* the material selector, not the material
    Rock,  // Sound bank files must use an existing material in their detection/selection process (in this case, material_type is used)
    WarpLiquid,
    Sand,
    ThinMetal,
    WormFloor,
    RetractableBridge,  // Retractable Bridge mechanical sounds, not footsteps
    Spongy,
  }

  public Material material;
  public bool highPriority; // When detecting, we break early if a high-priority material is selected
  public bool materialEnabled = true;  // If false, AudioMaterial is ignored by detector

  [Header("Only below level")]
  public bool onlyBelowLevel; // Setting will be ignored by AudioMaterialSelector (nothing it can determine based on this)
  [HelpBox("When enabled, Material only applies when player pos is below AudioMaterial Collider center. Collider is assumed to be static. Level offset is in world space coordinates.",HelpBoxMessageType.None)]
  public float levelOffset;
  float levelWorldSpace; // onlyBelowLevel, in world space coordinates

  /// <summary>
  /// The level is captured once at Awake from the collider bounds centre, or the transform when
  /// there is no collider. Moving the object later does not update it.
  /// </summary>
  void Awake()
  {
    Collider c = GetComponent<Collider>();
    if (c != null)
    {
      levelWorldSpace = c.bounds.center.y;
    }
    else
    {
      levelWorldSpace = transform.position.y;
    }
  }

  /// <summary>
  /// World-space height below which an onlyBelowLevel material applies, e.g. centre 3.0 with offset
  /// -0.5 gives 2.5.
  /// </summary>
  public float GetLevelWorldSpace()
  {
    return levelWorldSpace + levelOffset;
  }
}
