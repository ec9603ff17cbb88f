/*
 * Switches a warp platform between off and on with cheat keys. P fires _activate, lights the
 * details and clears the lens, and R fires _reset and restores the dim look; _isActive lets each
 * key act only from the opposite state.
 */
using UnityEngine;

public class WarpPlatformBehavior : MonoBehaviour
{
    public Animator coverPlatesAnimator;
    
    private bool _isActive;

    public Material lightsOn;
    public Material lightsOff;
    public Material lensClear;
    public Material lensDim;

    public MeshRenderer lightsDetails;
    public MeshRenderer lens;
    
    private void Awake()
    {
        SetLightsMaterial(lightsOff);
        lens.material = lensDim;
    }

    // Update is called once per frame
    private void Update()
    {
        if (Cheat.cheatsEnabled && !_isActive && Input.GetKeyDown(KeyCode.P))
        {
            _isActive = true;
            coverPlatesAnimator.SetTrigger("_activate");
            SetLightsMaterial(lightsOn);
            lens.material = lensClear;
        }

        if (Cheat.cheatsEnabled && _isActive && Input.GetKeyDown(KeyCode.R))
        {
            _isActive = false;
            coverPlatesAnimator.SetTrigger("_reset");
            SetLightsMaterial(lightsOff);
            lens.material = lensDim;
        }
    }

    private void SetLightsMaterial(Material material)
    {
        // Renderer.materials returns a copy, so slot 1 is changed in the copy and the whole array
        // is assigned back; the renderer needs at least two material slots.
        Material[] materials = lightsDetails.materials;
        materials[1] = material;
        lightsDetails.materials = materials;
    }
}
