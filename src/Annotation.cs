using UnityEngine;

/// <summary>
/// Marks a GameObject for the editor with a labelled gizmo; type says what kind of mark it is.
/// CameraBlendBox reads it to tell trigger boundaries apart.
/// </summary>
public class Annotation : MonoBehaviour
{
    public enum Type
    {
        Custom,
        CameraBlendBoxTriggerBoundary,
        Error,
        Yellow,
    }

    public Type type;

    private void OnDrawGizmos()
    {
        switch (type)
        {
            case Type.Error:
                Gizmos.color = Color.red;
                break;
            case Type.Yellow:
                Gizmos.color = Color.yellow;
                break;
            case Type.CameraBlendBoxTriggerBoundary:
                Gizmos.color = Color.cyan;
                break;
            default:
                Gizmos.color = Color.white;
                break;
        }
        Gizmos.DrawWireSphere(transform.position, 0.5f);
    }
}
