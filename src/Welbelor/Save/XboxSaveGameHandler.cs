/*
 * Backs saves with the platform's cloud storage through PlatformManager, using the file name as
 * the key and no local path. LoadImmediate returns the deserialised data, or null when there is no
 * data or it cannot be read. TriggerLoad just calls LoadImmediate and passes the result straight
 * to its callback. Saves are serialised unencrypted, because ShouldEncryptSave is false, before
 * the bytes are handed over.
 */
using System;
using Welbelor.Platform;
using UnityEngine;

namespace Welbelor.Save
{
    public class XboxSaveGameHandler : AbstractSaveGameHandler
    {
        public override bool ShouldEncryptSave => false;

        protected override void CacheSavePath()
        {
        }

        public override SaveData<T> LoadImmediate<T>(string fileName, bool skipEncryption)
        {
            byte[] data = PlatformManager.Instance.LoadSaveFromCloud(fileName);

            if (data == null)
            {
                return null;
            }

            try
            {
                SaveData<T> saveData = SaveSerializer.DeserializeSaveDataFromBytes<T>(data, ShouldEncryptSave && !skipEncryption);

                return saveData;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// The callback runs synchronously inside this call, so callers have the data before
        /// TriggerLoad returns.
        /// </summary>
        public override void TriggerLoad<T>(string fileName, Action<SaveData<T>> onDone, bool skipEncryption)
        {
            SaveData<T> data = LoadImmediate<T>(fileName, skipEncryption);
            onDone.Invoke(data);
        }

        public override void TriggerSave<T>(SaveData<T> data, Action<string> onDone, bool skipEncryption)
        {
            try
            {
                // A null or empty file name is reported to onDone, and nothing is sent.
                if (string.IsNullOrEmpty(data.fileName))
                {
                    onDone?.Invoke("#SaveSystem# trying to save file with no file name.... abort abort!!");
                    return;
                }

                try
                {
                    // An exception from serialising or from the cloud call is passed to onDone as
                    // its message and ends the method.
                    byte[] buffer = SaveSerializer.SerializeSaveDataToBytes(data, ShouldEncryptSave && !skipEncryption);

                    // upload to cloud
                    PlatformManager.Instance.TriggerCloudSave(data.fileName, buffer, onDone);
                }
                catch (Exception e)
                {
                    onDone?.Invoke(e.Message);
                    return;
                }
                
                onDone?.Invoke(string.Empty); // success
            }
            catch (Exception e)
            {
                onDone?.Invoke(e.Message);
            }
        }

        public override string GetFilePath(string filename)
        {
            return filename;
        }

        public override void Delete(string fileName)
        {
            throw new NotImplementedException("Delete saves is not implemented on xbox yet");
        }
    }
}
