/*
 * Opens the door once, a little over one second after the orb container is first found empty.
 * Later changes to the container do not cancel or repeat it.
 */
using UnityEngine;

public class OrbRoomDoorOpenLogic : MonoBehaviour
{
    public Door door;
    public OrbContainer orbcontainer;

    // Start is called before the first frame update
    void Start()
    {
    }

    bool openDoorActive = false;
    float timer = 0f;
    bool finished;

    void FixedUpdate()
    {
        if (finished)
            return;

        if(openDoorActive==false)
        {
            if (!orbcontainer.GetOrb())
            {
                openDoorActive = true;
            }
        }

        if(openDoorActive)
        {
            timer += Time.deltaTime;
            if(timer>1)
            {
                door.OpenDoor();
                finished = true;
            }
        }
    }
}
