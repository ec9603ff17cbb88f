/*
 * Sets the key-hive area to its solved layout on load. LoadKeyHiveSolved finishes the hive, then
 * each stalk, the pull rotator and the amber explosion. The explosion is placed at the amber
 * target position read from the hive. LoadKeyHiveBarrierIsUp has an empty body.
 */
using UnityEngine;


public class StateLoader_Bullet_05KeyHive : MonoBehaviour
{
    public Transform spawnPos;
    public Transform spawnPosFinished;
    public CameraBlendBox cameraBlendBox;
    [Space]
    public KeyHiveWithAmber keyHive;
    public KeyKillerStalk[] keyKillerStalks;
    public PullRotater pullRotator;
    public KeyAmberExplosion amberExplosion;

   


    public void LoadKeyHiveBarrierIsUp()
    {
    }

    public void LoadKeyHiveSolved()
    {
        keyHive.SetLoad_Finished();


        //stalks
        for(int i = 0, k = this.keyKillerStalks.Length; i < k; i++)
        {
            this.keyKillerStalks[i].LoadCompleted(false);
        }

        pullRotator.LoadCompleted();

        // The target position is read after the hive is finished and is handed straight to the
        // explosion.
        Vector3 amberPos = keyHive.GetTargetAmberPos();

        amberExplosion.LoadCompleted(amberPos);
    }
}
