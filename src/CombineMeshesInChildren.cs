/*
 * Switches between showing the child objects and a set of combined renderers, or hiding both,
 * using debug keys while cheats are enabled.
 */
using UnityEngine;

public class CombineMeshesInChildren : UniverseBehaviour
{
    public Material[] selectByMaterials;
    public ShowType showType = ShowType.Original;
    /// <summary>
    /// Remembers the mode before hiding so Y can restore it.
    /// </summary>
    ShowType previousShowType = ShowType.Original;
    public MeshRenderer[] combinedRenderers;
    public bool includeTangents;

    public bool materialFilter = false;
    public int materialFilterIndex;

    public enum ShowType
    {
        Original,
        Combined,
        None
    }

    /// <summary>
    /// Applies the initial mode from the inspector.
    /// </summary>
    void Start()
    {
        UpdateVisibility();
    }

    void Update()
    {
        // T swaps between Original and Combined; from None it goes to Original.
        if (Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.T))
        {
            if (showType == ShowType.Original)
            {
                showType = ShowType.Combined;
            }
            else
            {
                showType = ShowType.Original;
            }
            UpdateVisibility();
        }

        // Y hides everything, or restores the remembered mode.
        if (Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.Y))
        {
            if (showType == ShowType.None)
            {
                showType = previousShowType;
            }
            else
            {
                previousShowType = showType;
                showType = ShowType.None;
            }
            UpdateVisibility();
        }
    }

    /// <summary>
    /// Combined renderers are enabled only in Combined mode and direct children are active only in
    /// Original mode, so None hides both.
    /// </summary>
    void UpdateVisibility()
    {
        bool showCombined = showType == ShowType.Combined;
        if (combinedRenderers != null)
        {
            for (int i = 0, x = combinedRenderers.Length; i < x; i++)
            {
                combinedRenderers[i].enabled = showCombined;
            }
        }

        bool showOriginal = showType == ShowType.Original;
        for (int i = 0, x = transform.childCount; i < x; i++)
        {
            transform.GetChild(i).gameObject.SetActive(showOriginal);
        }
    }
}
