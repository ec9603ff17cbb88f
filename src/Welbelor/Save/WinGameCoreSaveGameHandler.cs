/*
 * Stores save files in the platform's cloud storage instead of the file system, using each file
 * name as the storage key. Loads ask PlatformManager for the bytes and deserialise them, and saves
 * serialise the data and hand the bytes to PlatformManager.TriggerCloudSave. Loading is
 * synchronous, so TriggerLoad calls its callback before returning. Encryption is off, so the
 * skipEncryption argument has no effect.
 */
using System;
using Welbelor.Platform;

namespace Welbelor.Save
{
    public class WinGameCoreSaveGameHandler : AbstractSaveGameHandler
    {
        public override bool ShouldEncryptSave => false;

        protected override void CacheSavePath()
        {
        }

        public override string GetFilePath(string filename)
        {
            return filename;
        }

        public override SaveData<T> LoadImmediate<T>(string fileName, bool skipEncryption)
        {
            byte[] data = PlatformManager.Instance.LoadSaveFromCloud(fileName);

            // Missing cloud data, including the null that the base platform handler returns, reads
            // as a missing save.
            if (data == null)
            {
                return null;
            }

            // A deserialisation failure also returns null, so SaveSystem treats an unreadable file
            // as missing and falls back to defaults.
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

        public override void TriggerLoad<T>(string fileName, Action<SaveData<T>> onDone, bool skipEncryption)
        {
            SaveData<T> data = LoadImmediate<T>(fileName, skipEncryption);
            onDone.Invoke(data);
        }

        public override void TriggerSave<T>(SaveData<T> data, Action<string> onDone, bool skipEncryption)
        {
            try
            {
                // A save without a file name is refused with an error message to onDone before
                // anything is serialised.
                if (string.IsNullOrEmpty(data.fileName))
                {
                    onDone?.Invoke("#SaveSystem# trying to save file with no file name.... abort abort!!");
                    return;
                }

                try
                {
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

        public override void Delete(string fileName)
        {
            throw new NotImplementedException("Delete saves is not implemented yet");
        }
    }
}
