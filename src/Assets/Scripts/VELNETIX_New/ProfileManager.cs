/*
 * Holds a fixed array of profiles with a single slot and tracks which slot is active, with -1
 * meaning none. LoadProfile deserializes JSON into slot 0, loads its local save data and activates
 * it. If any step throws, it logs the error, clears the active index and empties the slot.
 * SetActiveProfile fills an empty valid slot with a new Profile and passes the active profile to
 * registered callbacks. Initialise must run before loading: it creates the array and registers for
 * periodic updates that save the active profile's local data.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class ProfileManager : Singleton<ProfileManager>
    {
        private const int MAX_PROFILES = 1;

        private const int INVALID_PROFILE_INDEX = -1;
        private const int DEFAULT_PROFILE_INDEX = 0;

        private Action<Profile> SelectProfileCallbacks;

        private Profile[] profiles;
        public int ActiveProfileIndex { get; private set; }

        public static bool HasActiveProfile
        {
            get
            {
                ProfileManager profileManager = ProfileManager.Instance;
                // The index check comes first, so before Initialise (index still -1) the
                // unallocated profiles array is never read.
                return (null != profileManager) && (profileManager.ActiveProfileIndex != INVALID_PROFILE_INDEX) && profileManager.profiles[profileManager.ActiveProfileIndex] != null;
            }
        }

        public static Profile Active
        {
            get
            {
                ProfileManager profileManager = ProfileManager.Instance;
                if (null != profileManager)
                {
                    // Any negative index, not only -1, yields null here.
                    if (profileManager.ActiveProfileIndex < 0)
                    {
                        return null;
                    }
                    else
                    {
                        return profileManager.profiles[profileManager.ActiveProfileIndex];
                    }
                }
                return null;
            }
        }

        protected override void Awake()
        {
            // Starts with no active profile so the static getters return null until Initialise and
            // a load run.
            ActiveProfileIndex = INVALID_PROFILE_INDEX;
            base.Awake();
        }

        public void Initialise()
        {
            profiles = new Profile[MAX_PROFILES];

            // The index is already -1 from Awake and the call is not forced, so no callbacks fire
            // here.
            SetActiveProfile(INVALID_PROFILE_INDEX);
            BritetoBehaviourManager.AddUpdate(this, 1000);
        }

        public override void UpdateScript()
        {
            base.UpdateScript();

            Profile profile = Active;
            if (null != profile)
            {
                profile.SaveLocalData();

                //handle expired Premium Account
                if (GameManager.Instance.ApplicationSettings.HasPremiumSubscription)
                {
                    // Runs on every update while the settings report a premium subscription, not
                    // only once.
                    profile.UserAccountDetails.RenewCurrentSubscription(false);
                }
            }
        }

        public void RegisterSetProfileCallback(Action<Profile> callback, bool callImmediately = false)
        {
            SelectProfileCallbacks += callback;
            if (callImmediately)
            {
                // The current profile may be null if nothing is loaded yet.
                callback(Active);
            }
        }

        public void UnregisterSetProfileCallback(Action<Profile> callback)
        {
            SelectProfileCallbacks -= callback;
        }

        public void LoadProfile(string json, string localSaveIdentifier)
        {
            int profileIndex = DEFAULT_PROFILE_INDEX;
            try
            {
                //Used to load objects from Json when namespaces have changed
                var deserializationBinder = new UseCurrentAssemblyDeserialisationBinder();
                profiles[profileIndex] = JsonConvert.DeserializeObject<Profile>(json, new JsonSerializerSettings
                {
                    //The new deserialization binder instance which is copiled with the current code
                    Binder = deserializationBinder,
                });
                // Local save data is applied before activation so callbacks receive a fully loaded
                // profile.
                profiles[profileIndex].LoadLocalSaveData(localSaveIdentifier);

                // Forced because reloading while slot 0 is active gives previous 0 and requested
                // 0, which alone would not notify callbacks.
                SetActiveProfile(profileIndex, true);
            }
            catch (Exception e)
            {
                Debug.LogError("Load Profile Exception: " + e);
                Debug.LogError("json: " + json);
                // Clearing the index first means UnloadProfile only nulls the slot, discarding any
                // partly loaded profile.
                SetActiveProfile(INVALID_PROFILE_INDEX);
                UnloadProfile(profileIndex);
            }
        }

        public void UnloadProfile(int index)
        {
            // Out-of-range indices, such as -1 from UnloadActiveProfile with nothing active, are
            // ignored.
            if (index >= 0 && index < MAX_PROFILES)
            {
                if (ActiveProfileIndex == index)
                {
                    SetActiveProfile(INVALID_PROFILE_INDEX);
                }
                profiles[index] = null;
            }
        }

        public void UnloadActiveProfile()
        {
            UnloadProfile(ActiveProfileIndex);
        }

        //forceChangedProfileCallback used to call the callback when a new active profile has been created, but the index has not changed (invalid/invalid)
        public void SetActiveProfile(int profileIndex, bool forceChangedProfileCallback = false)
        {
            int previousProfileIndex = ActiveProfileIndex;
            if (profileIndex >= 0 && profileIndex < MAX_PROFILES)
            {
                ActiveProfileIndex = profileIndex;
                // A valid but empty slot gets a new Profile, so a valid active index always yields
                // a non-null Active.
                if (Active == null)
                {
                    Profile defaultProfile = new Profile();
                    profiles[ActiveProfileIndex] = defaultProfile;
                }
            }
            else if (profileIndex == INVALID_PROFILE_INDEX)
            {
                // Slots are left intact, so reactivating the same index later returns the same
                // profile.
                ActiveProfileIndex = profileIndex;
            }
            else
            {
                Debug.LogError("Invalid profile Index: " + profileIndex);
            }

            // Example: previous -1 and requested 0 notifies callbacks, while requesting -1 when
            // already -1 notifies them only if forced.
            if (forceChangedProfileCallback || previousProfileIndex != profileIndex)
            {
                if (null != SelectProfileCallbacks)
                {
                    SelectProfileCallbacks(Active);
                }
            }
        }
    }
}
