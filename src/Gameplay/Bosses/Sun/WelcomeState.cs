/*
 * Scripts the arena intro. The boss holds at bossWelcomePos until the player comes within 17
 * units, then opens its arms; a call to SetEmbraceSubState pulls the player to playerTarget. The
 * boss then moves to the door along launchCurve, the door opens, and the boss follows
 * introEnterPath while the camera blends from its intro values. Finally the door closes and the
 * player gets an impulse. Each timed sub-state resets subStateTimer on entry, and the player is
 * pinned to playerTarget from Launch until Complete.
 */
using System;
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    [Serializable]
    public class WelcomeState : StateMachine.MiniStateBase<SunBoss>
    {
        public float armsOpenDuration = 1.5f;
        public float embraceDuration = 3.0f;
        public float launchDuration = 4.0f;
        public float introEnterDuration = 6.0f;
        
        [Space]
        public float verticalImpulse = 25.0f;
        public float horizontalImpulse = 50.0f;
        
        [Space]
        public AnimationCurve launchCurve;
        
        [Space]
        public AnimationCurve introEnterCurve;
        public SmoothPath introEnterPath;

        [Space]
        public Transform bossWelcomePos;
        public Transform bossDoorPos;
        public Transform playerTarget;

        /// <summary>
        /// The player's position when the embrace begins; the embrace Lerp starts from it.
        /// </summary>
        private Vector3 embraceStartPos;
        
        public enum SubState
        {
            IdleState,
            ArmsOpen,
            Embrace,
            Launch,
            IntroEnter,
            Impulse,
            Complete
        }

        private float subStateTimer;
        private SubState subState;
        
        public override void OnEnter()
        {
            stateMachine.bossTransform.position = bossWelcomePos.position;
            SetIdleSubState();
        }

        private void SetIdleSubState()
        {
            subState = SubState.IdleState;
        }

        /// <summary>
        /// Re-pins the boss every frame and uses full 3D distance for the 17-unit trigger.
        /// </summary>
        private void IdleSubState()
        {
            stateMachine.bossTransform.position = bossWelcomePos.position;
            if (Vector3.Distance(stateMachine.GetPlayerPosition(), stateMachine.bossTransform.transform.position) < 17.0f)
            {
                SetArmsOpenSubState();
            }
        }

        private void SetArmsOpenSubState()
        {
            stateMachine.SetPose(stateMachine.poseOpenArms, armsOpenDuration);
            subState = SubState.ArmsOpen;
        }

        private void ArmsOpenSubState()
        {
        }

        public void SetEmbraceSubState()
        {
            embraceStartPos = stateMachine.GetPlayerPosition();
            // The pose blend runs 0.5 s longer than the player pull.
            stateMachine.SetPose(stateMachine.poseOriginal, embraceDuration + 0.5f);
            subStateTimer = 0.0f;
            subState = SubState.Embrace;
        }
        
        private void EmbraceSubState()
        {
            subStateTimer += Time.deltaTime;
            // With an embraceDuration of 3, at 1.5 s the fraction is 0.5 and the player sits at
            // poseBlendCurve(0.5) of the way to playerTarget.
            var fraction = subStateTimer / embraceDuration;
            var blendPositionFraction = stateMachine.poseBlendCurve.Evaluate(fraction);
            var position = Vector3.Lerp(embraceStartPos, playerTarget.position, blendPositionFraction);
            stateMachine.player.SetPlayerPosition(position);
            if (fraction >= 1.0f)
            {
                SetLaunchSubState();
            }
        }

        private void SetLaunchSubState()
        {
            subStateTimer = 0.0f;
            subState = SubState.Launch;
        }
        
        /// <summary>
        /// With a launchDuration of 4, the boss travels during the first 4 s, the door Play call
        /// repeats every frame from 5.25 s, and IntroEnter starts after 9 s.
        /// </summary>
        private void LaunchSubState()
        {
            subStateTimer += Time.deltaTime;
            var fraction = subStateTimer / launchDuration;
            var curveFraction = launchCurve.Evaluate(fraction);
            var position = Vector3.Lerp(bossWelcomePos.position, bossDoorPos.position, curveFraction);
            stateMachine.bossTransform.position = position;
            stateMachine.player.SetPlayerPosition(playerTarget.position);
            if (subStateTimer > launchDuration + 1.25f)
            {
                stateMachine.arenaHandler.arenaDoor.Play(SunBossArenaHandler.openDoorAnim);
            }

            if (subStateTimer > launchDuration + 5.0f)
            {
                SetIntroEnterSubState();
            }
        }
        
        private void SetIntroEnterSubState()
        {
            subStateTimer = 0.0f;
            subState = SubState.IntroEnter;
        }

        private void IntroEnterSubState()
        {
            subStateTimer += Time.deltaTime;
            
            // The camera Lerps use the raw fraction, which Mathf.Lerp clamps, while the path
            // position uses the curved fraction. The distance always ends at 35.
            var fraction = subStateTimer / introEnterDuration;
            var curveFraction = introEnterCurve.Evaluate(fraction);
            var cameraHandler = stateMachine.arenaHandler.cameraHandler;
            
            var fieldOfView = Mathf.Lerp(cameraHandler.introFieldOfView, cameraHandler.fieldOfView, fraction);
            cameraHandler.SetFieldOfView(fieldOfView);

            var pitch = Mathf.Lerp(cameraHandler.introPitch, cameraHandler.cameraPitch, fraction);
            cameraHandler.SetPitch(pitch);

            var distance = Mathf.Lerp(cameraHandler.introDistance, 35.0f, fraction);
            cameraHandler.SetDistance(distance);
            // Current and target distance get the same value each frame.
            cameraHandler.SetDistanceTarget(distance);
            
            var position = introEnterPath.GetPosition(curveFraction);
            stateMachine.bossTransform.position = position;
            stateMachine.player.SetPlayerPosition(playerTarget.position);
            if (fraction >= 1.0f)
            {
                SetCompleteSubState();
            }
        }
        
        public void SetCompleteSubState()
        {
            // Builds an impulse of verticalImpulse up plus horizontalImpulse along world -Z; the
            // defaults give (0, 25, -50). The method is public, so it can also be called outside
            // the IntroEnter path.
            stateMachine.arenaHandler.arenaDoor.Play(SunBossArenaHandler.closeDoorAnim);
            Vector3 impulse = Vector3.up * verticalImpulse;
            impulse += Vector3.back * horizontalImpulse;
            stateMachine.player.AddVelocity(impulse, 0.0f);
            stateMachine.SetLookAtFollow();
            subState = SubState.Complete;
        }
        
        private void CompleteSubState()
        {
        }
        
        public override void OnUpdate(float stateTime)
        {
            switch (subState)
            {
                case SubState.IdleState:
                    IdleSubState();
                    break;
                case SubState.ArmsOpen:
                    ArmsOpenSubState();
                    break;
                case SubState.Embrace:
                    EmbraceSubState();
                    break;
                case SubState.Launch:
                    LaunchSubState();
                    break;
                case SubState.IntroEnter:
                    IntroEnterSubState();
                    break;
                case SubState.Complete:
                    CompleteSubState();
                    break;
            }
        }

        public override string ToString()
        {
            // Appends the sub-state so debug output shows the intro's progress.
            return base.ToString() + " " + subState;
        }

        public SubState GetSubState()
        {
            return subState;
        }
    }
}
