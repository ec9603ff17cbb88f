/*
 * Drives a rigidbody lift between two target points through four states, set by an orb switch or a
 * bullet switch. When the lift reaches the top, a player standing on its moving ground is
 * launched. All of this runs in FixedUpdate, which also tracks the player's flight and landing and
 * passes the lift's velocity to the moving ground.
 */
using UnityEngine;

public class PistonJump : MonoBehaviour
{
    public AnimationCurve moveUpCurve;
    public AnimationCurve moveDownCurve;

    public Gameplay.BulletSwitch bulletSwitch;
    public OrbSwitch orbSwitch;

    public Transform targetDown;
    public Transform targetUp;
    public MovingGround movingGround;
    public float moveUpTime = 0.33f;
    public float moveDownTime = 0.33f;

    public float jumpFowardScale = 0.75f;
    public float jumpYForce = 15.0f;

    Rigidbody myRidigBody;

    enum MyState
    {
        idleDown,
        moveUp,
        idleUp,
        moveDown
    }
    MyState myState;
    float moveTimer;

    bool playerJumpActive;
    bool playerLandActive;
    float jumpTimer;
    float landTimer;

    Vector3 prevPos;

    void Start()
    {
        if (bulletSwitch)
        {
            bulletSwitch.switchActivated += BulletSwitch_switchActivated;
        }

        if (orbSwitch)
        {
            orbSwitch.orbAttached += OrbSwitch_orbAttached;
            orbSwitch.orbDetached += OrbSwitch_orbDetached;
        }

        myRidigBody = GetComponent<Rigidbody>();
        myState = MyState.idleDown;
    }

    /// <summary>
    /// Orb switch changes apply in any state and restart the timer, so the move begins again from
    /// the start of its curve even in the middle of a move.
    /// </summary>
    private void OrbSwitch_orbAttached()
    {
        moveTimer = 0;
        myState = MyState.moveDown;
    }

    private void OrbSwitch_orbDetached()
    {
        moveTimer = 0;
        myState = MyState.moveUp;
    }

    private void BulletSwitch_switchActivated()
    {
        // The bullet switch acts only while the lift is idle, so a moving lift ignores hits.
        if (myState == MyState.idleDown)
        {
            moveTimer = 0;
            myState = MyState.moveUp;
        }
        else if (myState == MyState.idleUp)
        {
            moveTimer = 0;
            myState = MyState.moveDown;
        }
    }

    private void UpdateMoveUp()
    {
        moveTimer += Time.deltaTime;
        // InverseLerp clamps to 0..1, and the move ends only when the curve's value reaches 1.
        float frac = Mathf.InverseLerp(0, moveUpTime, moveTimer);
        frac = moveUpCurve.Evaluate(frac);
        Vector3 targetPos = Vector3.Lerp(targetDown.position, targetUp.position, frac);
        myRidigBody.MovePosition(targetPos);

        if (frac >= 1)
        {
            if (Globals.player.GetCurrentMovingGround() == movingGround)
            {
                Globals.player.SetPlayerIsJumping(true);
                Globals.player.playerAnimation.PlayLiftJump(true);
                // On launch, the horizontal velocity keeps jumpFowardScale of the player's
                // velocity and the vertical part becomes jumpYForce. For example, a player moving
                // at (4, 0, 0) leaves at (3, 15, 0).
                Vector3 vel = Globals.player.GetVelocity() * jumpFowardScale;
                vel.y = jumpYForce;
                Globals.player.GetComponentNoAlloc<Rigidbody>().velocity = vel;
                Globals.player.Freeze();

                playerJumpActive = true;
                jumpTimer = 0;
            }

            myState = MyState.idleUp;
            moveTimer = 0;
        }
    }

    private void UpdateMoveDown()
    {
        moveTimer += Time.deltaTime;
        float frac = Mathf.InverseLerp(0, moveDownTime, moveTimer);
        frac = moveDownCurve.Evaluate(frac);
        Vector3 targetPos = Vector3.Lerp(targetUp.position, targetDown.position, frac);
        myRidigBody.MovePosition(targetPos);

        if (frac >= 1)
        {
            myState = MyState.idleDown;
        }
    }

    private void UpdatePlayerJump()
    {
        jumpTimer += Time.deltaTime;
        // Ground is ignored for the first 0.05 s, so the contact at launch is not taken as a
        // landing.
        if (jumpTimer > 0.05f)
        {
            if (Globals.player.GetCurrentGroundCollider() != null)
            {
                Globals.player.playerAnimation.PlayLiftJumpLand(false);
                playerLandActive = true;
                landTimer = 0f;
                Globals.player.SetPlayerIsJumping(false);
                playerJumpActive = false;
            }
        }
    }

    private void UpdatePlayerLand()
    {
        landTimer += Time.deltaTime;
        // The player stays frozen for 0.35 s after landing.
        if(landTimer > 0.35f)
        {
            playerLandActive = false;
            Globals.player.UnFreeze();
        }
    }

    private void FixedUpdate()
    {
        if (playerJumpActive)
        {
            UpdatePlayerJump();
        }

        if (playerLandActive)
        {
            UpdatePlayerLand();
        }

        if (myState == MyState.moveUp)
        {
            UpdateMoveUp();  
        }
        else if (myState == MyState.moveDown)
        {
            UpdateMoveDown();
        }

        // Riders get the lift's velocity from its position change over this step; in FixedUpdate,
        // Time.deltaTime is the fixed timestep.
        movingGround.velocity = (myRidigBody.transform.position - prevPos) / Time.deltaTime;
        prevPos = myRidigBody.transform.position;
    }

    void Update()
    {
        
    }
}
