/*
 * Holds the pipe puzzle's camera blend box reference and nothing else.
 */
using UnityEngine;

public class StateLoader_Bullet_03PipePuzzle : MonoBehaviour
{
    
    public CameraBlendBox cameraBlendBox;
}
