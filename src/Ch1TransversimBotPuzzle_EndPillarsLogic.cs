/*
 * Waits for an orb to appear in the key hole, then, once, opens the bot's lid, connects the
 * orb-powered bridge and lowers the pillars. It also turns off both invisible bridge emitters and
 * disables the reveal trigger. Start keeps the bridge disconnected until then, and
 * pillarsActivated keeps this from repeating or reverting.
 */
using UnityEngine;

public class Ch1TransversimBotPuzzle_EndPillarsLogic : MonoBehaviour
{
	private void Start()
	{
		this.orbPoweredBridge.SetConnectedToOrbContainerWithCoverBool(false);
	}

	private void Update()
	{
		if (!this.pillarsActivated && this.orbRobotKeyHole.GetOrb() != null)
		{
			this.orbRobotKeyHole.GetOrbBot().SetClosedLidState(false);
			this.orbPoweredBridge.SetConnectedToOrbContainerWithCoverBool(true);
			this.scrollingPillars.MoveDown();
			this.pillarsActivated = true;
			this.invisibleBridgeStation1.TurnOffEmitter();
			this.invisibleBridgeStation2.TurnOffEmitter();
			this.tranversiumRevealTriggerToDisable.enabled = false;
		}
	}

	public OrbRobotKeyHole orbRobotKeyHole;

	public ScrollingPillarsDoor scrollingPillars;

	public OrbPoweredBridge orbPoweredBridge;

	public InvisibleBridgeStation invisibleBridgeStation1;

	public InvisibleBridgeStation invisibleBridgeStation2;

	public Collider tranversiumRevealTriggerToDisable;

	private bool pillarsActivated;
}
