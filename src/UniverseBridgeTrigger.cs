/*
 * Moves the player between two bridge planes whenever the camera crosses a plane inside a box
 * around it. The player, any following key and any carried orb are shifted by the vector between
 * the planes, and the key and orb are reparented to the destination universe. The warp manager's
 * universe and the light bar colour are updated, and the camera is repositioned with its old
 * offset to the player. FixedUpdate checks plane A for forward travel and plane B for backward
 * travel, and does at most one teleport per step.
 */
using UnityEngine;

public class UniverseBridgeTrigger : MonoBehaviour
{
    public bool debug = false;

    public GuidReference targetUniverseRef;
    public GuidReference teleportToRef;
    public GuidReference targetCustomKeyTarget_ref;


    public BridgeRenderer thisPlane;

    /// <summary>
    /// Pushes both crossing thresholds further back along z, so the teleport fires earlier.
    /// </summary>
    public float earlyTeleportOffset = 0.0f;

    private Universe targetUniverse;
    private SetKeyTargetTrigger keyTarget;
    private Universe thisUniverse;

    /// <summary>
    /// Half-width in x and maximum z distance from a threshold within which the camera counts as
    /// crossing.
    /// </summary>
    private float extentsHorizontal = 20.0f;
    private float extentsForward = 50.0f;
    private Transform planeATrans;
    private Transform planeBTrans;



    void Awake()
    {
        // The universe this trigger sits in, used as the destination when teleporting back.
        thisUniverse = Universe.GetUniverseInParent(gameObject);
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    // Start is called before the first frame update
    void Start()
    {
        // The target reference is not guarded, so it must resolve.
        targetUniverse = targetUniverseRef.gameObject.GetComponentNoAlloc<Universe>();
        if (targetCustomKeyTarget_ref.gameObject)
        {
            keyTarget = targetCustomKeyTarget_ref.gameObject.GetComponentNoAlloc<SetKeyTargetTrigger>();
        }
        else
        {
            keyTarget = null;
        }

        if (thisPlane)
        {
            planeATrans = thisPlane.transform;
            // Plane B is the bridge renderer's target; its offset from plane A is the teleport
            // vector.
            planeBTrans = thisPlane.target.gameObject.transform;
        }
    }


    private void TeleportForwards()
    {
        // Offsets are captured before moving the player so the camera and key keep their positions
        // relative to the player. For example, plane A at z 0 and B at z 1000 gives a planeDiff of
        // (0,0,1000).
        Vector3 camToPlayerOffset = Globals.cameraScript.transform.position - Globals.player.transform.position;
        Vector3 planeDiff = planeBTrans.position - planeATrans.position;
        Vector3 playerToKeyOffset = Vector3.zero;
        if (Globals.player.GetKeyFollowingPlayer() != null)
        {
            playerToKeyOffset = Globals.player.GetKeyFollowingPlayer().transform.position - Globals.player.transform.position;
        }

        Globals.player.transform.position = Globals.player.transform.position + planeDiff;
        Key key = Globals.player.GetKeyFollowingPlayer();
        if (key != null)
        {
            key.transform.position = Globals.player.transform.position + playerToKeyOffset;
            key.SetParentUniverse(targetUniverse);
            if (keyTarget)
            {
                keyTarget.SetCustomTarget();
            }
        }
        Globals.warpManager.SetCurrentUniverse(targetUniverse);
        // The controller light colour follows the destination universe's type.
        Welbelor.Platform.PlatformManager.Instance.ChangeLightBarColor(targetUniverse.type);
        if (Globals.player.GetCarriedOrb())
        {
            Globals.player.GetCarriedOrb().transform.position = Globals.player.GetCarriedOrb().transform.position + planeDiff;

            // When the carried orb is the one the reveal ability holds, the orbit's stored
            // previous position moves by the same offset, keeping it relative to the moved orb.
            if (Globals.orbRevealAbility && Globals.orbRevealAbility.GetOrb() && Globals.orbRevealAbility.GetOrb() == Globals.player.GetCarriedOrb())
            {
                var orbit = Globals.orbRevealAbility.vfx.GetComponent<Orbit>();
                if (orbit)
                {
                    orbit.prvPos += planeDiff;
                }
                Globals.orbRevealAbility.SetTransformsForRendering();
            }

            Globals.player.GetCarriedOrb().SetParentUniverse(targetUniverse);
        }

        // Sets both the camera's position and its lerp position, so the camera does not drift back
        // across the jump.
        Globals.cameraScript.SetCameraWorldPosAndLerpPos(Globals.player.transform.position + camToPlayerOffset);
    }


    /// <summary>
    /// Mirror of TeleportForwards: the vector runs from B to A and everything moves into
    /// thisUniverse.
    /// </summary>
    private void TeleportBackwards()
    {
        Vector3 camToPlayerOffset = Globals.cameraScript.transform.position - Globals.player.transform.position;
        Vector3 planeDiff = planeATrans.position - planeBTrans.position;
        Vector3 playerToKeyOffset = Vector3.zero;
        if (Globals.player.GetKeyFollowingPlayer() != null)
        {
            playerToKeyOffset = Globals.player.GetKeyFollowingPlayer().transform.position - Globals.player.transform.position;
        }

        Globals.player.transform.position = Globals.player.transform.position + planeDiff;
        Key key = Globals.player.GetKeyFollowingPlayer();
        if (key != null)
        {
            key.transform.position = Globals.player.transform.position + playerToKeyOffset;
            key.SetParentUniverse(thisUniverse);
            if (keyTarget)
            {
                keyTarget.SetCustomTarget();
            }
        }
        Globals.warpManager.SetCurrentUniverse(thisUniverse);
        Welbelor.Platform.PlatformManager.Instance.ChangeLightBarColor(thisUniverse.type);
        if (Globals.player.GetCarriedOrb())
        {
            Globals.player.GetCarriedOrb().transform.position = Globals.player.GetCarriedOrb().transform.position + planeDiff;

            if (Globals.orbRevealAbility && Globals.orbRevealAbility.GetOrb() && Globals.orbRevealAbility.GetOrb() == Globals.player.GetCarriedOrb())
            {
                var orbit = Globals.orbRevealAbility.vfx.GetComponent<Orbit>();
                if (orbit)
                {
                    orbit.prvPos += planeDiff;
                }
                Globals.orbRevealAbility.SetTransformsForRendering();
            }

            Globals.player.GetCarriedOrb().SetParentUniverse(thisUniverse);

        }

        Globals.cameraScript.SetCameraWorldPosAndLerpPos(Globals.player.transform.position + camToPlayerOffset);
    }

    void FixedUpdate()
    {
        if (!thisPlane || !planeATrans || !planeBTrans)
            return;

        // Skips while a warp is active so two transitions never overlap.
        if (Globals.warpManager.IsWarpActive())
        {
            //no overlapping warps
            return;
        }

        Vector3 camPos = Globals.cameraScript.transform.position;
        // Thresholds sit 1 unit behind A and 2 behind B, plus the offset; with an offset of 0.5,
        // A's threshold is A.z - 1.5.
        Vector3 posOfPlaneA = planeATrans.position + Vector3.back * (1.0f + earlyTeleportOffset);
        Vector3 posOfPlaneB = planeBTrans.position + Vector3.back * (2.0f + earlyTeleportOffset);

        //if cam is in front of A
        if (camPos.z > posOfPlaneA.z && Mathf.Abs(camPos.z - posOfPlaneA.z) < extentsForward && Mathf.Abs(camPos.x - posOfPlaneA.x) < extentsHorizontal)
        {
            TeleportForwards();
            return;
        }

        // Backward travel mirrors this: the camera must be behind B's threshold in z.
        if (camPos.z < posOfPlaneB.z && Mathf.Abs(camPos.z - posOfPlaneB.z) < extentsForward && Mathf.Abs(camPos.x - posOfPlaneB.x) < extentsHorizontal)
        {
            TeleportBackwards();
        }
    }


    private void OnDrawGizmos()
    {
        if (!debug)
            return;

        if (!thisPlane || !planeATrans || !planeBTrans)
            return;

        // Extents are used directly as the cube size, so the drawn box spans half the x width
        // tested around each plane.
        Vector3 size = new Vector3(extentsHorizontal, 50, extentsForward);

        Color color = Color.magenta;
        color.a = 0.3f;

        Gizmos.color = color;
        Gizmos.DrawCube(planeATrans.transform.position + Vector3.back * 0.1f, size);
        Gizmos.DrawCube(planeBTrans.transform.position + Vector3.back * 0.1f, size);
    }
}
