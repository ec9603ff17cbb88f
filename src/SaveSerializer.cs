/*
 * Turns save data into bytes and back as JSON via Unity's JsonUtility, optionally AES-encrypted.
 * The key is derived with PBKDF2 from a fixed secret and salt, so both must stay identical for old
 * saves to load. Encrypted output is a random 16-byte IV written in the clear, followed by the
 * ciphertext; reading takes the IV from the front and decrypts the rest.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Welbelor.Save;

public static class SaveSerializer
{
    private static string secretKey = "<SECRET_KEY>";
    private static byte[] salt = new byte[32];

    private static void SerializeData<T>(Stream dataStream, T dataToSave, bool encrypt)
    {
        Stream targetStream = dataStream;
        Rijndael rijndael = null;
        try
        {
            if (encrypt == true)
            {
                var key = new Rfc2898DeriveBytes(secretKey, salt);
                RNGCryptoServiceProvider prng = new RNGCryptoServiceProvider();
                // A 32-byte key selects AES-256, and a fresh random IV per save makes identical
                // data encrypt differently.
                byte[] aesKey = key.GetBytes(32);
                byte[] aesIV = new byte[16];
                prng.GetBytes(aesIV);

                rijndael = Rijndael.Create();
                rijndael.Key = aesKey;
                rijndael.IV = aesIV;
                var encryptor = rijndael.CreateEncryptor();

                // The IV goes to the raw stream before the CryptoStream wraps it, so it stays
                // unencrypted at the start of the output.
                dataStream.Write(aesIV, 0, 16);
                targetStream = new CryptoStream(dataStream, encryptor, CryptoStreamMode.Write);
            }

            // Disposing the writer also disposes the CryptoStream, which writes the final padded
            // block; the output is incomplete until then.
            using (var streamWriter = new StreamWriter(targetStream))
            {
                streamWriter.Write(UnityEngine.JsonUtility.ToJson(dataToSave));
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("SerializeData(ERROR)\n" + e);
            // Logs and rethrows, so callers still see the failure.
            throw;
        }
        finally
        {
            rijndael?.Dispose();
        }
    }

    private static T DeserializeData<T>(Stream dataStream, bool encrypted) where T : class
    {
        Stream targetStream = dataStream;
        Rijndael rijndael = null;

        T result = default(T);

        try
        {
            if (encrypted == true)
            {
                // Derive the key for decryption
                var key = new Rfc2898DeriveBytes(secretKey, salt);
                byte[] aesKey = key.GetBytes(32);

                // Extract the IV from stream and apply it
                byte[] aesIV = new byte[16];
                // Must read exactly the 16 bytes SerializeData wrote, before anything else.
                dataStream.Read(aesIV, 0, 16);

                rijndael = Rijndael.Create();
                rijndael.Key = aesKey;
                rijndael.IV = aesIV;
                var decryptor = rijndael.CreateDecryptor();

                targetStream = new CryptoStream(dataStream, decryptor, CryptoStreamMode.Read);
            }

            using (var streamReader = new StreamReader(targetStream))
            {
                result = UnityEngine.JsonUtility.FromJson<T>(streamReader.ReadToEnd());
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("DeserializeData(ERROR)\n" + e);
            throw;
        }
        finally
        {
            rijndael?.Dispose();
        }

        return result;
    }

    public static SaveData<T> DeserializeSaveDataFromBytes<T>(byte[] bytes, bool encrypted)
    {
        var stream = new MemoryStream(bytes, writable: false);
        return DeserializeData<SaveData<T>>(stream, encrypted);
    }

    public static byte[] SerializeSaveDataToBytes<T>(SaveData<T> saveGameFile, bool encrypt)
    {
        var stream = new MemoryStream();
        SerializeData(stream, saveGameFile, encrypt);
        // ToArray still works after the writer has closed the MemoryStream.
        return stream.ToArray();
    }
}
