/*
 * When cheats are enabled, releasing S plays testShake through CameraShakeManager and releasing K
 * stops all shakes over stopShakeDuration seconds.
 */
using CameraShake;
using UnityEngine;


public class CameraShakeTester : MonoBehaviour
{
    public CameraShakeSettingsBase testShake;

    public float stopShakeDuration = 1f;

    // Update is called once per frame
    void Update()
    {
        
        if (Cheat.cheatsEnabled)
        {
            if (Input.GetKeyUp(KeyCode.S))
            {
                CameraShakeManager.Shake(testShake);
            }
            if (Input.GetKeyUp(KeyCode.K))
            {
                CameraShakeManager.StopAllShakes(stopShakeDuration);
            }
        }
        

    }
}
