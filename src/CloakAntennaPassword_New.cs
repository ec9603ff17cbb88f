/*
 * Shows one symbol at a time from parallel arrays indexed by currentIndex, driven by the orb
 * rhythm ability. A cloak toggle advances the index, plays that symbol's particles and morphs the
 * previous symbol's cloakify values up to 1. An uncloak toggle stops the particles and morphs the
 * current symbol down to 0. OnLoadToggle takes the same steps with no audio and with the timer
 * already at the end, so the change lands in one frame.
 */
using UnityEngine;

public class CloakAntennaPassword_New : MonoBehaviour
{
    public Transform[] symbolTransforms;
    public CloakifyNew[] cloakifies;
    public ParticleSystem[] particleSystems;

    public float cloakTime = 0.75f;

    [Header("Audio")]
    public AudioSourceController onCloakAud;
    public AudioSourceController onDecloakAud;
    
    /// <summary>
    /// cloakifies and particleSystems are indexed by the same value, so both need at least
    /// symbolTransforms.Length entries.
    /// </summary>
    private int currentIndex;
    private int prevIndex = 4;
    private bool cloak;
    private bool hookedOntoEvent;
    private float morphTimer;

    private void OnEnable()
    {
        for (int i = 0, n = particleSystems.Length; i < n; i++)
        {
            particleSystems[i].Stop();
        }

        for (int i = 0, n = cloakifies.Length; i < n; i++)
        {
            CloakifyNew cloakify = cloakifies[i];
            cloakify.cloakify = 1.0f;
            cloakify.cloakifyRoots = 1.0f;
        }
        if (cloak)
        {
            particleSystems[currentIndex].Play();
        }
        else
        {
            CloakifyNew cloakify = cloakifies[currentIndex];
            cloakify.cloakify = 0.0f;
            cloakify.cloakifyRoots = 0.0f;
        }

        // Starting at cloakTime puts the morph at its end, so the values set above hold.
        morphTimer = cloakTime;
    }

    private void OnToggle()
    {
        cloak = !cloak;
        if (cloak)
        {
            prevIndex = currentIndex;
            currentIndex++;
            if (currentIndex >= symbolTransforms.Length)
                currentIndex = 0;

            
            Audio.Play(onCloakAud, this);
            
            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (i == currentIndex)
                {
                    particleSystems[i].Play();
                }
                else
                {
                    particleSystems[i].Stop();
                }
                
            }
            
        }
        else
        {
            Audio.Play(onDecloakAud, this);
            particleSystems[currentIndex].Stop();
        }

        // Restarting at 0 lets UpdateMorph animate over cloakTime seconds.
        morphTimer = 0f;
    }
    private void OnLoadToggle()
    {
        cloak = !cloak;
        if (cloak)
        {
            prevIndex = currentIndex;
            currentIndex++;
            if (currentIndex >= symbolTransforms.Length)
                currentIndex = 0;

            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (i == currentIndex)
                {
                    particleSystems[i].Play();
                }
                else
                {
                    particleSystems[i].Stop();
                }
                
            }
            
        }
        else
        {
            particleSystems[currentIndex].Stop();
        }

        morphTimer = cloakTime;
    }

    private void UpdateMorph()
    {
        morphTimer += Time.deltaTime;

        // Clamped to 0..1, so with cloakTime 0.75 and morphTimer 0.375 it is 0.5. It stays 1 after
        // the morph ends, rewriting the final values each frame.
        float lerp = Mathf.InverseLerp(0f, 1f, morphTimer / cloakTime);

        
        if (cloak)
        {
            cloakifies[prevIndex].cloakify = lerp; 
        }
        else
        {
            cloakifies[currentIndex].cloakify = 1f - lerp;
        }
        if (cloak)
        {
            cloakifies[prevIndex].cloakifyRoots = lerp;
        }
        else
        {
            cloakifies[currentIndex].cloakifyRoots = 1f - lerp;
        }

    }

    private void Update()
    {


        // The null check is repeated each frame until the ability exists, and the flag limits this
        // to one subscription.
        if (Globals.orbRhythmAbility != null && !hookedOntoEvent)
        {
            hookedOntoEvent = true;
            Globals.orbRhythmAbility.toggleObjectsEvent += OnToggle;
            Globals.orbRhythmAbility.loadToggle += OnLoadToggle;
        }

        UpdateMorph();
    }

    void OnDestroy()
    {
        if (Globals.orbRhythmAbility != null && hookedOntoEvent)
        {
            Globals.orbRhythmAbility.toggleObjectsEvent -= OnToggle;
            Globals.orbRhythmAbility.loadToggle -= OnLoadToggle;
        }
    }
}
