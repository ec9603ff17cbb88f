/*
 * Swaps collision and drawing order while the player is inside a trigger. On enter, the slope
 * collider is turned off, the under-stairs collider is turned on, and the stairs materials move to
 * render queue 3002; on exit all of this is reversed. Start gives the renderer its own material
 * copies and records their original queues, so changes stay on this renderer.
 */
using UnityEngine;

public class StairsCollision : MonoBehaviour
{
    public CollisionEvents trigger;
    public Collider        slope;

    public Renderer stairsGfx;
    public Collider underStairsColl;

    private int[]       initialRenderQueues;
    private Material[] matInstances;

    // Start is called before the first frame update
    void Start()
    {
        trigger.OnTriggerEnterEvent += TriggerEnter;
        trigger.OnTriggerExitEvent  += TriggerExit;

        if (stairsGfx)
        {
            matInstances = new Material[stairsGfx.sharedMaterials.Length];
            initialRenderQueues = new int[stairsGfx.sharedMaterials.Length];
            for (int i = 0; i < stairsGfx.sharedMaterials.Length; i++)
            {
                matInstances[i] = new Material(stairsGfx.sharedMaterials[i]);
                initialRenderQueues[i] = matInstances[i].renderQueue;
            }

            stairsGfx.sharedMaterials = matInstances;
        }
    }

    void TriggerEnter(Collider coll)
    {
        // Every other collider entering the trigger is ignored.
        if (coll == Globals.player.collider)
        {
            slope.gameObject.SetActive(false);

            if (underStairsColl)
                underStairsColl.gameObject.SetActive(true);

            if (stairsGfx)
            {
                for (int i = 0; i < stairsGfx.sharedMaterials.Length; i++)
                {
                    // 3002 lies in Unity's transparent range (3000 and up), so the stairs draw
                    // after the default transparent queue while the player is inside.
                    matInstances[i].renderQueue = 3002;
                }
            }
        }
    }

    void TriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            slope.gameObject.SetActive(true);

            if (underStairsColl)
                underStairsColl.gameObject.SetActive(false);

            if (stairsGfx)
            {
                for (int i = 0; i < stairsGfx.sharedMaterials.Length; i++)
                {
                    // Restores the queue recorded in Start for each copied material.
                    matInstances[i].renderQueue = initialRenderQueues[i];
                }
            }
        }
    }
}
