/*
 * Holds one boss stage's settings: camera and particle tuning, the obstacle group and three attack
 * lists, with the logic that picks the next attack. Setup caches the obstacle components once, and
 * Prepare restarts the opening sequence. PickNextAttack first returns openingAttacks in order.
 * After that it picks from attacksCustom when no ground goals remain and that list is non-empty,
 * or else from attacks. Within that list it tries repeat attacks, then overdue priority attacks,
 * then a weighted random draw. GroundGoalsLeft computes the goal count that PickNextAttack takes.
 */
using UnityEngine;
using UnityEngine.Serialization;
using BitCode;

namespace Gameplay.Bosses.Sun
{	
	[System.Serializable]
	public class SunBossStage {
		public bool isTutorial;
		public bool isBossDefeated;
		[Space]
		public float particleRingSpeed;
		[Space]
		public float cameraDistance = 35;
		public Vector3 cameraPivotOffset = new Vector3(0, 0.5f, 0);
		[Space]
		public float cameraChargeHeightOffset = -4.5f;
		public float cameraChargeAngleOffset = 0;
		[Space]
		[FormerlySerializedAs("obstacles")]
		public GameObject obstacleHolder;
		public SunBossAttackBase[] openingAttacks;
		public SunBossAttackBase[] attacks;
		public SunBossAttackBase[] attacksCustom;
		[HideInInspector]
		public bool isComplete;

		/// <summary>
		/// Position in openingAttacks; Prepare resets it to 0.
		/// </summary>
		private int openingIndex;

        private SunBossObstacle[] obstacles;

        public void Setup() {
			obstacles = obstacleHolder.GetComponentsInChildren<SunBossObstacle>();
        }
        
		public void Prepare() {
			openingIndex = 0;
        }

        /// <summary>
        /// Needs Setup first. The obstacles get the centre and angle only when the group is shown.
        /// </summary>
        public void UpdateObstalces(bool value, Vector3 center, float angleOffset) {
			obstacleHolder.SetActive(value);

			if (value) {
				for (int i = 0, iLen = obstacles.Length; i < iLen; i++) {
					obstacles[i].Setup(center, angleOffset);
				}
			}
        }

		#region Attacks

		public SunBossAttackBase PickNextAttack(SunBossAttack[] attackHistory, int attackHistoryIndex, float playerHeight, int groundGoalsLeft) {
			if (openingIndex < openingAttacks.Length) {
				SunBossAttackBase result = openingAttacks[openingIndex];
				openingIndex++;
				return result;
			}

			SunBossAttackBase[] subset;
			if (groundGoalsLeft <= 0 && attacksCustom.Length > 0) {
				subset = attacksCustom;
			}
			else {
				subset = attacks;
			}

			// Null when the chosen list is empty.
			if (subset.Length == 0) {
				return null;
			}

			// Repeat only

			for (int i = 0, iLen = subset.Length; i < iLen; i++) {
				SunBossAttackBase attack = subset[i];
				// attackHistory is a ring buffer that wraps from index 0 to the end. An
				// alwaysRepeat attack is returned when the current slot holds its type and the
				// slot before does not, so its type follows itself once.
				if (attack.alwaysRepeat) {
					int ca = attackHistoryIndex;
					if (attackHistory[ca] == attack.type) {
						ca--;
						if (ca < 0) {
							ca = attackHistory.Length-1;
						}

						if (attackHistory[ca] != attack.type) {
							return attack;
						}
					}
				}
			}

			// Priority Attack

			for (int i = 0, iLen = subset.Length; i < iLen; i++) {
				SunBossAttackBase attack = subset[i];
				// Looks back min(maximumWait, history length) slots from the current index. For
				// example, with maximumWait 3 and index 2, it checks slots 2, 1 and 0. If none
				// holds this type or Unknown, the attack is overdue and returned; an Unknown slot
				// counts as a match.
				if (attack.maximumWait > 0) {
					int distance = Mathf.Min(attack.maximumWait, attackHistory.Length);

					bool historyContainsType = false;
					int tempIndex = attackHistoryIndex;
					for (int j = 0; j < distance; j++) {
						if (attackHistory[tempIndex] == attack.type || attackHistory[tempIndex] == SunBossAttack.Unknown) {
							historyContainsType = true;
							break;
						}

						tempIndex--;
						if (tempIndex < 0) {
							tempIndex = attackHistory.Length-1;
						}
					}

					if (!historyContainsType) {
						return attack;
					}
				}
			}

			// Random Attack

			float totalRatio = 0;
			for (int i = 0, iLen = subset.Length; i < iLen; i++) {
				SunBossAttackBase attack = subset[i];
				if (attack.AttackAllowed(attackHistory, attackHistoryIndex, playerHeight)) {
					totalRatio += attack.ratio;
				}
			}

			float randomPoint = Random.Range(0, totalRatio);
			for (int i = 0, iLen = subset.Length; i < iLen; i++) {
				SunBossAttackBase attack = subset[i];
				if (attack.AttackAllowed(attackHistory, attackHistoryIndex, playerHeight) && attack.ratio > 0) {
					randomPoint -= attack.ratio;
					if (randomPoint <= 0) {
						return attack;
					}
				}
			}

			// Reached only when the draw lands on no allowed attack with a positive ratio.
			return subset[0];
        }

        public int GroundGoalsLeft(float surfacePosY) {
            int groundGoalsLeft = 0;
            for (int i = 0, iLen = obstacles.Length; i < iLen; i++) {
                SunBossObstacle obstacle = obstacles[i];
                // Counts obstacles with unfinished goals that lie below, or less than 20 units
                // above, the surface height.
                if (!obstacle.GoalComplete() && obstacle.transform.position.y - surfacePosY < 20) {
                    groundGoalsLeft++;
                }
            }
            return groundGoalsLeft;
        }

		#endregion
	}
}
