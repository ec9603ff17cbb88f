using UnityEngine;

// The purpose of this script is to transfer velocity information to the 
// player as well as to carry them along with the moving object
public class MovingGround : MonoBehaviour
{
    public bool supportRotation = false;
    public bool debugMe = false;

    [HideInInspector]
    public bool playerOnMover;

    [HideInInspector]
    public Vector3 velocity; // The moving ground holds this velocity value, the player picks up on it when he lands and uses it. (Only when jumping to preserve momentum.)

    // Only set once (instead of using a singleton transform as parent)
    protected Orb orbContainingMe = null;
    private Universe parentUniverse;


    Transform usedAtRuntime;
    Rigidbody myRigidbody = null;
    Quaternion prevRot = Quaternion.identity;
    bool wasAssignedWaitingForMove;

    private void Start()
    {
        if (supportRotation)
        {
            // The helper is sized under this transform and then moved under the PlaygroundFolder,
            // so it does not inherit the mover's own rotation when it follows it by hand. This
            // requires a PlaygroundFolder ancestor.
            GameObject newTempHelper = new GameObject();
            newTempHelper.name = "UsedAtRuntime";
            usedAtRuntime = newTempHelper.transform;

            Transform grandParent = GetComponentInParent<PlaygroundFolder>().transform;
            usedAtRuntime.parent = transform;
            usedAtRuntime.localScale = Vector3.one;
            usedAtRuntime.parent = grandParent;
            usedAtRuntime.SetSiblingIndex(0);
        }
        if (parentUniverse == null)
        {
            parentUniverse = Universe.GetUniverseInParent(this);
        }
        if (parentUniverse != null && orbContainingMe == null)
        {
            orbContainingMe = parentUniverse.GetOrb();
        }
    }

    public void SetRigidBody(Rigidbody _rigidbody)
    {
        myRigidbody = _rigidbody;
    }

    // We want the velocity to be correext later in PlayerController first Fixedupdate
    void FixedUpdate()
    {
        if ((!playerOnMover && !supportRotation))
        {
            return;
        }
        // Only the universe the player is currently in carries the player.
        if ((parentUniverse != null) && (Globals.warpManager.GetCurrentUniverse() != parentUniverse))
        {
            return;
        }

        Vector3 ppos = Globals.player.transform.position;
        Transform thisTransform = transform;
        if (myRigidbody != null)
        {
            thisTransform = myRigidbody.transform;
        }
        Vector3 blockPos = thisTransform.position;
        // Movers more than 200 units from the player on x or z are skipped.
        if (Mathf.Abs(ppos.x - blockPos.x) > 200 || Mathf.Abs(ppos.z - blockPos.z) > 200)
        {
            return;
        }

        if (supportRotation)
        {
            if (Globals.player.GetCurrentMovingGround() == this)
            {
                // While the player is giving no input, the ground's yaw change since the last step
                // is added to the player's facing so the player turns with the platform. Any input
                // resets the player's rotation to (90,0,0).
                if (PlayerInput.GetMoveInput().magnitude <= 0)
                {
                    float degreesRotated = Mathf.DeltaAngle(prevRot.eulerAngles.y, thisTransform.rotation.eulerAngles.y);
                    Vector3 playerEules = Globals.player.transform.rotation.eulerAngles;
                    playerEules.y += degreesRotated;
                    Globals.player.transform.rotation = Quaternion.Euler(playerEules);
                    wasAssignedWaitingForMove = true;
                }
                else
                {
                    Globals.player.transform.rotation = Quaternion.Euler(90, 0, 0);
                    wasAssignedWaitingForMove = false;
                }
            }
            // Record error, so that we later can move the player the same distance(we are going to change the parent position)
            Vector3 localPos = usedAtRuntime.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
            Vector3 oldWorldPos = usedAtRuntime.localToWorldMatrix.MultiplyPoint(localPos);

            usedAtRuntime.rotation = thisTransform.rotation;
            // Keep Error based on rotation. That means that the player is slowly dragged around with
            // the moving ground as the ground is rotating. This is very important,
            // because the player might be standing somewhere around the edge of the mover.
            // The mover might be turned 180 degrees so that the edge is now
            // on the other side of the mover, but the player didn't get moved back, he is still on the old side.
            Vector3 newWorldPos = usedAtRuntime.localToWorldMatrix.MultiplyPoint(localPos);
            // The drag caused by rotation is added to velocity, which the lift also writes each
            // step. Velocity therefore holds linear plus rotational motion only when the lift
            // writes before this runs.
            velocity += (newWorldPos - oldWorldPos) / Time.deltaTime;

            // Update to match new position
            prevRot = thisTransform.rotation;
            usedAtRuntime.transform.position = thisTransform.position;
            usedAtRuntime.transform.rotation = thisTransform.rotation;
        }
        // The player stepped off while being turned. Facing is reset on the first move input.
        if (wasAssignedWaitingForMove && (Globals.player.GetCurrentMovingGround() == null))
        {
            if (PlayerInput.GetMoveInput().magnitude > 0)
            {
                wasAssignedWaitingForMove = false;
                Globals.player.transform.rotation = Quaternion.Euler(90, 0, 0);
            }
        }
        playerOnMover = false;
    }
}
