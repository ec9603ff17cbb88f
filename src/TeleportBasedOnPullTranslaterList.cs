/*
 * Places this object between paired positions using each active pull translater's fraction. The
 * three arrays are indexed together, and when several translaters are active, the last one in the
 * array wins that frame.
 */
using UnityEngine;

public class TeleportBasedOnPullTranslaterList : MonoBehaviour
{
    public PullTranslater[] pullTranslaters;

    public Transform[] teleportPositions1;

    public Transform[] teleportPositions2;

    void Start()
    {
        
    }

    void Update()
    {
        for (int i = 0; i < pullTranslaters.Length; i++) 
        {
            if (pullTranslaters[i].IsActive())
            {
                transform.position = Vector3.Lerp(teleportPositions1[i].position, teleportPositions2[i].position, pullTranslaters[i].GetFrac());
            }
        }
    }
}
