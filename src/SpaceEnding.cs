/*
 * Runs the space ending around a PlayableDirector on the same object. OnEnable subscribes to the
 * director's stopped event and shows each secret moon only if its secret is found in the save.
 * Outside callers step through PlanetRumble, FinalRumble, HideFlares, PlanetShootOut and
 * PlanetSurfaceParticleStart, and two counters track how far the planet effects have got. When the
 * director stops, the code unlocks the completion achievement and shows end-game credits. It loads
 * the secret scene if all six passwords were found and unloads this scene.
 */
using BitCode;
using Welbelor.Save;
using Welbelor.UI;
using TMPro;
using UnityEngine;

public class SpaceEnding : MonoBehaviour
{
    [SerializeField]
    private Transform dummyCameraTransform;

    [SerializeField]
    private bool shouldTriggerEndGameLogic;
    [SerializeField, SceneReference]
    private string superSecretScene;

    [SerializeField]
    private bool debugSecretEnding;
    [SerializeField]
    private SpaceEndingMoon[] secretMoons;

    [Header("Rumble")]
    public RumbleSettings planetRumble;
    public RumbleSettings finalRumble;

    /// <summary>
    /// Fetched in OnEnable; Director_stopped requires it to be set.
    /// </summary>
    private UnityEngine.Playables.PlayableDirector director;

    public ParticleSystem[] planetShootOutParticles01;
    public ParticleSystem[] planetShootOutParticles02;
    public ParticleSystem[] planetShootOutParticles03;
    /// <summary>
    /// Counts PlanetShootOut calls; values 0 to 2 pick a particle group, and higher values play
    /// nothing.
    /// </summary>
    private int _planetShootOutIndex;

    public ParticleSystem planetSurfaceParticles01;
    public ParticleSystem planetSurfaceParticles02;
    public ParticleSystem planetSurfaceParticles03;
    /// <summary>
    /// Counts PlanetSurfaceParticleStart calls; PlanetShootOut reads it minus one to find the
    /// surface effect to stop.
    /// </summary>
    private int _planetSurfaceParticleIndex;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void LateUpdate()
    {
        // Only element 1 of each shoot-out array is turned toward the dummy camera, so each array
        // needs at least two entries.
        planetShootOutParticles01[1].transform.LookAt(dummyCameraTransform);
        planetShootOutParticles02[1].transform.LookAt(dummyCameraTransform);
        planetShootOutParticles03[1].transform.LookAt(dummyCameraTransform);

        // SpaceEndingMoon.Start turns each trail off, and this loop turns it back on every frame.
        for (int i = 0; i < secretMoons.Length; i++)
        {
            secretMoons[i].trailRenderer.enabled = true;
        }

    }

    private void OnEnable()
    {
        director = GetComponent<UnityEngine.Playables.PlayableDirector>();
        director.stopped += Director_stopped;

        // Set the active state of the secret moons accordingly.
        if (SaveSystem.Instance.isSaveSystemActive)
        {
            for (int i = 0; i < secretMoons.Length; i++)
            {
                bool foundSecret = SaveSystem.Instance.GameProgressSave.savedData.WasSecretFound(secretMoons[i].secret);
                // The moon's parent object is toggled, so each moon must have a parent transform.
                secretMoons[i].transform.parent.gameObject.SetActive(foundSecret);
            }
        }
    }

    private void OnDisable()
    {
        // Unsubscribing keeps a disabled ending from reacting when the director stops.
        if (director != null)
            director.stopped -= Director_stopped;
    }

    private void Director_stopped(UnityEngine.Playables.PlayableDirector obj)
    {
        // The end-game work runs only if shouldTriggerEndGameLogic is set and this component is
        // enabled at the moment the director stops.
        if (director != null && shouldTriggerEndGameLogic && enabled)
        {
            Globals.instance.achievementsManager.UnlockAchievement(Welbelor.Achievements.AchievementType.Game_Completed);

            // The UI lock is released before the credits screen is shown with IsEndGame set.
            Globals.uiManager.IsLocked = false;
            Globals.uiManager.ShowScreen(UIScreenType.Credits, new CreditsScreen.Data { IsEndGame = true });

            SaveSystem.GameProgressData gameProgressData = SaveSystem.Instance.GameProgressSave.savedData;
            // All six passwords must be found. Example: with five of six found the result is
            // false, the secret scene is skipped, and the unload below still runs.
            bool allSecretsFound = gameProgressData.WasSecretFound(LoadGameStateSystem.GameSecrets.Password_Transversium) &&
                gameProgressData.WasSecretFound(LoadGameStateSystem.GameSecrets.Password_Cloak) &&
                gameProgressData.WasSecretFound(LoadGameStateSystem.GameSecrets.Password_Teleport) &&
                gameProgressData.WasSecretFound(LoadGameStateSystem.GameSecrets.Password_Bullet) &&
                gameProgressData.WasSecretFound(LoadGameStateSystem.GameSecrets.Password_Bullet2) &&
                gameProgressData.WasSecretFound(LoadGameStateSystem.GameSecrets.Password_Sun);

            // An empty or null superSecretScene turns off the secret path even when every password
            // is found.
            if (allSecretsFound && !string.IsNullOrEmpty(superSecretScene))
            {
                // Load the super secret scene
                Globals.instance.sceneActivator.LoadSceneDynamic(superSecretScene);
            }

            // The ending's own scene is unloaded in every case, after any request to load the
            // secret scene.
            Globals.instance.sceneActivator.UnloadSceneDynamic(gameObject.scene.path);
        }
    }

    public void PlanetRumble()
    {
        // Both rumble methods do nothing when their settings are not assigned.
        if (planetRumble != null)
        {
            RumbleManager.Rumble(planetRumble, gameObject);
        }
    }

    public void FinalRumble()
    {
        if (finalRumble != null)
        {
            RumbleManager.Rumble(finalRumble, gameObject);
        }
    }

    /// <summary>
    /// Turns off every secret moon's flare; nothing in this class turns them back on.
    /// </summary>
    public void HideFlares()
    {
        for (int i = 0; i < secretMoons.Length; i++)
        {
            secretMoons[i].flareRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Each call plays the next shoot-out group and stops the surface effect started most recently.
    /// Example: after one PlanetSurfaceParticleStart the index is 1, so the first call plays group
    /// 01 and stops surface 01. A fourth call and any after it play nothing.
    /// </summary>
    public void PlanetShootOut()
    {
        switch (_planetShootOutIndex)
        {
            case 0:
                for (int i = 0; i < planetShootOutParticles01.Length; i++)
                {
                    planetShootOutParticles01[i].Play(true);
                }
                break;
            case 1:
                for (int i = 0; i < planetShootOutParticles02.Length; i++)
                {
                    planetShootOutParticles02[i].Play(true);
                }
                break;
            case 2:
                for (int i = 0; i < planetShootOutParticles03.Length; i++)
                {
                    planetShootOutParticles03[i].Play(true);
                }
                break;
        }
        _planetShootOutIndex++;

        // Subtracting one selects the last surface effect started; with none started the value is
        // -1 and nothing stops.
        switch (_planetSurfaceParticleIndex - 1)
        {
            case 0:
                planetSurfaceParticles01.Stop(true);
                break;
            case 1:
                planetSurfaceParticles02.Stop(true);
                break;
            case 2:
                planetSurfaceParticles03.Stop(true);
                break;
        }
    }

    /// <summary>
    /// Plays the next surface effect in order and advances the counter; from the fourth call on, no
    /// case matches.
    /// </summary>
    public void PlanetSurfaceParticleStart()
    {
        switch (_planetSurfaceParticleIndex)
        {
            case 0:
                planetSurfaceParticles01.Play(true);
                break;
            case 1:
                planetSurfaceParticles02.Play(true);
                break;
            case 2:
                planetSurfaceParticles03.Play(true);
                break;
        }
        _planetSurfaceParticleIndex++;
    }
}
