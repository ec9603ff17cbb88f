/*
 * Holds the key-killer puzzle's spawn point and camera box. LoadSceneState changes nothing for any
 * state.
 */
using UnityEngine;

public class StateLoader_CloakWorld_03KeyKillerPuzzle : MonoBehaviour
{
    public enum MyState
    {
        inital,
        finished,
    }

    public Transform playerSpawnPos;
    public CameraBlendBox camBlendBoxAtPlayerSpawn;

    public void LoadSceneState(MyState myState)
    {
        switch (myState)
        {
            default: break;

            // This case only exits the switch, the same as the default branch.
            case MyState.finished:
                break;
        }
    }
}
