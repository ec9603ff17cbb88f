/*
 * Shuts two invisible bridge emitters in one of two ways. The first is the player entering any
 * listed trigger while carrying the transversium orb, with the cloak orb's parent universe equal
 * to the transversium orb's universe. The second is a direct call to LoadFinished. Closing turns
 * off both emitters, makes both doors solid and disables a reveal trigger. Nothing in this class
 * reopens them. After closing, Update sets the key killer's wake-without-key flag once the key
 * barrier cluster reports its critical path open.
 */
using UnityEngine;

public class Tel_CloseTransversiumEmittersAtSuitcase : MonoBehaviour
{
	public GuidReference transversiumOrb_ref;

	public GuidReference cloakOrb_ref;

	public CollisionEvents[] collisionEvents;

	public InvisibleBridgeStation invisibleBridgeStation1;

	public InvisibleBridgeStation invisibleBridgeStation2;

	public RevealObjectTrigger showRevealTriggerToDisable;

	public GuidReference KeyKillerWakeUp_ref;

	public KeyBarrierCluster keyBarrierCluster;

	private KeyKillerWakeUp keyKillerWakeUp;

	private Orb transversiumOrb;

	private Orb cloakOrb;

	private bool emitterClosed;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		for (int i = 0; i < collisionEvents.Length; i++)
		{
			collisionEvents[i].OnTriggerEnterEvent += Tel_CloseTransversiumEmittersAtSuitcase_OnTriggerEnterEvent;
		}
		transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		// The callback fills keyKillerWakeUp. Until it runs, the null check in Update leaves the
		// flag alone.
		KeyKillerWakeUp_ref.RegisterForGameObject(HandKeyKillerFetched);
	}

	private void OnDestroy()
	{
		KeyKillerWakeUp_ref.DeregisterForGameObject(HandKeyKillerFetched);
	}

	public void LoadFinished()
	{
		CloseEmitter();
	}

	private void Update()
	{
		// The flag is checked first so it is written only once.
		if (emitterClosed && !(keyKillerWakeUp == null) && !keyKillerWakeUp.triggerWakeUpWithoutKey && keyBarrierCluster.IsCriticalPathOpen())
		{
			keyKillerWakeUp.triggerWakeUpWithoutKey = true;
		}
	}

	private void CloseEmitter()
	{
		invisibleBridgeStation1.TurnOffEmitter();
		invisibleBridgeStation2.TurnOffEmitter();
		invisibleBridgeStation1.DisableCollisionHandling();
		invisibleBridgeStation2.DisableCollisionHandling();
		// Clearing isTrigger turns the door colliders into solid blockers.
		invisibleBridgeStation1.door.isTrigger = false;
		invisibleBridgeStation2.door.isTrigger = false;
		showRevealTriggerToDisable.SetTriggerEnabled(false);
		emitterClosed = true;
	}

	private void Tel_CloseTransversiumEmittersAtSuitcase_OnTriggerEnterEvent(Collider coll)
	{
		// The emitterClosed check stops a second entry from closing again.
		if (!emitterClosed && coll == Globals.player.collider && Globals.player.GetCarriedOrb() == transversiumOrb && cloakOrb.GetParentUniverse() == transversiumOrb.GetUniverse())
		{
			CloseEmitter();
		}
	}

	private void HandKeyKillerFetched(GameObject obj)
	{
		keyKillerWakeUp = KeyKillerWakeUp_ref.gameObject.GetComponentNoAlloc<KeyKillerWakeUp>();
	}
}
