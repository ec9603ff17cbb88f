// Stand-in for the FMOD for Unity integration (namespace FMODUnity): RuntimeManager (the Studio and
// core systems, event lookup and instance creation), RuntimeUtils (vector and 3D-attribute
// conversion), EventReference and the ParamRef/EventRef inspector attributes. The Studio store is
// cleared by EngineLoop.Reset.
using System;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	/// <summary>A reference to an event, by GUID and/or path; null when it has neither.</summary>
	[Serializable]
	public struct EventReference
	{
		public FMOD.GUID Guid;
		public string Path;

		public bool IsNull => Guid.IsNull && string.IsNullOrEmpty(Path);

		public override string ToString() => string.Format("{0} {1}", Guid, Path);
	}

	/// <summary>Marks a string field holding an FMOD parameter name (inspector only).</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ParamRefAttribute : PropertyAttribute
	{
	}

	/// <summary>Marks a string field holding an FMOD event path (inspector only).</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EventRefAttribute : PropertyAttribute
	{
	}

	public static class RuntimeManager
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Init()
		{
			EngineLoop.Resetting += StudioStore.Clear;
			EngineLoop.Resetting += FMOD.System.Clear;
		}

		public static FMOD.Studio.System StudioSystem => default;
	}

	public static class RuntimeUtils
	{
		public static VECTOR ToFMODVector(this Vector3 vec)
		{
			return new VECTOR { x = vec.x, y = vec.y, z = vec.z };
		}

		public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
		{
			return new ATTRIBUTES_3D
			{
				position = transform.position.ToFMODVector(),
				forward = transform.forward.ToFMODVector(),
				up = transform.up.ToFMODVector(),
			};
		}

		public static ATTRIBUTES_3D To3DAttributes(this GameObject go)
		{
			return go.transform.To3DAttributes();
		}
	}
}
