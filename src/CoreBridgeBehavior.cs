/*
 * Cheat-only test controls for a bridge. Number keys 0 to 8 each fire one retract trigger, for the
 * entry and for arms A to H, and 9 puts every part back to rest.
 */
using UnityEngine;

public class CoreBridgeBehavior : MonoBehaviour
{
    private Animator anim;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        if (Cheat.cheatsEnabled)
        {
            // Keys are checked independently, so several retractions can start in one frame.
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                anim.SetTrigger("_RetractEntry");
            }

            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                anim.SetTrigger("_RetractA");
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                anim.SetTrigger("_RetractB");
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                anim.SetTrigger("_RetractC");
            }

            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                anim.SetTrigger("_RetractD");
            }

            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                anim.SetTrigger("_RetractE");
            }

            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                anim.SetTrigger("_RetractF");
            }

            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                anim.SetTrigger("_RetractG");
            }

            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                anim.SetTrigger("_RetractH");
            }

            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                // Each rest state plays on its own layer from normalized time 0: the entry on
                // layer 9 and arms A to H on layers 1 to 8. Layer 0 is not touched.
                anim.Play("entry_Rest", 9, 0f);
                anim.Play("arm_A_Rest", 1, 0f);
                anim.Play("arm_B_Rest", 2, 0f);
                anim.Play("arm_C_Rest", 3, 0f);
                anim.Play("arm_D_Rest", 4, 0f);
                anim.Play("arm_E_Rest", 5, 0f);
                anim.Play("arm_F_Rest", 6, 0f);
                anim.Play("arm_G_Rest", 7, 0f);
                anim.Play("arm_H_Rest", 8, 0f);
            }
        }
    }
}
