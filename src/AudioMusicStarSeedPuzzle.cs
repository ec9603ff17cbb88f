/*
 * Tracks how many of three orb pairings are correct in a star-seed puzzle and writes the count to
 * a locked global parameter. On the tenth Update it maps each universe's orb by ability; if any of
 * the four is missing or has no parent universe, the component disables itself. After that it
 * counts matches each frame and sets the parameter only when the count changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioMusicStarSeedPuzzle : MonoBehaviour
{
  // Public
  [ReadOnly]
  public int correctCount = -1;
  public AudioParamGlobalExclusive paramStarSeedCorrectCount;

  // Private
  bool isLateInitialized;
  int updateCount;
  Orb orbClk, orbTra, orbTel, orbBul;

  void Awake()
  {
    SceneActivator.SleepUntilScenesLoaded(this);
  }

  void Start()
  {
    paramStarSeedCorrectCount.Lock(this);
  }

  void OnDestroy()
  {
    paramStarSeedCorrectCount.Unlock(this);
  }

  void Update()
  {
    if (!isLateInitialized)
    {
      ++updateCount;

      // updateCount reaches 10 on the tenth Update, which then goes on to initialize.
      if (updateCount < 10)
        return;
    }

    if (!isLateInitialized)
    {
      bool disable = false;
      GetOrbs();
      isLateInitialized = true;

      if (orbTra == null)
        disable = true;
      else if (orbTra.GetParentUniverse() == null)
        disable = true;

      if (orbBul == null)
        disable = true;
      else if (orbBul.GetParentUniverse() == null)
        disable = true;

      if (orbTel == null)
        disable = true;
      else if (orbTel.GetParentUniverse() == null)
        disable = true;

      if (orbClk == null)
        disable = true;
      else if (orbClk.GetParentUniverse() == null)
        disable = true;

      if (disable)
      {
        this.enabled = false;
        return;
      }
    }

    int currentCorrectCount = 0;

    // A pairing counts when the universe holding the first orb currently has the second: Tra with
    // Bul, Bul with Tel, Tel with Clk, giving a count from 0 to 3.
    if (orbTra.GetParentUniverse().GetOrb() == orbBul)
      ++currentCorrectCount;
    if (orbBul.GetParentUniverse().GetOrb() == orbTel)
      ++currentCorrectCount;
    if (orbTel.GetParentUniverse().GetOrb() == orbClk)
      ++currentCorrectCount;

    // correctCount starts at -1, so the first count is always written.
    if (correctCount != currentCorrectCount)
    {
      paramStarSeedCorrectCount.Set(currentCorrectCount, this);
      correctCount = currentCorrectCount;
    }
  }

  void GetOrbs()
  {
    List<AudioUniverseController> audioUnivCtrs = AudioGlobals.instance.GetAudioUniverseControllers();

    for(int i = 0, imax = audioUnivCtrs.Count; i < imax; ++i)
    {
      Universe univ = audioUnivCtrs[i].universeRef.gameObject.GetComponent<Universe>();
      Orb orb = univ.GetOrb();
      // If two universes share an ability, the later one overwrites the field; other abilities are
      // ignored.
      switch (univ.GetOrb().orbAbility)
      {
        case OrbAbility.OrbAbilityTypes.Bullet:
          orbBul = orb;
          break;

        case OrbAbility.OrbAbilityTypes.Cloak:
          orbClk = orb;
          break;

        case OrbAbility.OrbAbilityTypes.Transversium:
          orbTra = orb;
          break;

        case OrbAbility.OrbAbilityTypes.Hologram:
          orbTel = orb;
          break;
      }
    }
  }
}
