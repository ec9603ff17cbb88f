/*
 * Puts every key-killer stalk on the first landing into its completed state, passing true to each.
 */
using UnityEngine;

public class StateLoader_CloakWorld_01FirstLanding : MonoBehaviour
{
    public KeyKillerStalk[] keyKillerStalks;

    public void LoadCompleted()
    {
        //stalks
        for (int i = 0, k = this.keyKillerStalks.Length; i < k; i++)
        {
            this.keyKillerStalks[i].LoadCompleted(true);
        }
    }
}
