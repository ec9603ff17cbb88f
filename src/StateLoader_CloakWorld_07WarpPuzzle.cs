/*
 * Holds spawn points and a camera box for the warp puzzle's start and finished states, and the
 * north warp point.
 */
using UnityEngine;

public class StateLoader_CloakWorld_07WarpPuzzle : MonoBehaviour
{
    public Transform playerSpawnPos;

    [Space]
    public Transform playerSpawnPosFinished;
    public CameraBlendBox cameraBlendBoxFinished;
    [Space]
    public WarpPoint warpPoint_North;
    
}
