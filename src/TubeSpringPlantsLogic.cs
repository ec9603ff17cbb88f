/*
 * Enables the listed TubeSpringPlant components while the player is inside a square of side
 * distance around this object's starting position, and for waitBeforeCulling seconds after
 * leaving. While the player is inside, plantCollider is kept on the player. Plants start disabled.
 */
using UnityEngine;

public class TubeSpringPlantsLogic : MonoBehaviour
{
    public bool showDistance;
    public Transform plantCollider;
    public float distance = 10;
    public float waitBeforeCulling = 6;

    public TubeSpringPlant[] plants;

    private Vector3 pos;

    private float lastTimeInside;
    private bool plantScriptsEnabled;

    void Awake()
    {
        // Cached once, so moving this object later does not move the zone.
        pos = transform.position;
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        // Puts the last visit far enough back that the wait has already expired at start.
        lastTimeInside = -100;

        TogglePlantPhysics(false);
    }

    public void RefreshList()
    {
        // remove null objects
        int nonNull = 0;

        // First counts the non-null entries, then copies them in order, so [a, null, b] becomes
        // [a, b].
        for (int i = 0, iLen = plants.Length; i < iLen; i++)
        {
            if (plants[i] != null)
                nonNull++;
        }

        var temp = new TubeSpringPlant[nonNull];

        int tempIndex = 0;

        for (int i = 0, iLen = plants.Length; i < iLen; i++)
        {
            TubeSpringPlant plant = plants[i];

            if (plant != null)
            {
                temp[tempIndex] = plant;
                tempIndex++;
            }
        }

        plants = temp;
    }

    void Update()
    {
        Vector3 playerPos = Globals.player.transform.position;

        bool playerInside = Mathf.Abs(playerPos.x - pos.x) < distance * 0.5f && Mathf.Abs(playerPos.z - pos.z) < distance * 0.5f;

        if (playerInside)
        {
            plantCollider.transform.position = playerPos;
            lastTimeInside = Time.time;
        }

        bool hasToBeEnabled = playerInside || Time.time < lastTimeInside + waitBeforeCulling;

        // Toggles only when the wanted state differs from the current one, so plant components are
        // not switched every frame.
        if (hasToBeEnabled != plantScriptsEnabled)
        {
            TogglePlantPhysics(playerInside);
        }
    }

    private void TogglePlantPhysics(bool value)
    {
        plantScriptsEnabled = value;

        if (plants == null)
            return;

        for (int i = 0, iLen = plants.Length; i < iLen; i++)
        {
            TubeSpringPlant plant = plants[i];
            if (plant != null)
                plant.enabled = value;
        }
    }

    void OnDrawGizmosSelected()
    {
        if (!showDistance)
        {
            return;
        }

        Color gizmoColor = Color.magenta;
        gizmoColor.a = 0.2f;
        Gizmos.color = gizmoColor;
        // The cube's side equals distance, matching the test on half of distance along x and z.
        Gizmos.DrawCube(transform.position, Vector3.one * distance);
    }
}
