/*
 * Builds a small spring rig that trails behind a moving orb so its owner can read a lagging
 * direction from it. CreateSpringPhysicsObjects must run first. It spawns a kinematic body and a
 * dragged body joined to it by a SpringJoint, both as siblings of this object. OrbEnteredPipe
 * records the orb and places both bodies near it. UpdateSprings then moves the kinematic body onto
 * the orb each frame, and physics lets the spring body lag behind.
 */
using UnityEngine;

public class OrbPipeSpringPhysics : MonoBehaviour {
    /// <summary>
    /// Replaced by the value passed to CreateSpringPhysicsObjects. The joint reads it as its
    /// connected anchor, in the kinematic body's local space.
    /// </summary>
    Vector3 springAnchor = new Vector3(0, 0, 2.5f);
    Transform springTransformKinematic;
    Transform springTransform;
    Orb orbInSystem;
    public void CreateSpringPhysicsObjects(Vector3 anchorPos) {
        springAnchor = anchorPos;
        var kinematicBody = new GameObject();
        kinematicBody.name = name + "_Kinematic";
        var rb = kinematicBody.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        springTransformKinematic = kinematicBody.transform;
        springTransformKinematic.parent = transform.parent;
        springTransformKinematic.SetSiblingIndex(transform.GetSiblingIndex() + 1);
        var springbody = new GameObject();
        springbody.name = name + "_springBody";
        var springbodyRb = springbody.AddComponent<Rigidbody>();
        springbodyRb.drag = 1.5f;
        var springJoint = springbody.AddComponent<SpringJoint>();
        springJoint.connectedBody = rb;
        springJoint.autoConfigureConnectedAnchor = false;
        // With auto configuration off, the joint pulls the spring body toward this fixed offset
        // from the kinematic body, not toward where the two sat when created.
        springJoint.connectedAnchor = springAnchor;
        springJoint.spring = 200;
        springJoint.damper = 75;
        springTransform = springbody.transform;
        springTransform.parent = transform.parent;
        // Both objects are inserted right after this one, so the spring body, inserted second,
        // ends up just before the kinematic body.
        springTransform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
    }

    public Transform GetSpringTransform() {
        return springTransform;
    }

    public void OrbEnteredPipe(Orb orb) {
        orbInSystem = orb;
        if (springTransformKinematic) {
            springTransformKinematic.position = orb.transform.position;
            // Seeds the spring body half the default anchor distance ahead on world Z, so the
            // first look direction taken from it is not zero.
            springTransform.position = orb.transform.position + Vector3.forward * 1.25f;
        }
    }

    public void UpdateSprings() {
        // Needs OrbEnteredPipe to have set the orb. Only the kinematic end is moved here; the
        // spring body follows through the joint during physics steps.
        springTransformKinematic.position = orbInSystem.transform.position;
    }

    void Start() {

    }

    void Update() {

    }
}
