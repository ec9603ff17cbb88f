/*
 * A static entry point for writing typed debug values into one shared DebugMap named
 * "UniverseDebug". Every Set overload and GetDebugMap create the map on first use, so callers need
 * no setup. Each Set forwards its key and value to the DebugMap setter for that type, such as
 * SetValueFloat for a float.
 */
using UnityEngine;
using static DebugMenuSystem;

public static class UniverseDebug
{
	static DebugMap map;


	// Public API
	#region Set functions
	public static void Set(string key, string valueString)
	{
		CheckInit();
		if (map == null) return;
		map.SetValueStr(key, valueString);
	}

	public static void Set(string key, Vector2 valueVector2)
	{
		CheckInit();
		if (map == null) return;
		map.SetValueVector2(key, valueVector2);
	}

	public static void Set(string key, Vector3 valueVector3)
	{
		CheckInit();
		if (map == null) return;
		map.SetValueVector3(key, valueVector3);
	}

	public static void Set(string key, float valueFloat)
	{
		CheckInit();
		if (map == null) return;
		map.SetValueFloat(key, valueFloat);
	}

	public static void Set(string key, int valueInt)
	{
		CheckInit();
		if (map == null) return;
		map.SetValueInt(key, valueInt);
	}

	public static void Set(string key, bool valueBool)
	{
		CheckInit();
		if (map == null) return;
		map.SetValueBool(key, valueBool);
	}

	public static void Set(string key, GameObject go)
	{
		CheckInit();
		if (map == null) return;
		map.SetValueGameObject(key, go);
	}

	public static void Set(string key, Component comp)
	{
		CheckInit();
		if (map == null) return;
		map.SetValueComponent(key, comp);
	}
	#endregion

	#region impl
	// Package methods
	internal static DebugMap GetDebugMap()
	{
		CheckInit();
		return map;
	}

	private static void CheckInit()
	{
		if (map == null)
		{
			// Created the first time any member needs it, and reused by every later call.
			map = new DebugMap("UniverseDebug", true);
		}
	}
	#endregion

}
