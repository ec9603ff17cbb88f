using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// An inspector-wired event: components hold a reference to it, others register handlers, and
/// Trigger calls every handler with (source, evtId). The id is the event itself, or the object
/// given to TriggerWithId. A null or destroyed event is ignored; an event on an inactive object
/// still reaches its handlers (they decide, e.g. Audio.Play checks its own source). Handlers whose
/// owning object was destroyed are dropped, and one failing handler does not stop the others.
/// </summary>
public class UniverseEvent : MonoBehaviour
{
    public delegate void Handler(Object source, Object evtId);

    private readonly List<Handler> _handlers = new List<Handler>();

    /// <summary>
    /// Triggers evt with the event as id; the name only labels the trigger in the source's file
    /// log.
    /// </summary>
    public static void Trigger(UniverseEvent evt, Object source, string name = null)
    {
        if (evt == null)
        {
            return;
        }
        evt.Fire(source, evt, name);
    }

    /// <summary>
    /// Triggers evt with id passed to the handlers as evtId, e.g. the transform of the drone that
    /// launched.
    /// </summary>
    public static void TriggerWithId(UniverseEvent evt, Transform id, Object source, string name = null)
    {
        if (evt == null)
        {
            return;
        }
        evt.Fire(source, id, name);
    }

    public void Trigger(Object source)
    {
        Trigger(this, source, null);
    }

    /// <summary>
    /// Adds the handler unless the same one (same method on the same target) is already there;
    /// returns whether it was added.
    /// </summary>
    public bool TryAddHandler(Handler handler)
    {
        if (handler == null || _handlers.Contains(handler))
        {
            return false;
        }
        _handlers.Add(handler);
        return true;
    }

    public void RemoveHandler(Handler handler)
    {
        _handlers.Remove(handler);
    }

    /// <summary>
    /// Removes every handler whose method belongs to the behaviour (its methods and the lambdas
    /// that only capture it).
    /// </summary>
    public void RemoveAllHandlersOnBehaviour(MonoBehaviour behaviour)
    {
        _handlers.RemoveAll(h => ReferenceEquals(h.Target, behaviour));
    }

    private void Fire(Object source, Object evtId, string name)
    {
        if (source is UniverseBehaviour logger && logger != null && logger.IsFileLogEnabled)
        {
            logger.LogToFile("Trigger " + (string.IsNullOrEmpty(name) ? this.name : name) + " (" + this.name + ")");
        }

        // Handlers may add or remove handlers while running; those changes apply from the next
        // trigger.
        Handler[] handlers = _handlers.ToArray();
        for (int i = 0; i < handlers.Length; i++)
        {
            Handler handler = handlers[i];
            if (handler.Target is Object owner && owner == null)
            {
                _handlers.Remove(handler);
                continue;
            }
            try
            {
                handler(source, evtId);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }
    }
}
