/*
 * Shrinks a cover to zero scale and switches to onMaterial when an orb attaches to the linked
 * OrbSwitch. It restores the starting scale and material when the orb detaches. The movement
 * speeds up with time since the last change, and Update stops moving the cover 5 seconds after it.
 */
using UnityEngine;

public class ChargeJumpButtonCover : MonoBehaviour
{
    public OrbSwitch orbSwitch;
    public Material onMaterial;

    /// <summary>
    /// Starts far above 5, so the cover stays untouched until the first attach or detach.
    /// </summary>
    private float timeSinceStatusChange = 10000;

    private Vector3 startLocalScale;

    private Material startMaterial;

    private Renderer myRenderer;

    private bool orbOnSwitch;

    private void Start()
    {
        orbSwitch.orbAttached += OnOrbAttached;
        orbSwitch.orbDetached += OnOrbDetached;

        startLocalScale = transform.localScale;

        myRenderer = GetComponent<Renderer>();

        startMaterial = myRenderer.sharedMaterial;
    }

    private void OnOrbAttached()
    {
        orbOnSwitch = true;
        timeSinceStatusChange = 0f;

        myRenderer.sharedMaterial = onMaterial;
    }

    private void OnOrbDetached()
    {
        orbOnSwitch = false;

        timeSinceStatusChange = 0f;

        myRenderer.sharedMaterial = startMaterial;
    }

    private void Update()
    {
        timeSinceStatusChange += Time.deltaTime;

        // don't do anything if status hasn't changed for 5 seconds
        if (timeSinceStatusChange > 5)
            return;

        // Shrinking runs at 7 units per second at first and 14 after one second. Growing back
        // starts at 6 and rises half as quickly.
        if (orbOnSwitch)
            transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.zero,
                Time.deltaTime * 7f * (1f + timeSinceStatusChange));
        else
            transform.localScale = Vector3.MoveTowards(transform.localScale, startLocalScale,
                Time.deltaTime * 6f * (1f + timeSinceStatusChange * 0.5f));
    }
}
