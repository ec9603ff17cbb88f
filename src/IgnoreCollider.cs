using UnityEngine;

public class IgnoreCollider : MonoBehaviour
{
    public Collider otherCollider;

    // Start is called before the first frame update
    void Start()
    {
        // Needs a Collider on this object; the pair only stops colliding once Start runs.
        Physics.IgnoreCollision(GetComponent<Collider>(), otherCollider);
    }

    void Update()
    {
        
    }
}
