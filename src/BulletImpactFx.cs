/*
 * Plays one pooled impact: Explode starts the particles, and Update fades the light from 10 to 0
 * over half a second. Once the particles die, Update deactivates the object, freeing it for reuse.
 */
using UnityEngine;

public class BulletImpactFx : MonoBehaviour
{
    public ParticleSystem particleSystem;
    public Light light;

    private float _timer;

    private void Awake()
    {
    }

    public void Explode()
    {
        particleSystem.Play();
        _timer = 0f;
    }

    // Update is called once per frame
    private void Update()
    {
        if (particleSystem.IsAlive())
        {
            _timer += Time.deltaTime;
            light.intensity = Mathf.Lerp(10f, 0f, _timer * 2f);
        }

        if (!particleSystem.IsAlive())
        {
            gameObject.SetActive(false);
        }
    }
}
