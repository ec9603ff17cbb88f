/*
 * A filterable debug view over the particle systems held by GraphicFeaturesManager, plus the
 * filter types it uses. It gives the base DebugViewFeatures the object list, a rescan hook and
 * three filters, and adds the filters before Initialize is called. Each ObjectFilter holds an
 * on/off flag, a label and a Matches test. The culling filter also steps through culling modes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DebugViewParticles : DebugViewFeatures<ParticleSystem>
{
	public override string title
	{
		get { return "Particles"; }
	}

	/// <summary>
	/// The null-conditional makes this report false when the manager has not been created, so it
	/// does not throw.
	/// </summary>
	protected override bool isAvailable => GraphicFeaturesManager.Instance?.AllParticles != null;

	public DebugViewParticles() : base()
	{
		AddFilter(new NoiseParticleFilter());
		AddFilter(new PlayingParticleFilter());
		AddFilter(new CullingModeParticleFilter());

		Initialize();
	}

	protected override IList<ParticleSystem> GetAllObjects()
	{
		return GraphicFeaturesManager.Instance.AllParticles;
	}

	protected override void RebuildObjectList()
	{
		GraphicFeaturesManager.Instance.RescanParticles();
	}

	protected override void TryEnable()
	{
		base.TryEnable();

		// The manager is created before the rescan, because Instance is used on the next line.
		GraphicFeaturesManager.InstantiateManager();
		GraphicFeaturesManager.Instance.RescanParticles();
	}
}

//Particle Filters:
public abstract class ObjectFilter<T> where T : Component
{
	public bool IsApplied { get; set; }
	public string DisplayText { get; protected set; }

	public virtual bool RequiresRepaint => false;

	/// <summary>
	/// The trailing space keeps "ON " as wide as "OFF".
	/// </summary>
	public virtual string DisplayValue => IsApplied ? "ON "  : "OFF";
	
	public virtual void Toggle() => IsApplied = !IsApplied; 
	public abstract bool Matches(T element);
}

public class NoiseParticleFilter : ObjectFilter<ParticleSystem>
{
	public NoiseParticleFilter()
	{
		DisplayText = "With Noise";
	}

	public override bool Matches(ParticleSystem element) => element.noise.enabled;
}

public class PlayingParticleFilter : ObjectFilter<ParticleSystem>
{
	public PlayingParticleFilter()
	{
		DisplayText = "Playing";
	}

	public override bool Matches(ParticleSystem element) => element.isPlaying;
}

public class CullingModeParticleFilter : ObjectFilter<ParticleSystem>
{
	/// <summary>
	/// The value text names the chosen culling mode instead of a fixed ON.
	/// </summary>
	public override string DisplayValue => IsApplied ? CullingMode.ToString() : "OFF";
	public override bool RequiresRepaint => true;

	public ParticleSystemCullingMode CullingMode { get; set; }

	public CullingModeParticleFilter()
	{
		DisplayText = "Culling";
	}

	public override bool Matches(ParticleSystem element) => element.main.cullingMode == CullingMode;

	/// <summary>
	/// Each press moves through OFF, then Automatic, then the next modes by adding one to the
	/// enum's integer, and returns to OFF after AlwaysSimulate.
	/// </summary>
	public override void Toggle()
	{
		if(!IsApplied)
		{
			IsApplied = true;
			CullingMode = ParticleSystemCullingMode.Automatic;
		}
		else if(IsApplied && CullingMode == ParticleSystemCullingMode.AlwaysSimulate)
			IsApplied = false;
		else CullingMode = (ParticleSystemCullingMode)((int)CullingMode + 1);
	}
}
