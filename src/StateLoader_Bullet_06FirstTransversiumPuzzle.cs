/*
 * Holds the transversium puzzle's spawn point and camera box, plus a spawn point for after the
 * puzzles are finished.
 */
using UnityEngine;

public class StateLoader_Bullet_06FirstTransversiumPuzzle : MonoBehaviour
{
    public Transform spawnPosTransversiumPuzzle;
    public CameraBlendBox cameraBlendBoxTransversiumPuzzle;
    [Space]
    public Transform playerSpawnPos_puzzlesFinished;
}
