/*
 * Scrolls this object's main texture vertically at scrollSpeed units per second of game time.
 */
using UnityEngine;

public class AnimatedTex : MonoBehaviour
{
    public float scrollSpeed = 0.5f;

    Renderer rend;
    Material mat;

    void Awake()
    {
        rend = GetComponent<Renderer>();
        mat = rend.material;
    }


    void Update()
    {
        float offset = Time.time*scrollSpeed;
        mat.SetTextureOffset("_MainTex", new Vector2(0, offset));
    }
}
