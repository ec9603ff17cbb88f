/*
 * Applies a saved progress state to the boss-space scene. Only the boss-defeated state makes a
 * change: it turns the orb-powered bridge off with its blend left on.
 */
using UnityEngine;

public class StateLoader_BulletBossSpace : MonoBehaviour
{
    public enum MyState
    {
        inital,
        bossDefeated,
    }

    public WarpPoint warpPoint;
    public BossBridgePoweredByOrbs bossBridge;

    public void LoadSceneState(MyState myState)
    {
        switch (myState)
        {
            default:
                break;
            case MyState.bossDefeated:
                bossBridge.SetBridgeActive(value: false, skipBlend: false);
                break;
        }
    }
}
