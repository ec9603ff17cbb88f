using Unity.Mathematics;
using UnityEngine;

public class CloakPumpFx : MonoBehaviour
{
    public float timeOffset;
    public float freq = 2;
    public CloakifyNew cloakify;

    public AnimationCurve fracCurve;
    
    float timer;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;

        // timer never wraps, so the pulse only repeats if the curve itself loops.
        float frac = fracCurve.Evaluate(timer);
        if (cloakify)
            cloakify.cloakify = frac;
    }
}
