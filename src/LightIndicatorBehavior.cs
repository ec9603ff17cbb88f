/*
 * Swaps the materials of two indicator meshes every 4 seconds for the life of the object. SwitchOn
 * and SwitchOff each set materials, wait, and then start the other, so the small light and the
 * large light always show opposite states.
 */
using System.Collections;
using UnityEngine;

public class LightIndicatorBehavior : MonoBehaviour
{
    public MeshRenderer smallLightMesh;
    public MeshRenderer largeLightMesh;
    
    public Material smallLightOn;
    public Material smallLightOff;
    
    public Material largeLightOn;
    public Material largeLightOff;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine( SwitchOn() );
    }

    IEnumerator SwitchOn ()
    {
        smallLightMesh.material = smallLightOff;
        // materials returns a copy of the array, so slot 1 is changed on the copy and the whole
        // array is assigned back; the large mesh needs at least two material slots.
        var largeMaterials = largeLightMesh.materials;
        largeMaterials[1] = largeLightOn;
        largeLightMesh.materials = largeMaterials;
        
        yield return new WaitForSeconds(4);
        // Each coroutine starts the next one instead of looping, so a single chain runs from
        // Start; deactivating the GameObject stops its coroutines and ends the cycle.
        StartCoroutine( SwitchOff() );
    }
    
    IEnumerator SwitchOff ()
    {
        smallLightMesh.material = smallLightOn;
        var largeMaterials = largeLightMesh.materials;
        largeMaterials[1] = largeLightOff;
        largeLightMesh.materials = largeMaterials;

        yield return new WaitForSeconds(4);
        StartCoroutine( SwitchOn() );
    }
}
