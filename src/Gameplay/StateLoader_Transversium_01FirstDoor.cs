/*
 * Restores the first-door section from the saved MyState. It hides one or both birds and, once the
 * beetle has jumped, sets the beetle and its custom camera to their finished state. bird1 is
 * hidden in every state, while bird2 is left flying at firstDoor and hidden in the later states.
 */
using UnityEngine;

namespace Gameplay
{
    public class StateLoader_Transversium_01FirstDoor : MonoBehaviour
    {
        public Transform spawnPos;
        public CameraBlendBox cameraBlendBox;

        public Ch1SlopeBeetle slopeBeetle;
        public CustomCam_Ch1SlopeBeetle customCam_Ch1SlopeBeetle;

		[Space]
		public TriggerFlyingBird bird1;
		public TriggerFlyingBird bird2;

        public void LoadSceneState(MyState myState)
        {
            switch (myState)
            {
                case MyState.firstDoor:
                {
					this.bird1.animator.gameObject.SetActive(false);
					this.bird2.LoadFlying();
                }
                    break;
				// Only beetleJumped restores the beetle and its camera; twoLiftsFinished just
				// hides the birds.
				case MyState.beetleJumped:
				{
					this.slopeBeetle.LoadFinished();
					this.customCam_Ch1SlopeBeetle.LoadFinished();
					this.bird1.animator.gameObject.SetActive(false);
					this.bird2.animator.gameObject.SetActive(false);
				} 
					break;
                case MyState.twoLiftsFinished:
				{
                    this.bird1.animator.gameObject.SetActive(false);
                    this.bird2.animator.gameObject.SetActive(false);
                } 
                    break;
            }
        }

        /// <summary>
        /// There are no explicit numbers, so the values are 0, 1 and 2 in declaration order.
        /// </summary>
        public enum MyState
        {
	        firstDoor,
	        beetleJumped, 
	        twoLiftsFinished
        }
    }
}
