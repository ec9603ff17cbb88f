/*
 * Holds the renderers under this object, filled by Populate and serialised so the collected list
 * is kept with the object.
 */
using UnityEngine;

namespace Welbelor.DynamicLoading
{
    public class DynamicScenePart : MonoBehaviour
    {
        [SerializeField] private Renderer[] _renderers;

        public Renderer[] Renderers
        {
            get { return _renderers; }
        }

        public void Populate()
        {
            // Without includeInactive, renderers on inactive children are left out.
            _renderers = GetComponentsInChildren<Renderer>();
        }

        public void DetectIssues()
        {
            var prim = gameObject.GetComponentNoAlloc<PlaygroundPrimitive>();
            
            bool hasMultipleMaterials = prim;
        }
    }
}
