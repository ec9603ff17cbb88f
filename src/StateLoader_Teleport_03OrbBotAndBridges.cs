/*
 * Puts the orb bot and bridges area in its completed state: lowers the pillar door, completes its
 * plate, cable and pipe entrance, and places the orb bot.
 */
using UnityEngine;

public class StateLoader_Teleport_03OrbBotAndBridges : MonoBehaviour
{
	public Transform spawnPos;
	public CameraBlendBox cameraBlendBox;
	[Space]
	public ScrollingPillarsDoor pillarDoor;
	public PressurePlateInteractive pressurePlateDoor;
	public PressurePlateCable pressurePlateDoorCable;
	[Space]
	public Gameplay.OrbBot orbBot;
	public Transform orbBotPlacement;
	public PressurePlate pressurePlate;
	[Space]
	public PipeEntrance pipeEntrance;

	public void LoadCompleted(OrbRobotKeyHole orbBotKeyHole)
	{
		pillarDoor.SetLoad_LoadDownAndDone();
		pressurePlateDoor.LoadCompleted();
		pressurePlateDoorCable.LoadCompleted();
		// If the keyhole is null or destroyed, the bot is instead moved to orbBotPlacement, its
		// body collider is enabled and it is set idle.
		if (orbBotKeyHole)
		{
			orbBot.SetLoad_AttachedToKeyHole(orbBotKeyHole);
		}
		else
		{
			orbBot.transform.position = orbBotPlacement.position;
			orbBot.bodyCollider.enabled = true;
			orbBot.SetIdle();
		}
		pipeEntrance.LoadCompleted();
	}
}
