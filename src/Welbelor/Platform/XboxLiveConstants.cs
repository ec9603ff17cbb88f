/*
 * Holds the save container name as a mutable static field that any code can reassign.
 */
using RenmeVia;
using UnityEngine;
using Application = UnityEngine.Device.Application;
using Debug = UnityEngine.Debug;

namespace Welbelor.Platform
{
    public static class XboxLiveConstants
    {
        public static string SaveContainerName = "Slot_00";
    }
}
