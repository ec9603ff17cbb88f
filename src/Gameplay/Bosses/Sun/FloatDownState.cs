/*
 * Lowers the player onto a target transform after leaving the arena, as a steered float rather
 * than a stunned landing, as a sub-state of the movement state machine. Gravity and friction run
 * on every fixed step in every sub-state, while OnUpdate faces the input and, after a delay,
 * steers the player horizontally toward the target. ArenaExit keeps the lock-on point at the
 * camera offset it had on entry until the camera is less than 5.2 units above the camera block.
 * Fall then shifts player and camera onto the target's XZ. Coming within 0.1 of the surface
 * unfreezes the player and switches to InactiveState.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    [System.Serializable]
    public class FloatDownState : StateMachine.MiniStateBase<SunBossPlayerMovement>
    {
        private enum SubState
        {
            Unknown,
            ArenaExit,
            Fall,
            Land
        }

        public Transform playerTarget;
        public GameObject cameraBlock;

        public float frictionHorizontal = 4f;
        public float acceleration = 4f;

        public float gravityCustom = 120f;

        /// <summary>
        /// Offset from camera to lock-on, captured on entry so the lock-on travels with the camera
        /// during ArenaExit.
        /// </summary>
        private Vector3 initialCameraLockOnDiff;
        private float stateTimer;
        private SubState subState = SubState.Unknown;


        public override void OnInit()
        {
            cameraBlock.SetActive(false);
        }

        public override void OnEnter()
        {
            stateMachine.currentSurfacePos = playerTarget.position;
            cameraBlock.SetActive(true);
            stateTimer = 0f;
            SetArenaExitState();
        }

        public override void OnExit()
        {
            cameraBlock.SetActive(false);
        }

        private void SetArenaExitState()
        {
            initialCameraLockOnDiff = stateMachine.currentLockOnPos - stateMachine.cameraHandler.GetCameraPos();

            Vector3 lockOnPosition = stateMachine.cameraHandler.GetCameraPos() + initialCameraLockOnDiff;
            stateMachine.currentLockOnPos = lockOnPosition;

            subState = SubState.ArenaExit;
        }

        private void ArenaExitState()
        {
            Vector3 lockOnPosition = stateMachine.cameraHandler.GetCameraPos() + initialCameraLockOnDiff;
            stateMachine.currentLockOnPos = lockOnPosition;

            if (Globals.cameraScript.transform.position.y - cameraBlock.transform.position.y < 5.2f)
            {
                SetFallSubState();
            }
        }

        private void SetFallSubState()
        {
            // Move XR Origin
            Vector3 position = stateMachine.GetPlayerPositionFixed();
            Vector3 targetPosition = playerTarget.position;
            targetPosition.y = position.y;
            stateMachine.SetPlayerPositionFixed(targetPosition);

            // Teleport Camera with Transform Pattern
            Vector3 moveVector = targetPosition - position;
            stateMachine.cameraHandler.TeleportCamera(moveVector);
            stateMachine.cameraHandler.StartBlend(0f, 3f);
            stateMachine.cameraHandler.ResetFarClipPlane();

            Vector3 lockOnPosition = stateMachine.cameraHandler.GetCameraPos() + Vector3.forward * 20f;
            stateMachine.currentLockOnPos = lockOnPosition;

            subState = SubState.Fall;
        }

        private void FallSubState()
        {
        }


        public override void OnUpdate(float stateTime)
        {
            stateTimer += Time.deltaTime;

            bool hasInput = stateMachine.HasMoveInput();
            Quaternion rotation = Quaternion.LookRotation(stateMachine.GetPlayerForwardFlat());
            if (hasInput)
            {
                rotation = Quaternion.LookRotation(stateMachine.GetMoveInput(), Vector3.up);
                rotation *= Quaternion.Euler(stateMachine.eulerOffset);
            }
            stateMachine.SetLookRotation(rotation); 

            // Move to Target Position
            Vector3 position = stateMachine.GetPlayerPositionFixed();
            Vector3 targetPosition = playerTarget.position;

            // Steering ramps from 0 at 1.5 s after entry to full at 3 s, so the factor is 0.5 at
            // 2.25 s. The push is acceleration × 100 × deltaTime along the flat direction to the
            // target, about 6.7 per frame at full strength and 60 frames per second, and it is
            // added in the frame update rather than the fixed one.
            float factor = Mathf.InverseLerp(1.5f, 3f, stateTimer);
            Vector3 movementAmount = (targetPosition - position).Flattened().normalized * acceleration * factor * 100f * Time.deltaTime;
            stateMachine.AddVelocityHorizontal(movementAmount);

            // if land state -> unfreeze player
            if (stateMachine.GetSurfaceDistance() <= 0.1f)
            {
                // The landing check does not look at the sub-state, so the state can end during
                // any of them.
                stateMachine.UnFreezePlayer();
                stateMachine.ChangeState<SunBossPlayerMovement.InactiveState>(null);
            }
        }

        public override void OnFixedUpdate(float stateTime)
        {
            switch (subState)
            {
                case SubState.ArenaExit:
                    ArenaExitState();
                    break;
                case SubState.Fall:
                    FallSubState();
                    break;
                case SubState.Land:
                    break;
            }
            // Friction and gravity of 120 run after the sub-state step, whatever the sub-state.
            stateMachine.ApplyFriction(frictionHorizontal, stateMachine.fallFriction, false, true);
            stateMachine.AddVelocityVertical(-gravityCustom * Time.deltaTime);
        }

        public override string ToString()
        {
            return base.ToString() + " " + subState.ToString();
        }
    }
}
