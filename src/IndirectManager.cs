/*
 * Sets up scene-wide lighting: Awake initialises every listed atlas, and Start picks the quality
 * level and camera clip planes from useStaticShadows, allocating every DirectChart when it is on.
 * OnDestroy restores the off quality level and clip planes and releases the DirectCharts.
 */
using Welbelor.Fx;
using UnityEngine;
using System;

public class IndirectManager : MonoBehaviour
{
    private static IndirectManager instance;

    public IndirectAtlas[] atlases;

    [Header(
        "Hey, this used to disable static shadows, that's currently unsupported, if it's needed talk to Lanbenia about making it work agian as a task")]
    [Range(1, 4)] public int cascadesOn; // Off by one on SOME of the shadow quality settings , I lack understanding of why
    /// <summary>
    /// Like cascadesOn, reduced by one to give a zero-based quality level index.
    /// </summary>
    public int cascadesOff;
    public float nearOn, nearOff, farOn, farOff;

    /// <summary>
    /// Static copy of useStaticShadows, set in Start.
    /// </summary>
    public static bool staticShadowsEnabled;

    public bool useStaticShadows;

    public bool useSparseTextures;

    public float bias;

    public ShadowResolutionSettings shadowResolutionSettings;

    [ContextMenu("Awake")]
    private void Awake()
    {
        foreach (IndirectAtlas obj in atlases)
        {
            obj.Init();
        }

        SceneActivator.SleepUntilScenesLoaded(this);
    }

    [ContextMenu("Start")]
    void Start()
    {
        staticShadowsEnabled = useStaticShadows;

        // Quality levels are zero-based, so cascadesOn 2 selects level 1.
        QualitySettings.SetQualityLevel((useStaticShadows ? cascadesOn : cascadesOff) - 1);

        if (useStaticShadows)
        {
            // Without a settings asset the charts receive null platform settings.
            PlatformShadowResolutionSettings platformSettings = shadowResolutionSettings != null
                ? shadowResolutionSettings.GetPlatformSettings(Application.platform)
                : null;

            // true includes inactive objects, so disabled charts are allocated too.
            DirectChart[] charts = FindObjectsOfType<DirectChart>(true);
            foreach (DirectChart c in charts)
            {
                c.SetPerPlatformResolution(platformSettings);
                c.Alloc(useSparseTextures);
            }
        }

        Globals.cameraScript.cameraComponent.nearClipPlane = useStaticShadows ? nearOn : nearOff;
        Globals.cameraScript.cameraComponent.farClipPlane = useStaticShadows ? farOn : farOff;
    }

    private void OnDestroy()
    {
        // Runs whether or not static shadows were used.
        QualitySettings.SetQualityLevel(cascadesOff - 1);

        // Should restore if you move to another scene where the scene does not have these settings!
        if (Globals.cameraScript != null && Globals.cameraScript.cameraComponent != null)
        {
            Globals.cameraScript.cameraComponent.nearClipPlane = nearOff;
            Globals.cameraScript.cameraComponent.farClipPlane = farOff;
        }

        // Releases every DirectChart, inactive ones included, matching Start.
        DirectChart[] charts = FindObjectsOfType<DirectChart>(true);
        foreach (DirectChart c in charts)
        {
            c.Dealloc();
        }
    }
}
