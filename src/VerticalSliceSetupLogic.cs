/*
 * Declares an empty MonoBehaviour with no members of its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using Welbelor.Save;
using Welbelor.Achievements;

public class VerticalSliceSetupLogic : MonoBehaviour {
}
