/*
 * ScriptableObject, loaded from Resources under "GameStates", that holds one record per game
 * state: the state, whether it shows in the menu, a player position loader and a list of events.
 * The cumulative queries walk DataPerState in order and replay the events of every record up to a
 * given state. Those replays yield the worlds available and the scenes excluded at that state.
 * Another query collects only the scenes made unreachable at exactly one state. The visible states
 * are cached per instance and drive the completion percentage. The early break in the walks relies
 * on DataPerState being sorted by State in ascending order.
 */
using System;
using System.Collections.Generic;
using static OrbAbility;
using UnityEngine;
using UnityEngine.Serialization;

namespace Welbelor
{
    [CreateAssetMenu(menuName = "Universe/GameStateDependencyData")]
    public class GameStatesDataContainer : ScriptableObject
    {
        [SceneReference]
        public string SplashScreen;
        [FormerlySerializedAs("DependenciesPerState")]
        public List<GameStateData> DataPerState;

        /// <summary>
        /// Built on first use and not rebuilt afterwards, so later edits to DataPerState are not
        /// reflected while this instance lives.
        /// </summary>
        [NonSerialized]
        private LoadGameStateSystem.GameStates[] _visibleStatesCache;

        public static GameStatesDataContainer Get()
        {
            // Resources.Load runs on every call. Callers that need several queries can keep the
            // returned asset.
            return Resources.Load<GameStatesDataContainer>("GameStates");
        }

        public static int GetGameStatePercentageCompleted(LoadGameStateSystem.GameStates gameState)
        {
            var visibleStates = Get().GetVisibleStates();
            var stateIndex = Array.IndexOf(visibleStates, gameState);
            // Example: with 5 visible states and gameState at index 2, this gives 2 / 4 = 0.5,
            // which rounds to 50. A state not in the list gives index -1, which works out to -25.
            var percentage = (float)stateIndex / (visibleStates.Length - 1);
            return Mathf.RoundToInt(percentage * 100);
        }

        public LoadGameStateSystem.GameStates[] GetVisibleStates()
        {
            if (_visibleStatesCache != null) return _visibleStatesCache;
            List<LoadGameStateSystem.GameStates> visibleStates = new List<LoadGameStateSystem.GameStates>();
            foreach (var stateData in DataPerState)
            {
                // Keeps the order of first appearance and drops repeated states.
                if (stateData.ShowInMenu && !visibleStates.Contains(stateData.State))
                {
                    visibleStates.Add(stateData.State);
                }
            }
            _visibleStatesCache = visibleStates.ToArray();
            return _visibleStatesCache;
        }

        public List<OrbAbilityTypes> GetAvailableWorlds(LoadGameStateSystem.GameStates state)
        {
            // Stays null when no WorldAvailable event is reached, so callers get null rather than
            // an empty list.
            List<OrbAbilityTypes> result = null;
            foreach (var stateData in DataPerState)
            {
                // Records past the requested state are skipped, assuming ascending order. This
                // method does not sort the list itself.
                if (stateData.State > state) break;
                if (stateData.Events == null) continue;
                foreach (var operation in stateData.Events)
                {
                    var world = operation.WorldParam;
                    if (operation.EventType == GameStateEventType.WorldAvailable)
                    {
                        if (result == null)
                            result = new List<OrbAbilityTypes>();
                        if (!result.Contains(world))
                            result.Add(world);
                    }
                    else if (operation.EventType == GameStateEventType.WorldUnavailable)
                    {
                        // A WorldUnavailable event before any WorldAvailable event has no effect.
                        if (result != null && result.Contains(world))
                            result.Remove(world);
                    }
                }
            }
            return result;
        }

        public List<string> GetSceneExclusionList(LoadGameStateSystem.GameStates state)
        {
            // Sorts the asset's list in place by State, which also puts it in order for later
            // GetAvailableWorlds calls. List.Sort is unstable, so records with equal states may
            // swap places.
            DataPerState.Sort();
            List<string> result = null;
            foreach (var stateData in DataPerState)
            {
                if (stateData.State > state) break;
                if (stateData.Events == null) continue;
                foreach (var operation in stateData.Events)
                {
                    if (operation.EventType == GameStateEventType.SceneUnreachable)
                    {
                        if (result == null)
                            result = new List<string>();
                        if (!result.Contains(operation.SceneParam))
                            result.Add(operation.SceneParam);
                    }
                    else if (operation.EventType == GameStateEventType.SceneReachable)
                    {
                        if (result != null && result.Contains(operation.SceneParam))
                            result.Remove(operation.SceneParam);
                    }
                }
            }
            // Null when no SceneUnreachable event was reached by the requested state.
            return result;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it and skips scenes already present. Only
        /// records whose State matches exactly are read, and SceneReachable events are not applied.
        /// </summary>
        public void GetScenesToUnloadAtState(List<string> result, LoadGameStateSystem.GameStates state)
        {
            foreach (var stateData in DataPerState)
            {
                if (stateData.State != state || stateData.Events == null) continue;
                foreach (var operation in stateData.Events)
                {
                    if (operation.EventType != GameStateEventType.SceneUnreachable ||
                        result.Contains(operation.SceneParam)) continue;
                    result.Add(operation.SceneParam);
                }
            }
        }
    }

    [Serializable]
    public class GameStateData : IComparable
    {
        public LoadGameStateSystem.GameStates State;
        public bool ShowInMenu;
        public GuidReference PlayerPositionLoader;
        [FormerlySerializedAs("Operations")] public List<GameStateEventData> Events;

        public int CompareTo(object obj)
        {
            // Orders records by the enum value of State. The argument must be a GameStateData, or
            // the cast throws.
            return State.CompareTo(((GameStateData)obj).State);
        }
    }

    [Serializable]
    public class GameStateEventData
    {
        /// <summary>
        /// Selects which of the parameters below the queries read: SceneParam for scene events and
        /// WorldParam for world events.
        /// </summary>
        public GameStateEventType EventType;
        [SceneReference]
        public string SceneParam;
        public OrbAbilityTypes WorldParam;
        public GuidReference GuidParam;
    }
}
