using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Bootstrap helpers for the two scenes the game switches to as a whole: the main scene (all
/// managers, the SceneActivator and one SceneLoader per streamed scene) and the empty
/// memory-release scene. A host registers its scene builders under MainSceneName and
/// EmptySceneName.
/// </summary>
public static class SceneLoaderUtils
{
    public const string MainSceneName = "Main";
    public const string EmptySceneName = "Empty";

    /// <summary>
    /// Replaces all loaded scenes with a fresh main scene; the returned scene reports isLoaded once
    /// the load has finished.
    /// </summary>
    public static Scene LoadMainScene()
    {
        SceneActivator.HandleMainSceneLoadStarted();
        SceneManager.LoadSceneAsync(MainSceneName, LoadSceneMode.Single);
        return SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
    }

    /// <summary>
    /// Replaces all loaded scenes with the empty scene, letting the game's assets be freed.
    /// </summary>
    public static void LoadEmptyScene()
    {
        SceneActivator.HandleMainSceneLoadStarted();
        SceneManager.LoadScene(EmptySceneName, LoadSceneMode.Single);
    }

    public static SceneLoader[] GetAllSceneLoaders(bool includeInactive)
    {
        return Object.FindObjectsOfType<SceneLoader>(includeInactive);
    }

    /// <summary>
    /// One line per loader (scene, state), from row 26 down to the bottom of the terminal.
    /// </summary>
    public static void PrintLoaderInfo(SceneLoader[] loaders, Terminal terminal)
    {
        const int x = 10;
        int y = 26;
        terminal.PrintAt(x, y++, "Scene loaders (" + loaders.Length + ")" + (SceneLoader.IsAutoLoadEnabled ? ", auto-load" : ""));
        for (int i = 0; i < loaders.Length && y < terminal.height; i++, y++)
        {
            terminal.PrintAt(x, y, loaders[i] == null ? "(destroyed)" : loaders[i].ToString());
        }
    }
}
