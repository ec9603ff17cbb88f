using Welbelor;
using Welbelor.Save;
using UnityEngine;
using static LoadGameStateSystem;

/// <summary>
/// Sets the player level state directly when a scene changes, and also sets the active game object
/// </summary>
public class SceneGameStateLoader : MonoBehaviour
{
    /// <summary>
    /// Empty base hook; subclasses override it to apply their own area state when a scene changes.
    /// </summary>
    public virtual void SetGameStates()
    {

    }
}
