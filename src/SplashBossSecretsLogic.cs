/*
 * Shows each of five bosses' statue, lights and glow plate when the saved maximum game state has
 * reached that boss's state. It also shows the moon and orbit of every secret the save marks as
 * found; when animateMoons is set, Update spins those moons. Awake hands the component to
 * SceneActivator so it waits for scene loading. One brightened copy of the active glow material is
 * shared by all unlocked plates and destroyed with the component. Reset and OnValidate keep the
 * secret list and its labels matched to the GameSecrets enum in the editor.
 */
using System;
using System.Linq;
using Welbelor.Save;
using UnityEngine;
using UnityEngine.Serialization;

public class SplashBossSecretsLogic : MonoBehaviour
{
    private static readonly int EmissionColorProp = Shader.PropertyToID("_EmissionColor");

    [Serializable]
    private class Boss
    {
        public LoadGameStateSystem.GameStates gameState;

        public GameObject statue;
        public GameObject lights;

        public Renderer glowPlate;

        [ReadOnly]
        public bool isUnlocked = false;
    }

    [Serializable]
    private class Secret
    {
        [HideInInspector]
        public string name;

        public LoadGameStateSystem.GameSecrets secret;

        [Header("Orbit")]
        public Transform moon;

        public Transform orbit;
        [ReadOnly] public bool isFound;

        /// <summary>
        /// Captured from the orbit transform in Start and not saved. Moons then circle this point
        /// about this axis.
        /// </summary>
        [NonSerialized]
        public Vector3 center;

        [NonSerialized]
        public Vector3 up;

        public float orbitSpeed = 10.0f;
    }

    [Header("Bosses")]
    [SerializeField]
    private Boss transversiumBoss;

    [SerializeField]
    private Boss cloakBoss;

    [SerializeField]
    private Boss teleportBoss;

    [SerializeField]
    private Boss bulletBoss;

    [SerializeField]
    private Boss sunBoss;

    [Header("Materials")]
    [SerializeField]
    private Material glowInactiveMaterial;

    [SerializeField]
    private Material glowActiveMaterial;

    [SerializeField]
    [Range(-10.0f, 10.0f)]
    [FormerlySerializedAs("glowMaterialIntensity")]
    private float glowColorIntensity;

    [Header("Secrets")]
    [SerializeField]
    private bool animateMoons;

    [SerializeField]
    private Secret[] secrets;

    [Header("Debug")]
    [SerializeField]
    private bool debugEnableAllSecrets;

    [SerializeField]
    private bool debugEnableAllBosses;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        // Works on a copy so brightening the emission leaves the material asset untouched.
        glowActiveMaterial = new Material(glowActiveMaterial)
        {
            name = glowActiveMaterial.name + " (Instance)"
        };

        var emissionColor =  glowActiveMaterial.GetColor(EmissionColorProp);
        // Scales by 1 + intensity: 0.5 gives ×1.5 and −1 gives black. Values below −1 make the
        // components negative.
        emissionColor.r *= 1.0f + glowColorIntensity;
        emissionColor.g *= 1.0f + glowColorIntensity;
        emissionColor.b *= 1.0f + glowColorIntensity;
        glowActiveMaterial.SetColor(EmissionColorProp, emissionColor);

        var gameState = GetGameState();

        foreach (var boss in new[] { transversiumBoss, cloakBoss, teleportBoss, bulletBoss, sunBoss })
        {
            // Compares by enum order, so a boss unlocks once the saved state is at or past its
            // own.
            bool isEnable = gameState >= boss.gameState;

            boss.isUnlocked = isEnable;

            if (boss.lights != null)
            {
                boss.lights.SetActive(isEnable);
            }

            if (boss.glowPlate != null)
            {
                boss.glowPlate.sharedMaterial = isEnable ? glowActiveMaterial : glowInactiveMaterial;
            }

            if (boss.statue != null)
            {
                boss.statue.SetActive(isEnable);
            }
        }

        // Reads the save directly, so it depends on SaveSystem.Instance being available here.
        foreach (var secret in secrets)
        {
            bool isEnable = SaveSystem.Instance.GameProgressSave.savedData.WasSecretFound(secret.secret);

            secret.isFound = isEnable;

            if (secret.moon != null)
                secret.moon.gameObject.SetActive(isEnable);

            if (secret.orbit != null)
            {
                secret.orbit.gameObject.SetActive(isEnable);
                secret.center = secret.orbit.position;
                secret.up = secret.orbit.up;
            }
        }
    }

    private void OnDestroy()
    {
        if (glowActiveMaterial != null)
            Destroy(glowActiveMaterial);
    }

    private void Update()
    {
        if (animateMoons)
            OrbitSecretMoons();
    }

    private LoadGameStateSystem.GameStates GetGameState()
    {
        // With the save system inactive, the last value GetValues returns (ordered by underlying
        // value) is used, which unlocks every boss.
        if (!SaveSystem.Instance.isSaveSystemActive)
            return Enum.GetValues(typeof(LoadGameStateSystem.GameStates))
                .Cast<LoadGameStateSystem.GameStates>()
                .Last();

        return SaveSystem.Instance.GameProgressSave.savedData.maxGameState;
    }

    private void OrbitSecretMoons()
    {
        foreach (var secret in secrets)
        {
            if (secret.isFound)
                secret.moon.RotateAround(secret.center, secret.up, secret.orbitSpeed * Time.unscaledDeltaTime);
        }
    }

    private void Reset()
    {
        // Builds one entry per GameSecrets value except None, which Unity calls when the component
        // is added or reset.
        var secretsEnumerable = Enum.GetValues(typeof(LoadGameStateSystem.GameSecrets))
            .Cast<LoadGameStateSystem.GameSecrets>()
            .Where(x => x != LoadGameStateSystem.GameSecrets.None);

        var secretsEnums = secretsEnumerable as LoadGameStateSystem.GameSecrets[] ?? secretsEnumerable.ToArray();

        secrets = new Secret[secretsEnums.Length];
        for (int i = 0; i < secrets.Length; i++)
        {
            secrets[i] = new Secret()
            {
                name = secretsEnums[i].ToString(),
                secret = secretsEnums[i]
            };
        }
    }

    private void OnValidate()
    {
        for (int i = 0; i < secrets.Length; i++)
        {
            // The hidden name field becomes each element's label in the inspector, so it is
            // refreshed from the enum on every edit.
            secrets[i].name = secrets[i].secret.ToString();
        }
    }
}
