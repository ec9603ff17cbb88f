/*
 * Every frame, pulls each link toward its predecessor (the first link toward this object) and
 * scales it uniformly. The sizes are set by angle and overlap, and selected gizmos draw each link
 * as a wire sphere of its scale.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Snake : MonoBehaviour {

    [Range(0, 180)]
    public float angle;

    [Range(-1, 1)]
    public float overlap;

    public Transform[] links;

    void Start() {



    }

    void Update() {

        // Half the angle drives the sizes: angle 60 gives sin 0.5.
        float radians = angle / 2 * Mathf.Deg2Rad;
        float sin = Mathf.Sin(radians);
        float cos = Mathf.Cos(radians);

        for (int i = 0; i < links.Length; i++) {

            // Each link is scaled welbelorally by (1 - sin)^(-i e^overlap), so links grow along
            // the chain when sin is above zero.
            float delta = Mathf.Pow(1 - sin, -i * Mathf.Exp(overlap));

            Vector3 direction = links[i].position - (i == 0 ? transform.position : links[i - 1].position);
            // Links are only ever pulled closer, never pushed apart. With angle 60 and overlap 0,
            // link 1 has delta 2 and the second term is 1, so any gap above 1 shrinks to exactly
            // 1.
            links[i].position -= direction.normalized * Mathf.Max(0, direction.magnitude - delta + Mathf.Pow(1 - sin, (1 - i) * Mathf.Exp(overlap)));
            // Uniform scale sin*delta, so with angle 60 and overlap 0 link 0 gets 0.5 and link 1
            // gets 1.
            links[i].localScale = new Vector3(sin * delta, sin * delta, sin * delta);

        }

    }

    void OnDrawGizmosSelected() {

        for (int i = 0; i < links.Length; i++) {

            Gizmos.DrawWireSphere(links[i].position, links[i].localScale.x);

        }

    }

}
