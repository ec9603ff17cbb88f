/*
 * Moves this object between pos1 and pos2 in proportion to how far another object has travelled
 * from its first marker. Update computes the fraction. Without a Rigidbody it moves the transform
 * directly; otherwise FixedUpdate moves the body and passes its velocity to the MovingGround
 * component.
 */
using UnityEngine;

public class TeleportToBasedOnOtherLerpObject : MonoBehaviour
{
    public Transform pos1;
    public Transform pos2;
    public Transform lerpObject;
    public Transform lerpObjectTransform1;
    public Transform lerpObjectTransform2;

    Rigidbody myRigidbody;
    MovingGround movingGround;

    float distanceBetweenLerpPos;

    Vector3 lerpPos1;
    Vector3 lerpPos2;
    Vector3 prePos;

    float frac;

    void Start()
    {
        lerpPos1 = lerpObjectTransform1.position;
        lerpPos2 = lerpObjectTransform2.position;

        distanceBetweenLerpPos = (lerpPos1 - lerpPos2).magnitude;

        myRigidbody = GetComponent<Rigidbody>();
        movingGround = GetComponent<MovingGround>();
    }

    // Update is called once per frame
    void Update()
    {
        float dist1 = (lerpPos1 - lerpObject.position).magnitude;

        // Based on distance: with markers 10 apart and the object 4 from the first, frac is 0.4.
        // InverseLerp clamps results to 0..1.
        frac = Mathf.InverseLerp(0, distanceBetweenLerpPos, dist1);
        
        if(myRigidbody == null)
            transform.position = Vector3.Lerp(pos1.position, pos2.position, frac);
    }

    private void FixedUpdate()
    {
        if (myRigidbody != null)
        {
            myRigidbody.MovePosition(Vector3.Lerp(pos1.position, pos2.position, frac));
            movingGround.velocity = (myRigidbody.position - prePos) / Time.deltaTime;
            prePos = myRigidbody.position;
        }
    }
}
