/*
 * Animates a beam after StartBeam: its scale and height follow an animation curve over time, and
 * the given orb's graphics colour blends from white toward the orb's colour as the curve falls.
 * The beam starts at zero scale and disables itself once the timer passes 6.
 */
using UnityEngine;

public class ObvalorTestBeam : MonoBehaviour
{
    /// <summary>
    /// Starting at -0.2 samples the curve from 0.2 seconds before zero; the beam stops about 6.2
    /// seconds after StartBeam.
    /// </summary>
    private float timer = -0.2f;

    public AnimationCurve animationCurve;
    Vector3 startScale;
    Vector3 startPos;
    bool beamActive = false;
    Orb orb;

    void Start()
    {
        startScale = transform.localScale;
        startPos = transform.position;
        transform.localScale = Vector3.zero;
    }

    public void StartBeam(Orb orb)
    {
        beamActive = true;
        this.orb = orb;
    }

    // Update is called once per frame
    void Update()
    {
        if (beamActive)
        {
            timer += Time.deltaTime;
            float scaleF = animationCurve.Evaluate(timer);

            if (Mathf.Abs(scaleF) < 0.01f)
            {
                scaleF = 0;
            }

            Vector3 tarScale = Vector3.Lerp(Vector3.zero, startScale, scaleF);
            // Keeps x halfway toward full width, so at scaleF 0 the beam is still half as wide.
            tarScale.x = Mathf.Lerp(tarScale.x, startScale.x, 0.5f);
            transform.localScale = tarScale;

            Vector3 tarPos = startPos;
            // At scaleF 0 the centre sits startScale.y / 2 below startPos.
            tarPos.y -= startScale.y * 0.5f * (1 - scaleF);
            transform.position = tarPos;

            // White at scaleF 1, the orb's own colour at 0.
            orb.GetOrbGraphicsController().color = Color.Lerp(Color.white, orb.color, 1 - scaleF);

            if (timer > 6)
            {
                this.enabled = false;
            }
        }
    }
}
