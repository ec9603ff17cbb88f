/*
 * A filterable debug view over the renderers held by GraphicFeaturesManager, with one filter that
 * keeps only renderers reported as visible. As with the particle view, the filter is added before
 * Initialize, and enabling the view creates the manager and rescans the renderers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebugViewRenderers : DebugViewFeatures<Renderer>
{
	public override string title
	{
		get { return "Renderers"; }
	}

	protected override bool isAvailable => GraphicFeaturesManager.Instance?.AllRenderers != null;

	public DebugViewRenderers() : base ()
	{
		AddFilter(new VisibleRendererFilter());

		Initialize();
	}

	protected override IList<Renderer> GetAllObjects()
	{
		return GraphicFeaturesManager.Instance.AllRenderers;
	}

	protected override void RebuildObjectList()
	{
		GraphicFeaturesManager.Instance.RescanRenderers();
	}

	protected override void TryEnable()
	{
		base.TryEnable();

		GraphicFeaturesManager.InstantiateManager();
		GraphicFeaturesManager.Instance.RescanRenderers();
	}
}

//Renderer Filters:
public class VisibleRendererFilter : ObjectFilter<Renderer>
{
	public VisibleRendererFilter()
	{
		DisplayText = "Visible";
	}

	public override bool Matches(Renderer element) => element.isVisible;
}
