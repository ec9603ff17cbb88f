/*
 * Save handler that turns SaveData into bytes through SaveSerializer and writes one file per name,
 * all on the calling thread. Loading runs at once and yields null when the file is missing or
 * empty, or when reading or deserializing throws. TriggerLoad only wraps LoadImmediate and hands
 * its result to the callback. TriggerSave always calls onDone once, with an empty string on
 * success or an error message otherwise.
 */
using System;
using System.IO;
using UnityEngine;

namespace Welbelor.Save
{
    public class BaseJsonSaveGameHandler : AbstractSaveGameHandler
    {
        public override bool ShouldEncryptSave => false;
        
        public override void Delete(string fileName)
        {
            File.Delete(GetFilePath(fileName));
        }

        public override SaveData<T> LoadImmediate<T>(string fileName, bool skipEncryption)
        {
            string filePath = GetFilePath(fileName);
            if (File.Exists(filePath))
            {
                try
                {
                    var bytes = File.ReadAllBytes(filePath);
                    // A zero-length file is treated as no save rather than being handed to the
                    // deserializer.
                    if (bytes.Length == 0)
                    {
                        return null;
                    }
                    
                    // Because ShouldEncryptSave is false here, the encryption flag passed on is
                    // false whatever skipEncryption says.
                    return SaveSerializer.DeserializeSaveDataFromBytes<T>(bytes, ShouldEncryptSave && !skipEncryption);
                }
                catch (Exception e)
                {
                }
            }
            // Reached when the file does not exist or when any exception was caught above.
            return null;
        }

        public override void TriggerLoad<T>(string fileName, Action<SaveData<T>> onDone, bool skipEncryption)
        {
            SaveData<T> load = LoadImmediate<T>(fileName, skipEncryption);
            onDone?.Invoke(load);
        }

        public override void TriggerSave<T>(SaveData<T> data, Action<string> onDone, bool skipEncryption)
        {
            string error = string.Empty;
            
            // A null or empty name skips writing entirely, and the message below goes to onDone.
            if (string.IsNullOrEmpty(data.fileName))
            {
                error = "#SaveSystem# trying to save file with no file name.... abort abort!!";
            }
            else
            {
                try
                {
                    var bytes = SaveSerializer.SerializeSaveDataToBytes(data, ShouldEncryptSave && !skipEncryption);
                    File.WriteAllBytes(GetFilePath(data.fileName), bytes);
                }
                catch (Exception ex)
                {
                    // Failures from serializing or writing come back as the exception message, not
                    // as a thrown exception.
                    error = ex.Message;
                }
            }

            onDone?.Invoke(error);
        }
    }
}
