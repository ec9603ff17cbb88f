/*
 * Asset that lists every activity plus the campaign activity, loaded from the Resources path
 * "Activities".
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace RenmeVia.Activities
{
    [CreateAssetMenu(menuName = "BitCode/Activities/Activities")]
    public class BitCodeActivities : ScriptableObject
    {
        [SerializeField]
        private List<Activity> activities;
        
        [field: SerializeField]
        public Activity CampaignActivity { get; private set; }

        /// <summary>
        /// A linear scan that returns the first activity with a matching id; on a miss it returns
        /// false and sets activity to null.
        /// </summary>
        public bool TryGetValue(string activityId, out Activity activity)
        {
            foreach (var a in activities)
            {
                if (a.ActivityId != activityId)
                {
                    continue;
                }

                activity = a;
                return true;
            }

            activity = null;
            return false;
        }

        public static BitCodeActivities Load()
        {
            return Resources.Load<BitCodeActivities>("Activities");
        }
    }
}
