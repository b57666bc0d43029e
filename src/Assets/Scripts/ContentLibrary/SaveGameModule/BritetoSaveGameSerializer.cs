/*
 * Turns save objects into bytes and back in two formats: plain BSON through Json.NET with no type
 * information, and JSON text that carries a $type name for every object so derived types survive a
 * round trip. Each format is read back only by its own pair: SerializeToFile with Deserialize<T>,
 * and the polymorphic writers with DeserializePolymorphism<T>. The polymorphic path can pass the
 * text through Crypt.SimpleXOREncryptionDecryption with ENCRYPTION_KEY, and the reader must get
 * the same useEncryption flag the writer used.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Briteto;

namespace Briteto.ContentLibrary.SaveGameModule
{
    public static class BritetoSaveGameSerializer
    {
        const int ENCRYPTION_KEY = 130;

        /// <summary>
        /// Closing the BsonWriter also closes the FileStream passed in, so the caller cannot keep
        /// using that stream afterwards.
        /// </summary>
        public static void SerializeToFile(object objectToSerialize, FileStream fileStream)
        {
            using (BsonWriter writer = new BsonWriter(fileStream))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(writer, objectToSerialize);
                writer.Close();
            }
        }

        /// <summary>
        /// StreamWriter encodes the text as UTF-8, and disposing it closes the caller's FileStream
        /// as well.
        /// </summary>
        public static void SerializeToFileWithPolyMorphism (object objectToSerialize, FileStream fileStream, bool useEncryption = false )
        {
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
				TypeNameHandling = TypeNameHandling.All
            };

            string json = JsonConvert.SerializeObject (objectToSerialize, Formatting.None, settings);

            if (useEncryption)
            {
                json = Crypt.SimpleXOREncryptionDecryption(json, ENCRYPTION_KEY);
            }

            using (StreamWriter streamWriter = new StreamWriter (fileStream))
            {
                streamWriter.Write (json);
                streamWriter.Close ();
            }
        }

        /// <summary>
        /// Gives the same text that SerializeToFileWithPolyMorphism writes, but returns it so the
        /// caller decides where to store it.
        /// </summary>
        public static string GetSerializedDataWithPolyMorphism(object objectToSerialize, bool useEncryption = false)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All
            };

            string json = JsonConvert.SerializeObject(objectToSerialize, Formatting.None, settings);

            if (useEncryption)
            {
                json = Crypt.SimpleXOREncryptionDecryption(json, ENCRYPTION_KEY);
            }
            return json;
        }

        public static T Deserialize<T>(byte[] serializedData)
        {
            T result;
            using (MemoryStream ms = new MemoryStream(serializedData))
            using (BsonReader reader = new BsonReader(ms))
            {
                JsonSerializer serializer = new JsonSerializer();
                result = serializer.Deserialize<T>(reader);
                reader.Close();
            }
            return result;
        }

        public static T Deserialize<T>(FileStream serializedDataStream)
        {
            // Reads only from the stream's current position to its end, so a stream that was
            // already partly read yields just the remaining bytes.
            byte[] serializedData = GetByteArrayFromFileStream(serializedDataStream);
            return Deserialize<T>(serializedData);
        }

        /// <summary>
        /// PolyMorpha stream to text, could cause an error if you deserialzie incorrectly.
        /// </summary>
        public static T DeserializePolymorphism<T> (byte[] serializedData, bool useEncryption = false)
        {
            // If deserialization throws, this stays default(T), which is null for reference types.
            // The error is only logged, so callers get that default value instead of an exception.
            T json = default(T);
            using(MemoryStream memoryStream = new MemoryStream (serializedData))
            {
                using(StreamReader stream = new StreamReader (memoryStream))
                {
                    string text = stream.ReadToEnd();
                    if (useEncryption)
                    {
                        text = Crypt.SimpleXOREncryptionDecryption(text, ENCRYPTION_KEY);
                    }
                        
                    // Replace makes Json.NET assign new collections rather than add saved items to
                    // ones a constructor already filled, such as the lists QuestProgress creates
                    // in its field initialisers.
                    var settings = new JsonSerializerSettings()
                    {
                        ObjectCreationHandling = ObjectCreationHandling.Replace,
						TypeNameHandling = TypeNameHandling.All
                    };
                    try
                    {
                        json = JsonConvert.DeserializeObject<T>(text, settings);
                    }
                    catch (Exception e)
                    {
                        TDebug.LogError(e.ToString());
                    }
                }
            }
            return json;
        }

        public static byte[] GetByteArrayFromFileStream(FileStream fileStream)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int bytesRead;
                // Copies in 16 KB chunks until Read returns 0 at the end of the stream. For
                // example, a 40000-byte file is read as 16384, then 16384, then 7232 bytes, and
                // ToArray returns exactly 40000 bytes.
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                }
                return ms.ToArray();
            }
        }
    }
}
