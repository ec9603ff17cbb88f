using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object that is also drawn through universe-bridge portals. While the portal camera renders,
/// BridgeRenderer moves each enabled clone by the bridge offset (SetBridgeOffset) and back again
/// (before), updating the indirect light chart its renderers sample each time.
/// </summary>
public class PortalClone : MonoBehaviour
{
    private static readonly List<PortalClone> enabledClones = new List<PortalClone>();

    /// <summary>
    /// The enabled clones.
    /// </summary>
    public static IEnumerable<PortalClone> instances { get { return enabledClones; } }

    /// <summary>
    /// The position before the bridge offset was applied, restored after the portal render.
    /// </summary>
    [System.NonSerialized]
    public Vector3 before;

    private Renderer[] renderers;
    private int lastOffsetFrame = -10;
    private int indirectIndex = -2;

    /// <summary>
    /// Where the clone was drawn in the last portal render.
    /// </summary>
    public Vector3 LastBridgeOffset { get; private set; }

    /// <summary>
    /// True when a portal render placed the clone in this frame or the one before.
    /// </summary>
    public bool WasBridgeOffsetLastFrame { get { return Time.frameCount - lastOffsetFrame <= 1; } }

    private void Awake()
    {
        renderers = GetComponentsInChildren<Renderer>(true);
    }

    private void OnEnable()
    {
        if (!enabledClones.Contains(this))
        {
            enabledClones.Add(this);
        }
    }

    private void OnDisable()
    {
        enabledClones.Remove(this);
    }

    public void SetBridgeOffset(Vector3 position)
    {
        LastBridgeOffset = position;
        lastOffsetFrame = Time.frameCount;
    }

    /// <summary>
    /// Points the renderers at the smallest chart of the current indirect atlas that holds the
    /// clone's position (the whole atlas when none does), as SetIndirectIndex does.
    /// </summary>
    public void UpdateIndirectIndex()
    {
        int index = -1;
        IndirectAtlas atlas = IndirectAtlas.current;
        if (atlas != null && atlas.charts != null)
        {
            Vector3 position = transform.position;
            float smallest = float.PositiveInfinity;
            for (int i = 0; i < atlas.charts.Length; i++)
            {
                IndirectChart chart = atlas.charts[i];
                if (chart == null || !chart.gameObject.activeSelf)
                {
                    continue;
                }
                float sqrSize = chart.boxSize.sqrMagnitude;
                if (sqrSize < smallest && new Bounds(chart.boxOffset, chart.boxSize).Contains(chart.transform.InverseTransformPoint(position)))
                {
                    index = i;
                    smallest = sqrSize;
                }
            }
        }
        if (index == indirectIndex || renderers == null)
        {
            return;
        }
        indirectIndex = index;
        Vector4 scaleOffset = new Vector4(1, 1, index >= 0 ? index + 1 : 0, 0);
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer r = renderers[i];
            if (r == null)
            {
                continue;
            }
            r.realtimeLightmapIndex = index >= 0 ? 0 : ushort.MaxValue;
            r.realtimeLightmapScaleOffset = scaleOffset;
        }
    }
}
