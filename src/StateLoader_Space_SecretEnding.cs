/*
 * Shows and plays the secret-ending timeline. When the PlayableDirector stops, it clears the saved
 * switches and reloads the game at the intro state. Start also asks the IndirectAtlas behind a
 * GuidReference to retry its index.
 */
using Welbelor;
using Welbelor.Save;
using UnityEngine;
using UnityEngine.Playables;
using static LoadGameStateSystem;
using Utility;

public class StateLoader_Space_SecretEnding : MonoBehaviour
{
    public GameObject endingParent;
    public PlayableDirector director;
    public AudioSourceController audSecretEnding;
       

    private void Start()
    {
        director.stopped += OnStopped;
        var ind = indirectAtlasRef.gameObject;
        if (ind != null) ind.GetComponent<IndirectAtlas>().RetryIndex();
    }

    private void OnDestroy()
    {
        director.stopped -= OnStopped;
    }

    public GuidReference indirectAtlasRef;

    public void PlayEnding()
    {
        endingParent.SetActive(true);
        director.Play();
        if(audSecretEnding)
        {
            Audio.Play(audSecretEnding, this);
        }
    }

    void OnStopped(PlayableDirector playableDirector)
    {
        // The handler is unhooked here so that one stop triggers one reload; removing it again in
        // OnDestroy does no harm for a C# event.
        director.stopped -= OnStopped;
        SaveSystem.Instance.GameProgressSave.savedData.ClearSwitches();
        LoadUtils.ReloadGame(LoadGameStateSystem.GameStates.intro, true, true,true,true);
    }
}
