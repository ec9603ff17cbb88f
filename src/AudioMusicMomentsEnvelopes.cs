/*
 * Feeds a global FMOD music-moment parameter from one of two envelopes each frame, with keyhive
 * taking precedence over the suitcase puzzle. The public Start methods trigger the envelopes, and
 * the parameter is left unchanged while neither runs.
 */
using FMODUnity;
using UnityEngine;

public class AudioMusicMomentsEnvelopes : UniverseBehaviour
{
  [Header("Parameter")]
  [ParamRef]
  public string musicMomentParameterName;
  private AudioParameterGlobal paramMusicMoment;

  [Header("Suitcase Puzzle Envelope")]
  public AudioEnv suitcasePuzzleEnvelope;

  [Header("Keyhive Solved Envelope")]
  public AudioEnv keyhiveSolvedEnvelope;

  void Start()
  {
    paramMusicMoment = AudioGlobals.instance.system.GetGlobalParameter(musicMomentParameterName);
  }

  void Update()
  {
    // Only one envelope is applied per frame.
    if (keyhiveSolvedEnvelope.IsRunning())
    {
      paramMusicMoment.Set(keyhiveSolvedEnvelope.EvaluateEnvelope());
    }
    else if (suitcasePuzzleEnvelope.IsRunning())
    {
      paramMusicMoment.Set(suitcasePuzzleEnvelope.EvaluateEnvelope());
    }
  }

  public void StartKeyhiveDuckingEnvelope()
  {
    keyhiveSolvedEnvelope.StartEnvelope();
  }

  public void StartPuzzleSolvedDuckingEnvelope()
  {
    suitcasePuzzleEnvelope.StartEnvelope();
  }
}
