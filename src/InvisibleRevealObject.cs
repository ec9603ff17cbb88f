/*
 * Gives the object its own material copy and pushes the reveal sphere's position and radius into
 * it every frame. Start reads the Orb from a Universe component on the same object.
 */
using UnityEngine;

public class InvisibleRevealObject : MonoBehaviour
{
    Material myMaterialInstance;
    Orb orbContainingMe;
    void Start()
    {
        orbContainingMe = gameObject.GetComponent<Universe>().GetOrb();

        Renderer myRenderer = GetComponent<Renderer>();
        myMaterialInstance = new Material(myRenderer.sharedMaterial);


        // From here on, the uniforms set in Update only touch this object's copy.
        myRenderer.sharedMaterial = myMaterialInstance;
    }

    void Update()
    {
        myMaterialInstance.SetVector("_Pos", Globals.orbRevealAbility.GetSpherePosition());
        myMaterialInstance.SetFloat("_Radius", Globals.orbRevealAbility.GetTransversiumRenderRadius());
    }
}
