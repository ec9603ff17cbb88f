using UnityEngine;

/// <summary>
/// Caches the Animator on Awake; the Update body is empty.
/// </summary>
public class OrbContainerBehavior : MonoBehaviour
{
    Animator anim;
    bool _isIdle = true;
    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
    }


}
