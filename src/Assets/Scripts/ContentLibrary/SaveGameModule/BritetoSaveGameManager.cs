/*
 * Keeps a fixed-size static array of player profiles and moves them to and from storage through a
 * saver utility, tracking which slot is active and which slots were flagged corrupt. Initialise
 * must run first: it sizes Profiles and the corruption flags, fills every slot with a fresh
 * profile of the requested type, clears the active index and builds and initialises the saver.
 * LoadAll then loads the slots one at a time in a coroutine; each load finishes through a callback
 * that replaces its slot and counts finished loads, and afterwards a requested slot is made
 * active. Saving, deleting and existence checks all take slot indices and go through the same
 * saver, and delete callbacks clear a slot's corrupt flag. The shared state is static, so the
 * static entry points forward to the singleton Instance for work that needs coroutines or
 * serialized settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Briteto.ContentLibrary.Compliance;
using Briteto.VELNETIX;

namespace Briteto.ContentLibrary.SaveGameModule
{
    public class BritetoSaveGameManager : Singleton<BritetoSaveGameManager>
    {

        /// <summary>
        /// Marks that no slot is active: InitialiseInternal sets ActiveProfileIndex to it,
        /// GetActiveProfile returns null for any negative index, and WaitForLoadToComplete skips
        /// activation when given it.
        /// </summary>
        public const int InvalidProfileIndex = -1;
        /// <summary>
        /// Passed to the saver's Initialise both from InitialiseInternal and from ReInitialise, so
        /// the saver is set up the same way each time.
        /// </summary>
        private const bool useEncryption = false;
        const string ProfileNameExtension = ".save";

        protected static readonly string StreamingAssetsUnityPath = "Media/StreamingAssets/";
        private static readonly string DefaultPs4SaveIconPath = StreamingAssetsUnityPath + "SaveIcon.png";

        public static int ActiveProfileIndex { get; private set; }
        /// <summary>
        /// Set by InitialiseInternal and reused by ReInitialise and GetFullFilePath; it stays null
        /// until Initialise runs.
        /// </summary>
        private static string ProfileNamePrefix;
        private static BritetoSaver<BritetoProfile> saverUtility;
        /// <summary>
        /// One entry per save slot, where slot i is the profile index i used with the saver. Load
        /// and delete callbacks replace entries in place, so a profile reference taken earlier can
        /// stop being the one held in its slot.
        /// </summary>
        public static BritetoProfile[] Profiles { get; private set; }

        /// <summary>
        /// Zero until Initialise runs. LoadAllRoutine loops over this many slots, and
        /// SetActiveProfileInternal checks indices against it rather than against Profiles.Length.
        /// </summary>
        private static int MaxProfileCount = 0;

        private static string GetFullFilePath(string filePath, int profileIndex)
        {
            // With directory "saves", prefix "SaveData" and index 2 this gives
            // "saves/SaveData2.save".
            return string.Format("{0}/{1}{2}{3}", filePath, ProfileNamePrefix, profileIndex, ProfileNameExtension);
        }

        public virtual string GetPs4SaveIconPath()
        {
            return DefaultPs4SaveIconPath;
        }

        public string SCREEN_NAME_OUT_OF_MEMORY = "OutOfMemoryScreen";
        public string SCREEN_NAME_SAVE_GAME_CORRUPTED = "SaveDataCorruptedScreen";

        /// <summary>
        /// Used in place of the profileNamePrefix argument when the caller leaves it at the default
        /// "SaveData", so the inspector value wins unless a different prefix is passed.
        /// </summary>
        [Header("Options")]
        [SerializeField]
        string filePrefix = "SaveData";

        /// <summary>
        /// Recomputed on every read from Profiles and ActiveProfileIndex, so it follows slot
        /// replacements made by loads and deletes.
        /// </summary>
        public static BritetoProfile Active { get { return GetActiveProfile(); } }

        #region Core Methods

        /// <summary>
        /// Keeps the last slot whose LastTimeSaved is at least the running best, which starts at
        /// Time.time, so ties go to the higher index. If no slot reaches Time.time the result stays
        /// 0. Example: with Time.time 10 and saved times 5, 20, 20 the result is 2.
        /// </summary>
        public int GetLastSavedIndex()
        {
            int result = 0;
            float latest = Time.time;
            BritetoProfile compToProfile = null;
            for (int i = 0; i < Profiles.Length; i++)
            {
                compToProfile = Profiles[i];
                if (compToProfile.LastTimeSaved >= latest)
                {
                    result = i;
                    latest = compToProfile.LastTimeSaved;
                }
            }
            return result;
        }

		/// <summary>
		/// Runs the same scan as GetLastSavedIndex but skips null slots and returns the profile
		/// itself. It returns null when no slot reaches Time.time or when the chosen profile is not
		/// a T.
		/// </summary>
		public T GetLastSavedProfile<T>() where T : BritetoProfile
		{
			BritetoProfile result = null;
			float latest = Time.time;
			BritetoProfile compToProfile = null;
			for (int i = 0; i < Profiles.Length; i++)
			{
                compToProfile = Profiles[i];
				if (compToProfile != null && compToProfile.LastTimeSaved >= latest)
				{
					result = compToProfile;
					latest = compToProfile.LastTimeSaved;
				}
			}
            return result as T;
		}

        /// <summary>
        /// Returns null instead of throwing when Initialise has not run or no slot is active. A
        /// non-negative index is not checked against the array length here.
        /// </summary>
        protected static BritetoProfile GetActiveProfile()
        {
            if (Profiles == null)
            {
                TDebug.LogError("Profiles are null! You probably changed code while in play mode?");
                return null;
            }
            if (ActiveProfileIndex < 0)
                return null;
            return Profiles[ActiveProfileIndex];
        }

        /// <summary>
        /// Returns the current active profile casted as T.
        /// <para>If the current profile does not match as T then returns null.</para>
        /// </summary>
        public static T GetActiveProfile<T>() where T : BritetoProfile
        {
            return GetActiveProfile() as T;
        }

        public BritetoSaver<BritetoProfile> GetSaveUtility()
        {
            return saverUtility;
        }

        /// <summary>
        /// Inherit from TBehaviour. Be sure to add to hierarchy!
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Log("Save Game Manager has awakened.");
            // Registers this manager with BritetoBehaviourManager, which the UpdateScript and
            // IsPaused overrides below are written to work with.
            BritetoBehaviourManager.AddUpdate(this, 1000);
        }

        #endregion

        [Header("Events")]
        public static Action OnSaveGameCorruptedEvent;

        public IntEvent OnMemoryFullEvent;
        /// <summary>
        /// Invoked by SaveNonStatic just before each write when there is an active profile.
        /// OnPreLoadEvent is invoked once for each LoadAll call that is accepted.
        /// </summary>
        public UnityEvent OnPreSaveEvent;
        public UnityEvent OnPreLoadEvent;

        [LabelOverride("PS4 Save Title Localised Code")]
        public string ps4SaveTitleLocalisedCode;
        [LabelOverride("PS4 Subtitle Localised Code")]
        public bool ps4LocaliseSubtitle;

        [LabelOverride("PS4 Detail Localised Code")]
        public bool ps4LocaliseDetail;

        [Header("PS4 Properties")]

        [LabelOverride("PS4 Title"), System.Obsolete("Use ps4SaveTitleLocalisedCode - TRC R4028 - Title must be localised, details and subtitles are optional")]
        public string ps4Title = "Briteto Game";

        [LabelOverride("PS4 Subtitle"), Tooltip("Use {0} in the name to show the save slot number")]
        public string ps4TSubtitle = "Save File";

        [LabelOverride("PS4 Detail")]
        public string ps4Detail = "A save file for saving progression in the game.";

        [SerializeField]
        public ManagerLogger myLogger = new ManagerLogger();

        [Header("Testing")]
        public bool testFullMemory;

        /// <summary>
        /// Updates the saver utility.
        /// </summary>
        public override void UpdateScript ()
        {
            // The saver exists only after Initialise, so updates before that do nothing.
            if (saverUtility != null)
                saverUtility.UpdateScript ();
        }

        /// <summary>
        /// Call IsPaused to make this work with BritetoBehaviourManager!
        /// This works with BritetoBehaviourManager 
        /// </summary>
        public override bool IsPaused()
        {
            return false;
        }

        /// <summary>
        /// Initialise the Save Game Manager with the specified class and settings.
        /// </summary>
        /// <param name="maxProfileCount">Max profile count.</param>
        /// <param name="profileNamePrefix">Profile name prefix.</param>
        public static void Initialise <T>(int maxProfileCount = 1, string profileNamePrefix = "SaveData") where T : BritetoProfile, new()
        {
            // Goes through Instance so that the inspector's filePrefix can replace the default
            // prefix.
            Instance.InitialiseInternal<T>(maxProfileCount, profileNamePrefix);
        }

        /// <summary>
        /// This is the Instance method for initialising the Save Game Manager. Please don't call this.
        /// </summary>
        /// <param name="maxProfileCount">Max profile count.</param>
        /// <param name="profileNamePrefix">Profile name prefix.</param>
        void InitialiseInternal <T>(int maxProfileCount, string profileNamePrefix = "SaveData") where T : BritetoProfile, new()
        {
            // Only the literal default is replaced, so any other value passed in is kept as given.
            if (profileNamePrefix == "SaveData")
            {
                profileNamePrefix = filePrefix;
            }

            Log("Save Game Initializing: " + maxProfileCount + ": File Name Prefix: " + profileNamePrefix);

            MaxProfileCount = maxProfileCount;

            // The array is rebuilt only when it is missing or its size changes. Calling Initialise
            // again with the same count keeps the loaded profiles and corruption flags.
            if (Profiles == null || MaxProfileCount != Profiles.Length)
			{
                // The array is created as T[] and held as BritetoProfile[]. Because of array
                // covariance, storing a profile that is not a T into it later throws
                // ArrayTypeMismatchException.
                BritetoProfile[] emptyProfileArray = new T[MaxProfileCount];
                Profiles = emptyProfileArray;
                IsSaveDataCorrupt = new bool[MaxProfileCount];
                for (int i = 0; i < MaxProfileCount; i++)
                {
                    Profiles[i] = Activator.CreateInstance<T>();
                }
            }

            ProfileNamePrefix = profileNamePrefix;
            // Each Initialise replaces the saver and clears the active slot, so SetActiveProfile
            // or LoadAll has to run again before Active returns a profile.
            saverUtility = new WindowsSaver<BritetoProfile>();
            ActiveProfileIndex = InvalidProfileIndex;

			if (saverUtility != null)
			{
                saverUtility.Initialise(profileNamePrefix, useEncryption);
			}
			else
			{
                Log("Saver Utility is null in save game manager.");
			}

            Log("Finished Save Game Initializing: " + maxProfileCount);
        }

        /// <summary>
        /// Create the specified profile T.
        /// </summary>
        static void Create<T>() where T : BritetoProfile, new()
        {
            // Puts a fresh T in the active slot. When no valid slot is active it only logs.
            if (ActiveProfileIndex >= 0 && ActiveProfileIndex < Profiles.Length)
            {
                BritetoProfile newProfile = Activator.CreateInstance<T>();
                Profiles[ActiveProfileIndex] = newProfile;
            }
            else
            {
                Log("Failed to create a new profile at: "+ActiveProfileIndex + " out of " + Profiles.Length);
            }
        }

        public static void SetActiveProfile<T>(int profileIndex) where T : BritetoProfile, new()
        {
            Instance.SetActiveProfileInternal<T>(profileIndex);
        }

        void SetActiveProfileInternal<T>(int profileIndex) where T : BritetoProfile, new()
        {
            // The index is checked against MaxProfileCount, which equals Profiles.Length after
            // Initialise.
            if (profileIndex >= 0 && profileIndex < MaxProfileCount)
            {
                ActiveProfileIndex = profileIndex;

                // Active reads the slot that was just selected. An empty slot gets a fresh T
                // before OnActivateProfile is called on it.
                if (Active == null)
                    Create<T>();

                Profiles[profileIndex].OnActivateProfile();
            }
            else
            {
                TDebug.LogError("ActiveProfileIndex set to invalid!");
                profileIndex = InvalidProfileIndex;
            }
        }

        bool IsSaveCorrupted(int profileIndex)
        {
            // False for any index outside the flag array, including InvalidProfileIndex, and false
            // before Initialise creates the array.
            return (IsSaveDataCorrupt != null && profileIndex.IsInRange(0, IsSaveDataCorrupt.Length) && IsSaveDataCorrupt[profileIndex] == true);
        }

        public void OnLoadGameCorrupted()
        {
            // Raises the static corruption event, then flags the slot the load routine is on at
            // that moment. It has to be called while that slot's load is in progress for the right
            // slot to be marked.
            OnSaveGameCorrupted();
            if (IsSaveDataCorrupt != null && currentLoadingProfileIndex.IsInRange(0, IsSaveDataCorrupt.Length))
            {
                IsSaveDataCorrupt[currentLoadingProfileIndex] = true;
            }
        }

        void ClearCorruptedStatus(int profileIndex)
        {
            if (IsSaveDataCorrupt != null && profileIndex.IsInRange(0, IsSaveDataCorrupt.Length))
            {
                IsSaveDataCorrupt[profileIndex] = false;
                Log("Profile no longer marked as corrupt: " + profileIndex);
            }
        }

        /// <summary>
        /// Saves the game if the current profile is marked as IsDirty and also updates the last time saved.
        /// </summary>
        public static bool SaveIfDirty ( SaveCompleteHandler saveEvent = null )
        {

            if (Instance != null)
            {
                // A corrupt slot is deleted first. The profile is marked dirty so that the
                // SaveIfDirty retried from the delete callback writes it. That callback runs after
                // ClearCorruptedStatus, so the retry takes the normal save branch. True here only
                // means the delete was started.
                if (Instance.IsSaveCorrupted(ActiveProfileIndex))
                {
                    var profile = BritetoSaveGameManager.Active;
                    if (profile != null)
                    {
                        profile.IsDirty = true;

                        Instance.DeleteSaveFileForProfile(ActiveProfileIndex, (sender) =>
                        {
                            SaveIfDirty(saveEvent);
                        });
                        return true;
                    }
                }
                else
                {
                    var profile = BritetoSaveGameManager.Active;
                    if (profile != null && profile.IsDirty)
                    {
                        Instance.ClearCorruptedStatus(ActiveProfileIndex);
                        // Stamps the save time in seconds since the epoch; GetLastSavedIndex and
                        // GetLastSavedProfile compare these stamps.
                        profile.LastTimeSaved = TimeManager.GetSecondsSinceEpoch();
                        Save(saveEvent);
                        return true;
                    }
                }
            }
            // False when there is no Instance, no active profile, or, for a slot that is not
            // corrupt, nothing dirty.
            return false;
        }

        /// <summary>
        /// Saves the game.
        /// </summary>
        /// <param name="saveEvent">Callback on save.</param>
        public static void Save(SaveCompleteHandler saveEvent = null)
        {
            Instance.SaveNonStatic (saveEvent);
        }

		/// <summary>
		/// Saves the game.
		/// </summary>
		/// <param name="saveEvent">Callback on save.</param>
        protected virtual void SaveNonStatic (SaveCompleteHandler saveEvent = null)
        {
            // Nothing is written and no callback runs when there is no active profile.
            if (Active != null)
            {
                OnPreSaveEvent.Invoke();
                // The logging and OnSaved handler is added to the caller's delegate, so it runs
                // after the caller's handler when the saver reports completion. OnSaved is called
                // only when the saver reports no out-of-memory.
                saveEvent += (bool isOutOfMemory) =>
                {
                    Log("Save Complete, is out of memory: " + isOutOfMemory );
                    if (!isOutOfMemory)
                    {
                        // Active is read again when the save completes. If the active slot was
                        // switched or replaced during the save, OnSaved goes to the current
                        // profile and not to the one written.
                        if (Active != null)
                        {
                            Active.OnSaved ();
                        }
                        else
                        {
                            TDebug.LogError ("Active save has been nulled, run for the hills!");
                        }
                    }
                    else
                    {
                        TDebug.LogError ("Could not save, out of Memory!");
                    }
                };

                Log ("[BritetoSaveManager] SaveNonStatic " + (saveEvent == null));
                saverUtility.Save(ActiveProfileIndex, Active, saveEvent);
            }
            else
            {
                Debug.LogError("Cannot save as Active is null.");
            }
        }
        
        /// <summary>
        /// Loads all profiles. Invokes the completion callback with whether loading succeeded.
        /// </summary>
        /// <param name="activeProfileIndex">Profile to load as active</param>
        /// <param name="onLoadedAll">Completion callback event.</param>
        public static void LoadAll<T>(int activeProfileIndex = 0, LoadCompleteHandler onLoadedAll = null) where T : BritetoProfile, new()
        {
            // When no Instance exists nothing happens, and the callback is not invoked.
            if(Instance) { Instance.LoadAllInternal<T>(activeProfileIndex, onLoadedAll); }
        }

		/// <summary>
		/// Loads all profiles. Invokes the completion callback with whether loading succeeded.
		/// </summary>
		/// <param name="activeProfileIndex">Profile to load as active</param>
		/// <param name="onLoadedAll">Completion callback event.</param>
        void LoadAllInternal<T>(int activeProfileIndex = 0, LoadCompleteHandler onLoadedAll = null) where T : BritetoProfile, new()
        {
            // A second call while a load is running is refused and its callback gets false at
            // once. The first call's callback still fires later.
            if (!isLoading)
            {
                isLoading = true;
                OnPreLoadEvent.Invoke();
                StartCoroutine(WaitForLoadToComplete<T>(onLoadedAll, activeProfileIndex));
            }
            else
            {
                Log("Failed to Load All of " + MaxProfileCount + " Profiles.");
                if (onLoadedAll != null) onLoadedAll(false);
            }
        }

        IEnumerator WaitForLoadToComplete<T>(LoadCompleteHandler onLoadedAll, int activeProfileIndex) where T : BritetoProfile, new()
        {
            // After the per-slot routine, it waits for isLoading to drop, which
            // OnCompletedLoadProfile does once the finished count reaches MaxProfileCount. It then
            // activates the requested slot and reports success as the inverse of didFailLoad.
            yield return StartCoroutine(LoadAllRoutine<T>());
            while (isLoading)
            {
                yield return null;
            }

            if (activeProfileIndex != InvalidProfileIndex)
            {
                SetActiveProfileInternal<T>(activeProfileIndex);
            }
            Log("Finished Loading All " + MaxProfileCount + " Profiles. Invoking OnLoadAllEvent: " + (!didFailLoad).ToString ());
            if (onLoadedAll != null) onLoadedAll(!didFailLoad);
        }

        [HideInInspector]
        public bool isLoading = false;

        int currentLoadingProfileIndex;
        int loadFinishedCount;

        IEnumerator LoadAllRoutine<T>() where T : BritetoProfile, new()
        {
			// Loads slots strictly one after another. Each load is started, then the routine waits
			// 0.1666 seconds and until loadFinishedCount reaches index + 1. With three slots:
			// start slot 0 and wait for count 1, then slot 1 and wait for 2, then slot 2 and wait
			// for 3.
			loadFinishedCount = 0;
            currentLoadingProfileIndex = 0;

            while (currentLoadingProfileIndex < MaxProfileCount)
            {
                // Reset before each slot's load, so the value read after loading reflects the last
                // slot loaded.
                didFailLoad = false;
                LoadProfile<T>(currentLoadingProfileIndex);
                yield return new WaitForSeconds(0.1666f);
                // currentLoadingProfileIndex keeps pointing at this slot while it waits, which is
                // what OnLoadGameCorrupted uses to flag it.
                while (loadFinishedCount != (currentLoadingProfileIndex + 1))
                {
                    yield return null;
                }
                yield return null;
                currentLoadingProfileIndex += 1;
            }
            Log("Finished Loading " + MaxProfileCount + " Profiles.");
        }

        [HideInInspector]
        public bool didFailLoad = false;

        void LoadProfile<T>(int profileIndex) where T : BritetoProfile, new()
        {
            string fullFilePathForLog = saverUtility.GetFilePath(profileIndex);

            // The lambda captures profileIndex, so the result goes to the slot the load was
            // started for, whatever currentLoadingProfileIndex holds by then.
            SaveUtilityHandler<BritetoProfile> onCompletedLoadedProfile = (object sender, BritetoProfile newProfile) =>
            {
                OnCompletedLoadProfile<T>(profileIndex, sender, newProfile);
            };

            StartCoroutine(saverUtility.Load(profileIndex, onCompletedLoadedProfile));
        }
		
        /// <summary>
        /// One flag per slot, allocated together with Profiles. OnLoadGameCorrupted sets a flag; a
        /// finished delete or a dirty save clears it.
        /// </summary>
        bool[] IsSaveDataCorrupt;

        void OnCompletedLoadProfile<T>(int profileIndex, object sender, BritetoProfile newProfile) where T : BritetoProfile, new()
        {
            // A null result is replaced by a fresh T, so every slot holds a profile once loading
            // ends. OnLoaded runs in both cases.
            if(newProfile != null)
            {
                Log("Setting Profiles["+ profileIndex + "]: " + newProfile.ToString());
                Profiles[profileIndex] = newProfile;
            }
            else 
            {
                Log("Creating new Profile [" + profileIndex + "]");
                Profiles[profileIndex] = Activator.CreateInstance<T>();
            }

            Profiles[profileIndex].OnLoaded();

            loadFinishedCount += 1;
            // With three slots, isLoading drops when the third callback raises the count to 3,
            // which releases WaitForLoadToComplete.
            if (loadFinishedCount == MaxProfileCount)
            {
                Log("Loading " + MaxProfileCount + " Profiles has finished.");
                isLoading = false;
            }
        }

        #region Erase Active Profile

        /// <summary>
        /// Resets the stats in the current active profile.
        /// </summary>
        public static void ResetCurrentProfile<T>() where T: BritetoProfile, new()
        {
            // Deletes the active slot's file, and once the delete completes replaces the slot with
            // a fresh T.
            DeleteCurrentProfile<T>(null, true);
        }

        #endregion

        #region DataManagement

        void DeleteAll<T>() where T: BritetoProfile, new()
        {
            Log("===Deleting all profiles: " + Profiles.Length + " ===");
            // Starts a delete for every slot without waiting for any of them to finish. Each slot
            // is replaced by a fresh T in its own callback.
            for (int i = 0; i < Profiles.Length; i++)
            {
                DeleteProfile<T>(i, null, true);
            }
        }

        /// <summary>
        /// Deletes the current profile.
        /// </summary>
        /// <param name="onDeleteProfile">Callback on delete profile.</param>
        /// <param name="eraseLoadedProfileData">Whether the loaded profile data is replaced by a fresh profile once the save has been deleted.</param>
        public static void DeleteCurrentProfile<T>(SaverDeletedHandler<BritetoProfile> onDeleteProfile = null, bool eraseLoadedProfileData = true) where T : BritetoProfile, new()
        {
			DeleteProfile<T>(ActiveProfileIndex, onDeleteProfile, eraseLoadedProfileData);
        }

        /// <summary>
        /// Deletes the specified profile index.
        /// </summary>
        /// <param name="profileIndex">Profile index.</param>
        /// <param name="onDeleteProfile">Callback on delete profile.</param>
        /// <param name="eraseLoadedProfileData">Whether the loaded profile data is replaced by a fresh profile once the save has been deleted.</param>
        public static void DeleteProfile<T>(int profileIndex = 0, SaverDeletedHandler<BritetoProfile> onDeleteProfile = null, bool eraseLoadedProfileData = true) where T:BritetoProfile, new()
        {
            // The slot is replaced only inside the delete callback, so the old profile stays in
            // place until the saver reports completion. The caller's callback runs after the
            // replacement. An invalid index or a null slot only logs a warning, and no callback
            // runs.
            if(Instance != null)
            {
			    if (Profiles != null && profileIndex.IsInRange(0, Profiles.Length) && Profiles[profileIndex] != null)
			    {
			        Log("Deleting profile at " + ActiveProfileIndex + " : EraseLoadedProfileData: " + eraseLoadedProfileData);
                    Instance.DeleteSaveFileForProfile(profileIndex, (sender) => 
			        {
			            if (eraseLoadedProfileData)
			            {
			                Profiles[profileIndex] = Activator.CreateInstance<T>();
                            TDebug.Log("Deleted profile at " + profileIndex);
			            }
			            if(onDeleteProfile != null)
			            {
			                onDeleteProfile(sender);
			            }
			        });
			    }
			    else
			    {
			        Debug.LogWarning("Save games not initialized properly: " + profileIndex + " out of " + (Profiles != null ? Profiles.Length : 0) + " profiles.");
			    }
            }
            else
            {
                Debug.LogError("Briteto Save game Manager not initialised");
            }
        }

        void DeleteSaveFileForProfile(int profileIndex, SaverDeletedHandler<BritetoProfile> onDeleteProfile = null)
        {
            // Nothing is deleted and no callback runs when the index is out of range or the slot
            // is null.
            if (Profiles != null && profileIndex.IsInRange (0, Profiles.Length) && Profiles[profileIndex] != null) 
            {
                string filePath = saverUtility.GetFilePath(profileIndex);
                saverUtility.Delete(filePath, (sender) =>
                {
                    // Clearing the flag before the callback lets SaveIfDirty's retry take the
                    // normal save path.
                    ClearCorruptedStatus(profileIndex);
                    onDeleteProfile(sender);
                });
            }
        }

        #region Stubs_for_intel

        public void DownloadData()
        {
            // Starts a sync whose completion handler only logs; the success flag it receives is
            // not used.
            SynchGameDataEvent synchData = (bool wasSuccessful) =>
            {
                Log("Synced Data.");
            };

            SynchData(synchData);
        }

        public void UploadData()
        {
        }

        #endregion

        /// <summary>
        /// Synchonise Data with the cloud.
        /// </summary>
        /// <param name="onSynchedGameData">On synched game data.</param>
        public void SynchData(SynchGameDataEvent onSynchedGameData)
        {
            // Needs Initialise first, because that is where saverUtility is created.
            saverUtility.Synch(onSynchedGameData);
        }

        #endregion

		public static void OnSaveGameCorrupted()
		{
			Log("Save Error.");
			if (OnSaveGameCorruptedEvent != null)
			{
                OnSaveGameCorruptedEvent();
			}
		}

        public BritetoSaver<BritetoProfile> GetSaverUtility()
        {
            return saverUtility;
        }

        public void ReInitialise()
        {
            // Runs the saver's Initialise again with the stored prefix. Unlike Initialise, it does
            // not rebuild Profiles, create a new saver or reset the active slot.
            saverUtility.Initialise(ProfileNamePrefix, useEncryption);
        }

        public BritetoProfile GetProfile(int profileIndex = 0)
        {
            // Returns null instead of throwing for an index outside the array; Profiles itself
            // must already exist.
            if (profileIndex >= 0 && profileIndex < Profiles.Length)
            {
                return Profiles[profileIndex];
            }
            return null;
        }

        public static bool HasSaved (int profileIndex = 0)
        {
            if (Instance)
            {
                // Reads the in-memory profile's own HasSaved. DoesSaveGameExist instead asks the
                // saver about storage.
                var profile = Instance.GetProfile(profileIndex);
                if (profile != null)
                {
                    return profile.HasSaved();
                }
            }
            return false;
        }

        public static bool DoAnySaveGamesExist()
        {
            var instance = Instance;
            bool result = false;
            if (instance == null)
            {
                return result;
            }

            // Asks the saver about each slot and stops at the first slot it reports as present.
            int numProfiles = Profiles.Length;
            for (int i = 0; i < numProfiles; i++)
            {
                result = instance.GetSaverUtility().DoesSaveExist(i);
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        public static bool DoesSaveGameExist(int profileIndex)
        {
            var instance = Instance;
            bool result = false;
            if (instance == null)
            {
                return result;
            }

            int numProfiles = Profiles.Length;
            // An index outside the slot range gives false without asking the saver.
            if (profileIndex.IsInRange(0, numProfiles))
            {
                result = instance.GetSaverUtility().DoesSaveExist(profileIndex);
            }
            return result;
        }

		public static bool IsSaveGameCorrupt(int profileIndex)
		{
			var instance = Instance;
            // Reports the flag recorded during loading, not a new check of the file.
            return instance != null && instance.IsSaveCorrupted(profileIndex);
		}

        public static bool AreAnySavesCorrupt()
        {
            var instance = Instance;
            var result = false;
            if(instance == null)
            {
                return result;
            }

            // Stops at the first flagged slot. These are the flags recorded by
            // OnLoadGameCorrupted, not a new check of storage.
            int numProfiles = Profiles.Length;
            for (int i = 0; i < numProfiles; i++)
            {
                result = IsSaveGameCorrupt(i);
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        // === DEBUG STUFF ===

		public void OnGUI()
		{
			// Draws only when the logger's BeginGUI returns true, and EndGUI is called inside that
			// same branch so the two stay paired.
			if(myLogger != null && myLogger.BeginGUI())
			{
				GUILayout.Label("Application Pause? " + PlatformManager.IsApplicationPaused(), myLogger.GetStyle());
				// DrawDebug is reached only when Profiles and Active are both set, which it relies
				// on.
				if (Profiles != null && Active != null)
                {
					DrawDebug();
                    
				}
                else
				{
                    GUILayout.Label("No Active Profile", myLogger.GetStyle());
                    GUILayout.Label("Profiles null? " + (Profiles == null), myLogger.GetStyle());
                    if (Profiles != null)
                    {
						GUILayout.Label("Profiles Length? " + Profiles.Length, myLogger.GetStyle());
                    }
				}
				myLogger.EndGUI();
			}
		}

        protected virtual void DrawDebug()
        {
			// Called only when Profiles and Active are non-null, so Active.OnGUI runs without a
			// check. An override has to keep that precondition or add its own checks.
			GUILayout.Label("Active Profiles: " + Profiles.Length, myLogger.GetStyle());
			for (int i = 0; i < Profiles.Length; i++)
			{
				if (Profiles[i] != null)
				{
					GUILayout.Label("Profiles[" + i + "] Saved: " + Profiles[i].HasSaved() + ", corrupt: " + IsSaveCorrupted(i));
				}
				else
				{
					GUILayout.Label("Null Profile at " + i);
				}
			}
			GUILayout.Space(30f);
			Active.OnGUI();
        }

        public static void Log(string line)
        {
            // Falls back to Debug.LogError with an "E: " prefix when there is no Instance or
            // logger, so messages from before the manager is ready still show up, as errors.
            if (Instance != null && Instance.myLogger != null)
            {
                Instance.myLogger.Log(line);
            }
            else
            {
                Debug.LogError("E: " + line);
            }
        }

        public void DebugTest_DisableDebug ()
        {
            // Clears the logger and turns its debug mode off.
            myLogger.Clear ();
            myLogger.SetDebug (false);
        }

        public void DebugTest_LoadAll()
        {
            Log("Loading Game");
            // Loads with BritetoProfile as the type and the default active index, so slot 0 is
            // activated and empty slots get base profiles.
            LoadAll<BritetoProfile>();
        }

        public void DebugTest_SaveAll()
        {
            Log("Saving Game");
            SaveNonStatic();
        }

        public void DebugTest_DeleteAll()
        {
            Log("Loading Game");
            // Starts a delete for every slot and replaces each one with a base BritetoProfile once
            // its delete completes.
            DeleteAll<BritetoProfile>();
        }
		
		public void Test_DeleteAll()
		{
            // Uses DeleteProfile's defaults, so only slot 0 is deleted and then replaced with a
            // fresh profile.
            DeleteProfile<BritetoProfile>();
        }
    }
}
