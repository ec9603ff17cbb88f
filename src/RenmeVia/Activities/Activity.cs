/*
 * Base asset describing one launchable activity: an id, card image, play-time estimate, priority,
 * localized name and description, completion and visibility flags, and the actions to run on
 * launch. Properties are serialized through their backing fields and are read-only at runtime.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using JetBrains.Annotations;
using RenmeVia.Activities.Actions;
using UnityEngine;

namespace RenmeVia.Activities
{
    [Serializable]
    public abstract class Activity : ScriptableObject
    {
        [field: SerializeField]
        public string ActivityId { get; private set; }
        
        [field: SerializeField] 
        public string CardImage { get; private set; }
        
        [field: SerializeField]
        public long PlayTimeEstimate { get; private set; }
        
        [field: SerializeField]
        public int Priority { get; private set; }
        
        [field: SerializeField]
        public LocalizedString Name { get; private set; }
        
        [field: SerializeField]
        public LocalizedString Description { get; private set; }
        
        [field: SerializeField]
        public bool IsRequiredForCompletion { get; private set; }
        
        [field: SerializeField]
        public bool Hidden { get; private set; }
        
        /// <summary>
        /// SerializeReference lets this one list hold different IActivityAction implementations,
        /// which LaunchIntent runs in list order.
        /// </summary>
        [field: SerializeReference]
        public List<IActivityAction> OnLaunch { get; private set; }
    }
}
