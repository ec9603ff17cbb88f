/*
 * Activity variant that carries a list of tasks. Each task has an id, a localized name, a
 * play-time estimate and a required flag.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace RenmeVia.Activities
{
    [Serializable]
    public class ProgressActivityTask
    {
        [field: SerializeField]
        public string TaskId { get; private set; }
        
        [field: SerializeField]
        public LocalizedString Name { get; private set; }
        
        /// <summary>
        /// Stored as a double, unlike the long estimate on Activity.
        /// </summary>
        [field: SerializeField]
        public double PlayTimeEstimate { get; private set; }
        
        [field: SerializeField]
        public bool IsRequiredForCompletion { get; private set; }
    }
    
    [CreateAssetMenu(menuName = "BitCode/Activities/Progression Activity")]
    public class ProgressActivity : Activity
    {
        [field: SerializeField]
        public List<ProgressActivityTask> Tasks { get; private set; }
    }
}
