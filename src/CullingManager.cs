/*
 * Decides each frame which universes keep their culling objects active: the one the player is in,
 * the one a warp, pedestal or warp point suggests they are heading to, and the one reached through
 * a nearby bridge. When any of these three changes, CullIn runs for the newcomer. CullOut either
 * applies at once or queues a universe in cullOutList, which is retried every frame until it
 * reports done. Initialize must run after universes are registered through AddUniverse, and Update
 * does nothing until it has. A coroutine can also measure every universe and write a CSV culling
 * report.
 */
using Welbelor;
using Welbelor.Analysis;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Unity.Mathematics;
using UnityEngine;

public class CullingManager : MonoBehaviour
{
	// Attributes
	public bool showCullingInfo = false;
	public bool showCullingObjectBounds = false;
	public bool showCullingObjects = false;
	public bool showAllUniverses = false;
	public bool timeSliceCullOut = true;

	[Space]
	public bool allowDebugToggle = false;

	[NonSerialized, ReadOnly]
	public bool isCullingEnabled = false;
	
	/// <summary>
	/// Filled only through AddUniverse and RemoveUniverse; Initialize, the debug toggle, the report
	/// and the all-universes overlay iterate it.
	/// </summary>
	private List<Universe> allUniverses = new List<Universe>();

	/// <summary>
	/// These three hold what Update saw last frame and are compared with fresh lookups to detect
	/// changes.
	/// </summary>
	private Universe currentUniverse = null;
	private Universe currentAnticipatedUniverse = null;
	private Universe currentAnticipatedBridgeUniverse = null;

	/// <summary>
	/// Universes being culled out gradually; CullIn removes an entry so a universe re-entered while
	/// queued is not switched off later.
	/// </summary>
	private List<Universe> cullOutList = new List<Universe>();
	private bool forceUpdateCullingNextFrame = false;

	/// <summary>
	/// Both positions are written as a side effect of GetAnticipatedUniverse and
	/// GetAnticipatedBridgeUniverse, so Update calls those before it uses them.
	/// </summary>
	private Vector3 anticipatedPos = default;
	private Vector3 anticipatedBridgePos = default;

	private bool initialized = false;

	/// <summary>
	/// Set by GetAnticipatedUniverse during warp-out and cleared when the anticipated target
	/// changes; it gates culling out the universe that was just left.
	/// </summary>
	private bool wasWarpingOut = false;
	private WarpPoint currentFallbackWarppoint = null;
	private WarpPedestal currentFallbackWarpPedestal = null;

	/// <summary>
	/// Reports true when culling is disabled, so a caller waiting on initialization is not held up.
	/// </summary>
	public bool IsInitializedIfActive
	{
		get
		{
			return !isCullingEnabled || initialized;
		}
	}

	public bool IsWritingReport { get; private set; }

	void Awake()
	{
		Globals.cullingManager = this;

		isCullingEnabled = IsCullingEnabled();
		SceneActivator.SleepUntilScenesLoaded(this, null); // Unity may call Awake when the scene is being unloaded
	}

	/// <summary>
	/// Culls every other universe out immediately, then forces the current universe's objects to
	/// match the player position.
	/// </summary>
	public void Initialize()
	{
		try
		{
			if (isCullingEnabled)
			{
				// Cull all universes and then cull in just the ones we are at
				Universe currentUni = Globals.warpManager.GetCurrentUniverse();
				for (int i = 0, iMax = allUniverses.Count; i < iMax; i++)
				{
					if (allUniverses[i] != currentUni) CullOut(allUniverses[i], true);
				}

				currentUni.UpdateCullingObjects(Globals.player.transform.position, true);
			}

			initialized = true;
		}
		finally
		{
			// The finally block marks the Culling operation done for the frame time conductor even
			// if the culling work throws.
			Globals.instance.frameTimeConductor.SetOperationDone(FrameTimeConductor.Operation.Culling);
		}
	}

	void Update()
	{
		if (!initialized || !isCullingEnabled) return;

		// Holding O culls everything, lifts the player one unit and freezes physics once, then
		// skips all culling while held; releasing unfreezes. Holding F forces the current universe
		// in.
		if (allowDebugToggle)
		{
			if (Input.GetKey(KeyCode.O))
			{
				if (Input.GetKeyDown(KeyCode.O))
				{
					// Cull all
					for (int i = 0, iMax = allUniverses.Count; i < iMax; i++)
					{
						CullOut(allUniverses[i], true);
					}

					// Offset the player
					Globals.player.transform.position += Vector3.up;

					Globals.player.FreezePhysics();
				}

				return;
			}
			else if (Input.GetKeyUp(KeyCode.O))
			{
				Globals.player.UnFreezePhysics();
			}

			if (Input.GetKey(KeyCode.F))
			{
				if (Input.GetKeyDown(KeyCode.F))
				{
					// Force current
					currentUniverse.ForceCullIn();
				}

				return;
			}
		}

		Universe curUni = Globals.warpManager.GetCurrentUniverse();
		Universe tarUni = GetAnticipatedUniverse();
		Universe bridgeUni = GetAnticipatedBridgeUniverse();

		// Check if current or anticipated changed
		if (curUni != currentUniverse)
		{
			// Cull out the universe we warped away from
			if (wasWarpingOut && (currentUniverse != null))
			{
				// The universe just left is kept if it is still the target, the bridge target or
				// the previous anticipation, or if its orb sits in a pedestal that can still be
				// used.
				if (currentUniverse != tarUni && currentUniverse != bridgeUni && currentUniverse != currentAnticipatedUniverse)
				{
					WarpPedestal warpPedestal = currentUniverse.GetOrb().GetCurrentOrbContainer()?.GetComponentNoAlloc<WarpPedestal>();
					if (warpPedestal == null || warpPedestal.disableUse)
					{
						CullOut(currentUniverse, false);
					}
				}
			}

			if (curUni && (curUni.GetCulledIn() == false))
			{
				CullIn(curUni);
			}

			currentUniverse = curUni;
		}

		// Because GetAnticipatedUniverse ran earlier this frame, a warp-out that also changes the
		// target has its flag cleared here, and the flag is set again on the next frame, when the
		// target no longer changes.
		if (tarUni != currentAnticipatedUniverse && tarUni != currentUniverse)
		{
			wasWarpingOut = false;
			
			if (currentAnticipatedUniverse && currentAnticipatedUniverse != currentUniverse && currentAnticipatedUniverse != bridgeUni)
			{
				CullOut(currentAnticipatedUniverse, false);
			}

			if (tarUni && (tarUni.GetCulledIn() == false))
			{
				CullIn(tarUni);
			}

			currentAnticipatedUniverse = tarUni;
		}

		// The bridge universe follows the same pattern, but is kept if it is still current or the
		// anticipated target.
		if (currentAnticipatedBridgeUniverse != bridgeUni)
		{
			if (currentAnticipatedBridgeUniverse && currentAnticipatedBridgeUniverse != currentUniverse && currentAnticipatedBridgeUniverse != tarUni)
			{
				CullOut(currentAnticipatedBridgeUniverse, false);
			}

			if (bridgeUni && (bridgeUni.GetCulledIn() == false))
			{
				CullIn(bridgeUni);
			}

			currentAnticipatedBridgeUniverse = bridgeUni;
		}

		try
		{
			if (currentUniverse)
			{
				Vector3 currentPos;
				// During warp-out, the current universe is measured from its warp point instead of
				// from the player.
				if (Globals.warpManager.IsWarpOUTActive())
				{
					currentPos = currentUniverse.GetCurrentWarpPoint().transform.position;
				}
				else
				{
					currentPos = Globals.player.transform.position;
				}

				// A ForceUpdateCullingCurrentUniverse request is used for exactly one forced pass
				// and then cleared.
				if (forceUpdateCullingNextFrame)
				{
					currentUniverse.UpdateCullingObjects(currentPos, true);
					forceUpdateCullingNextFrame = false;
				}
				else
				{
					currentUniverse.UpdateCullingObjects(currentPos, false);
				}
			}

			// When the target and the bridge lead into the same universe, one call receives both
			// positions instead of two separate passes over that universe.
			if (currentAnticipatedUniverse == currentAnticipatedBridgeUniverse && currentAnticipatedUniverse != null)
			{
				currentAnticipatedUniverse.UpdateCullingObjects(anticipatedPos, anticipatedBridgePos);
			}
			else
			{
				if (currentAnticipatedUniverse)
				{
					currentAnticipatedUniverse.UpdateCullingObjects(anticipatedPos, false);
				}

				if (currentAnticipatedBridgeUniverse)
				{
					currentAnticipatedBridgeUniverse.UpdateCullingObjects(anticipatedBridgePos, false);
				}
			}

			// Update the list of items that need to be culled out
			int cullOutN = cullOutList.Count;
			// Walks backwards so that RemoveAt does not shift entries that have not been visited
			// yet; a universe leaves the queue once UpdateCulling returns true.
			for (int i = cullOutN - 1; i >= 0; i--)
			{
				if (cullOutList[i].UpdateCulling(false, false))
				{
					cullOutList.RemoveAt(i);
				}
			}
		}
		finally
		{
			Globals.instance.frameTimeConductor.SetOperationDone(FrameTimeConductor.Operation.Culling);
		}
	}

	public void GenerateCullingReport()
	{
		StartCoroutine(GenerateReportRoutine());
	}

	/// <summary>
	/// Disabling this component stops Update for the duration. It loads all scenes, culls every
	/// universe out, measures with true and then with false one universe per frame, writes the CSV,
	/// reloads the scenes and restores the previous state.
	/// </summary>
	IEnumerator GenerateReportRoutine()
	{
		Globals.player.FreezePhysics();
		enabled = false;
		IsWritingReport = true;
		Globals.instance.dynamicLoadingSystem.enabled = false;

		yield return StartCoroutine(Globals.instance.dynamicLoadingSystem.DebugLoadAllScenesRoutine());

		foreach (var universe in allUniverses)
		{
			CullOut(universe, true);
		}

		yield return null;

		foreach (var universe in allUniverses)
		{
			universe.MeasureCulling(true);
			yield return null;
		}

		yield return null;

		foreach (var universe in allUniverses)
		{
			universe.MeasureCulling(false);
			yield return null;
		}

		yield return null;

		var filename = "culling_report_";
		var time = DateTime.Now;

		// The log file name gets the local time appended, as in culling_report_yyMMdd-HHmmss.txt.
		using (var fileStream = new StreamWriter(DebugUtils.GetConsoleLogPath(filename + time.ToString("yyMMdd-HHmmss") + ".txt")))
		{
			// Write Headers
			fileStream.WriteLine(CullingUniverseStats.GetCSVHeaders());

			// Write data
			foreach (var universe in allUniverses)
			{
				universe.GetStats().WriteReport(fileStream);
			}
		}
		
		yield return StartCoroutine(Globals.instance.dynamicLoadingSystem.DebugLoadAllScenesRoutine());

		Globals.instance.dynamicLoadingSystem.enabled = true;
		Globals.instance.dynamicLoadingSystem.EnsureAssetsLoaded();
		Debug.Log("Culling report done");
		enabled = true;
		Globals.player.UnFreezePhysics();
		IsWritingReport = false;
	}

	/// <summary>
	/// Checks in priority order: active warp-in, active warp-out, the player's or fallback
	/// pedestal, the player's or fallback warp point, otherwise null. Each hit also sets
	/// anticipatedPos.
	/// </summary>
	public Universe GetAnticipatedUniverse()
	{
		WarpPedestal curPedestal;
		WarpPoint curWarppoint;

		if (Globals.warpManager.IsWarpINActive())
		{
			Universe uni = Globals.warpManager.GetWarpTargetUniverse();
			anticipatedPos = uni.GetCurrentWarpPoint().transform.position;
			return uni;
		}
		else if (Globals.warpManager.IsWarpOUTActive())
		{
			wasWarpingOut = true;
			Universe uni = Globals.warpManager.GetWarpTargetUniverse();
			anticipatedPos = Globals.warpManager.GetCurrentUniverse().GetOrb().transform.position;
			return uni;
		}
		else if ((curPedestal = Globals.player.GetAtPedestal()) || currentFallbackWarpPedestal &&
		         (curPedestal = currentFallbackWarpPedestal))
		{
			// A disabled pedestal, an empty orb or a missing warp point falls through to the warp
			// point check below.
			if (!curPedestal.disableUse)
			{
				Orb containingOrb = curPedestal.GetOrbContainer().GetOrb();
				if (!ObjectUtils.IsNull(containingOrb))
				{
					Universe uni = containingOrb.GetUniverse();
					WarpPoint warpPoint;
					if (ObjectUtils.HasObjectValue(warpPoint = uni.GetCurrentWarpPoint()))
					{
						if (curPedestal.IsPlayerInside()) // we're behind the forcefield
							anticipatedPos = warpPoint.transform.position;
						else
							anticipatedPos = Globals.player.transform.position;
						return uni;
					}
				}
			}
		}

		// The warp point case places the anticipated position at the parent orb when the player is
		// behind the forcefield, otherwise at the player.
		if ((curWarppoint = Globals.player.GetAtWarppoint()) || currentFallbackWarppoint && (curWarppoint = currentFallbackWarppoint))
		{
			Orb parentOrb = curWarppoint.GetOrbContaingMe();
			if (curWarppoint.IsPlayerInside()) // we're behind the forcefield
				anticipatedPos = parentOrb.transform.position;
			else
				anticipatedPos = Globals.player.transform.position;
			return parentOrb.GetParentUniverse();
		}

		return null;
	}

	/// <summary>
	/// Also stores where the player would stand in the bridge's target universe.
	/// </summary>
	public Universe GetAnticipatedBridgeUniverse()
	{
		UniverseBridge curBridge = Globals.player.GetAtBridge();
		if (curBridge && curBridge.GetTargetUniverse() != null)
		{
			anticipatedBridgePos = curBridge.GetPositionInTargetUniverse();
			return curBridge.GetTargetUniverse();
		}

		return null;
	}

	/// <summary>
	/// Only sets a flag; the forced pass happens in the next Update.
	/// </summary>
	public void ForceUpdateCullingCurrentUniverse()
	{
		forceUpdateCullingNextFrame = true;
	}

	public void AddUniverse(Universe universe)
	{
		allUniverses.Add(universe);
	}

	public void RemoveUniverse(Universe universe)
	{
		allUniverses.Remove(universe);
	}

	public void SetFallbackWarpPoint(WarpPoint warpPoint)
	{
		currentFallbackWarppoint = warpPoint;
	}
	
	public void SetFallbackWarpPedestal(WarpPedestal warpPedestal)
	{
		currentFallbackWarpPedestal = warpPedestal;
	}

	/// <summary>
	/// Culls in with force, so the frame budget cannot defer it, and cancels any pending gradual
	/// cull-out.
	/// </summary>
	void CullIn(Universe universe)
	{
		universe.UpdateCulling(true, true);

		if (cullOutList.Contains(universe))
		{
			cullOutList.Remove(universe);
		}
	}

	/// <summary>
	/// Applies at once when asked to or when time slicing is off; otherwise the universe is queued
	/// at most once.
	/// </summary>
	void CullOut(Universe universe, bool immediate)
	{
		if (!immediate && timeSliceCullOut)
		{
			// Time slice the culling
			if (!cullOutList.Contains(universe))
			{
				cullOutList.Add(universe);
			}
		}
		else
		{
			universe.UpdateCulling(false, true);
		}
	}
	
	/// <summary>
	/// Returns the parent of the nearest CullingToggle among the target and its ancestors, then
	/// tries CullingToggleMulti, and otherwise returns null.
	/// </summary>
	public static Transform GetCullingParentTransform(Transform target)
	{
		CullingToggle cullingToggle = target.GetComponentInParent<CullingToggle>();
		if (ObjectUtils.HasObjectValue(cullingToggle)) return cullingToggle.transform.parent;
		
		CullingToggleMulti cullingToggleMulti = target.GetComponentInParent<CullingToggleMulti>();
		if (ObjectUtils.HasObjectValue(cullingToggleMulti)) return cullingToggleMulti.transform.parent;

		return null;
	}

	void OnDrawGizmos()
	{
		if (!showCullingObjectBounds) return;

		if (currentUniverse)
		{
			List<CullingObject> cullingObjects = currentUniverse.GetCullingObjects();
			for (int i = 0, iMax = cullingObjects.Count; i < iMax; i++)
			{
				cullingObjects[i].DrawGizmos();
			}
		}

		if (currentAnticipatedUniverse)
		{
			List<CullingObject> cullingObjects = currentAnticipatedUniverse.GetCullingObjects();
			for (int i = 0, iMax = cullingObjects.Count; i < iMax; i++)
			{
				cullingObjects[i].DrawGizmos();
			}
		}
	}

	void OnGUI()
	{
		if (!showCullingInfo) return;

		Vector2 guiPos = new Vector2(10f, 10f);

		guiPos = DrawLabel("---- Culling Manager ----", guiPos);
		guiPos.y += 15f;

		guiPos = DrawLabel("--- Current ---", guiPos);
		guiPos = DrawUnivse(currentUniverse, guiPos);
		if (currentAnticipatedUniverse)
		{
			guiPos.y += 15f;
			guiPos = DrawLabel("--- Anticipated ---", guiPos);
			guiPos = DrawUnivse(currentAnticipatedUniverse, guiPos);
		}
		if (currentAnticipatedBridgeUniverse)
		{
			guiPos.y += 15f;
			guiPos = DrawLabel("--- Universe Bridge ---", guiPos);
			guiPos = DrawUnivse(currentAnticipatedBridgeUniverse, guiPos);
		}

		if (showAllUniverses)
		{
			guiPos.y += 15f;
			guiPos = DrawLabel("--- All ---", guiPos);
			for (int i = 0, iMax = allUniverses.Count; i < iMax; i++)
			{
				guiPos = DrawUnivse(allUniverses[i], guiPos);
			}
		}
	}

	/// <summary>
	/// Counts culled-in objects. With showCullingObjects on, it also builds one text block per
	/// category, adding 15 to a block's height for each line. The header turns yellow when nothing
	/// is culled in.
	/// </summary>
	Vector2 DrawUnivse(Universe universe, Vector2 guiPos)
	{
		if (!universe) return guiPos;

		List<CullingObject> culls = universe.GetCullingObjects();
		int culledObjectCount = 0;

		// Store all objects per category in these arrays
		var cullingToggles = "";
		var cullingToggleNLines = 0f;
		var otherObjects = "";
		var otherObjectsNLines = 0f;
		var fogObjects = "";
		var fogObjectsNLines = 0f;

		for (int i = 0, iMax = culls.Count; i < iMax; i++)
		{
			CullingObject cull = culls[i];
			if (cull && cull.GetCulledIn())
			{
				culledObjectCount++;

				if (showCullingObjects)
				{
					// A CullingToggle wins over FogVolume, and continue keeps each object in a
					// single category.
					if (cull.GetComponent<CullingToggle>())
					{
						cullingToggles += "Culling Toggle" + "      " + cull.gameObject.scene.name + "\n";
						cullingToggleNLines += 15f;
						continue;
					}
					
					if (cull.GetComponent<FogVolume>())
					{
						fogObjects += "Fog" + "      " + cull.gameObject.scene.name + "      " + cull.name + "\n";
						fogObjectsNLines += 15f;
						continue;
					}
					
					otherObjects += "Other" + "      " + cull.gameObject.scene.name + "      " + cull.name + "\n";
					otherObjectsNLines += 15f;
				}
			}
		}

		string unvName = universe.name + " " + universe.GetCulledIn() + "   " + culledObjectCount + " / " + culls.Count;
		guiPos = DrawLabel(unvName, guiPos, 20f, culledObjectCount <= 0);
		guiPos.x += 30f;

		if (cullingToggleNLines > 0f)
		{
			guiPos = DrawLabel(cullingToggles, guiPos, cullingToggleNLines);
			guiPos.y += 20f;
		}
		
		if (otherObjectsNLines > 0f)
		{
			guiPos = DrawLabel(otherObjects, guiPos, otherObjectsNLines);
			guiPos.y += 20f;
		}
		
		if (fogObjectsNLines > 0f)
		{
			guiPos = DrawLabel(fogObjects, guiPos, fogObjectsNLines);
			guiPos.y += 20f;
		}

		guiPos.x -= 30f;

		return guiPos;
	}

	/// <summary>
	/// Restores the previous content colour after an optional yellow label and returns the position
	/// moved down by height.
	/// </summary>
	Vector2 DrawLabel(string text, Vector2 guiPos, float height = 20f, bool yellowLabel = false)
	{
		Color prevColor = GUI.contentColor;
		if (yellowLabel)
		{
			GUI.contentColor = Color.yellow;
		}

		GUI.Label(new Rect(guiPos.x, guiPos.y, 800f, height + 20f), text);
		guiPos.y += height;
		GUI.contentColor = prevColor;

		return guiPos;
	}

	private bool IsCullingEnabled()
	{
		return true;
	}
}
