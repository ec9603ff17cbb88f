/*
 * Mirror that reflects bullet directions about its forward axis, passes hits to OnHit listeners
 * with an optional rumble, and flashes a private material copy after MirrorHit. MirrorHit also
 * plays hit audio, cycling between a normal sound and an optional sound sequence.
 */
using UnityEngine;

public class BulletMirror : MonoBehaviour {
    public bool backImpact;
    public Renderer myRenderer;
    public int mirrorMatID;
    private Material materialInstance;
    private Color startColor;
    [ColorUsage(true, true)]
    public Color blinkColor;
    private float startAmplitude;

    public System.Action<Gameplay.Bullet> OnHit;

    [Header("Rumble")] [Space] public RumbleSettings hitRumble;

    [Header("Audio")] [Space]
    public AudioSourceController specialHitAud;

    public AudioSourceController audMirrorHit;
    public AudioSourceController[] audMirrorHitSequence;

    private void Start() {
        Renderer thisRenderer = GetComponent<Renderer>();

        audHitIndex = -normalHitSequenceLength;

        if (thisRenderer != null && myRenderer == null) {
            myRenderer = thisRenderer;
        }

        if (myRenderer) {
            // With several material slots, this builds a two-slot array: the mirrorMatID slot gets
            // a fresh copy and the other slot keeps its shared material. Otherwise the single
            // material is copied. Only the copy is animated.
            if (myRenderer.sharedMaterials.Length > 1) {
                int mirrorID = mirrorMatID;
                int otherID = 0;

                if (mirrorID == 0) {
                    otherID = 1;
                }

                var tmpMatList = new Material[2];
                materialInstance = new Material(myRenderer.sharedMaterials[mirrorID]);
                tmpMatList[mirrorID] = materialInstance;
                tmpMatList[otherID] = myRenderer.sharedMaterials[otherID];
                myRenderer.sharedMaterials = tmpMatList;

                startAmplitude = materialInstance.GetFloat("_CellAmplitude");
            } else {
                materialInstance = new Material(myRenderer.sharedMaterial);
                myRenderer.sharedMaterial = materialInstance;
            }

            startColor = materialInstance.GetColor("_BaseColor");
        }
    }

    /// <summary>
    /// Starts at 100, so Update does nothing before the first hit.
    /// </summary>
    private float timeSinceHit = 100f;
    private readonly int normalHitSequenceLength = 3;
    private int audHitIndex = -1;
    /// <summary>
    /// The index starts at -3, so the first three hits play audMirrorHit, then each sequence entry
    /// plays in turn, and then the index wraps back to -3. A null or empty sequence resets straight
    /// to -3, so only the normal sound plays.
    /// </summary>
    public void MirrorHit() {
        timeSinceHit = 0;

        if(audHitIndex < 0) {
            Audio.Play(audMirrorHit, this);
        } else {
            Audio.Play(audMirrorHitSequence[audHitIndex], this);
        }
        ++audHitIndex;
        if(audMirrorHitSequence == null || audHitIndex >= audMirrorHitSequence.Length) {
            audHitIndex = -normalHitSequenceLength;
        }

        Audio.Play(specialHitAud, this);
    }

    public void SetAudioHitSequence(AudioSourceController[] sequence) {
        audHitIndex = -normalHitSequenceLength;
        audMirrorHitSequence = sequence;
    }

    public void Hit(Gameplay.Bullet bullet) {
        if (hitRumble != null) {
            RumbleManager.Rumble(hitRumble, gameObject, false);
        }

        OnHit?.Invoke(bullet);
    }

    public Vector3 ReflectDirection(Vector3 direction) {
        return Vector3.Reflect(direction, transform.forward);
    }

    public void PlaySpecialHit() {
    }

    void Update() {
        // After a hit, the color returns from blinkColor over one second and the amplitude returns
        // from 0.25 over a third of a second; the updates stop after four seconds.
        if (timeSinceHit < 4f && materialInstance != null) {
            timeSinceHit += Time.deltaTime * 1f;
            materialInstance.SetColor("_BaseColor", Color.Lerp(blinkColor, startColor, timeSinceHit));
            materialInstance.SetFloat("_CellAmplitude", Mathf.Lerp(0.25f, startAmplitude, timeSinceHit * 3f));
        }
    }
}
