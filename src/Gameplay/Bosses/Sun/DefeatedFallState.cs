/*
 * Plays the player's defeat sequence as a sub-state of the movement state machine. The player
 * drops out of the arena under custom gravity, is placed above a target transform, lands and is
 * held there for a stun before control returns. Entry points the surface at the target and shows a
 * camera block object. ArenaExit waits until the camera is less than 5.2 units above that block,
 * then Fall shifts player and camera sideways onto the target and keeps the XZ pinned until the
 * surface is within 0.1. Land pins the whole position for landStunDuration, then unfreezes the
 * player and switches to InactiveState.
 */
using UnityEngine;


namespace Gameplay.Bosses.Sun
{
    [System.Serializable]
    public class DefeatedFallState : StateMachine.MiniStateBase<SunBossPlayerMovement>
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
        public float gravityCustom = 32f;
        public float landStunDuration = 2f;
        public float angularFriction = 800f;

        private float landTimer;
        private SubState subState = SubState.Unknown;
        public override void OnInit()
        {
            // The block stays hidden until the sequence starts and is hidden again on exit.
            cameraBlock.SetActive(false);
        }

        public override void OnEnter()
        {
            stateMachine.currentSurfacePos = playerTarget.position;
            cameraBlock.SetActive(true);
            landTimer = 0f;
            SetArenaExitSubState();
        }


        public override void OnExit()
        {
            cameraBlock.SetActive(false);
        }

        private void SetArenaExitSubState()
        {
            subState = SubState.ArenaExit;
        }

        private void ArenaExitSubState()
        {
            stateMachine.ApplyFriction(frictionHorizontal, stateMachine.fallFriction, false, false);
            stateMachine.AddVelocityVertical(-gravityCustom * Time.deltaTime);
            // Only heights are compared, so the check also passes once the camera has dropped
            // below the block.
            if (Globals.cameraScript.transform.position.y - cameraBlock.transform.position.y < 5.2f)
            {
                SetFallSubState();
            }
        }

        /// <summary>
        /// Moves the player sideways onto the target at the current height and teleports the camera
        /// by the same offset, so the view does not jump relative to the player; the lock-on point
        /// is reset to 20 units along world forward from the camera.
        /// </summary>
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
            Vector3 lockOnPosition = stateMachine.cameraHandler.GetCameraPos() + Vector3.forward * 20f;
            stateMachine.currentLockOnPos = lockOnPosition;

            stateMachine.ApplyFriction(frictionHorizontal, stateMachine.fallFriction, false, false);
            stateMachine.AddVelocityVertical(-gravityCustom * Time.deltaTime);

            // Maintain XZ matching
            Vector3 position = stateMachine.GetPlayerPositionFixed();
            // Re-pinned on every step so leftover horizontal velocity cannot drift the player off
            // the target while falling.
            Vector3 targetPosition = playerTarget.position;
            targetPosition.y = position.y;
            stateMachine.SetPlayerPositionFixed(targetPosition);

            if (stateMachine.GetSurfaceDistance() <= 0.1f)
            {
                SetLandSubState();
            }
        }

        private void SetLandSubState()
        {
            subState = SubState.Land;
        }

        private void LandSubState()
        {
            stateMachine.ApplyFriction(frictionHorizontal, stateMachine.fallFriction, false, false);
            Vector3 targetPosition = playerTarget.position;
            stateMachine.SetPlayerPositionFixed(targetPosition);

            landTimer += Time.deltaTime;
            // The stun counts fixed-step time, 2 s by default.
            if (landTimer > landStunDuration)
            {
                stateMachine.UnFreezePlayer();
                stateMachine.ChangeState<SunBossPlayerMovement.InactiveState>(null);
            }
        }

        public override void OnUpdate(float stateTime)
        {
            // Sway
            stateMachine.currentSway = Mathf.Lerp(stateMachine.currentSway, 0f, 10f * Time.deltaTime);

            // Apply Angular Friction
            stateMachine.ApplyAngularFriction(angularFriction);

            switch (subState)
            {
                // The position is also pinned in the frame update, through SetPlayerPosition
                // rather than the fixed variant.
                case SubState.Land:
                    Vector3 targetPosition = playerTarget.position;
                    stateMachine.SetPlayerPosition(targetPosition);
                    break;
            }
        }

        public override void OnFixedUpdate(float stateTime)
        {
            switch (subState)
            {
                case SubState.ArenaExit:
                    ArenaExitSubState();
                    break;
                case SubState.Fall:
                    FallSubState();
                    break;
                case SubState.Land:
                    LandSubState();
                    break;
            }
        }

        public override string ToString()
        {
            return base.ToString() + " " + subState.ToString();
        }
    }
}
