/*
 * Restores the toggle room. Each state after inital marks the room ready. The two warp-point
 * states then add a direction, north or east.
 */
using UnityEngine;

public class StateLoader_CloakWorld_13ToggleRoom : MonoBehaviour
{
    public enum MyState
    {
        inital,
        ready,
        warpPointNorth,
        warpPointEast
    }

    public ToggleRoomTransformLogic toggleRoomTransformLogic;

    public void LoadSceneState(MyState myState)
    {
        switch(myState)
        {
            // ready stops at marking the room ready. The direction states below always call this
            // same step before setting their direction.
            case MyState.ready:
                toggleRoomTransformLogic.SetLoad_RoomIsReady();
                break;
            case MyState.warpPointNorth:
                toggleRoomTransformLogic.SetLoad_RoomIsReady();
                toggleRoomTransformLogic.SetLoad_WarpPointIsNorth();
                break;
            case MyState.warpPointEast:
                toggleRoomTransformLogic.SetLoad_RoomIsReady();
                toggleRoomTransformLogic.SetLoad_WarpPointIsEast();
                break;
            // inital reaches only here and leaves the room as is.
            default: break;
        }
    }
}
