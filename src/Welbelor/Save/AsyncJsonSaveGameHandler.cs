/*
 * Loads and saves SaveData<T> files on background tasks, then reports to callbacks on the
 * scheduler captured in Init. Init must run on a thread with a synchronization context before any
 * load or save, since both pass that scheduler to ContinueWith. Loading reads the whole file and
 * hands the bytes to SaveSerializer; any failure gives onDone a null. Saving serializes, creates
 * the folder if needed and writes the file, then gives onDone an empty string on success or an
 * error message.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using UnityEngine;

namespace Welbelor.Save
{
    public class AsyncJsonSaveGameHandler : BaseJsonSaveGameHandler
    {
        private TaskScheduler _mainScheduler;
        private Action<string> _saveCallback;

        public override void Init(Action<string> onDone)
        {
            _mainScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            OnAsyncInitialize(onDone);
        }

        /// <summary>
        /// Hook for subclasses to run their own setup; by default it forwards the same callback to
        /// the base initialization.
        /// </summary>
        protected virtual void OnAsyncInitialize(Action<string> onDone)
        {
            base.Init(onDone);
        }

        public override void TriggerLoad<T>(string fileName, Action<SaveData<T>> onDone, bool skipEncryption)
        {
            // The returned task is not awaited, so callers learn the outcome only through onDone.
            Task.Run(() =>
            {
                return LoadAsync<T>(fileName, skipEncryption).ContinueWith(task =>
                {
                    //- Yes it's a good idea to do this, in order to make sure that we can get data loaded.
                    try
                    {
                        if (task.Exception != null)
                        {
                            // Rethrowing the inner cause sends a faulted load to the catch below,
                            // which reports it as null.
                            throw task.Exception.GetBaseException();
                        }
                        
                        onDone?.Invoke(task.Result);
                    }
                    catch(Exception e)
                    {
                        onDone?.Invoke(null);
                    }
                }, _mainScheduler);
            });
        }

        public override void TriggerSave<T>(SaveData<T> data, Action<string> onDone, bool skipEncryption)
        {
            _saveCallback = onDone;
            Task.Run(() =>
            {
                // onDone travels as the continuation state and is read back in HandleSaveResult on
                // the captured scheduler.
                return SaveAsync(data, skipEncryption).ContinueWith(
                    HandleSaveResult,
                    onDone,
                    _mainScheduler);
            });
        }

        private async Task<SaveData<T>> LoadAsync<T>(string fileName, bool skipEncryption)
        {
            var filePath = GetFilePath(fileName);
            try
            {
                using (var sourceStream = File.Open(filePath, FileMode.Open))
                {
                    byte[] result = new byte[sourceStream.Length];
                    // A 0-byte file returns null without reaching the serializer.
                    if (sourceStream.Length == 0)
                    {
                        return null;
                    }
                    
                    await sourceStream.ReadAsync(result, 0, (int) sourceStream.Length);


                    // The bytes are decrypted only when ShouldEncryptSave is true and
                    // skipEncryption is false; in every other case they are read as plain data.
                    return SaveSerializer.DeserializeSaveDataFromBytes<T>(result, ShouldEncryptSave && !skipEncryption);
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                // A missing folder, a missing file and any other error all give null, so callers
                // cannot tell them apart.
                return null;
            }
            catch (FileNotFoundException ex)
            {
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private async Task<string> SaveAsync<T>(SaveData<T> data, bool skipEncryption)
        {
            try
            {
                if (string.IsNullOrEmpty(data.fileName))
                {
                    // Returned rather than thrown, so the callback receives it like any other
                    // failure message.
                    return "#SaveSystem# trying to save file with no file name.... abort abort!!";
                }

                var filePath = GetFilePath(data.fileName);
                var directory = Path.GetDirectoryName(filePath);


                // Creating the folder first lets the first save under a new path succeed.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                byte[] targetBytes = SaveSerializer.SerializeSaveDataToBytes(data, ShouldEncryptSave && !skipEncryption);

                using (var stream = File.Create(filePath))
                {
                    await stream.WriteAsync(targetBytes, 0, targetBytes.Length);
                }

                // An empty string is the success value that callbacks receive.
                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// result is the onDone passed as state; a faulted task still reports its message, then
        /// rethrows so the continuation task faults too.
        /// </summary>
        void HandleSaveResult(Task<string> task, object result)
        {
            var saveCallback = (Action<string>)result;
            if (task.Exception != null)
            {
                saveCallback?.Invoke(task.Exception.GetBaseException().Message);
                throw task.Exception.GetBaseException();
            }
            else
            {
                saveCallback?.Invoke(task.Result);
            }
        }


    }
}
