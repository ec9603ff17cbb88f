/*
 * Runs a lift that the player charges by holding the warp button while standing on it. The charge
 * sets the climb speed, letting go lowers it, and reaching the top launches the player.
 * FixedUpdate drives every step in order: landing freeze, button timing, button-mash penalty, ring
 * glow, start of charging, then UpdateIdle, UpdateMoving or UpdateUp by state. The lift's height
 * is kept as upFrac (0 at down, 1 at up) and applied through the rigidbody. movingGround carries
 * the player with the platform's velocity. The state runs idle → moving → up; idle and moving go
 * back and forth, and nothing here leaves up.
 */
using BitCode;
using Welbelor.Save;
using System.Collections.Generic;
using UnityEngine;

public class Elevator : MonoBehaviour,iStompable
{
    public float totalTime = 4;
    public bool startDown = true;
    public AnimationCurve moveCurve;
    public Transform down;
    public Transform up;
    public Collider[] sideColliders;
    public Collider[] openWhenUp;
    public Collider[] openWhenDown;
    public MovingGround movingGround;
    public CollisionEvents trigger;
    public CollisionEvents triggerExit;
    public List<Renderer> chargeRings;

    [Space]
    public AudioSourceController audioLoop;
    /// <summary>
    /// Makes Audio.Play run once per moving stretch; FixedUpdate stops the loop and clears this
    /// once the state leaves moving.
    /// </summary>
    bool isAudLoopPlaying;
    AudioParameter paramSpeed;
    /// <summary>
    /// Divisor that maps |currentSpeed| into 0..1 for the speed parameter; a speed of 25 clamps to
    /// 12.5 and gives 1.
    /// </summary>
    float maxAudioSpeed = 12.5f;

    public AudioSourceController audioCharge;
    public AudioSourceController audioPlayerLand;

    [Space]
    public UniverseEvent evtStopUp;
    public UniverseEvent evtStopDown;
    [Space]
    public UniverseEvent evtPlayerIsOn;
    public UniverseEvent evtPlayerIsOff;
    public UniverseEvent evtPlayerWalkOff;

    [Space]
    Material[] chargeRingMaterialInstances;
    public Collider floorCollider;
    public Collider floorColliderWhenUp;

    [Space]
    public RumbleSettings rumbleCharge;
    public RumbleSettings rumbleFallImpact;
    public RumbleSettings rumbleLaunch;

    Rigidbody myRidigBody;

    MyState myState;
    /// <summary>
    /// Converts world speed into upFrac per second in UpdateMoving.
    /// </summary>
    float distanceBetweenUpAndDown;

    bool playerInsideTrigger;
    bool playerIsCharging;

    float targetSpeed;
    float currentSpeed;

    float upFrac = 0;

    Vector3 playerVelocityWhenJumpStart;
    /// <summary>
    /// Set to 0.72 of the platform velocity on each moving step below the top, so at launch it
    /// holds the last climbing value; UpdateUp feeds it to the player.
    /// </summary>
    Vector3 jumpVelocity;

    float upTimer = 0;
    bool playerLanded;

    bool freezeInputTimerActive;

    Vector3 prevPos;

    float chargeFrac;

    public Color ringChargedColor = Color.white;
    public Color ringColor = Color.black;

    public AnimationCurve chargeAnimCurve;
    public AnimationCurve chargeRingsChargeCurve;

    /// <summary>
    /// Time since charging started; UpdateMoving only climbs after 0.2 s of it.
    /// </summary>
    float timeCharging;
    /// <summary>
    /// Time since charging stopped; UpdateMoving only switches to descent after 0.1 s of it.
    /// </summary>
    float timeNOTCharging;

    /// <summary>
    /// Set when the button is released mid-charge. While active it slows charge gain and pulls
    /// target speed toward descent.
    /// </summary>
    bool buttonMashPenaltyActive;
    float penaltyTimer;

    float hoverColorFrac;
    float freezeInputTimer;
    bool landSoundPlayed;
    float timeButtonPressed;
    /// <summary>
    /// Starts large so InverseLerp(1, 0, timeSincePenalty) is 0 before any penalty has happened.
    /// </summary>
    float timeSincePenalty = 1000f;

    float penaltyTimerWhenStopped;

    enum MyState
    {
        idle,
        moving,
        up
    }

    void Start()
    {
        myState = MyState.idle;
        // The enter and exit callbacks come from separate CollisionEvents objects, not this
        // object's own collider.
        trigger.OnTriggerEnterEvent += OnTriggerEnter;
        triggerExit.OnTriggerExitEvent += OnTriggerExit;

        myRidigBody = GetComponent<Rigidbody>();

        chargeRingMaterialInstances = new Material[chargeRings.Count];

        for (int i = 0; i < chargeRings.Count; i++)
        {
            chargeRingMaterialInstances[i] = new Material(chargeRings[i].sharedMaterial);
            chargeRings[i].sharedMaterial = chargeRingMaterialInstances[i];
        }

        // The openWhenDown colliders start disabled; UpdateIdle enables them when the lift starts
        // moving.
        for (int i = 0; i < openWhenDown.Length; i++)
        {
            openWhenDown[i].enabled = false;
        }

        movingGround.SetRigidBody(myRidigBody);

        // If up and down coincide, this is zero and the per-step division in UpdateMoving gives
        // non-finite fractions.
        var dist = up.position - down.position;
        distanceBetweenUpAndDown = dist.magnitude;

        paramSpeed = new AudioParameter(audioLoop, "speed", this);
    }

    private void OnDestroy()
    {
        // Guards against the array never having been filled by Start.
        if (chargeRingMaterialInstances != null)
        {
            for (int i = chargeRingMaterialInstances.Length - 1; i >= 0; i--)
            {
                var mat = chargeRingMaterialInstances[i];
                if (mat)
                {
                    Destroy(mat);
                }
            }
        }
    }
    /// <summary>
    /// Puts the lift straight into its top state with playerLanded true, so UpdateUp returns at
    /// once. The colliders are left as they would be after a launch.
    /// </summary>
    public void SetLoad_Finished()
    {
        transform.position = up.position;
        myState = MyState.up;
        playerLanded = true;

        floorColliderWhenUp.enabled = true;

        for (int i = 0; i < openWhenUp.Length; i++)
        {
            openWhenUp[i].enabled = false;
        }
        for (int i = 0; i < openWhenDown.Length; i++)
        {
            openWhenDown[i].enabled = true;
        }
    }
    private void OnTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            // Registers with the player on every entry, even in the up state; only the events
            // below are limited by state.
            Globals.player.AddInsideStompable(this);

            if (playerInsideTrigger == false && myState != MyState.up)
            { // just got on trigger
                UniverseEvent.Trigger(this.evtPlayerIsOn, this, nameof(evtPlayerIsOn));
            }

            playerInsideTrigger = true;
        }
    }

    private void OnTriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            Globals.player.RemoveStompable(this);
            // The exit events fire only for a player who was counted inside and only while the
            // lift is not up.
            if (playerInsideTrigger == true && myState != MyState.up)
            {
                UniverseEvent.Trigger(this.evtPlayerIsOff, this, nameof(evtPlayerIsOff));
                UniverseEvent.Trigger(this.evtPlayerWalkOff, this, nameof(evtPlayerWalkOff));
            }
            playerInsideTrigger = false;
        }
    }

    /// <summary>
    /// Leaves idle on the first step that charging is active. It enables the top floor and
    /// openWhenDown colliders and binds the player to movingGround so they ride the platform.
    /// </summary>
    void UpdateIdle()
    {
        if (playerIsCharging)
        {
            myState = MyState.moving;

            floorColliderWhenUp.enabled = true;
            for (int i = 0; i < openWhenDown.Length; i++)
            {
                openWhenDown[i].enabled = true;
            }

            Globals.player.SetForcedCustomMovingGround(movingGround);
        }

        movingGround.velocity = Vector3.zero;
    }
    void UpdateMoving()
    {
        if (isAudLoopPlaying == false)
        {
            Audio.Play(audioLoop, this);
            isAudLoopPlaying = true;
        }

        // Climb speed scales 7..25 with chargeFrac; chargeFrac 0.5 gives 16. Before the 0.2 s or
        // 0.1 s delays pass, targetSpeed keeps its previous value.
        if (playerIsCharging != false && timeCharging > 0.2f)
        {
            targetSpeed = Mathf.Lerp(7, 25, chargeFrac);  // going up
        }
        else if (timeNOTCharging > 0.1f)
        {
            targetSpeed = targetSpeed = -15; // going down
        }

        // The penalty blends the target toward -15 by penaltyTimer*0.6, clamped to 1. After 1 s of
        // penalty a target of 16 becomes 16 + (-31 × 0.6) = -2.6.
        if (buttonMashPenaltyActive)
        {
            targetSpeed = Mathf.Lerp(targetSpeed, -15, Mathf.InverseLerp(0, 1, penaltyTimer * 0.6f));
        }
        else
        {
            targetSpeed = Mathf.Lerp(targetSpeed, -15, Mathf.InverseLerp(0, 1, penaltyTimer * 0.6f) * Mathf.InverseLerp(1, 0, timeSincePenalty));
        }

        // Speed eases toward a positive target three times faster than toward a negative one.
        if (targetSpeed > 0)
        {
            currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, Time.deltaTime * 3);
        }
        else
        {
            currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, Time.deltaTime * 1);
        }

        // Example: speed 10, distance 20, step 0.02 s advances upFrac by 0.01.
        upFrac += currentSpeed * (Time.deltaTime / distanceBetweenUpAndDown);

        // Reaching the top ends charging and launches the player. The launch rumble and
        // PlayLiftJump(false) apply only above speed 13.
        if (upFrac >= 1)
        {
            upFrac = 1;
            myState = MyState.up;

            playerIsCharging = false;
            Globals.player.playerAnimation.SetStopWarpCharge();

            RumbleManager.StopRumble(rumbleCharge, this.gameObject);
            if (currentSpeed > 13)
            {
                RumbleManager.Rumble(rumbleLaunch, this.gameObject, false);
                Globals.player.playerAnimation.PlayLiftJump(false);
            }
            else
                Globals.player.playerAnimation.PlayLiftJump(true);

            Globals.player.SetPlayerIsJumping(true);

            Globals.player.SetForcedCustomMovingGround(null);

            // UpdateUp uses this velocity to decide how much horizontal motion the player keeps.
            playerVelocityWhenJumpStart = Globals.player.GetVelocity();

            for (int i = 0; i < openWhenUp.Length; i++)
            {
                openWhenUp[i].enabled = false;
            }

            UniverseEvent.Trigger(this.evtStopUp, this, nameof(evtStopUp));
            UniverseEvent.Trigger(this.evtPlayerIsOff, this, nameof(evtPlayerIsOff));
        }

        // Runs before the clamp below; the same step sets the state to idle, so it fires once per
        // arrival at the bottom.
        if (upFrac <= 0 && playerIsCharging == false)
        {
            RumbleManager.Rumble(rumbleFallImpact, this.gameObject, false);
            UniverseEvent.Trigger(this.evtStopDown, this, nameof(evtStopDown));
        }

        // Dropping the negative speed makes the next climb start from 0 instead of working against
        // stored downward speed.
        if (upFrac < 0)
        {
            upFrac = 0;

            if (currentSpeed < 0)
            {
                currentSpeed = 0;
            }
        }

        // Returns to idle, undoing the collider changes and the player binding made by UpdateIdle.
        if (upFrac <= 0 && playerIsCharging == false)
        {
            myState = MyState.idle;

            floorColliderWhenUp.enabled = false;
            for (int i = 0; i < openWhenDown.Length; i++)
            {
                openWhenDown[i].enabled = false;
            }

            Globals.player.SetForcedCustomMovingGround(null);
        }

        var pos = Vector3.Lerp(down.position, up.position, upFrac);
        myRidigBody.MovePosition(pos);

        // Velocity comes from the position at the end of the previous FixedUpdate. It is skipped
        // on the top step, so jumpVelocity keeps the last climbing value.
        if (upFrac < 1)
        {
            movingGround.velocity = (myRidigBody.transform.position - prevPos) / Time.deltaTime;
            jumpVelocity = movingGround.velocity * 0.72f;
        }

        float _speed = Mathf.Clamp(Mathf.Abs(currentSpeed), 0, maxAudioSpeed);

        paramSpeed.Set(_speed/maxAudioSpeed);
    }
    /// <summary>
    /// Runs each step after launch until landing. For the first 0.15 s it overrides the player's
    /// rigidbody velocity; after that it releases the player.
    /// </summary>
    void UpdateUp()
    {
        if (playerLanded == true) return;

        upTimer += Time.deltaTime;

        if (upTimer > 0.15f)
        {
            movingGround.velocity = Vector3.zero;
            Globals.player.SetForcedCustomMovingGround(null);
        }
        else
        {
            var v = Globals.player.GetVelocity();

            // For the first 0.05 s the vertical speed is forced to the platform's launch speed.
            if (upTimer < 0.05f)
                v.y = jumpVelocity.y;

            // If the player was moving more than 2 on x or z at launch, they keep a tenth of it.
            // Otherwise a forward z push is used: jumpVelocity.y 20 gives 1.25 × 0.8 = 1.0.
            if (Mathf.Abs(playerVelocityWhenJumpStart.x) > 2f || Mathf.Abs(playerVelocityWhenJumpStart.z) > 2f)
            {
                v.x = (playerVelocityWhenJumpStart.x / 10);
                v.z = (playerVelocityWhenJumpStart.z / 10);
            }
            else
            {
                v.z = 1.25f * (jumpVelocity.y / 25);
            }

            Globals.player.GetComponentNoAlloc<Rigidbody>().velocity = v;

        }

        // Landing counts only after 0.1 s with ground under the player; it starts the input-freeze
        // countdown in FixedUpdate.
        if (upTimer > 0.1f && Globals.player.GetCurrentGroundCollider() != null)
        {
            Globals.player.playerAnimation.PlayLiftJumpLand(false);
            playerLanded = true;
            freezeInputTimerActive = true;
            Globals.player.SetPlayerIsJumping(false);
        }
    }
    /// <summary>
    /// Called each step while charging. chargeFrac gains 0.7 per second, reduced linearly by the
    /// penalty to 0 at one second; penaltyTimer 0.5 gives 0.35 per second.
    /// </summary>
    void UpdateChargning()
    {
        timeCharging += Time.deltaTime;

        float buttonMashPenalty = 0.7f;

        if (buttonMashPenaltyActive)
        {
            buttonMashPenalty = 0.7f - (0.7f * Mathf.InverseLerp(0, 1, penaltyTimer));
        }

        if (timeCharging > 0.32f) // offset start hiding charge ring
        {
            chargeFrac = Mathf.MoveTowards(chargeFrac, 1, Time.deltaTime * buttonMashPenalty);
        }

        float anim = chargeAnimCurve.Evaluate(chargeFrac);
        Globals.player.playerAnimation.SetChargeFrac(Mathf.InverseLerp(0.3f, 1, anim)) ;

        // Re-applied every step so the player stays held while charging.
        Globals.player.Stun(0.1f);

        // Any release while charging turns on the penalty, even when the cancel below does not
        // apply.
        if (PlayerInput.GetWarpButton() == false)
        {
            buttonMashPenaltyActive = true;
        }

        // Cancels only below 85% height and after 0.6 s of charging; otherwise charging continues
        // with the penalty active.
        if (PlayerInput.GetWarpButton() == false && upFrac < 0.85 && timeCharging > 0.6f)
        {
            // cancel
            playerIsCharging = false;
            Globals.player.playerAnimation.SetStopWarpCharge();

            Globals.player.UnFreeze();
            RumbleManager.StopRumble(rumbleCharge, this.gameObject);
        }
        }

    /// <summary>
    /// The order matters. Penalty and charge values are updated before the state step reads them,
    /// and prevPos is written last so the next velocity spans exactly one step.
    /// </summary>
    void FixedUpdate()
    {
        // After landing, the land sound plays at 0.05 s and the player is unfrozen at 0.35 s.
        if (freezeInputTimerActive)
        {
            freezeInputTimer += Time.deltaTime;

            if (!landSoundPlayed && freezeInputTimer > 0.05f) {
                Audio.Play(audioPlayerLand, this);
                landSoundPlayed = true;
            }

            if (freezeInputTimer > 0.35f)
            {
                freezeInputTimerActive = false;
                Globals.player.UnFreeze();
            }
        }

        if (PlayerInput.GetWarpButton())
        {
            timeButtonPressed += Time.deltaTime;
        }
        else
        {
            timeButtonPressed = 0;
        }

        if (buttonMashPenaltyActive)
        {
            timeSincePenalty = 0;
            penaltyTimer += Time.deltaTime;

            // Hitting the bottom during a penalty wipes all stored charge.
            if (upFrac <= 0)
            {
                chargeFrac = 0;
            }

            // The penalty ends at the bottom, or once the button has been held again for more than
            // 0.5 s.
            if (upFrac <= 0 || timeButtonPressed > 0.5f)
            {
                buttonMashPenaltyActive = false;
                penaltyTimerWhenStopped = penaltyTimer;
                penaltyTimer = 0;
                if (upFrac <= 0)
                {// insta up
                    penaltyTimerWhenStopped = 1000;
                }
            }
        }
        else
        {
            timeSincePenalty += Time.deltaTime;
        }


        // && binds tighter than ||. The glow rises when the player is inside a non-up lift or any
        // charge remains. It falls only when the lift is not up and the player is outside;
        // otherwise it holds.
        if (myState != MyState.up && playerInsideTrigger || chargeFrac > 0)
        {
            hoverColorFrac = Mathf.MoveTowards(hoverColorFrac, 1, Time.deltaTime * 6); // go up
        }
        else if (myState != MyState.up && playerInsideTrigger == false)
        {
            hoverColorFrac = Mathf.MoveTowards(hoverColorFrac, 0, Time.deltaTime * 6); // go down
        }

        chargeRingMaterialInstances[0].SetColor("_EmissionColor", Color.Lerp(ringColor, ringChargedColor, hoverColorFrac)); // set outer ring color

        if (myState == MyState.moving || myState == MyState.idle)
        {
            // Charging needs the player inside and the button down while the lift is idle or
            // moving, including mid-descent, and it resets both timers.
            if (playerIsCharging == false && playerInsideTrigger && PlayerInput.GetWarpButton())
            {
                timeCharging = 0;

                playerIsCharging = true;
                timeNOTCharging = 0;

                Globals.player.playerAnimation.SetStartWarpCharge();
                Globals.player.Freeze();

                RumbleManager.Rumble(rumbleCharge, this.gameObject, false);
            }
        }


        if (playerIsCharging)
        {
            UpdateChargning();
        }
        else
        {
            // Charge drains at 1 per second when not charging. It is pinned to 1 at the top so the
            // rings stay lit.
            chargeFrac = Mathf.MoveTowards(chargeFrac, 0, Time.deltaTime);

            if (myState == MyState.up)
            {
                chargeFrac = 1;
            }

            timeNOTCharging += Time.deltaTime;
        }

        // Rings 1–3 each fill one band of the curve output: 0–0.2, 0.2–0.66 and 0.66–1. A curve
        // value of 0.43 gives ring 1 full, ring 2 at 0.5 and ring 3 at 0. Rings past index 3 stay
        // at ringColor.
        for (int i = 0; i < chargeRingMaterialInstances.Length; i++)
        {
            float capFrac = 0;

            if (i == 0)
            {
                continue;
            }
            else if (i == 1)
            {
                capFrac = Mathf.InverseLerp(0, 0.2f, chargeRingsChargeCurve.Evaluate(chargeFrac));
            }
            else if (i == 2)
            {
                capFrac = Mathf.InverseLerp(0.2f, 0.66f, chargeRingsChargeCurve.Evaluate(chargeFrac));
            }
            else if (i == 3)
            {
                capFrac = Mathf.InverseLerp(0.66f, 1, chargeRingsChargeCurve.Evaluate(chargeFrac));
            }

            chargeRingMaterialInstances[i].SetColor("_EmissionColor", Color.Lerp(ringColor, ringChargedColor, capFrac));
        }

        switch (myState)
        {
            case MyState.idle:
                UpdateIdle();
                break;
            case MyState.moving:
                UpdateMoving();
                break;
            case MyState.up:
                UpdateUp();
                break;
            default:
                break;
        }

        if (isAudLoopPlaying == true && myState != MyState.moving)
        {
            Audio.Stop(audioLoop,this);
            isAudLoopPlaying = false;
        }

        prevPos = myRidigBody.transform.position;
    }

    /// <summary>
    /// The hover display is on only while the lift is not at the top.
    /// </summary>
    public bool ShowHover()
    {
        return myState != MyState.up;
    }

    /// <summary>
    /// The iStompable members report stomping as disabled, and the stomp-start callback does
    /// nothing.
    /// </summary>
    public bool IsStompEnabled()
    {
        return false;
    }

    public bool AlwaysAllowForwardJumpingStomp()
    {
        return false;
    }

    public PlayerAnimation.StompType GetStompType()
    {
        return PlayerAnimation.StompType.standard;
    }

    public void IStartedAStomp()
    {
    }
}
