/*
 * Relays events across scenes. Awake defers the component until scenes have loaded, then Start
 * finds the UniverseEvent on the GameObject behind senderRef and subscribes to it. Each event
 * received triggers receiver.
 */
using UnityEngine;


public class UniverseEventRelay : UniverseBehaviour {

	[HelpBox("Place this MonoBehaviour in RECEIVING scene.\n\n  Sender (Ref) -> evt -> Receiver")]
	public UniverseEvent sender;
	public GuidReference senderRef;
	public UniverseEvent receiver;

	void Awake() {
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	void Start () {
		// When the reference resolves, sender is overwritten with the component found on that
		// GameObject.
		var go = senderRef.gameObject;
		if (go != null) {
			sender = go.GetComponent<UniverseEvent>();
			sender.TryAddHandler(HandleEvent);
		}
	}

	void HandleEvent(Object source, Object evtId) {
		UniverseEvent.Trigger(receiver, this, "receiver");
	}
}
