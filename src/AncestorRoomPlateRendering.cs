/*
 * Animates a ring of plates between closed and open states by driving shader properties on
 * per-section material copies. Start turns each vertical plate into `sections` copies rotated
 * around its parent, each with its own materials carrying radius and thickness, and then calls
 * ResetClosed. While opening or closing, Update advances one shared phase and offsets it per
 * vertical plate by startTimeDelay. It samples the open or close curve and writes elevation and
 * angular height to every section's materials. The start and reset methods set status and phase
 * and pass the same call on to ribs when it is assigned.
 */
using UnityEngine;

/// <summary>
/// Behavior just for rendering an Ancestor Room plate.
/// </summary>
public class AncestorRoomPlateRendering : UniverseBehaviour
{
    /// <summary>
    /// Open and Closed hold fixed values; Update advances animationPhase only in Opening and
    /// Closing.
    /// </summary>
    public enum Status
    {
        Open,
        Closed,
        Opening,
        Closing
    }
    
    #region Custom Unity properties

    public float openDuration = 1f;
    public float closeDuration = 1f;

    public AncestorRmRibsBehavior ribs;

    public AnimationCurve openCurve;
    public AnimationCurve closeCurve;

    /// <summary>
    /// Per-plate stagger in phase units. The phase grows by 1/duration per second, so a delay of
    /// 0.1 with a 2 s duration starts each plate 0.2 s after the previous one.
    /// </summary>
    public float startTimeDelay;

    [Header("Vertical plate sections")]
    public GameObject[] plates;

    /// <summary>
    /// Starting + target elevation. Will be applied for each horizontal section.
    /// </summary>
    public float[] initElevation, targetElevation;

    /// <summary>
    /// Height of the cutout portion of the donut-in degrees (0-360 angular height).
    /// </summary>
    public float[] initPlateHeight, targetPlateHeight;

    /// <summary>
    /// Radius of the donut.
    /// </summary>
    public float[] plateRadius;

    /// <summary>
    /// Donut thickness (radial).
    /// </summary>
    public float[] plateThickness;

    #endregion

    [Header("Horizontal plate sections")]

    public int sections = 8;

    /// <summary>
    /// Reference elevation for the per-section spread: each section's elevation moves away from
    /// this value in proportion to its movementScale.
    /// </summary>
    public float scaleRelativeTo = 14.3f;

    #region For controlled sync-ing between vert + horiz plates

    /// <summary>
    /// Height of the cutout portion of the donut-in degrees (0-360 angular height).
    /// </summary>
    public float[] plateHeight;

    /// <summary>
    /// When false, plateHeight is used in every state and initPlateHeight/targetPlateHeight are
    /// ignored.
    /// </summary>
    public bool animateHeight;

    /// <summary>
    /// Indexed by horizontal section, so it needs one entry per section.
    /// </summary>
    public float[] movementScale;

    public float offset = -4f;

    #endregion

    /// <summary>
    /// Flat array of length plates.Length * sections, indexed by GetPlateIdx; each entry holds the
    /// material array of one section renderer.
    /// </summary>
    Material[] [] materialInstanceSets; // [plate][section]

    /// <summary>
    /// Row-major index: with 8 sections, vertical plate 2, section 3 maps to 2*8+3 = 19.
    /// </summary>
    int GetPlateIdx(int y, int x) {
        return y * sections + x;
    }

    int GetPlateCount() {
        return sections * plates.Length;
    }

    void Start()
    {
        int plateVerticalCount = plates.Length;
        int plateHorizontalCount = sections;
        int totalPlates = GetPlateCount();

        // Set up materials (material set per plate)
        materialInstanceSets = new Material[totalPlates][];
        for (int iVerticalPlate = 0; iVerticalPlate < plateVerticalCount; ++iVerticalPlate) {
            GameObject plate = plates[iVerticalPlate];
            float radius = plateRadius[iVerticalPlate];
            float thickness = plateThickness[iVerticalPlate];
            var rend = plate.GetComponent<Renderer>();
            Material[] sourceMaterials = rend.sharedMaterials;

            // The bounds are set on the shared mesh, so the section clones and any other renderer
            // of that mesh get them too. The box is centred on the origin with size
            // radius+thickness on every axis.
            plate.GetComponent<MeshFilter>().sharedMesh.bounds = new Bounds(Vector3.zero, Vector3.one * (radius + thickness)); // custom bounds (for preventing frustum culling when y-scaled())

            int numMaterials = sourceMaterials.Length;
            for (int iHorizontalPlateSection = 0; iHorizontalPlateSection < plateHorizontalCount; ++iHorizontalPlateSection) 
            {
                int iPlateTotal = GetPlateIdx(iVerticalPlate, iHorizontalPlateSection);
                Material[] setMaterials = new Material[numMaterials];
                
                // Copy materials for this plate
                for (int iMaterial = 0; iMaterial < numMaterials; ++iMaterial)
                {
                    // Instantiate new materials for custom animation
                    Material mat = new Material(sourceMaterials[iMaterial]);
                    // Each section gets its own material copies so its elevation can differ.
                    // Radius and thickness are written here and again every frame when running in
                    // the editor.
                    mat.SetFloat("_Radius", radius);
                    mat.SetFloat("_Thickness", plateThickness[iVerticalPlate]);
                    setMaterials[iMaterial] = mat;
                }
                materialInstanceSets[iPlateTotal] = setMaterials;
            }

            // Assign materials to child plates
            rend.materials = materialInstanceSets[iVerticalPlate];
            for (int iHorizontalPlateSection = 0; iHorizontalPlateSection < plateHorizontalCount; ++iHorizontalPlateSection) {
                int iPlateTotal = GetPlateIdx(iVerticalPlate, iHorizontalPlateSection);

                // Create gameObject for new child
                GameObject plateInstance = plate;
                Material[] mats = materialInstanceSets[iPlateTotal];
                // Section 0 reuses the original plate object; the other sections are instantiated
                // clones under the same parent.
                if (iHorizontalPlateSection > 0) {
                    GameObject newPlateInstance = Instantiate<GameObject>(plate);
                    newPlateInstance.transform.SetParent(plate.transform.parent);
                    plateInstance = newPlateInstance;
                }

                rend = plateInstance.GetComponent<Renderer>();
                rend.materials = mats;
                plateInstance.transform.localPosition = Vector3.zero;
                // Spreads the sections evenly around local up: 8 sections give 0, 45, ..., 315
                // degrees.
                plateInstance.transform.localRotation = Quaternion.AngleAxis(iHorizontalPlateSection * 360f / plateHorizontalCount, Vector3.up);
            }
        }

        // Starting Closed means Update shows initElevation until StartOpening or ResetOpen is
        // called.
        ResetClosed();
    }

    void Update()
    {
        int plateCount = plates.Length;
        // Defaults used for Open and Closed, where no curve is sampled.
        AnimationCurve animCurve = null;
        float animDuration = 1;
        bool animate = false;
        if (status == Status.Opening)
        {
            animDuration = openDuration;
            animCurve = openCurve;
            animate = true;
        }
        else if (status == Status.Closing)
        {
            animDuration = closeDuration;
            animCurve = closeCurve;
            animate = true;
        }

        // Update animation progress
        if (animate) {
            animationPhase += 1 / animDuration * Time.deltaTime;
            // Clamp the animation phase to account for time offset delays
            float maxClampWithOffset = 1 + plateCount * startTimeDelay;
            if (animationPhase > maxClampWithOffset)
                animationPhase = maxClampWithOffset;
        }

        
        for (int iVerticalPlate = 0; iVerticalPlate < plateCount; ++iVerticalPlate) {
            float elevation; // final
            float animPhase = 0;
            if (animate) {
                // Each plate samples at its delayed phase, which is below 0 early in the animation
                // for later plates.
                animPhase = animCurve.Evaluate(animationPhase - (iVerticalPlate * startTimeDelay));
            }
            float adjustedPlateHeight = GetPlateHeight0100(iVerticalPlate, animPhase);

            for (int iHorizontalPlateSection = 0; iHorizontalPlateSection < sections; ++iHorizontalPlateSection) {
                float movementScale = this.movementScale[iHorizontalPlateSection];

                float targetElevation = this.targetElevation[iVerticalPlate];
                // Spreads the sections around scaleRelativeTo: target 20, scaleRelativeTo 14.3,
                // movementScale 0.5 and offset -4 give 20 + 5.7*0.5 - 4 = 18.85. While animating,
                // elevation lerps from initElevation to this value by the curve value, and Lerp
                // clamps that value to 0..1.
                float movedPlateElevation = targetElevation + (targetElevation - scaleRelativeTo) * movementScale + offset;
                if (animate) {
                    elevation = Mathf.Lerp(initElevation[iVerticalPlate], movedPlateElevation, animPhase);
                } else if (status == Status.Open) {
                    elevation = movedPlateElevation;
                } else { // Closed
                    elevation = initElevation[iVerticalPlate];
                }

                // set shader properties
                int iPlateTotal = GetPlateIdx(iVerticalPlate, iHorizontalPlateSection);
                Material[] mats = materialInstanceSets[iPlateTotal];
                for (int iMat = 0, nMats = mats.Length; iMat < nMats; ++iMat) {
                    Material mat = mats[iMat];
                    // Elevation and angular height are passed to the shader scaled by 0.01.
                    mat.SetFloat("_Elevation", elevation * 0.01f);
                    mat.SetFloat("_AngularHeight", adjustedPlateHeight * 0.01f);

                    // Allow edits of other properties while not playing
                    if (UnityEngine.Application.isEditor) {
                        float radius = plateRadius[iVerticalPlate];
                        mat.SetFloat("_Radius", radius);
                        mat.SetFloat("_Thickness", plateThickness[iVerticalPlate]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Angular height for one vertical plate. While animating, it lerps from the initial to the
    /// target height using the same curve value as the elevation.
    /// </summary>
    float GetPlateHeight0100(int verticalSectionIdx, float progress01) {
        if (animateHeight) {
            switch (status) {
                case Status.Opening:
                case Status.Closing:
                    return Mathf.Lerp(initPlateHeight[verticalSectionIdx], targetPlateHeight[verticalSectionIdx], progress01);
                case Status.Closed:
                    return initPlateHeight[verticalSectionIdx];
                case Status.Open:
                    return targetPlateHeight[verticalSectionIdx];
                default:
                    return -1;
            }
        }
        return plateHeight[verticalSectionIdx];
    }

    /// <summary>
    /// Defaults to Open, the first enum value, until Start calls ResetClosed.
    /// </summary>
    Status status;
    float animationPhase;

    [Button]
    public void StartOpening() 
    {
        if (status == Status.Closing) {
            // Reversing mid-animation mirrors the phase so the motion continues from near the
            // current position; closing at 0.3 becomes opening at 0.7. From any other state the
            // phase restarts at 0.
            animationPhase = 1 - animationPhase;
        } else {
            animationPhase = 0;
        }
        status = Status.Opening;

        // ribs inherit this behavior
        if (ribs) {
            ribs.StartOpening();
        }
    }

    [Button]
    public void StartClosing()
    {
        if (status == Status.Opening) {
            // Same mirroring as StartOpening, applied when an opening is reversed.
            animationPhase = 1 - animationPhase;
        } else {
            animationPhase = 0;
        }
        status = Status.Closing;

        // ribs inherit this behavior
        if (ribs) {
            ribs.StartClosing();
        }
    }

    [Button]
    public void ResetOpen() {
        animationPhase = 0;
        status = Status.Open;

        if (ribs) {
            ribs.ResetOpen();
        }
    }

    [Button]
    public void ResetClosed() {
        animationPhase = 1;
        status = Status.Closed;
        
        if (ribs) {
            ribs.ResetClosed();
        }
    }


    [RuntimeInfo]
    private string Info()
    {
        return string.Format("status: {0}\nanimation phase: {1}", status, animationPhase);
    }

    [EditorValidate]
    private string Validate() {
        // Returns null when the array lengths match; otherwise returns a message for the first
        // mismatch found.
        string invalid = null;

        int nPlates = 0;
        if (plates != null) {
            nPlates = plates.Length;
        }

        if (initElevation.Length != nPlates ||
            targetElevation.Length != nPlates ||
            
            plateRadius.Length != nPlates ||
            plateThickness.Length != nPlates ||
            plateHeight.Length != nPlates) {
                invalid =
                    "plates, initElevation, and plate radius/thickness/height must have the same number of elements\n";
        } else if (sections != movementScale.Length) {
            invalid =
                "'movementScale' array must have length = 'sections'";
        }

        return invalid;
    }
}
