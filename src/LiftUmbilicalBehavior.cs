/*
 * With cheats enabled, A fires the retract trigger and hides every aperture object 1.2 seconds
 * later, and R snaps the Animator back to Idle and shows the apertures again. The _isExtended flag
 * lets each key act only when the other one acted last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LiftUmbilicalBehavior : MonoBehaviour
{
    Animator umbilicalAnimator;
    bool _isExtended = true;
    public GameObject[] apertures;

    void Awake()
    {
        umbilicalAnimator = GetComponent<Animator>();
    }

    private void Update()
    {
		// Open Door
		if (_isExtended && Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.A))
        {
            umbilicalAnimator.SetTrigger("_retract");
            _isExtended = false;
            StartCoroutine(OpenApertures());
        }

        // Close Door
        if (_isExtended == false && Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.R))
        {
            // Stops a pending OpenApertures so it can't hide the apertures after they are shown
            // again below.
            StopAllCoroutines();
            for (int i = 0; i < apertures.Length; i++)
            {
                apertures[i].SetActive(true);
            }
            umbilicalAnimator.Play("Idle");
            _isExtended = true;
        }
    }

    IEnumerator OpenApertures()
    {
        yield return new WaitForSeconds(1.2f);

        for (int i = 0; i < apertures.Length; i++)
        {
            apertures[i].SetActive(false);
        }
    }  
}
