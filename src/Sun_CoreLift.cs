/*
 * When the referenced pressure plate raises plateDown, shows the end-of-demo canvas and freezes
 * both the player's movement and physics; Start subscribes the handler.
 */
using UnityEngine;

public class Sun_CoreLift : MonoBehaviour
{
    public PressurePlateInteractive warpPointPlaceholder = null;

    bool terminated = false;

    void Start()
    {
        warpPointPlaceholder.plateDown += WarpPointPlaceholder_plateDown;
    }

    void WarpPointPlaceholder_plateDown()
    {
        Globals.instance.endOfDemoCanvas.SetActive(true);
        Globals.player.Freeze();
        Globals.player.FreezePhysics();
        terminated = true;
    }

    void Update()
    {
        if (terminated) return;
    }
}
