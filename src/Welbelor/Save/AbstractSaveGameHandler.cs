/*
 * Base class for save handlers: it builds save-file paths under Unity's persistent data directory
 * and leaves writing, loading and deleting to subclasses. The directory is held in a static field
 * that all handlers share. Init fills it and then reports an empty string, and GetFilePath fills
 * it again whenever it is still empty, so paths resolve even if Init never ran.
 */
using System;
using System.IO;
using UnityEngine;

namespace Welbelor.Save
{
    public abstract class AbstractSaveGameHandler : ISaveGameHandler
    {
        protected static string SavePath;

        public virtual void Init(Action<string> onDone)
        {
            CacheSavePath();
            onDone?.Invoke(string.Empty);
        }

        protected virtual void CacheSavePath()
        {
            SavePath = Application.persistentDataPath;
        }

        public virtual string GetFilePath(string filename)
        {
            if (string.IsNullOrEmpty(SavePath))
            {
                CacheSavePath();
            }

            return Path.Combine(SavePath, GetFullFileName(filename));
        }

        protected virtual string GetFullFileName(string filename)
        {
            // Every name gets this suffix; "slot1" becomes "slot1.far", then joined to the cached
            // directory.
            string ext = ".far";
            return filename + ext;
        }

        public virtual bool ShouldEncryptSave => false;

        public abstract void TriggerSave<T>(SaveData<T> data, Action<string> onDone, bool skipEncryption);
        public abstract void TriggerLoad<T>(string fileName, Action<SaveData<T>> onDone, bool skipEncryption);
        public abstract SaveData<T> LoadImmediate<T>(string fileName, bool skipEncryption);
        public abstract void Delete(string fileName);
    }

    /// <summary>
    /// Envelope written to and read from a save file; TriggerSave uses fileName to choose the
    /// target file.
    /// </summary>
    [Serializable]
    public class SaveData<T>
    {
        public string fileName;
        public string buildVersion;
        public uint saveVersion;
        public T savedData;
    }
}
