/*
 * Marks a dock point for the platform and, each frame, claims or releases the platform's
 * active-station slot by horizontal distance. Stations flagged at startup place the platform on
 * their dock.
 */
using UnityEngine;

public class TransporterBeetleDockingStation : MonoBehaviour
{
    public enum DockDirection
    {
        north,
        east,
        south,
        west,
    };

    public GuidReference transporterRef;
    public Transform dockPos;
    public bool transporterStartsHere;

    public bool debug_startTransporterHere;

    public TransporterBeetleDockingStation.DockDirection dockDirection;

    TransporterBeetle transporter;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }
    void Start()
    {
        if (transporterRef.gameObject)
        {
            transporter = transporterRef.gameObject.GetComponentNoAlloc<TransporterBeetle>();
        }

        if (transporterStartsHere && transporter)
        {
            transporter.StartAtThisStation(this, false);
        }

        // Runs after the normal start call, so the debug flag overrides any station chosen
        // earlier.
        if (debug_startTransporterHere && transporter)
        {
            transporter.StartAtThisStation(this, true);
        }
    }
    void Update()
    {
        if (transporter == null) return;

        // Claiming happens only while the platform is active and within 5 units horizontally.
        // Releasing happens at 5.5 units or more in any state, and the half-unit gap keeps the
        // claim from flickering at the boundary.
        if (transporter.GetState() == TransporterBeetle.MyState.active && transporter.GetActiveDockingStation() != this)
        {
            Vector3 beetleMinusStationPos = transform.position - transporter.transform.position;
            beetleMinusStationPos.y = 0;

            if (beetleMinusStationPos.sqrMagnitude < 5 * 5)
            {
                transporter.SetActiveDockingStation(this);
            }
        }
        else if (transporter.GetActiveDockingStation() == this)
        {
            Vector3 beetleMinusStationPos = transform.position - transporter.transform.position;
            beetleMinusStationPos.y = 0;

            if (beetleMinusStationPos.sqrMagnitude >= 5.5f * 5.5f)
            {
                transporter.SetActiveDockingStation(null);
            }
        }
    }

}
