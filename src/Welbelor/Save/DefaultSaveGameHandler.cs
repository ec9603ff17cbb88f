/*
 * Two handlers that store SaveData<T> with BinaryFormatter. DefaultSaveGameHandler reads and
 * writes on the calling thread and invokes callbacks before returning. AsyncSaveGameHandler
 * extends it, running the same work on background tasks and reporting through the scheduler
 * captured in Init, so Init must run on a thread with a synchronization context first. Both load
 * paths deserialize through SaveTypesBinder, which limits the types a file may name. Loads report
 * null for any failure; saves report an empty string on success or an error message.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using UnityEngine;

namespace Welbelor.Save
{
    [Obsolete("Replaced by BaseJsonSaveGameHandler")]
    public class DefaultSaveGameHandler : AbstractSaveGameHandler
    {
        public override void Delete(string fileName)
        {
            // The path comes from GetFilePath, the same mapping that loads and saves use.
            File.Delete(GetFilePath(fileName));
        }

        /// <summary>
        /// Returns null when the file is missing, empty, or cannot be opened or deserialized; a
        /// 0-byte file is closed and gives null.
        /// </summary>
        public override SaveData<T> LoadImmediate<T>(string fileName, bool skipEncryption)
        {
            string filePath = GetFilePath(fileName);
            if (File.Exists(filePath))
            {
                // A file naming a type the binder rejects throws SerializationException, which the
                // catch below turns into null.
                var binaryFormatter = new BinaryFormatter { Binder = new SaveTypesBinder() };
                if (File.Exists(filePath))
                {
                    FileStream targetFile = null;
                    try
                    {
                        // If the file vanishes between the existence check and this open, the
                        // IOException is caught and null is returned.
                        targetFile = File.Open(filePath, FileMode.Open);

                        if (targetFile.Length == 0)
                        {
                            targetFile.Close();
                            return null;
                        }
                        
                        // An explicit cast, so a file holding a different SaveData type throws
                        // here instead of yielding null as the async handler's as-cast does.
                        var fileData = (SaveData<T>)binaryFormatter.Deserialize(targetFile);
                        targetFile.Close();
                        return fileData;
                    }
                    catch (IOException ex)
                    {
                    }
                    catch (SerializationException ex)
                    {
                        targetFile?.Close();
                    }
                }
            }

            return null;
        }
        
        public override void TriggerLoad<T>(string fileName, Action<SaveData<T>> onDone, bool skipEncryption)
        {
            // Runs synchronously, so onDone fires before TriggerLoad returns.
            SaveData<T> load = LoadImmediate<T>(fileName, skipEncryption);
            onDone?.Invoke(load);
        }

        public override void TriggerSave<T>(SaveData<T> data, Action<string> onDone, bool skipEncryption)
        {
            // Stays empty on success; onDone receives the failure message otherwise.
            string error = string.Empty;
            
            var binaryFormatter = new BinaryFormatter();
            if (string.IsNullOrEmpty(data.fileName))
            {
                error = "#SaveSystem# trying to save file with no file name.... abort abort!!";
            }
            else
            {
                try
                {
                    // Serializing fully into memory first means a serialization error throws
                    // before the target file is created or truncated.
                    var mStream = new MemoryStream();
                    binaryFormatter.Serialize(mStream, data);
                    // File.Create overwrites an existing save but does not create missing folders;
                    // that error is caught and reported as its message.
                    var targetFile = File.Create(GetFilePath(data.fileName));
                    mStream.WriteTo(targetFile);
                    targetFile.Close();
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
            }

            // onDone is invoked exactly once, on the calling thread.
            onDone?.Invoke(error);
        }

        /// <summary>
        /// A save file is read back only into the save's own types (the game's assembly); a file that
        /// names any other type fails to load, as a broken file does.
        /// </summary>
        protected sealed class SaveTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Called for each type named in the stream; the assembly is matched by simple name
            /// only, so version differences still bind, and every generic argument must also come
            /// from the assembly that defines SaveData&lt;&gt;.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Assembly saveAssembly = typeof(SaveData<>).Assembly;
                Type type = new AssemblyName(assemblyName).Name == saveAssembly.GetName().Name ? saveAssembly.GetType(typeName) : null;
                if (type == null || Array.Exists(type.GetGenericArguments(), argument => argument.Assembly != saveAssembly))
                {
                    // SerializationException is the type the load paths catch, so a rejected type
                    // ends as a null load.
                    throw new SerializationException("#SaveSystem# type not allowed in a save: " + typeName);
                }
                return type;
            }
        }
    }
    
    [Obsolete("Replaced by AsyncJsonSaveGameHandler")]
    public class AsyncSaveGameHandler : DefaultSaveGameHandler
    {
        private TaskScheduler _mainScheduler;
        private Action<string> _saveCallback;

        public override void Init(Action<string> onDone)
        {
            // Captured so load and save continuations run back on the thread that called Init.
            _mainScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            OnAsyncInitialize(onDone);
        }

        protected virtual void OnAsyncInitialize(Action<string> onDone)
        {
            base.Init(onDone);
        }

        public override void TriggerLoad<T>(string fileName, Action<SaveData<T>> onDone, bool skipEncryption)
        {
            Task.Run(() =>
            {
                // The continuation on the captured scheduler turns any fault into a null for
                // onDone.
                return LoadAsync<T>(fileName).ContinueWith(task =>
                {
                    //- Yes it's a good idea to do this, in order to make sure that we can get data loaded.
                    try
                    {
                        if (task.Exception != null)
                        {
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
                // onDone is passed as the continuation state and read back in HandleSaveResult.
                return SaveAsync(data).ContinueWith(
                    HandleSaveResult,
                    onDone,
                    _mainScheduler);
            });
        }

        private async Task<SaveData<T>> LoadAsync<T>(string fileName)
        {
            var filePath = GetFilePath(fileName);
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open))
                {
                    // An empty file returns null before any buffer is allocated.
                    if (fileStream.Length == 0)
                    {
                        return null;
                    }
                    
                    var buffer = new byte[fileStream.Length];
                    // The file is read asynchronously into memory, and the formatter then works on
                    // those bytes rather than on the file stream.
                    await fileStream.ReadAsync(buffer, 0, (int) fileStream.Length);
                    using (var memoryStream = new MemoryStream(buffer))
                    {
                        // Same binder as LoadImmediate; a rejected type is caught below and gives
                        // null.
                        var formatter = new BinaryFormatter { Binder = new SaveTypesBinder() };
                        // The as-cast gives null for a file holding a different SaveData type
                        // rather than throwing.
                        var loaded = formatter.Deserialize(memoryStream) as SaveData<T>;
                        return loaded;
                    }
                }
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

        private async Task<string> SaveAsync<T>(SaveData<T> data)
        {
            try
            {
                // After yielding, the rest runs as a continuation, so the caller gets the task
                // back before serialization starts.
                await Task.Yield();

                if (string.IsNullOrEmpty(data.fileName))
                {
                    return "#SaveSystem# trying to save file with no file name.... abort abort!!";
                }

                // Serializing into memory before opening the file means a serialization error
                // leaves an existing save untouched.
                using (var mStream = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(mStream, data);

                    var filePath = GetFilePath(data.fileName);
                    var directory = Path.GetDirectoryName(filePath);


                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    using (var fStream = File.Create(filePath))
                    {
                        try
                        {
                            // GetBuffer returns the stream's whole backing array, which can be
                            // larger than the data; writing only Length bytes keeps the unused
                            // capacity out of the file.
                            await fStream.WriteAsync(mStream.GetBuffer(), 0, (int) mStream.Length);
                        }
                        catch (Exception ex)
                        {
                            // Write errors come back as a message; the using block still disposes
                            // the file stream.
                            return ex.Message;
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Same reporting as the JSON handler: the state holds onDone, and a fault is reported and
        /// then rethrown.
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
