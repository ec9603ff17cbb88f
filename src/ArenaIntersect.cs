/*
 * Fits a ring-shaped particle emitter to its crossing with a circular arena on the XZ plane. Each
 * Update computes the angle where the two circles meet, sets the shape's arc and rotation to that
 * span, and scales each burst count by the arc's share of a full circle. It also drives an
 * optional bomb's thickness from a curve.
 */
using UnityEngine;

public class ArenaIntersect : MonoBehaviour {
	public Transform arena;
	public float radius;
	private ParticleSystem.Burst[] burstsSrc;
    public AnimationCurve thicknessCurve;
    public TransversiumBomb transversiumBomb;

	void Awake() {
		var ps = GetComponent<ParticleSystem>();
		var em = ps.emission;
		burstsSrc = new ParticleSystem.Burst[em.burstCount];
		// Keeps the authored bursts, so each frame scales from the original counts rather than
		// compounding.
		em.GetBursts(burstsSrc); // to caputre the existing count
	}

	void OnEnable() {
		Update();
	}

	void Update() {
		if (arena == null) {
			return;
		}

		ParticleSystem ps = GetComponent<ParticleSystem>();
		ParticleSystem.ShapeModule shape = ps.shape;
		ParticleSystem.EmissionModule em = ps.emission;

        if (transversiumBomb) {

            if (0 < ps.time && ps.time < thicknessCurve.length) {
                transversiumBomb.thickness = thicknessCurve.Evaluate(ps.time);
            } else {
                transversiumBomb.thickness = -1;
            }
        }

        /* a(e^2 - b^2 + c^2) = 2ef cos angle 
		 * d = acos( (e^2 - b^2 + c^2) / 2ef)
		 */
        var dist = new Vector2(transform.position.x - arena.position.x, transform.position.z - arena.position.z);
		var b = dist.magnitude;
		var c = shape.radius;
		var a = radius;
		// Law of cosines with b the centre distance, c the emitter radius and a the arena radius.
		// The clamp keeps Acos defined when the circles don't meet, which gives 0 or π. For
		// example, a = b = c gives cos 0.5, an angle of 60° and an arc of 120°.
		var angle = Mathf.Acos(Mathf.Clamp((b * b - a * a + c * c) / (2 * b * c), -1f, 1f));
		shape.arc = angle * 57.29578f * 2f;
		shape.rotation = new Vector3(shape.rotation.x, shape.rotation.y, (Mathf.Atan2(dist.x, dist.y) - angle) * 57.29578f + 90);

		// scale particle count by arc
		ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[burstsSrc.Length];
		for (var i=0; i<burstsSrc.Length; i++) {
			ParticleSystem.Burst burst = burstsSrc[i];
			ParticleSystem.MinMaxCurve count = burst.count;
			// At angle π the authored count is kept, and at 60° one third of it.
			count.constant *= angle / (Mathf.PI);
			burst.count = count;
			bursts[i] = burst;
		}

		em.SetBursts(bursts);
	}
}
