/*
 * Each LateUpdate writes the assigned transform's world-to-local matrix into this object's
 * renderer property block under the given name, keeping the block's other values.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TransformToShader : MonoBehaviour {

    /// <summary>
    /// This field hides Component.transform, so inside the class it means the assigned object, not
    /// this one.
    /// </summary>
    public Transform transform;
    public string name;

    void LateUpdate() {

        Renderer renderer = GetComponent<Renderer>();

        MaterialPropertyBlock block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        block.SetMatrix(name, transform.worldToLocalMatrix);
        renderer.SetPropertyBlock(block);

    }

}
