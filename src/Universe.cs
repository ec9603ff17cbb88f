/*
 * Holds one universe's state. Warp points, pedestals, key switches, key hives and culling objects
 * add and remove themselves from its lists, and in Start it registers with the culling manager and
 * the dynamic loading system, which drive its culling, light-volume and indirect-texture requests.
 * Awake must run before any Add or Remove call, since it creates every list. After scenes load,
 * PreFirstUpdate picks the starting warp point. With cheats on, Tab cycles the player through warp
 * points, pedestals and extra cheat transforms in the order they were registered. Static helpers
 * find the Universe that owns a scene or object through UniverseReference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.PostProcessing;

public class Universe : MonoBehaviour, ILightVolumeParamsProvider
{
    /// <summary>
    /// Raising the flag makes the next Tab cheat press re-sync its cycling index to this warp point
    /// before it advances.
    /// </summary>
    public void SetCurrentWarpPoint(WarpPoint p)
    {
        currentWarpPoint = p;
        currentWarpPointSetSoAdjustCheat = true;
    }

    public WarpPoint GetCurrentWarpPoint()
    {
        return currentWarpPoint;
    }

    /// <summary>
    /// Compares squared distances to the player, which rank points the same as real distances
    /// without a square root; returns null when no warp point is registered.
    /// </summary>
    public WarpPoint GetClosestWarpPoint()
    {
        float minDist = float.MaxValue;
        WarpPoint closestPoint = null;
        for (int a = 0; a < warpPoints.Count; a++)
        {
            float newMin = (warpPoints[a].transform.position - Globals.player.transform.position).sqrMagnitude;
            if (newMin < minDist)
            {
                closestPoint = warpPoints[a];
                minDist = newMin;
            }
        }
        return closestPoint;
    }

    /// <summary>
    /// Warp points and pedestals also go into cheatTransforms, so the Tab cycle visits them in the
    /// order they were registered.
    /// </summary>
    public void AddWarpPoint(WarpPoint warpPoint)
    {
        warpPoints.Add(warpPoint);
        cheatTransforms.Add(warpPoint.transform);
    }
    public void RemoveWarpPoint(WarpPoint warpPoint)
    {
        warpPoints.Remove(warpPoint);
        cheatTransforms.Remove(warpPoint.transform);
    }

    public void AddKeySwitch(KeySwitch keySwitch)
    {
        keySwitches.Add(keySwitch);
    }
    public void RemoveKeySwitch(KeySwitch keySwitch)
    {
        keySwitches.Remove(keySwitch);
    }

    public void AddKeyHive(KeyHiveWithAmber keyHive)
    {
        keyHives.Add(keyHive);
    }

    public void RemoveKeyHive(KeyHiveWithAmber keyHive)
    {
        keyHives.Remove(keyHive);
    }

    public void AddPedestal(WarpPedestal pedestal)
    {
        pedestals.Add(pedestal);
        cheatTransforms.Add(pedestal.transform);
    }
    public void RemovePedestal(WarpPedestal pedestal)
    {
        pedestals.Remove(pedestal);
        cheatTransforms.Remove(pedestal.transform);
    }
    public List<WarpPedestal> GetPedestals()
    {
        return pedestals;
    }

    /// <summary>
    /// Only extends the Tab cheat cycle; the transform isn't tracked as a warp point or pedestal.
    /// </summary>
    public void AddCheatTeleportPoint(Transform t)
    {
        cheatTransforms.Add(t);
    }

    public OrbAbility.OrbAbilityTypes type;
    public bool isHUBUniverse;

    public Light sunLight;
    public Light lightRim;
    public Light lightWarm;

    public LightVolume lightVolume;
    [Serializable] public class AdditionalLightVolumeData
    {
        public string Id;
        public LightVolume Volume;
    }

    public AdditionalLightVolumeData[] otherLightVolumes;

    public Light SunLight => sunLight;

    public Light LightWarm => lightWarm;

    public Light LightRim => lightRim;

    public Color SceneAmbientLightColor => sceneAmbientLightColor;

    public GuidReference orbRef;
    private Orb orb;

    public GuidReference startWarpPointRef;
    private WarpPoint startWarpPoint;

    [HideInInspector]
    public List<KeySwitch> keySwitches;
    [HideInInspector]
    public List<KeyHiveWithAmber> keyHives;
    private List<WarpPoint> warpPoints;
    private List<WarpPedestal> pedestals;
    /// <summary>
    /// Shared order for the Tab cheat; currentCheatIndex indexes into it.
    /// </summary>
    private List<Transform> cheatTransforms;
    public GameObject reflection;

    public Material floorMaterial;
    public Material wallMaterial;

    public Color sceneAmbientLightColor;

    public Material postFXVignetteMaterial;

    public Texture warpTexture1;
    public Texture warpTexture2;

    public PostProcessingProfile postProcessingProfile;

    public Color[] footstepsColors;

    public Transform warmupCameraTransform;

    private bool culledIn;

    private List<CullingObject> cullingObjects;

    void Awake()
    {
		// Replaces the assigned material with a private copy, so changes made through this field
		// don't touch the shared asset; OnDestroy destroys the copy.
		postFXVignetteMaterial = new Material(postFXVignetteMaterial);
        keySwitches = new List<KeySwitch>();
        keyHives = new List<KeyHiveWithAmber>();
        warpPoints = new List<WarpPoint>();
        pedestals = new List<WarpPedestal>();
        cheatTransforms = new List<Transform>();
        cullingObjects = new List<CullingObject>();

        if (isHUBUniverse == true)
        {
            Globals.hubUniverse = this;
        }

        // PreFirstUpdate reads warpPoints, so the lists above must already exist when this
        // callback runs.
        SceneActivator.SleepUntilScenesLoaded(this, PreFirstUpdate);
    }

    void Start()
    {
        Globals.cullingManager.AddUniverse(this);
        Globals.instance.dynamicLoadingSystem.RegisterUniverse(this);
    }

    private void OnDestroy()
    {
        // The null checks cover teardown orders in which the culling manager or the Globals
        // instance is already gone.
        if (Globals.cullingManager != null)
        {
            Globals.cullingManager.RemoveUniverse(this);
        }
        if (Globals.instance != null)
        {
            Globals.instance.dynamicLoadingSystem.UnregisterUniverse(this);
        }
		
		if (postFXVignetteMaterial)
		{
			Destroy(postFXVignetteMaterial);
		}

        _additionalIndirectLoader?.Clear();
    }

    private void PreFirstUpdate()
    {
        // A start warp point resolved from the GUID reference wins. Otherwise the first registered
        // warp point is used, and with neither, currentWarpPoint stays null. Assigning the field
        // directly leaves the cheat re-sync flag unset, so the first Tab press advances from index
        // 0 to 1.
        if (startWarpPointRef.gameObject != null)
        {
            startWarpPoint = startWarpPointRef.gameObject.GetComponent<WarpPoint>();

            currentWarpPoint = startWarpPoint;
            currentWarpPoint.ActivateWarpPoint(true);
        }

        if(currentWarpPoint == null && warpPoints.Count > 0)
        {
            currentWarpPoint = warpPoints[0];
            currentWarpPoint.ActivateWarpPoint(true);
        }
    }

    public void AddCullingObject(CullingObject cullingObject)
    {
        cullingObjects.Add(cullingObject);
    }
    public void RemoveCullingObject(CullingObject cullingObject)
    {
        cullingObjects.Remove(cullingObject);
    }
    public bool GetCulledIn()
    {
        return culledIn;
    }
    /// <summary>
    /// Light-volume culling follows nextCulledIn at once. Culling in returns true without touching
    /// culling objects. Culling out asks every object to cull out and returns false while any still
    /// reports another state, so the caller can repeat the call until it gets true.
    /// </summary>
    public bool UpdateCulling(bool nextCulledIn, bool force = true)
    {
        culledIn = nextCulledIn;
        if (lightVolume != null)
        {
            if (lightVolume.indirect.gameObject != null)
            {
                lightVolume.indirect.gameObject.GetComponent<IndirectAtlas>().SetCulling(nextCulledIn);
            }
            if (lightVolume.direct != null)
            {
                lightVolume.direct.SetCulling(nextCulledIn);
            }
        }

        if (culledIn == false) // culling is in progress
        {
            bool cullFinished = true;
            // Iterating from the end means an object that removes itself from the list during its
            // call doesn't make the loop skip another.
            for (int a = cullingObjects.Count - 1; a >= 0; a--)
            {
                cullingObjects[a].SetCulledIn(false, force);
                if (cullingObjects[a].GetCulledIn() != nextCulledIn)
                {
                    cullFinished = false;
                }
            }
            return cullFinished;
        }
        return true;
    }

    /// <summary>
    /// Same light-volume switch as UpdateCulling, with culling objects left untouched.
    /// </summary>
    public void CullIndirectAndShadow(bool cullIn)
    {
        culledIn = cullIn;
        if (lightVolume != null)
        {
            if (lightVolume.indirect.gameObject != null)
            {
                lightVolume.indirect.gameObject.GetComponent<IndirectAtlas>().SetCulling(cullIn);
            }
            if (lightVolume.direct != null)
            {
                lightVolume.direct.SetCulling(cullIn);
            }
        }
    }

    /// <summary>
    /// One loader is created lazily and reused for both preload and unload, then cleared in
    /// OnDestroy.
    /// </summary>
    public void PreloadIndirect(bool cullIn)
    {
        if (_additionalIndirectLoader == null)
        {
            _additionalIndirectLoader = new Welbelor.AssetManagement.AddressablesAssetGroupLoader<Texture3D>();
        }
        if (lightVolume != null && lightVolume.indirect.gameObject != null)
        {
            var indirectAtlas = lightVolume.indirect.gameObject.GetComponent<IndirectAtlas>();
            if (cullIn)
            {
                indirectAtlas.PreloadTextures(_additionalIndirectLoader);
            }
            else
            {
                indirectAtlas.UnloadTextures(_additionalIndirectLoader);
            }
        }
    }

    public AdditionalLightVolumeData[] GetOtherLightVolumes() => otherLightVolumes;

    /// <summary>
    /// Forces every culling object in, with no player position involved.
    /// </summary>
    public void ForceCullIn()
    {
        for (int a = cullingObjects.Count - 1; a >= 0; a--)
        {
            cullingObjects[a].SetCulledIn(true, true);
        }
    }

    /// <summary>
    /// Each object decides its own state from the given position; the two-position overload passes
    /// both positions through unchanged.
    /// </summary>
    public void UpdateCullingObjects(Vector3 playerPos, bool force = false)
    {
        for (int a = cullingObjects.Count - 1; a >= 0; a--)
        {
            cullingObjects[a].UpdateCulling(playerPos, force);
        }
    }
    public void UpdateCullingObjects(Vector3 playerPos1, Vector3 playerPos2)
    {
        for (int a = cullingObjects.Count - 1; a >= 0; a--)
        {
            cullingObjects[a].UpdateCulling(playerPos1, playerPos2);
        }
    }
    public List<CullingObject> GetCullingObjects()
    {
        return cullingObjects;
    }

    private Welbelor.Analysis.CullingUniverseStats _cullingStats;
    public Welbelor.Analysis.CullingUniverseStats GetStats() => _cullingStats;

    /// <summary>
    /// The first call builds the stats and permanently reorders cullingObjects so that objects with
    /// a CullingObject among their ancestors come first, each group keeping its relative order.
    /// Example: [A, B(nested), C] becomes [B, A, C].
    /// </summary>
    public void MeasureCulling(bool cullIn)
    {
        if (_cullingStats == null)
        {
            _cullingStats = new Welbelor.Analysis.CullingUniverseStats(name);
            var nestedFirst = new List<CullingObject>();

            foreach (var obj in cullingObjects)
            {
                var stats = _cullingStats.GetStats(obj.gameObject);
                // The search starts at the parent, so the object's own CullingObject isn't found;
                // inactive ancestors count.
                stats.Nested = obj.transform.parent.GetComponentInParent<CullingObject>(true);
                if (stats.Nested)
                {
                    nestedFirst.Add(obj);
                }
            }

            cullingObjects.RemoveAll(x => nestedFirst.Contains(x));
            nestedFirst.AddRange(cullingObjects);
            cullingObjects = nestedFirst;
        }

        if (cullIn is false)
        {
            // Reversing in place puts nested objects last when culling out, and the list keeps
            // that order for later calls and for the other culling loops.
            cullingObjects.Reverse();
        }

        for (int i = 0; i < cullingObjects.Count; i++)
        {
            var obj = cullingObjects[i];
            var stats = _cullingStats.GetStats(obj.gameObject);

            // Start and End bracket a single forced SetCulledIn call, so each object's stats cover
            // only its own switch.
            if (cullIn)
            {
                stats.StartCullIn();
            }
            else
            {
                stats.StartCullOut();
            }
            obj.SetCulledIn(cullIn, true);
            if (cullIn)
            {
                stats.EndCullIn();
            }
            else
            {
                stats.EndCullOut();
            }
        }
    }

    public Orb GetOrb()
    {
        // Resolved from orbRef on first use and then cached.
        if (orb == null)
        {
            orb = orbRef.gameObject.GetComponentNoAlloc<Orb>();
        }
        return orb;
    }

    private WarpPoint currentWarpPoint;

    private bool currentWarpPointSetSoAdjustCheat;
    private int currentCheatIndex;

    private Welbelor.AssetManagement.AddressablesAssetGroupLoader<Texture3D> _additionalIndirectLoader;

	void Update()
    {
        // Runs only for the universe the warp manager reports as current. After a re-sync the
        // index points at the current warp point, then advances with wrap-around: with three cheat
        // transforms and the warp point at index 2, the index becomes 3, equals Count, and resets
        // to 0. If the warp point isn't in the list, the index is left as it was.
        if (Input.GetKeyDown(KeyCode.Tab) && Globals.warpManager.GetCurrentUniverse() == this && Cheat.cheatsEnabled)
        {
            if (currentWarpPointSetSoAdjustCheat)
            {
                currentWarpPointSetSoAdjustCheat = false;
                for (int a = 0; a < cheatTransforms.Count; a++)
                {
                    if (currentWarpPoint.transform == cheatTransforms[a].transform)
                    {
                        currentCheatIndex = a;
                        break;
                    }
                }
            }

            currentCheatIndex++;
            if (currentCheatIndex == cheatTransforms.Count)
            {
                currentCheatIndex = 0;
            }
            // The 0.1 upward offset places the player slightly above the target's position.
            Cheat.TeleportPlayer(cheatTransforms[currentCheatIndex].transform.position + Vector3.up * 0.1f);

        }
    }

    /// <summary>
    /// Moves the main camera to warmupCameraTransform, renders one frame by hand, then restores the
    /// original position and rotation; does nothing without a warmup transform.
    /// </summary>
    public void WarmupRender()
    {
        if (warmupCameraTransform != null)
        {
            var cameraTransform = Camera.main.transform;
            var originalPos = cameraTransform.position;
            var originalRotation = cameraTransform.rotation;

            Camera.main.transform.SetPositionAndRotation(warmupCameraTransform.position, warmupCameraTransform.rotation);

            Camera.main.Render();

            cameraTransform.position = originalPos;
            cameraTransform.rotation = originalRotation;
        }
    }

    /// <summary>
    /// Checks only components on the scene's root objects, not their children, and returns the
    /// first UniverseReference's universe, or null.
    /// </summary>
    public static Universe GetSceneUniverse(GameObject gameObject)
    {
        var go = gameObject.scene.GetRootGameObjects();
        for (int a = 0; a < go.Length; a++)
        {
            var universeReference = go[a].GetComponent<UniverseReference>();

            if (universeReference != null)
            {
                return universeReference.GetUniverse();
            }
        }
        return null;
    }

    /// <summary>
    /// Looks at the object and its ancestors; a null object or no UniverseReference gives null.
    /// </summary>
    public static Universe GetUniverseInParent(GameObject go)
    {
        if (go == null)
        {
            return null;
        }

        if (go.GetComponentInParent<UniverseReference>() == null)
        {
            return null;
        }        

        return go.GetComponentInParent<UniverseReference>().GetUniverse();
    }
    /// <summary>
    /// Same lookup for a component, keeping the found reference instead of searching twice.
    /// </summary>
    public static Universe GetUniverseInParent(Component comp)
    {
        if (comp == null)
        {
            return null;
        }

        var ur = comp.GetComponentInParent<UniverseReference>();
        if (ur == null)
        {
            return null;
        }

        return ur.GetUniverse();
    }
}
