/*
 * Scrolls the base map texture on two ring renderers by writing a tiling and offset vector for
 * each renderer every frame through one shared MaterialPropertyBlock, which leaves the materials
 * themselves unchanged.
 */
using UnityEngine;

public class GravityRing : MonoBehaviour
{
    private static readonly int _BaseMap_ST = Shader.PropertyToID("_BaseMap_ST");

    [SerializeField]
    private Renderer gravityRingRenderer;

    [SerializeField]
    private Renderer gravityRingRenderer2;

    private MaterialPropertyBlock _propertyBlock;
    
    private Vector4 _vector;
    private Vector4 _vector2;
    
    private void Start()
    {
        _propertyBlock = new MaterialPropertyBlock();
        gravityRingRenderer.GetPropertyBlock(_propertyBlock);
        
        // Tiling x is 2 on the first ring and 1 on the second; only the w offset is animated.
        _vector = new Vector4(2f, 1f, 0f, 0f);
        _vector2 = new Vector4(1f, 1f, 0f, 0f);
    }
    
    private void Update()
    {
        // The offset runs from 0 to 1 every two seconds, so at time 3 it is 0.5; the second ring
        // scrolls the other way, half a second ahead.
        _vector.w = Mathf.Repeat(Time.time, 2) / 2;
        _propertyBlock.SetVector(_BaseMap_ST, _vector);
        gravityRingRenderer.SetPropertyBlock(_propertyBlock);
        
        _vector2.w = -Mathf.Repeat(Time.time + 0.5f, 2) / 2;
        _propertyBlock.SetVector(_BaseMap_ST, _vector2);
        gravityRingRenderer2.SetPropertyBlock(_propertyBlock);
    }
}
