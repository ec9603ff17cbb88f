/*
 * Plays sounds and drives two locked global music parameters for an end-of-chapter machine and its
 * three winged creatures. Start resolves all four objects through GUID references, subscribes to
 * each creature's activate and grab events, zeroes both parameters and registers itself in
 * AudioGlobals. Each frame it publishes how many creatures are attached and, once all three are,
 * the machine's pull fraction as the gate value.
 */
using UnityEngine;

public class AudioMusicEndOfChapterMachine : UniverseBehaviour
{
  // Publics
  public GuidReference machine_ref;
  public GuidReference wingedCreatureTra_ref;
  public GuidReference wingedCreatureClk_ref;
  public GuidReference wingedCreatureTel_ref;
  [ReadOnly]
  public int orbCountAttached = -1;

  public AudioSourceController audActivateTra;
  public AudioSourceController audActivateClk;
  public AudioSourceController audActivateTel;
  public AudioSourceController audFlightTra;
  public AudioSourceController audFlightClk;
  public AudioSourceController audFlightTel;
  public AudioParamGlobalExclusive paramOrbCount;
  public AudioParamGlobalExclusive paramGateOpen;

  // Privates
  PullRotater machinePullRotator;
  OrbBotWingedCreature wingedCreatureTra;
  OrbBotWingedCreature wingedCreatureClk;
  OrbBotWingedCreature wingedCreatureTel;

  bool failedToInitialize;

  // Methods
  void Awake()
  {
    SceneActivator.SleepUntilScenesLoaded(this);
  }

  // Use this for initialization
  void Start()
  {
    // Only a missing machine object stops setup; Update and the unsubscribe in OnDestroy are then
    // skipped, though the parameter unlocks still run.
    if (machine_ref.gameObject == null)
    {
      failedToInitialize = true;
      return;
    }

    EndOfChapterMachine machine = machine_ref.gameObject.GetComponentNoAlloc<EndOfChapterMachine>();
    machinePullRotator = machine.pullRotater;
    wingedCreatureTra = wingedCreatureTra_ref.gameObject.GetComponentNoAlloc<OrbBotWingedCreature>();
    wingedCreatureClk = wingedCreatureClk_ref.gameObject.GetComponentNoAlloc<OrbBotWingedCreature>();
    wingedCreatureTel = wingedCreatureTel_ref.gameObject.GetComponentNoAlloc<OrbBotWingedCreature>();

    wingedCreatureTra.onActivate += HandleActivateTra;
    wingedCreatureClk.onActivate += HandleActivateClk;
    wingedCreatureTel.onActivate += HandleActivateTel;

    wingedCreatureTra.onGrabPlayer += HandleFlightTra;
    wingedCreatureClk.onGrabPlayer += HandleFlightClk;
    wingedCreatureTel.onGrabPlayer += HandleFlightTel;

    // These locks are paired with the Unlock calls in OnDestroy.
    paramOrbCount.Lock(this);
    paramGateOpen.Lock(this);

    // Initialize to zero
    paramGateOpen.Set(0, this);
    paramOrbCount.Set(0, this);

    // Note: AudioMusicManager needs reference to this
    AudioGlobals.instance.musicEndOfChapterMachine = this;
  }

  public void Shutdown()
  {
    // Removing a delegate that is not subscribed leaves the event unchanged, so a second call from
    // OnDestroy has no effect.
    wingedCreatureTra.onActivate -= HandleActivateTra;
    wingedCreatureClk.onActivate -= HandleActivateClk;
    wingedCreatureTel.onActivate -= HandleActivateTel;

    wingedCreatureTra.onGrabPlayer -= HandleFlightTra;
    wingedCreatureClk.onGrabPlayer -= HandleFlightClk;
    wingedCreatureTel.onGrabPlayer -= HandleFlightTel;
  }

  void OnDestroy()
  {
    if (!failedToInitialize)
      Shutdown();

    paramOrbCount.Unlock(this);
    paramGateOpen.Unlock(this);

    if (AudioGlobals.instance != null)
    {
      AudioGlobals.instance.musicEndOfChapterMachine = null;
    }
  }

  // Update is called once per frame
  void Update()
  {
    if (failedToInitialize)
    {
      return;
    }

    // Keep counting till we reach a max of three attached, at which point,
    // lock value
    if (orbCountAttached < 3)
      orbCountAttached = CountAttachedOrbs();

    // orbCountAttached starts at -1, so the first frame counts; the value, from 0 to 3, is pushed
    // every frame.
    paramOrbCount.Set(orbCountAttached, this);

    if (orbCountAttached > 2)
    {
      // The gate value follows the machine's pull fraction only after all three creatures are
      // attached; before that it stays at the 0 set in Start.
      float orbGatePullFrac = machinePullRotator.GetPullFracValue();

      paramGateOpen.Set(orbGatePullFrac, this);
    }
  }

  int CountAttachedOrbs()
  {
    int attachedOrbCount = 0;

    // Each attached creature adds one, giving a count from 0 to 3.
    if (wingedCreatureTra.IsAttached())
      ++attachedOrbCount;
    if (wingedCreatureClk.IsAttached())
      ++attachedOrbCount;
    if (wingedCreatureTel.IsAttached())
      ++attachedOrbCount;

    return attachedOrbCount;
  }

  void HandleFlightTra()
  {
    // Each handler plays the clip matching its creature; Tra, Clk and Tel map to the fields with
    // the same suffix.
    Audio.Play(audFlightTra, this);
  }

  void HandleFlightClk()
  {
    Audio.Play(audFlightClk, this);
  }

  void HandleFlightTel()
  {
    Audio.Play(audFlightTel, this);
  }

  void HandleActivateTra()
  {
    Audio.Play(audActivateTra, this);
  }

  void HandleActivateClk()
  {
    Audio.Play(audActivateClk, this);
  }

  void HandleActivateTel()
  {
    Audio.Play(audActivateTel, this);
  }
}
