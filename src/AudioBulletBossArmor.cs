/*
 * Plays the boss's metal armor landing sound on hard collisions once a short wait after activation
 * has passed. SetAudioArmorActive starts a timer that Update advances, and after waitTime seconds
 * any collision with a relative speed of at least minImpactVelocity plays the sound taken from the
 * boss AI. ResetAudio clears the timer and flags, and SetBossAI must be called before the first
 * qualifying collision.
 */
using UnityEngine;
using Gameplay.Bosses.Bullet;

public class AudioBulletBossArmor : MonoBehaviour
{
    private float waitTime = 0.8f;
    private float minImpactVelocity = 9f;

    private BossBulletStateChase bossAI;

    private float _timer;
    private bool _waitIsOver;
    private bool _isactive;
    private bool _hasPlayed;

    public bool debugMe;

    void Update()
    {
        // Once _waitIsOver is set, the timer keeps counting even after _isactive has gone false.
        if(!_isactive && !_waitIsOver)
        {
            return;
        } else {
            _timer += Time.deltaTime;
            if (_timer >= waitTime)
            {
                _waitIsOver = true;
            }
        }

    }

    public void SetAudioArmorActive()
    {
        _isactive = true;
    }

    public void ResetAudio()
    {
        _isactive = false;
        _waitIsOver = false;
        _hasPlayed = false;
        _timer = 0f;
    }

    public void SetBossAI(BossBulletStateChase boss)
    {
        this.bossAI = boss;
    }

    void OnCollisionEnter(Collision collision)
    {
        if(!_waitIsOver && !_hasPlayed)
        {
            return;
        }

        // Example: an impact at 10 units per second plays the sound, while one at 8 does not.
        if (collision.relativeVelocity.magnitude >= minImpactVelocity)
        {
            Audio.PlayAtTransform(
                this.bossAI.audMetalArmorLand,
                this.transform,
                this
            );
        }

    }

}
