/*
 * Plays a music source when the player enters a trigger, on a universe event, or from an inspector
 * button. Playback is gated by triggerConfig and, with playOnce, by whether it has already
 * started. In StartOnEnterStopOnExit mode, leaving the trigger stops the stop source and allows a
 * replay.
 */
using UnityEngine;

public class AudioMusicEvent : UniverseBehaviour
{
  public enum TriggerType
  {
    TriggerOnceOnEnter,
    StartOnEnterStopOnExit,
    UniverseEvent,
  }

  public bool playOnce = true;

  public AudioTriggerConfig triggerConfig;

  public TriggerType triggerType;

  public UniverseEvent universeEvent;
  public UniverseEvent outputEvent;

  public AudioSourceController audioSource;
  public AudioSourceController stopEvent;

  bool isStartedButNotStopped = false;

  /// <summary>
  /// The handler is removed at destroy, and universeEvent must be assigned when this type is chosen.
  /// </summary>
  void Start()
  {
    if (triggerType == TriggerType.UniverseEvent)
    {
      universeEvent.TryAddHandler(HandleUniverseEvent);
    }
  }

  void OnDestroy()
  {
    if (triggerType == TriggerType.UniverseEvent && universeEvent != null)
    {
      universeEvent.RemoveHandler(HandleUniverseEvent);
    }
  }

  void OnTriggerEnter(Collider other)
  {
    if (triggerType == TriggerType.TriggerOnceOnEnter)
    {
      // This check blocks re-entry even with playOnce off.
      if (!isStartedButNotStopped && Globals.player.collider == other)
      {
        TriggerNow();
      }
    }
    else if (triggerType == TriggerType.StartOnEnterStopOnExit)
    {
      if (Globals.player.collider == other)
      {
        TriggerNow();
      }
    }
  }

  void OnTriggerExit(Collider other)
  {
    if (triggerType == TriggerType.StartOnEnterStopOnExit)
    {
      // The flag resets for any collider leaving, before the player check.
      isStartedButNotStopped = false;

      if (Globals.player.collider == other)
      {
        StopNow();
      }
    }
  }

  void HandleUniverseEvent(Object source, Object evtId)
  {
    if (triggerType == TriggerType.UniverseEvent)
    {
      TriggerNow();
    }
  }

  [Button]
  internal void TriggerNow()
  {
    // With playOnce the flag blocks replays; in the other two modes nothing clears it, so those
    // play only once.
    bool pass = !playOnce || !isStartedButNotStopped;

    if (pass)
    {
      pass = triggerConfig.ShouldTrigger(this);
    }

    if (pass)
    {
      Audio.Play(audioSource, this);
      if (outputEvent != null)
        UniverseEvent.Trigger(outputEvent, this, "outputEvent");

      isStartedButNotStopped = true;
    }
  }

  [Button]
  void StopNow()
  {
    // Stops stopEvent, which can be a different source from audioSource.
    Audio.Stop(stopEvent, this);
  }
}
