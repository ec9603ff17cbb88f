/*
 * Drives a group of bots through a scripted sequence: idle until WakeUp, a 1.6 second wake-up,
 * then following their first paths until the first bot is in its go-to-receiver state. Alongside
 * this, a bot whose jump pad reports a jump during the follow phase moves to its second path after
 * one second. A single player trigger moves every bot to its third path. The follow phase also
 * unseals a bot's pressure plate near its path and shows or hides two keyhole triggers by player
 * position. orbBotPath, orbBotPath2, orbBotPath3, pressurePlateInteractives and jumpPads are
 * indexed by bot, so each needs at least bots.Length entries.
 */
using Gameplay;
using UnityEngine;

public class BotWakeUpLogic : MonoBehaviour
{
    public CustomCam_TrekWithBots customCam_TrekWithBots;
    public OrbBot[] bots;

    public OrbBotPath[] orbBotPath;

    public OrbBotPath[]      orbBotPath2;
    public OrbBotPath[]      orbBotPath3;
    public PressurePlateInteractive[] pressurePlateInteractives;
    public ControlledJumpPad[] jumpPads;
    public CollisionEvents        collisionEvents;
    public ControlledJumpPad[]    jumpPadsTesting;
    public OrbBot[]               botsTestingAgain;
    public OrbBot[]               botsTestingAgain2;
    public Transform              playerCloseToBridgePivot_positiveX;
    public GameObject             keyHoleTrigger1;
    public GameObject             keyHoleTrigger2;

    /// <summary>
    /// Per-bot countdown in seconds before the switch to the second path; zero or below means no
    /// countdown is running.
    /// </summary>
    private float[] _plateCountDowns;

    public float test = 30f;

    private bool thirdPathTriggered;

    private bool firstUpdate = true;

    private float stateTimer;

    private void Start()
    {
        _plateCountDowns = new float[pressurePlateInteractives.Length];
        // The same handler also receives this object's own trigger messages.
        if (collisionEvents)
            collisionEvents.OnTriggerEnterEvent += OnTriggerEnter;
        myState                                 =  MyState.idle;
    }

    private void UpdateIdle()
    {
    }

    public void WakeUp()
    {
        myState    = MyState.wakingUp;
        stateTimer = 0f;
    }

    private void UpdateWakeUp()
    {
        // WakeUp reset stateTimer, so this waits 1.6 seconds after that call.
        if (stateTimer > 1.6f)
        {
            myState    = MyState.followpaths;
            stateTimer = 0f;

            for (int i = 0; i < bots.Length; i++)
            {
                bots[i].trackMinimumThreshold = 1.5f;
                orbBotPath[i].SetPathActive();
                customCam_TrekWithBots.BotsActivated();
            }
        }
    }

    private void UpdateFollowPaths()
    {
        for (int i = 0; i < bots.Length; i++)
        {
            // Only horizontal distance counts: y is zeroed so a height difference doesn't block
            // the 3-unit check against the path position sampled at 1.
            Vector3 distVec = bots[i].transform.position - orbBotPath[i].path.GetPosition(1f);
            distVec.y = 0f;
            if (distVec.magnitude < 3f && pressurePlateInteractives[i].GetIsSealedOff())
            {
                pressurePlateInteractives[i].SetIsSealedOff(false);
            }
        }

        // The keyhole shows only when the player is on the pivot's local positive-x side, no warp
        // is active, and the player is within 500 units (250000 is 500 squared). A world x offset
        // below -16 then vetoes it.
        bool tryToShowKeyHole = playerCloseToBridgePivot_positiveX.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x > 0f && !Globals.warpManager.IsWarpActive() && (Globals.player.transform.position - playerCloseToBridgePivot_positiveX.transform.position).sqrMagnitude < 250000f;
        Vector3 dif = Globals.player.transform.position - playerCloseToBridgePivot_positiveX.position;
        if (tryToShowKeyHole && dif.x < -16f)
        {
            tryToShowKeyHole = false;
        }
        if (tryToShowKeyHole)
        {
            // Both triggers switch together, and only when the first one's state changes.
            if (!keyHoleTrigger1.activeSelf)
            {
                keyHoleTrigger1.SetActive(true);
                keyHoleTrigger2.SetActive(true);
            }
        }
        else
        {
            if (keyHoleTrigger1.activeSelf)
            {
                keyHoleTrigger1.SetActive(false);
                keyHoleTrigger2.SetActive(false);
            }
        }

        if (bots[0].IsInGoToReceiverState())
        {
            customCam_TrekWithBots.BotsFinished();
            myState = MyState.finished;
        }
    }

    private void Update()
    {
        if (firstUpdate)
        {
            for (int i = 0; i < bots.Length; i++)
            {
                bots[i].customFollowTransform = bots[i].transform;
            }
            firstUpdate = false;
        }
        for (int i = 0, n = bots.Length; i < n; i++)
        {
            // The else keeps the jump check from restarting a countdown that is still running.
            if (_plateCountDowns[i] > 0f)
            {
                _plateCountDowns[i] -= Time.deltaTime;
                if (_plateCountDowns[i] <= 0f)
                {
                    bots[i].trackMinimumThreshold = 1.5f;
                    orbBotPath2[i].SetPathActive();
                }
            }
            else if (myState == MyState.followpaths && !orbBotPath2[i].IsPathActive() && jumpPads[i].GetBotWasJumped())
            {
                _plateCountDowns[i] = 1f;
            }
        }

        // The timer counts in every state, but only the wake-up step reads it.
        stateTimer += Time.deltaTime;

        switch (myState)
        {
            case MyState.idle:
                UpdateIdle();
                break;
            case MyState.wakingUp:
                UpdateWakeUp();
                break;
            case MyState.followpaths:
                UpdateFollowPaths();
                break;
            default:
                return;
        }
    }

    enum MyState
    {
        idle,
        wakingUp,
        followpaths,
        finished
    }
    MyState myState;

    private void OnTriggerEnter(Collider coll)
    {
        // One-shot: later entries from either source are ignored.
        if (thirdPathTriggered)
            return;

        if (coll == Globals.player.collider)
        {
            thirdPathTriggered = true;
            for (int i = 0; i < bots.Length; i++)
            {
                bots[i].trackMinimumThreshold = 1.5f;
                orbBotPath3[i].SetPathActive();

            }
        }
    }
}
