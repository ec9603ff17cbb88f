/*
 * Lights a switch plate and fires animator triggers when a collider on layer 8 steps on or off it.
 * While cheats are on and the plate is stepped on, Space activates it, and stepping off no longer
 * turns it off.
 */
using UnityEngine;

public class SwitchPlateBehavior : MonoBehaviour
{

    private Animator anim;

    private bool _isHover;
    private bool _isActive;

    public Material lightOn;
    public Material lightOff;

    public GameObject lightBulb;
    
    private MeshRenderer lightRend;
    public MeshRenderer glowPlateRend;

    public Material plateInactive;
    public Material plateActive;

    // Use this for initialization
    void Awake()
    {
        anim = GetComponent<Animator>();
        
        lightRend = lightBulb.GetComponent<MeshRenderer>();

        // Bulb and plate start in their off materials.
        lightRend.material = lightOff;

        glowPlateRend.material = plateInactive;
    }
    
    
    
    // Update is called once per frame
    void Update()
    {
        if (Cheat.cheatsEnabled && _isHover && !_isActive)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                _isActive = true;
                anim.SetTrigger("_Activate");
            }
        }
    }
    
    private void OnTriggerEnter(Collider other)
    {
        // _isHover stops repeated enters from sending _StepOn again.
        if (other.gameObject.layer == 8 && !_isHover)
        {
            _isHover = true;
            lightRend.material = lightOn;
            glowPlateRend.material = plateActive;
            anim.SetTrigger("_StepOn");
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Once activated, exits are ignored, so the plate stays lit and _StepOff is not sent.
        if (other.gameObject.layer == 8 && _isHover && !_isActive)
        {
            _isHover = false;
            lightRend.material = lightOff;
            glowPlateRend.material = plateInactive;
            anim.SetTrigger("_StepOff");
        }
    }
}
