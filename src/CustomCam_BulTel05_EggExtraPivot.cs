/*
 * Raises a translate pivot's third offset and zoom while an egg is up, as tracked by two triggers.
 * It adds extra look-up and zoom as the egg rises above a reference transform.
 */
using UnityEngine;

public class CustomCam_BulTel05_EggExtraPivot : MonoBehaviour
{
    public CameraBlendBoxTranslateFromPivot camPivot;

    public CollisionEvents eggUpTrigger;

    public CollisionEvents eggDownTrigger;

    public Transform eggTransform;

    public float lookUpAmount = 3f;

    public float lookUpAmountLift = 3f;

    public float liftDist = 7f;

    private bool eggIsUp;

    private float frac;

    public Transform lookMoreUpWhenBotUpOnLiftTransform;

    private void Start()
    {
        eggUpTrigger.OnTriggerEnterEvent += EggUpTrigger_OnTriggerEnterEvent;
        eggDownTrigger.OnTriggerEnterEvent += EggDownTrigger_OnTriggerEnterEvent;
    }

    private void EggUpTrigger_OnTriggerEnterEvent(Collider coll)
    {
        // Any collider entering sets the flag; the handler checks nothing about what entered.
        eggIsUp = true;
    }

    private void EggDownTrigger_OnTriggerEnterEvent(Collider coll)
    {
        eggIsUp = false;
    }

    private void Update()
    {
        if (eggIsUp)
        {
            // At 0.33 per second, frac takes about 3 seconds to travel between 0 and 1.
            frac = Mathf.MoveTowards(frac, 1f, Time.deltaTime * 0.33f);
        }
        else
        {
            frac = Mathf.MoveTowards(frac, 0f, Time.deltaTime * 0.33f);
        }
        float liftHeightFrac = Mathf.InverseLerp(0f, liftDist, lookMoreUpWhenBotUpOnLiftTransform.worldToLocalMatrix.MultiplyPoint(eggTransform.position).y);
        // The base look-up is eased by smoothstep. The lift term grows linearly with height and is
        // scaled by the raw frac, so it also vanishes when the egg is down.
        camPivot.translateOffset3 = Vector3.forward * lookUpAmount * Mathf.SmoothStep(0f, 1f, frac) + Vector3.forward * lookUpAmountLift * liftHeightFrac * frac;
        camPivot.zoomOffset3 = 0.2f * liftHeightFrac * frac;
    }
}
