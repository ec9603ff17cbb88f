/*
 * Marks one trigger volume of a parent AudioEnvelopeZone. On Start it finds the parent and, if
 * there is no collider, adds a unit trigger BoxCollider, so the object's scale sets the volume.
 * Enter and exit of the player's collider are forwarded to the parent. Gizmos draw the same unit
 * cube in local space, filled and wired.
 */
using UnityEngine;

public class AudioEnvelopeZoneBox : MonoBehaviour {
    /*********************************************************************/
    /***                              VARIABLES                        ***/
    /*********************************************************************/

    AudioEnvelopeZone _parent;

    [HideInInspector]
    [SerializeField]
    private bool _named = false;

    void Start () { 
        // Without a parent zone no collider is added and _parent stays null.
        if (GetComponentInParent<AudioEnvelopeZone> () != null) {
            _parent = GetComponentInParent<AudioEnvelopeZone> ();

            if (GetComponent<BoxCollider> () == null) {
                BoxCollider bc = gameObject.AddComponent<BoxCollider> ();
                bc.isTrigger = true;
                bc.size = Vector3.one;
            }
        }
    }

    void OnValidate () {
        // The flag is serialized, so the name is set once and later renames in the editor are
        // kept.
        if (!_named) {
            gameObject.name = "AudioEnvelopeZoneBox";
            _named = true;
        }
    }

    void OnTriggerEnter (Collider other) {
        // Only the player's collider counts.
        if (other == Globals.player.collider) {
            _parent.PlayerEntered ();
        }
    }

    void OnTriggerExit (Collider other) {
        if (other == Globals.player.collider) {
            _parent.PlayerExited ();
        }
    }

    void OnDrawGizmos () {
        Gizmos.color = (Color)new Vector4 (1.0f, 0.75f, 1.0f, 0.3f);
        // The matrix makes the unit cube follow position, rotation and scale, matching the
        // collider.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube (Vector3.zero, Vector3.one);
        Gizmos.color = (Color)new Vector4 (1.0f, 0.75f, 1.0f, 1.0f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube (Vector3.zero, Vector3.one);
    }

    void OnDrawGizmosSelected () {
        Gizmos.color = (Color)new Vector4 (1.0f, 0.75f, 1.0f, 0.3f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube (Vector3.zero, Vector3.one);
        Gizmos.color = (Color)new Vector4 (1.0f, 0.75f, 1.0f, 1.0f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube (Vector3.zero, Vector3.one);
    }
}
