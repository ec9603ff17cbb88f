using UnityEngine;

/// <summary>
/// Receives universe events from another component, which can hand its events on to a further
/// handler.
/// </summary>
public interface IUniverseEventHandler
{
    void Handle(Object source, Object evtId);
    void DelegateEventsTo(IUniverseEventHandler target);
}
