/*
 * Tests a position against sets of axis-aligned boxes that Awake converts to world space. Loading
 * and unloading share the same boxes but use opposite tolerances, which leaves a margin between
 * where content loads and where it unloads. Force-load boxes use no margin. Only x and z are
 * compared, so height never matters.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Welbelor.DynamicLoading
{
    public class LoadContentBounds : MonoBehaviour
    {
        [SerializeField] private Bounds[] _loadBounds;
        [SerializeField] private Bounds[] _forceLoadBounds;
        [SerializeField] private float _toleranceThreshold = 2;
        
        private Bounds[] _worldBounds;
        private Bounds[] _worldForceLoadBounds;
        
        /// <summary>
        /// Setting this after Awake does not rebuild the world-space copies used by the checks.
        /// </summary>
        public Bounds[] Bounds { get { return _loadBounds; } set { _loadBounds = value; } }
        public float ToleranceThreshold { get { return _toleranceThreshold; } set { _toleranceThreshold = value; } }
        
        protected virtual void Awake()
        {
            _worldBounds = new Bounds[_loadBounds.Length];

            var scale = transform.lossyScale;
            var position = transform.position;

            for (int i = 0; i < _loadBounds.Length; i++)
            {
                // Centres are offset by the world position but not scaled or rotated, while sizes
                // are scaled by lossyScale. Example: a local centre of (1,0,0) at position
                // (10,0,0) with scale 2 gives a centre of (11,0,0) and double the size.
                _worldBounds[i].center = _loadBounds[i].center + position;
                _worldBounds[i].size = Vector3.Scale(_loadBounds[i].size, scale);
            }

            // Without force-load boxes, _worldForceLoadBounds stays null.
            if (_forceLoadBounds != null && _forceLoadBounds.Length > 0)
            {
                _worldForceLoadBounds = new Bounds[_forceLoadBounds.Length];
                
                for (int i = 0; i < _forceLoadBounds.Length; i++)
                {
                    _worldForceLoadBounds[i].center = _forceLoadBounds[i].center + position;
                    _worldForceLoadBounds[i].size = Vector3.Scale(_forceLoadBounds[i].size, scale);
                }
            }
        }

        public bool IsInLoadingBoundingBox(Vector3 position)
        {
            return CheckAgainstAllBBoxes(position, _toleranceThreshold, _worldBounds);
        }

        /// <summary>
        /// Example with a box spanning x 0 to 10 and tolerance 2: loading needs x in (2, 8], while
        /// the unloading box accepts x in (-2, 12]. Content loaded near the edge is therefore not
        /// unloaded until the position is well outside.
        /// </summary>
        public bool IsInUnloadingBoundingBox(Vector3 position)
        {
            return CheckAgainstAllBBoxes(position, -_toleranceThreshold, _worldBounds);
        }
        
        public bool IsInForceLoadingBoundingBox(Vector3 position)
        {
            return CheckAgainstAllBBoxes(position, 0, _worldForceLoadBounds);
        }
        
        public bool HasLoadingBoundingBox()
        {
            return _loadBounds.Length > 0;
        }
        
        public bool HasUnloadingBoundingBox()
        {
            // Gives the same result as HasLoadingBoundingBox, since both checks use the load
            // boxes.
            return _loadBounds.Length > 0;
        }
        
        public bool HasForceLoadBoundingBox()
        {
            return _forceLoadBounds.Length > 0;
        }
        
        private bool CheckAgainstAllBBoxes(Vector3 position, float toleranceThreshold, Bounds[] bounds)
        {
            for (int i = 0; i < bounds.Length; i++)
            {
                if (CheckAgainstBoundingBox(position, bounds[i], toleranceThreshold))
                {
                    return true;
                }
            }
            
            return false;
        }

        private bool CheckAgainstBoundingBox(Vector3 position, Bounds bounds, float tolerance)
        {
            // Minimum edges are exclusive and maximum edges inclusive. A positive tolerance
            // shrinks the box and a negative one grows it.
            return position.x > bounds.min.x + tolerance
                   && position.x <= bounds.max.x - tolerance
                   && position.z > bounds.min.z + tolerance
                   && position.z <= bounds.max.z - tolerance;
        }
    }
}
