/*
 * Drives global music parameters A and B from the player's position inside a box centered on this
 * object. The box is enabled either by universe events or, in PlayerInside mode, by polling
 * whether the player is within its bounds; enabling and disabling fire output events and audio.
 * While the box is active and in its own universe, each axis of the player's local position is
 * divided by the half-extent and remapped to 0..1 for whichever parameter that axis selects.
 */
using UnityEngine;

public class AudioMusicBox : UniverseBehaviour
{
  public enum MusicParameter
  {
    None,
    ParamA,
    ParamB,
  }

  public enum Mode
  {
    EventBased,
    PlayerInside,
  }

  static Color colorBox = new Color(1f, 0f, 1f, 0.05f);
  static Color colorWire = new Color(1f, 0f, 1f, 0.4f);

  public Mode mode;

  /// <summary>
  /// Half-extents of the box along its local axes; the full size is scale * 2.
  /// </summary>
  public Vector3 scale;
  public MusicParameter xParameter;
  public MusicParameter yParameter;
  public MusicParameter zParameter;

  public AudioTriggerConfig triggerConfig;

  [Header("Input Events")]
  [HelpBox("Input Events makes this box *enabled* or *disabled*\n" +
    "Output Events triggers events/sounds when the box becomes *enabled* or *disabled*", HelpBoxMessageType.None)]
  public UniverseEvent evtEnable;
  public UniverseEvent evtEnableAlt;
  public UniverseEvent evtDisable;
  public UniverseEvent evtDisableAlt;

  [Header("Output Events: Enabled")]
  public AudioSourceController audEnabled;
  public UniverseEvent evtOutEnabled;

  [Header("Output Events: Disabled")]
  public AudioSourceController audDisabled;
  public AudioSourceController audStopWhenDisabled;
  public UniverseEvent evtOutDisabled;

  public bool enableOnce;
  [ReadOnly]
  public bool isActive;
  bool wasEnabled;

  float inverseScaleX;
  float inverseScaleY;
  float inverseScaleZ;

  Transform transformBox;
  Transform transformPlayer;

  /// <summary>
  /// A world-axis-aligned box built once in Start, so later moves or rotations of the object do not
  /// change it.
  /// </summary>
  Bounds bounds;

  Universe boxUniverse; // Box must be in this universe to be enabled

  // If triggered by player presence
  bool wasPlayerInside = true;

  void Awake()
  {
    SceneActivator.SleepUntilScenesLoaded(this);
  }

  void Start()
  {
    transformPlayer = Globals.player.transform;
    transformBox = transform;

    inverseScaleX = 1f / scale.x;
    inverseScaleY = 1f / scale.y;
    inverseScaleZ = 1f / scale.z;

    bounds = new Bounds(transform.position, scale * 2);

    AddHandlers();

    boxUniverse = Universe.GetUniverseInParent(gameObject);
  }

  void OnDestroy()
  {
    RemoveHandlers();
  }

  void AddHandlers()
  {
    if (mode == Mode.EventBased)
    {
      if (evtEnable != null)
        evtEnable.TryAddHandler(HandleEnable);

      if (evtDisable != null)
        evtDisable.TryAddHandler(HandleDisable);

      if (evtEnableAlt != null)
        evtEnableAlt.TryAddHandler(HandleEnable);

      if (evtDisableAlt != null)
        evtDisableAlt.TryAddHandler(HandleDisable);
    }
  }

  void RemoveHandlers()
  {
    if (mode == Mode.EventBased)
    {
      if (evtEnable != null)
        evtEnable.RemoveHandler(HandleEnable);

      if (evtDisable != null)
        evtDisable.RemoveHandler(HandleDisable);

      if (evtEnableAlt != null)
        evtEnableAlt.RemoveHandler(HandleEnable);

      if (evtDisableAlt != null)
        evtDisableAlt.RemoveHandler(HandleDisable);
    }
  }

  void HandleDisable(UnityEngine.Object source, UnityEngine.Object evtId)
  {
    // Disabling is ignored while already inactive, so repeated disable events fire the outputs
    // only once.
    if (isActive)
    {
      isActive = false;
      UniverseEvent.Trigger(evtOutDisabled, this, "evtOutDisabled");

      if (audStopWhenDisabled != null)
        Audio.Stop(audStopWhenDisabled, this);

      if (audDisabled != null)
        Audio.Play(audDisabled, this);
    }
  }

  void HandleEnable(UnityEngine.Object source, UnityEngine.Object evtId)
  {
    if (triggerConfig.ShouldTrigger(this))
    {
      // With enableOnce, only the first passing enable takes effect; otherwise every passing
      // enable fires the outputs again, even while already active.
      if (!enableOnce || !wasEnabled)
      {
        wasEnabled = true;
        isActive = true;
        UniverseEvent.Trigger(evtOutEnabled, this, "evtOutEnabled");

        if (audEnabled != null)
          Audio.Play(audEnabled, this);
      }
    }
  }

  void Update()
  {
    // Outside the box's universe nothing changes, so isActive keeps its last value until the
    // player returns.
    if (InCurrentUniverse)
    {
      if (mode == Mode.PlayerInside)
      {
        bool inBounds = bounds.Contains(Globals.player.transform.position);

        // Only a change between inside and outside calls a handler; an enable rejected by
        // triggerConfig leaves isActive false, so it is retried on the next frame.
        if (isActive != inBounds) // Needs change
        {
          if (inBounds)
          {
            HandleEnable(null, null);
          }
          else
          {
            HandleDisable(null, null);
          }
        }
      }

      if (isActive)
      {
        Vector3 playerPos = transformBox.InverseTransformPoint(transformPlayer.position);

        // An axis whose parameter is None is skipped by SetParameter.
        SetParameter(playerPos.x * inverseScaleX, xParameter);
        SetParameter(playerPos.y * inverseScaleY, yParameter);
        SetParameter(playerPos.z * inverseScaleZ, zParameter);
      }
    }
  }

  void SetParameter(float valueBipolar, MusicParameter param)
  {
    // For example, a local x of 1.5 with scale.x 3 gives 0.5, which maps to 0.75; the faces of the
    // box give 0 and 1. Values are not clamped.
    float value = valueBipolar * 0.5f + 0.5f;  // Parameter range is 0-1, transform from -1 - 1
    if (param == MusicParameter.ParamA)
    {
      AudioGlobals.instance.musicParamA.Set(value);
    }
    else if (param == MusicParameter.ParamB)
    {
      AudioGlobals.instance.musicParamB.Set(value);
    }
  }

  void OnDrawGizmos()
  {
    Gizmos.color = colorBox;
    Gizmos.matrix = transform.localToWorldMatrix;
    Gizmos.DrawCube(Vector3.zero, scale * 2);

    Gizmos.color = colorWire;
    Gizmos.DrawWireCube(Vector3.zero, scale * 2);
  }
  void OnValidate()
  {
    // Scale is always (1,1,1)
    transform.localScale = Vector3.one;

    // A negative half-extent is reset to 0.1, and keeping localScale at one lets
    // InverseTransformPoint return units that match scale.
    if (scale.x < 0)
      scale.x = 0.1f;

    if (scale.y < 0)
      scale.y = 0.1f;

    if (scale.z < 0)
      scale.z = 0.1f;

    inverseScaleX = 1f / scale.x;
    inverseScaleY = 1f / scale.y;
    inverseScaleZ = 1f / scale.z;
  }

  public bool InCurrentUniverse { get { return Globals.warpManager.GetCurrentUniverse() == boxUniverse; } }

  [RuntimeInfo]
  string ToDebugString()
  {
    if (isActive)
    {
      if (InCurrentUniverse)
      {
        string s = "ACTIVE:\n";

        Vector3 playerPos = transformBox.InverseTransformPoint(transformPlayer.position);
        float x = playerPos.x * inverseScaleX;
        float y = playerPos.y * inverseScaleY;
        float z = playerPos.z * inverseScaleZ;
        // Each axis is printed right-aligned in five characters with two decimals.
        s += string.Format(" x: {0,5:N2}\n y: {1,5:N2}\n z: {2,5:N2}", x, y, z);
        s += "\nIn current universe: true.";
        return s;
      }
      else
      {
        return "\nIn current universe: false.";
      }
    }
    else
    {
      return "Inactive.";
    }
  }

}
