/*
 * Slides a mirror-bearing object between its start position and targetTransform, reversing
 * direction on each pressure-plate press or orb attach/detach. While it moves, mirrorTarget is
 * removed from both aim activators; MoveDone adds it back to one of them depending on where the
 * object stopped. Only the plate trigger swaps the mirror's hit-audio sequence and plays move
 * audio. Update eases the motion through moveCurve over moveTime seconds.
 */
using UnityEngine;

namespace Gameplay
{
    public class BulletMirrorTranslater : MonoBehaviour
    {
        public BulletMirror mirror;
        public PressurePlateInteractive pressurePlateInteractive;
        public OrbSwitch orbSwitch;
        public AnimationCurve moveCurve;
        public float moveTime = 2;
        public Transform targetTransform, gfxRotater;
        Vector3 startPos;
        public BulletAbilityActivator setAimTargetPosition1, setAimTargetPosition2;
        public BulletAbilityBulletTarget mirrorTarget;

        [Space]
        public AudioSourceController audMove;
        public AudioSourceController[] audMirrorHitTopSequence, audMirrorHitBottomSequence;

        bool moveIsActive, moveToEndTarget;
        float moveTimer;

        void Start()
        {
            // startPos is captured once, while targetTransform.position is read every frame, so a
            // moving target is followed.
            startPos = transform.position;

            if (pressurePlateInteractive)
                pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;

            if (orbSwitch)
            {
                orbSwitch.orbAttached += OrbSwitch_orbAttachedOrDetached;
                orbSwitch.orbDetached += OrbSwitch_orbAttachedOrDetached;
            }


            // The top sequence matches the starting position, where moveToEndTarget is false.
            mirror.SetAudioHitSequence(audMirrorHitTopSequence);

        }

        void OrbSwitch_orbAttachedOrDetached()
        {
            // A trigger during a move restarts from the opposite endpoint, because the lerp begins
            // there with the timer reset to 0.
            moveToEndTarget = !moveToEndTarget;
            moveIsActive = true;
            moveTimer = 0;

            // The target is removed from both activators for the whole move and re-added in
            // MoveDone.
            setAimTargetPosition1.RemoveAimTarget(mirrorTarget);
            setAimTargetPosition2.RemoveAimTarget(mirrorTarget);
        }

        void PressurePlateInteractive_plateDown()
        {
            moveToEndTarget = !moveToEndTarget;
            moveIsActive = true;
            moveTimer = 0;

            setAimTargetPosition1.RemoveAimTarget(mirrorTarget);
            setAimTargetPosition2.RemoveAimTarget(mirrorTarget);


            // Picks the bottom sequence when heading to targetTransform and the top one when
            // returning to startPos.
            if (moveToEndTarget)
                mirror.SetAudioHitSequence(audMirrorHitBottomSequence);
            else
                mirror.SetAudioHitSequence(audMirrorHitTopSequence);

            Audio.Play(audMove, this);
        }

        /// <summary>
        /// Unlocks pressurePlateInteractive when it is set, as Start treats it as optional.
        /// </summary>
        void MoveDone()
        {
            Audio.Stop(audMove, this);
            if (pressurePlateInteractive)
                pressurePlateInteractive.Unlock(true);
            moveIsActive = false;

            // Ending at targetTransform enables activator 1; ending at startPos enables activator
            // 2.
            if (moveToEndTarget)
                setAimTargetPosition1.AddAimTarget(mirrorTarget);
            else
                setAimTargetPosition2.AddAimTarget(mirrorTarget);
        }

        void Update()
        {
            if (moveIsActive)
            {
                moveTimer += Time.deltaTime;

                // InverseLerp clamps to 0–1. With moveTime 2 and a timer of 1 this gives 0.5,
                // which is then shaped by the curve.
                float moveViaTime = Mathf.InverseLerp(0, moveTime, moveTimer);

                moveViaTime = moveCurve.Evaluate(moveViaTime);

                if (moveToEndTarget)
                {
                    transform.position = Vector3.Lerp(startPos, targetTransform.position, moveViaTime);
                    // A full turn about Z, positive going out and negative coming back, so the
                    // graphic ends in the same orientation.
                    gfxRotater.localRotation = Quaternion.Euler(0, 0, 360 * moveViaTime);
                }
                else
                {
                    transform.position = Vector3.Lerp(targetTransform.position, startPos, moveViaTime);
                    gfxRotater.localRotation = Quaternion.Euler(0, 0, -360 * moveViaTime);
                }

                // Completion is tested on the curve output, so MoveDone runs only if moveCurve
                // reaches at least 1 at time 1.
                if (moveViaTime >= 1)
                    MoveDone();
            }
        }
    }
}
