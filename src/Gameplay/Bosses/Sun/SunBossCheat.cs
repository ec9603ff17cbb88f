/*
 * When the player stands within cheatRadius and cheats are enabled, pressing O, R and B in order
 * on successive key presses calls arenaHandler.SetCompleteStateDirectly.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun {
    public class SunBossCheat : MonoBehaviour {

		public float cheatRadius = 30;
		public SunBossArenaHandler arenaHandler;
		private int cheatCounter;

        private void Update() {
			if (!Globals.player) { 
				return; 
			}

			if (Vector3.Distance(Globals.player.transform.position, transform.position) > cheatRadius) {
				return;
			}
			
			if (Cheat.cheatsEnabled && Input.anyKeyDown) {
				if (cheatCounter == 0 && Input.GetKeyDown(KeyCode.O)) {
					cheatCounter++;
				}
				else if (cheatCounter == 1 && Input.GetKeyDown(KeyCode.R)) {
					cheatCounter++;
				}
				else if (cheatCounter == 2 && Input.GetKeyDown(KeyCode.B)) {
					cheatCounter++;
				}
				else {
					cheatCounter = 0;
				}

				/* Active */
				if (cheatCounter == 3) {
					arenaHandler.SetCompleteStateDirectly();
				}
            }
        }

        void OnDrawGizmosSelected () {
			Color col = Color.red;
			col.a = 0.2f;
			Gizmos.color = col;
			Gizmos.DrawSphere(transform.position, cheatRadius);	
		}
    }
}
