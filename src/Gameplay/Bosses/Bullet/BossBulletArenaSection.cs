/*
 * Keeps an arena section's dash orb fields. The Find Fields menu action appends child fields,
 * skipping those parented directly to smallArenaTransform, and does not clear the list first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
	public class BossBulletArenaSection : MonoBehaviour
	{
		public Transform smallArenaTransform;

		[ContextMenu("Find Fields")]
		private void FindFields()
		{
			foreach (BossBulletDashOrbField field in GetComponentsInChildren<BossBulletDashOrbField>())
			{
				if (field.transform.parent != smallArenaTransform)
				{
					fields.Add(field);
				}
			}
		}

		public List<BossBulletDashOrbField> fields = new List<BossBulletDashOrbField>(32);
	}
}
