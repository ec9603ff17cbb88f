/*
 * Cheat-only test toggle. O starts the platform animation once, and R snaps back to the start idle
 * so O works again.
 */
using UnityEngine;

public class CloakSecretTestControl : MonoBehaviour
{
    private Animator anim;

    private bool _secretDiscovered;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        if (Cheat.cheatsEnabled)
        {
            if (!_secretDiscovered)
            {
                if (Input.GetKeyDown(KeyCode.O))
                {
                    anim.SetTrigger("_animatePlatforms");
                    _secretDiscovered = true;
                }
            }

            // R works at any time, even before the secret has been triggered.
            if (Input.GetKeyDown(KeyCode.R))
            {
                anim.CrossFade("IdleStart", 0f);
                _secretDiscovered = false;
            }
        }
    }
}
