/*
 * Turns incoming events into universe events. Handle drops a call when events are ignored or when
 * it exactly repeats the last event in the same frame. It then fires every mapped event whose id
 * matches, or the default event when the map is empty, and finally forwards the call to a delegate
 * handler if one has registered. Start registers this component as the delegate of the handler
 * referenced by getFromHandler.
 */
using UnityEngine;

/// <summary>
/// Maps anim events into universe events.
/// </summary>
public class AnimEventHandler : UniverseBehaviour, IUniverseEventHandler
{
    #region Inspector

    /// <summary>
    /// If true, don't squash duplicate anim events if fired on the same one frame.
    /// </summary>
    public bool allowDuplicateEvents = false;

    /// <summary>
    /// When enabled, don't handle anim events (but don't prevent other handlers if delegating).
    /// </summary>
    public bool ignoreAllEvents;



    [System.Serializable]
    public struct IdEventPair
    {
        public Object idObject;
        public UniverseEvent universeEvent;
    }
    [ConditionalHide( false, ConditionalSourceField="ignoreAllEvents", Inverse=true)] 
    public IdEventPair[] idToEventMap;

    [ConditionalHide( false, ConditionalSourceField="ignoreAllEvents", Inverse=true)] 
    public UniverseEvent defaultEvent;

    #endregion

    #region State

    /// <summary>
    /// Holds the last accepted event, used only to drop an exact repeat with the same frame, source
    /// and id; a different event in between lets a repeat through.
    /// </summary>
    private int frameCountLastEvent = -1;
    private Object sourceLastEvent = null;
    private Object evtIdLastEvent = null;

    #endregion

    public GuidReference getFromHandler;

    private IUniverseEventHandler sendToHandler;
    
    void Awake() {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start() {
        if (getFromHandler != null && getFromHandler.gameObject != null) {
            getFromHandler.gameObject.GetComponentWithInterface<IUniverseEventHandler>().DelegateEventsTo(this);
        }
    }

    /// <summary>
    /// Both entry points pass this component as the source, so the same id arriving by either path
    /// in one frame counts as a duplicate.
    /// </summary>
    public void NewEvent(Object obj) {
        Handle(this, obj);
    }

    public void HandleAnimationEvent(AnimationEvent animEvent) {
        Handle(this, animEvent);
    }

    public void DelegateEventsTo(IUniverseEventHandler target) {
        sendToHandler = target;
    }

    public void Handle(Object source, Object evtId) {
        if (ignoreAllEvents)
            return;

        if (!allowDuplicateEvents) {
            int frameCount = Time.frameCount;
            if (frameCount == frameCountLastEvent && source == sourceLastEvent && evtId == evtIdLastEvent)
                return;

            frameCountLastEvent = frameCount;
            sourceLastEvent = source;
            evtIdLastEvent = evtId;
        }

        ObjectUtils.HasObjectValue(evtId);
        ObjectUtils.HasObjectValue(evtId);

        int nEvents = -1;
        if (idToEventMap != null) {
            nEvents = idToEventMap.Length;
        }

        // Every entry with a matching id fires. When the map has entries but none match, nothing
        // fires and defaultEvent is not used.
        if (nEvents > 0) {
            // Trigger specific event
            for (int iEvent = 0; iEvent < nEvents; ++iEvent) {
                if (evtId == idToEventMap[iEvent].idObject) {
                    UniverseEvent.Trigger(idToEventMap[iEvent].universeEvent, this, "AnimEventHandler event map");
                }
            }
        } else if (defaultEvent != null) {
            // Trigger default handler
            UniverseEvent.Trigger(defaultEvent, this, "defaultEvent");
        }

        // Forwarding happens whether or not a mapped event fired.
        if (sendToHandler != null) {
            sendToHandler.Handle(source, evtId);
        }
    }
}
