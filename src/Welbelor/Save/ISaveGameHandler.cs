using System;

namespace Welbelor.Save
{
    /// <summary>
    /// Interface to decouple platform integrations from save game code.
    /// Declares methods for resolving a save game system path and to save/load a serialized class.
    /// </summary>
    public interface ISaveGameHandler
    {
        /// <summary>
        /// Completion is signalled through the callback, so callers must wait for onDone before
        /// saving or loading.
        /// </summary>
        void Init(Action<string> onDone);

        /// <summary>
        /// skipEncryption writes the data in plain form. It must match the flag used when that file
        /// is loaded.
        /// </summary>
        void TriggerSave<T>(SaveData<T> data, Action<string> onDone, bool skipEncryption = false);

        void TriggerLoad<T>(string fileName, Action<SaveData<T>> onDone, bool skipEncryption = false);

        /// <summary>
        /// Synchronous counterpart to TriggerLoad, for when a callback can't be awaited.
        /// </summary>
        SaveData<T> LoadImmediate<T>(string fileName, bool skipEncryption = false);

        void Delete(string fileName);
        
        string GetFilePath(string filename);
    }
}
