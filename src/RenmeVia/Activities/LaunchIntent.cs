/*
 * Pairs a possibly null activity with its launch.
 */
using JetBrains.Annotations;

namespace RenmeVia.Activities
{
    public class LaunchIntent
    {
        public LaunchIntent(Activity activity)
        {
            Activity = activity;
        }
        
        [CanBeNull]
        public Activity Activity { get; private set; }
        
        /// <summary>
        /// Runs every OnLaunch action, even after one succeeds; returns true if any action did, and
        /// false for a null activity.
        /// </summary>
        public bool Execute()
        {
            var success = false;
            if (Activity != null)
            {
                foreach (var action in Activity.OnLaunch)
                {
                    if (action.Execute(this))
                        success = true;
                }
            }

            return success;
        }
    }
}
