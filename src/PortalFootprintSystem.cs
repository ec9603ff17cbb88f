using UnityEngine;

/// <summary>
/// The player's footprints on portal ground. Registers as Globals.footPrintSystem; water triggers
/// tell it when the player is under water, where no prints are left, and the footprint shaders
/// read that through the global _PlayerUnderWater.
/// </summary>
public class PortalFootprintSystem : MonoBehaviour
{
    private static readonly int playerUnderWaterId = Shader.PropertyToID("_PlayerUnderWater");

    private void Awake()
    {
        Globals.footPrintSystem = this;
        SetPlayerUnderWater(false);
    }

    private void OnDestroy()
    {
        if (Globals.footPrintSystem == this)
        {
            Globals.footPrintSystem = null;
        }
    }

    public void SetPlayerUnderWater(bool underWater)
    {
        Shader.SetGlobalFloat(playerUnderWaterId, underWater ? 1f : 0f);
    }
}
