using System.Collections.Generic;
using UnityEngine;

namespace Welbelor.UI
{
    /// <summary>
    /// Pooled per prefab; hidden instances are reused instead of created, and destroyed ones are
    /// pruned on lookup.
    /// </summary>
    public class ObjectPool
    {
        private Dictionary<GameObject, List<GameObject>> _prefabInstanceMap;
        private Transform _deactivatedRoot;

        public ObjectPool(Transform deactivatedRoot)
        {
            _deactivatedRoot = deactivatedRoot;
        }

        public T Instantiate<T>(T prefab, Transform parent) where T : Component
        {
            return Instantiate(prefab.gameObject, parent).GetComponent<T>();
        }

        public GameObject Instantiate(GameObject prefab, Transform parent)
        {
            if (_prefabInstanceMap == null)
            {
                _prefabInstanceMap = new Dictionary<GameObject, List<GameObject>>();
            }

            List<GameObject> recycleList = null;
            if (!_prefabInstanceMap.TryGetValue(prefab, out recycleList))
            {
                recycleList = new List<GameObject>();
                _prefabInstanceMap[prefab] = recycleList;
            }

            GameObject foundRecycledInstance = null;
            // this loop runs backwards so we can prune our references.
            // while iterating backwards, check for instances that have been deleted, and
            // if found, remove the reference. Once they're removed, it's safe to break
            // from here while still leaving some deactivated instances in the pool.
            for (var i = recycleList.Count - 1; i >= 0; i--)
            {
                GameObject instance = recycleList[i];
                if (!instance)
                {
                    recycleList.RemoveAt(i);
                    continue;
                }

                // An instance counts as free only when it is itself inactive, so an active instance
                // under a hidden parent is not reused.
                if (!instance.activeSelf)
                {
                    foundRecycledInstance = instance;
                    break;
                }
            }

            if (foundRecycledInstance == null)
            {
                foundRecycledInstance = GameObject.Instantiate(prefab, parent);
                recycleList.Add(foundRecycledInstance);
            }
            else
            {
                foundRecycledInstance.SetActive(true);
                // InstantiateWorldPositionStays false is expected from this GameObject.Instantiate overload.
                foundRecycledInstance.transform.SetParent(parent, false);
            }

            return foundRecycledInstance;
        }

        /// <summary>
        /// Callers must release through this method rather than Object.Destroy, or the instance
        /// cannot be reused.
        /// </summary>
        public void Destroy(GameObject instance)
        {
            // don't delete it, move it to the reserve pool
            instance.SetActive(false);
            instance.transform.SetParent(_deactivatedRoot, false);
        }
    }
}
