/*
 * Has empty Start and Update methods. It loads no scene state.
 */
using UnityEngine;

public class StateLoader_CloakWorld_12AreaTowardsToggleRoom : MonoBehaviour
{
  
    void Start()
    {

    }

    void Update()
    {
        
    }
}
