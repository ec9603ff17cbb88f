/*
 * Starts a pod's animator when it spawns. Floating pods play looping float and antenna clips from
 * random start points. Other pods play idle clips and hide every antenna object.
 */
using UnityEngine;

public class AmberPodBehavior : MonoBehaviour
{
    #region Fields

    private Animator anim;

    public bool _isFloating = true;
    public GameObject[] antennas = new GameObject[3];
    #endregion

    #region Unity Functions

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    private void Start()
    {
        if (_isFloating)
        {
            // Random normalized start times stop several pods from moving in step.
            anim.Play("FloatLoop", 0, UnityEngine.Random.Range(0f, 1f));
            anim.Play("AntennasWiggle", 1, UnityEngine.Random.Range(0f, 1f));
        }

        if (!_isFloating)
        {
            anim.Play("Idle", 0);
            anim.Play("AntennasIdle", 1);
            for (int i = 0; i < antennas.Length; i++)
            {
                antennas[i].SetActive(false);
            }
        }
    }
    #endregion
}
