/*
 * Animator browser built on DebugViewFeatures. Its list comes from GraphicFeaturesManager's
 * AllAnimators, and it counts as available only once that manager exists and holds the list.
 */
using System.Collections.Generic;
using static DebugMenuSystem;
using UnityEngine;

public class DebugViewAnimators : DebugViewFeatures<Animator>
{
    public override string title => "Animators";
    protected override bool isAvailable => GraphicFeaturesManager.Instance?.AllAnimators != null;

    public DebugViewAnimators()
    {
        AddFilter(new AnimatorPlayingFilter());
        // Initialize must come after AddFilter, because it builds the filter menu from the filters
        // added so far.
        Initialize();
    }

    protected override IList<Animator> GetAllObjects()
    {
        return GraphicFeaturesManager.Instance.AllAnimators;
    }

    protected override void RebuildObjectList()
    {
        GraphicFeaturesManager.Instance.RescanAnimators();
    }

    protected override void TryEnable()
    {
        base.TryEnable();
        GraphicFeaturesManager.InstantiateManager();
        GraphicFeaturesManager.Instance.RescanAnimators();
    }
}
