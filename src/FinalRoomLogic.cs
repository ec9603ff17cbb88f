/*
 * Shows moon ancestors, moon circles and active pedestal materials for each secret found in the
 * save. Start reads the save's secrets value and applies every toggle. Update compares that value
 * each frame and reapplies only on change. With the save system inactive, or in the editor with
 * debugShowAll, every toggle shows as found.
 */
using System;
using Welbelor.Save;
using UnityEngine;
using Random = UnityEngine.Random;

public class FinalRoomLogic : MonoBehaviour
{
    /// <summary>
    /// One entry per secret; each object field may be left empty and is then skipped.
    /// </summary>
    [Serializable]
    public class SecretToggle
    {
        public LoadGameStateSystem.GameSecrets secret;
        public GameObject moonAncestor;
        public GameObject moonCircle;
        public Renderer pedestal;
        public Material pedestalActiveMaterial;

        /// <summary>
        /// The pedestal gets the per-entry active material or the shared inactive one.
        /// </summary>
        public void UpdateSecret(bool showAll, Material pedestalInactiveMaterial)
        {
            var active = showAll || SaveSystem.Instance.GameProgressSave.savedData.WasSecretFound(secret);

            if (moonAncestor) moonAncestor.SetActive(active);
            if (moonCircle) moonCircle.SetActive(active);
            if (pedestal) pedestal.sharedMaterial = active ? pedestalActiveMaterial : pedestalInactiveMaterial;
        }
    }

    public bool debugShowAll;
    public Material pedestalInactiveMaterial;
    public SecretToggle[] secretToggles;

    private int secrets;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        secrets = GetSecrets();
        UpdateMoonAncestors();
        DebugSuperSecrets();
    }

    void Update()
    {
        int currSecrets = GetSecrets();
        if (currSecrets != secrets)
        {
            secrets = currSecrets;
            UpdateMoonAncestors();
        }
    }

    void UpdateMoonAncestors()
    {
        // Show-all applies when the save system is off, or in the editor with debugShowAll set.
        var showAll = !SaveSystem.Instance.isSaveSystemActive || (UnityEngine.Application.isEditor && debugShowAll);
        for (int i = 0, c = secretToggles.Length; i < c; i++)
        {
            secretToggles[i].UpdateSecret(showAll, pedestalInactiveMaterial);
        }
    }

    int GetSecrets()
    {
        // Returns 0 while the save system is inactive, so Update never triggers a refresh in that
        // case.
        if (!SaveSystem.Instance.isSaveSystemActive) return 0;
        int secrets = SaveSystem.Instance.GameProgressSave.savedData.secrets;
        return secrets;
    }

    void DebugSuperSecrets()
    {
    }
}
