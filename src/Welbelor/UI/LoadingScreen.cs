using UnityEngine;

namespace Welbelor.UI
{
    /// <summary>
    /// The loading overlay: UIManager shows it (SetActive) when a reload starts and the
    /// SceneActivator hides it through UIManager once the scenes are loaded and woken up.
    /// </summary>
    public class LoadingScreen : MonoBehaviour
    {
    }
}
