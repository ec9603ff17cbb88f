/*
 * Drives two particle systems, the one on this object and the second found by
 * GetComponentsInChildren, from this transform's scale and motion. OnEnable caches their modules
 * and seeds the previous time, size and position; each external DoUpdate call then measures change
 * since the last call and rewrites lifetime, size, emission rate, noise and velocity.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(ParticleSystem))]
public class Orbit : MonoBehaviour {
	public float lifetime;
	public float size;
	public float speed;
	public float turbulance;
	public float density;
	public float positionMomentum;
	public float scaleMomentum;
	private ParticleSystem system;
	private ParticleSystem system2;
	private ParticleSystem.MainModule main;
	private ParticleSystem.MainModule main2;
	private ParticleSystem.EmissionModule emission;
	private ParticleSystem.EmissionModule emission2;
	private ParticleSystem.VelocityOverLifetimeModule velocity;
	private ParticleSystem.VelocityOverLifetimeModule velocity2;
	private ParticleSystem.NoiseModule noise;
	private ParticleSystem.NoiseModule noise2;
	private float lastEnabledTime;
	private float prvTim;
	private float prvSiz;
	[HideInInspector] public Vector3 prvPos;
	/// <summary>
	/// Static, so one value is shared by every Orbit; each +1 multiplies lifetime by 4 and halves
	/// the emission rate.
	/// </summary>
	public static float chaos = 0;
	
	void OnEnable () {
		system = GetComponent<ParticleSystem>();
		system2 = GetComponentsInChildren<ParticleSystem>()[1];
		main = system.main;
		main2 = system2.main;
		emission = system.emission;
		emission2 = system2.emission;
		velocity = system.velocityOverLifetime;
		velocity2 = system2.velocityOverLifetime;
		noise = system.noise;
		noise2 = system2.noise;
		prvTim = Time.realtimeSinceStartup;
		prvSiz = transform.localScale.x;
		prvPos = transform.position;
	}
	
	public void DoUpdate () {
		float curTim = Time.realtimeSinceStartup;
		float curSiz = transform.localScale.x / 2;
		Vector3 curPos = transform.position;
		// Tuning runs while emission is on and for 2 real seconds after it was last seen on.
		if (emission.enabled || (curTim - lastEnabledTime) < 2) {
			float deltaTim = curTim - prvTim;
			float scaleChange = (curSiz - prvSiz) / deltaTim;
			Vector3 posChange = (curPos - prvPos) / deltaTim;
			main.startLifetime = lifetime * Mathf.Pow(4f, chaos);
			main2.startLifetime = lifetime * Mathf.Pow(4f, chaos);
			main.startSize = Mathf.Sqrt(curSiz) * size;
			main2.startSize = Mathf.Sqrt(curSiz) * size * 2;
			// With curSiz 4, density 10, lifetime 2 and chaos 0 this is 2 * 10 / 2 = 10 per
			// second; the child system gets one eighth, 1.25.
			emission.rateOverTime = Mathf.Sqrt(curSiz) * density * Mathf.Pow(2f, chaos) / (lifetime * Mathf.Pow(4f, chaos));
			emission2.rateOverTime = Mathf.Sqrt(curSiz) * density * Mathf.Pow(2f, chaos) / (lifetime * Mathf.Pow(4f, chaos)) / 8f;
			noise.strength = noise2.strength = Mathf.Sqrt(curSiz) * speed * turbulance;
			// Particles drift opposite to the object's movement, scaled by positionMomentum.
			velocity.x = velocity2.x = posChange.x * -positionMomentum;
			velocity.y = velocity2.y = posChange.y * -positionMomentum;
			velocity.z = velocity2.z = posChange.z * -positionMomentum;
			velocity.radial = velocity2.radial = scaleChange * scaleMomentum;
			if (emission.enabled) {
				lastEnabledTime = curTim;
			}
		}
		// Stored on every call, even outside the update window, so the next rate covers only the
		// latest interval.
		prvTim = curTim;
		prvPos = curPos;
		prvSiz = curSiz;
	}
}
