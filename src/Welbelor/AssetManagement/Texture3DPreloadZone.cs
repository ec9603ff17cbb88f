/*
 * Closes the generic preload zone over Texture3D, so it can be added as a component.
 */
using UnityEngine;

namespace Welbelor.AssetManagement
{
    public class Texture3DPreloadZone : AssetPreloadZone<Texture3D>
    {
    }
}
