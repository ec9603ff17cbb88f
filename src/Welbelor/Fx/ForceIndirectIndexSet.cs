/*
 * Keeps a serialised list of child renderers, filled from the Populate context menu in the
 * Inspector.
 */
using Unity;
using UnityEngine;

namespace Welbelor.Fx
{
    public class ForceIndirectIndexSet : MonoBehaviour
    {
        [SerializeField] private Renderer[] _renderers;

        public Renderer[] GetRenderers() { return _renderers;}
        
        [ContextMenu("Populate")]
        public void Populate()
        {
            // Passing true includes renderers on inactive children.
            _renderers = GetComponentsInChildren<Renderer>(true);
        }
    }
}
