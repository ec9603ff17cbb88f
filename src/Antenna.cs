using UnityEngine;

[ExecuteInEditMode]
public class Antenna : MonoBehaviour {

    // links have pivot on the base of the link
    public GameObject[] links;

    public GameObject top;

    // total length of the antenna
    public float length;

    // control of the gizmo diameter
    public float diameter;

    // the links decrease in size exponentially if specified
    public float falloff;

    public float bounciness = 0.1f;

    public float stiffness = 0.1f;

    // the angular parameters are actually the difference in the parent's orientation and the target
    // orientation, so you can refine the rotation that relays information to the child links

    // the rotation factor, how much this link's orientation matters to the child
    public float factor = 0.1f;

    // the bend factor, what alpha the slerp should be to orient the child transform in the correct direction
    public float bending = 0.1f;

    // whether to rotate towards the parent or the base of the object
    public bool parent;

    Vector3 bezPos;
    Vector3 bezVel;

    

    // Use this for initialization
    void OnEnable() {
        // Reset the lagging point to the anchor so enabling does not snap the antenna.
        bezPos = parent ? transform.parent.position : transform.position;
        bezVel = Vector3.zero;
    }

    void Start() {

    }

    void LateUpdate() {
        var position = parent ? transform.parent.position : transform.position;
        // Time is scaled to 60 fps steps so the spring behaves the same at any frame rate.
        float dx = Time.deltaTime * 60;
        // Damped spring: velocity decays by exp(-stiffness) per step and is pulled toward the
        // anchor by bounciness.
        bezVel = bezVel * Mathf.Exp(-stiffness * dx) + (position - bezPos) * bounciness * dx;
        bezPos += bezVel * dx;

        var offset = Vector3.zero;
        // Each link is length / links.Length long; this is half a link, added once before and once
        // after each joint.
        var childOffset = new Vector3(0, 0.5f * length / links.Length, 0);

        // Tilt between world up and this transform's up, scaled by bending and expressed in local
        // space; 57.29578 converts radians to degrees.
        var rotation = Quaternion.Inverse(transform.rotation) * Quaternion.AngleAxis(Mathf.Acos(Vector3.Dot(Vector3.up, transform.up)) * 57.29578f * bending, Vector3.Cross(Vector3.up, transform.up).normalized);

        // anchor points
        var factorAnchorPos = position;
        var factorAnchorUp = transform.up;

        // rotation is a product of rotating toward the base of the antenna and the parent antenna
        var factorRotation = Quaternion.AngleAxis(Mathf.Atan(Vector3.Distance(factorAnchorPos, bezPos)) * 57.29578f * factor / links.Length, Vector3.Cross(factorAnchorPos - bezPos, factorAnchorUp).normalized)
                           * Quaternion.AngleAxis(Mathf.Acos(Vector3.Dot(Vector3.up, factorAnchorUp)) * 57.29578f * factor / links.Length, Vector3.Cross(Vector3.up, factorAnchorUp).normalized);

        // Y scale is half a link length; each later link's x and z shrink by falloff.
        var scale = new Vector3(diameter, length / links.Length * 0.5f, diameter);
        var scaleOff = new Vector3(falloff, 1, falloff);
        offset += rotation * factorRotation * childOffset;
        rotation = rotation * factorRotation;

        // [rotation, offset] is the playing field
        for (var i = 0; i < links.Length; i++) {
            links[i].transform.localPosition = offset;
            links[i].transform.localRotation = rotation;
            links[i].transform.localScale = scale;

            if (i + 1 < links.Length) {
                // Advances half a link along the old rotation and half along the new one, so each
                // link starts where the previous one ends.
                offset += rotation * factorRotation * childOffset + rotation * childOffset;
                rotation = rotation * factorRotation;
                scale.Scale(scaleOff);
            }
        }
        // The top sits half a link beyond the last link's pivot.
        top.transform.localPosition = offset + rotation * childOffset;
        top.transform.localRotation = rotation;
    }

    void OnDrawGizmosSelected() {
        Gizmos.DrawLine(parent ? transform.parent.position : transform.position, bezPos);
    }
}
