/*
 * Reads and writes each numbered profile as one file under the application's persistent data
 * folder, turning profiles into text and back through BritetoSaveGameSerializer. Initialise must
 * run first, because it sets the file name prefix and encryption flag that every path, save and
 * load then uses. Save reports its result by calling the completion callback with false on success
 * and true on any failure. On a memory-full failure it also passes the data's byte count to the
 * manager's OnMemoryFullEvent. Load is a coroutine that hands the caller either the loaded profile
 * or null.
 */
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

namespace Briteto.ContentLibrary.SaveGameModule
{
    /// <summary>
	/// Brief: Controls saving for Windows.
	/// </summary>
    public class WindowsSaver<T> : BritetoSaver<T> where T : BritetoProfile
    {
        /// <summary>
        /// Static fields of a generic class are separate for each closed type T, so every
        /// WindowsSaver of the same T shares this prefix and the encryption flag below.
        /// </summary>
        private static string fileNamePrefix = "";
        private const string ProfileNameExtension = ".save";
        private static bool useEncryption = false;

        public void UpdateScript()
        {

        }

        /// <summary>
        /// Nothing is synched here; the callback is called at once with false.
        /// </summary>
        public void Synch(SynchGameDataEvent onSynchedGameData)
        {
            onSynchedGameData(false);
        }

        public void Upload(string serializedData)
        {

        }

        public void Initialise(string newPrefix, bool newUseEncryption)
        {
            BritetoSaveGameManager.Log("WindowsSaver Initialise");
            fileNamePrefix = newPrefix;
            useEncryption = newUseEncryption;
        }

        /// <summary>
        /// Example: with prefix "slot" and index 2, this gives persistentDataPath + "/slot2.save".
        /// </summary>
        public string GetFilePath(int profileIndex)
        {
            string saveName = fileNamePrefix + profileIndex + ProfileNameExtension;
            return Application.persistentDataPath + "/" + saveName;
        }

        public void Save(int profileIndex, BritetoProfile saveObject, SaveCompleteHandler onSaveEvent)
        {
            string saveFilePath = GetFilePath(profileIndex);

            // The empty start value is only read if serialization returns without throwing.
            string serializedData = "";
            try
            {
                // If serialization throws, the callback gets true and the method returns before
                // any file is created, so an existing save stays as it was.
                serializedData = BritetoSaveGameSerializer.GetSerializedDataWithPolyMorphism(saveObject, useEncryption);
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error with GetSerializedDataWithPolyMorphism: " + e.ToString());
                BritetoSaveGameManager.Log("Error with GetSerializedDataWithPolyMorphism: " + e.ToString());

                if (onSaveEvent != null)
                {
                    onSaveEvent.Invoke(true);
                }
                return;
            }

            BritetoSaveGameManager.Log("Saving Bytes Count: " + saveFilePath);

            // This is the ASCII byte count of the serialized text, and it is reported to
            // OnMemoryFullEvent as the size that could not be written.
            int sizeOfData = Encoding.ASCII.GetByteCount(serializedData);

            // When the manager's testFullMemory flag is set, no file is written and the
            // memory-full path below runs instead.
            if (Singleton<BritetoSaveGameManager>.Instance.testFullMemory == false)
            {
                try
                {
                    // File.Create truncates any existing file at this path, so a failed write part
                    // way through can leave a shorter file behind.
                    using (StreamWriter sw = new StreamWriter(File.Create(saveFilePath)))
                    {
                        sw.Write(serializedData);
                        sw.Close();
                    }

                    if (onSaveEvent != null)
                    {
                        onSaveEvent.Invoke(false);
                    }
                }
                catch (IOException e)
                {
                    TDebug.LogWarning("e: " + e.ToString());

                    //Out of memory event
                    if (null != Singleton<BritetoSaveGameManager>.Instance && Singleton<BritetoSaveGameManager>.Instance.OnMemoryFullEvent != null)
                    {
                        Singleton<BritetoSaveGameManager>.Instance.OnMemoryFullEvent.Invoke(sizeOfData);
                    }

                    if (onSaveEvent != null)
                    {
                        //Something bad happened because...you may be out of memory
                        onSaveEvent.Invoke(true);
                    }
                }
            }
            else //Forced memory full save test.
            {
                //Out of memory event
                if (null != Singleton<BritetoSaveGameManager>.Instance && Singleton<BritetoSaveGameManager>.Instance.OnMemoryFullEvent != null)
                {
                    Singleton<BritetoSaveGameManager>.Instance.OnMemoryFullEvent.Invoke(sizeOfData);
                }

                if (onSaveEvent != null)
                {
                    //Something bad happened because...you may be out of memory
                    onSaveEvent.Invoke(true);
                }
            }
        }

        public IEnumerator Load(int profileIndex, SaveUtilityHandler<T> onLoadEvent)
        {
            string saveFilePath = GetFilePath(profileIndex);

            // Stays null if the file is missing or cannot be deserialized, and the callback then
            // receives null.
            T loadObject = null;
            if (File.Exists(saveFilePath))
            {
                using (FileStream file = File.Open(saveFilePath, FileMode.Open))
                {
                    try
                    {
                        byte[] rawData = BritetoSaveGameSerializer.GetByteArrayFromFileStream(file);
                        // Deserializing as T with the same encryption flag that Save used is what
                        // brings the derived profile type back.
                        loadObject = BritetoSaveGameSerializer.DeserializePolymorphism<T>(rawData, useEncryption);

                        BritetoSaveGameManager.Log("Loaded profile at " + saveFilePath + "-=- Length: " + rawData.Length);
                    }
                    catch (System.Exception e)
                    {
                        TDebug.Log(e.ToString());
                    }

                    file.Close();
                }
            }
            else
            {
                TDebug.LogWarning(saveFilePath + " does not exist. Can not load profile at: " + saveFilePath);
            }

            // The callback runs before the first yield, so the result arrives during the
            // coroutine's first step.
            onLoadEvent(this, loadObject);
            yield return null;
        }

        /// <summary>
        /// Takes a full path rather than a profile index, and calls the callback even when no file
        /// existed.
        /// </summary>
        public void Delete(string filePath, SaverDeletedHandler<T> onDeleteEvent)
        {
            if (File.Exists(filePath))
            {
                TDebug.Log("Deleted profile at " + filePath);
                File.Delete(filePath);
            }

            onDeleteEvent(this);
        }

        public bool DoesSaveExist(int profileIndex)
        {
            return File.Exists(GetFilePath(profileIndex));
        }
    }
}
