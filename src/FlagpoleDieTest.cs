/*
 * Plays a flagpole death: the Die state, poof and shard particles, and three extra objects that
 * appear at once and are hidden one by one, followed by a reset trigger. It starts from X under
 * cheats or from Die().
 */
using System.Collections;
using UnityEngine;

public class FlagpoleDieTest : MonoBehaviour
{
    public GameObject flagpoleObj;
    private Animator anim;

    public ParticleSystem particlesPoof;
    public ParticleSystem particlesShards;

    public GameObject[] elements;

    /// <summary>
    /// Start needs at least three elements. It hides them and the particle objects so the death
    /// sequence can reveal them.
    /// </summary>
    private void Start()
    {
        flagpoleObj.SetActive(true);
        anim = flagpoleObj.GetComponent<Animator>();
        particlesPoof.gameObject.SetActive(false);
        particlesShards.gameObject.SetActive(false);
        elements[0].SetActive(false);
        elements[1].SetActive(false);
        elements[2].SetActive(false);
    }

    private void Update()
    {
        if (Cheat.cheatsEnabled)
        {
            if (Input.GetKeyDown(KeyCode.X))
            {
                StartCoroutine(KillFlagPole());
            }
        }
    }

    public void Die()
    {
        StartCoroutine(KillFlagPole());
    }

    private IEnumerator KillFlagPole()
    {
        anim.Play("Die");
        elements[0].SetActive(true);
        elements[1].SetActive(true);
        elements[2].SetActive(true);

        particlesPoof.gameObject.SetActive(true);
        particlesPoof.Play();

        particlesShards.gameObject.SetActive(true);
        particlesShards.Play();

        // The elements disappear at 0.8, 0.9 and 1.0 s, and the reset trigger follows at 1.25 s.
        yield return new WaitForSeconds(0.8f);

        elements[0].SetActive(false);

        yield return new WaitForSeconds(0.1f);
        elements[1].SetActive(false);

        yield return new WaitForSeconds(0.1f);
        elements[2].SetActive(false);

        yield return new WaitForSeconds(0.25f);

        anim.SetTrigger("_reset");
        yield return new WaitForSeconds(0.25f);
    }
}
