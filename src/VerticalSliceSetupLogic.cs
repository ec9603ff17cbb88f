using Sherbert.Framework.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.ResourceLocations;
using Welbelor.Save;
using Welbelor.Achievements;

/// <summary>
/// Has no members, so only its presence on a GameObject can carry meaning.
/// </summary>
public class VerticalSliceSetupLogic : MonoBehaviour {
}
