/*
 * Holds the ordered list of boss stages. Awake runs each stage's Setup so the obstacle caches
 * exist before the other methods use them. GetFirstStage skips finished tutorial stages.
 * GetNextStage returns the entry after the given stage, or null if it is last or absent. The
 * obstacle methods hide every stage's group, or show only the current one.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{	public class SunBossStageHandler : MonoBehaviour {
		public SunBossStage[] stages;

        private void Awake() {
			for (int i = 0, iLen = stages.Length; i < iLen; i++) {
				stages[i].Setup();
			}
        }

        // Get Stages

		public SunBossStage GetFirstStage() {
            for (int i = 0, iLen = stages.Length; i < iLen; i++) {
				SunBossStage stage = stages[i];
				// Only finished tutorial stages are skipped; null if the array is empty or holds
				// nothing else.
				if (stage.isTutorial && stage.isComplete) {
					continue;
				}
				return stage;
            }

			return null;
        }

		public SunBossStage GetNextStage(SunBossStage currentStage) {
			bool takeNext = false;
            for (int i = 0, iLen = stages.Length; i < iLen; i++) {
				SunBossStage stage = stages[i];
				if (takeNext) {
					return stage;
				}
				if (stage == currentStage) {
					takeNext = true;
				}
            }

			return null;
        }

	    public void ClearStageObstacles() {
            for (int i = 0, iLen = stages.Length; i < iLen; i++) {
                stages[i].obstacleHolder.SetActive(false);
            }
		}

	    public void UpdateStageObstacles(SunBossStage currentStage, float angleOffset) {
            // The handler's own position serves as the arena centre for the active stage's
            // obstacles.
            Vector3 arenaCenter = transform.position;
            for (int i = 0, iLen = stages.Length; i < iLen; i++) {
                SunBossStage stage = stages[i];
                bool active = stage == currentStage;
                stage.UpdateObstalces(active, arenaCenter, angleOffset);
            }
		}
	}
}
