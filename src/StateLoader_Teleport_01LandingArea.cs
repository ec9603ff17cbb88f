/*
 * Restores the teleport landing area for a saved MyState. It drives the pipes, pressure plates,
 * orb bot, door, lift and winged lift straight to their loaded states.
 */
using UnityEngine;

public class StateLoader_Teleport_01LandingArea : MonoBehaviour
{
	public Transform spawnPos;
	public CameraBlendBox cameraBlendBox;

	[Space]
	public PeristalticPipe firstPipe;
	public PeristalticPipe secondPipe;
	public PullRotater pullRotator;
	[Space]
	public PressurePlateInteractive pressurePlateInteractive;
	public OrbBotFlushLogic orbBotFlushLogic;
	[Space]
	public Gameplay.OrbBot orbBot;
	public Tel_FirstDoor door;
	public VerticalOneWayLift lift;

	[Space]
	public WingedLift wingedLift;
	public WarpPoint warpPoint;

	/// <summary>
	/// There is no inital member. default(MyState) is landingAreaComplete (0), so an unset value
	/// applies the full landing-area setup.
	/// </summary>
	public enum MyState
    {
        landingAreaComplete,
        transporterAreaReached,
        orbBotAndBridgesComplete,
        orbBotAndCloakComplete
	}

	/// <summary>
	/// The cases are not cumulative: each later state applies only its own steps. For example,
	/// transporterAreaReached does not repeat the pipe, door or lift setup.
	/// </summary>
	public void LoadSceneState(MyState myState)
    {
        switch (myState)
        {
            case MyState.landingAreaComplete:
                firstPipe.LoadClosed();
                secondPipe.LoadClosed();
                pullRotator.LoadCompleted();
                pressurePlateInteractive.LoadCompleted();
                orbBotFlushLogic.pressurePlateCable.LoadCompleted();
                orbBotFlushLogic.LoadCompleted();
                orbBotFlushLogic.orbRobotKeyHole.LoadCompleted();
				// The bot is attached to the door's own keyhole before door.LoadCompleted runs.
				orbBot.SetLoad_AttachedToKeyHole(door.botKeyHole);
				door.LoadCompleted();
                lift.SetLoad_SetToTargetPos();
				wingedLift.pressurePlate.SetIsSealedOff(false);			
				wingedLift.pressurePlate.SkipTransitions();
				break;
            case MyState.transporterAreaReached:
                wingedLift.LoadCompleted();
                wingedLift.orbEnclosureLeft.LoadEndOfPath();
                wingedLift.orbEnclosureRight.LoadEndOfPath();
                break;
            // orbBotAndBridgesComplete parks the left enclosure at the end of its path but
            // deactivates the right one. orbBotAndCloakComplete deactivates both and does not
            // complete the winged lift.
            case MyState.orbBotAndBridgesComplete:
                wingedLift.LoadCompleted();
                wingedLift.orbEnclosureLeft.LoadEndOfPath();
                wingedLift.orbEnclosureRight.gameObject.SetActive(false);
                break;
            case MyState.orbBotAndCloakComplete:
                wingedLift.orbEnclosureLeft.gameObject.SetActive(false);
                wingedLift.orbEnclosureRight.gameObject.SetActive(false);
                break;
            default:
                break;
        }
    }
}
