/*
 * Keeps a profile's local preferences in a Newtonsoft-serialized LocalSaveData, where every public
 * setter raises IsDirty so that Profile.SaveLocalData writes the file only after a change. Profile
 * forwards its properties to one LocalSaveData instance. That instance stays null until
 * LoadLocalSaveData runs, so the load must come before any other member is used. The default
 * filter preset is saved as either an index into the user's presets or the name of a built-in
 * preset, and it is turned back into an object on load. Unit changes notify registered listeners,
 * and odds-vendor changes notify the OddsManager singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// The JSON shape of a profile's local settings. Private fields marked JsonProperty are what
    /// goes to disk. The JsonIgnore properties wrap them so that each assignment flags the object
    /// as needing a save.
    /// </summary>
    public class LocalSaveData
    {
        /// <summary>
        /// Both slots stay -1 until SetDefaultBookieID or SwapVendorsID stores a vendor Id in them.
        /// </summary>
        [JsonProperty]
        private int oddsVendorIdSlot1 = -1;
        [JsonProperty]
        private int oddsVendorIdSlot2 = -1;

        [JsonProperty]
        private LocalisationLanguage languageSettings = LocalisationLanguage.English_Australia;
        [JsonProperty]
        private DistanceUnits distanceUnits = DistanceUnits.Unset;
        [JsonProperty]
        private WeightUnits weightUnits = WeightUnits.Unset;
        [JsonProperty]
        private bool toolTipActive = false;
        [JsonProperty]
        private bool tutorialActive = false;

        [JsonProperty]
        private bool hasLoggedInBefore = false;

        [JsonProperty]
        private bool hasDoneMeetingTutorial = false;
        [JsonProperty]
        private bool hasDoneFieldModeTutorial = false;
        [JsonProperty]
        private bool hasDoneGridModeTutorial = false;
        [JsonProperty]
        private bool hasDoneHorseFormTutorial = false;
        [JsonProperty]
        private bool hasDoneRaceAnalysisTutorial = false;
        [JsonProperty]
        private bool hasDoneOddsComparisonTutorial;
        [JsonProperty]
        private bool hasDoneFormFilterTutorial;
        [JsonProperty]
        private bool hasDoneBetCalcTutorial;
        /// <summary>
        /// Profile's SetHasDone* methods add one here only when a tutorial flag goes from false to
        /// true. Clearing a flag leaves the count as it is. Only ResetNumberOfCompletedTutorials
        /// sets it back to 0.
        /// </summary>
        [JsonProperty]
        private int numberOfTutorialsCompleted = 0;

        [JsonProperty]
        private int defaultViewMode = 0;
        
        [JsonProperty]
        private int defaultStake = 2;
        [JsonProperty]
        private int defaultBetCalcStake = 20;
        /// <summary>
        /// Profile adds to and removes from this list directly. A list change does not pass through
        /// a setter, so those Profile methods set IsDirty themselves.
        /// </summary>
        [JsonProperty]
        public List<FilterPreset> filterPresets = new List<FilterPreset>();
        /// <summary>
        /// This field and defaultPresetBuiltInName hold the saved form of DefaultFilterPreset. They
        /// are written only by OnSerializingMethod and read back by OnDeserializedMethod.
        /// </summary>
        [JsonProperty]
        private int defaultPresetIndex = -1;
        [JsonProperty]
        public string defaultPresetBuiltInName;

        /// <summary>
        /// Not persisted, so a freshly deserialized object starts clean (false).
        /// Profile.SaveLocalData writes only while this is true and clears it afterwards.
        /// </summary>
        [JsonIgnore]
        public bool IsDirty { get; set; }

        /// <summary>
        /// This property and the ones after it set IsDirty on every assignment, even when the value
        /// is unchanged. Profile's SetDefault* methods compare first to avoid needless writes.
        /// </summary>
        [JsonIgnore]
        public int OddsVendorIdSlot1
        {
            get => oddsVendorIdSlot1;
            set
            {
                oddsVendorIdSlot1 = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public int OddsVendorIdSlot2
        {
            get => oddsVendorIdSlot2;
            set
            {
                oddsVendorIdSlot2 = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public DistanceUnits DistanceUnits
        {
            get => distanceUnits;
            set
            {
                distanceUnits = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public WeightUnits WeightUnits
        {
            get => weightUnits;
            set
            {
                weightUnits = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool ToolTipActive
        {
            get => toolTipActive;
            set
            {
                toolTipActive = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool HasLoggedInBefore
        {
            get => hasLoggedInBefore;
            set
            {
                hasLoggedInBefore = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool HasDoneMeetingTutorial
        {
            get => hasDoneMeetingTutorial;
            set
            {
                hasDoneMeetingTutorial = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool HasDoneFieldModeTutorial
        {
            get => hasDoneFieldModeTutorial;
            set
            {
                hasDoneFieldModeTutorial = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool HasDoneGridModeTutorial
        {
            get => hasDoneGridModeTutorial;
            set
            {
                hasDoneGridModeTutorial = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool HasDoneHorseFormTutorial
        {
            get => hasDoneHorseFormTutorial;
            set
            {
                hasDoneHorseFormTutorial = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool HasDoneRaceAnalysisTutorial
        {
            get => hasDoneRaceAnalysisTutorial;
            set
            {
                hasDoneRaceAnalysisTutorial = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool HasDoneOddsComparisonTutorial
        {
            get => hasDoneOddsComparisonTutorial;
            set
            {
                hasDoneOddsComparisonTutorial = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool HasDoneFormFilterTutorial
        {
            get => hasDoneFormFilterTutorial;
            set
            {
                hasDoneFormFilterTutorial = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public bool HasDoneBetCalcTutorial
        {
            get => hasDoneBetCalcTutorial;
            set
            {
                hasDoneBetCalcTutorial = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public int NumberOfTutorialsCompleted
        {
            get => numberOfTutorialsCompleted;
            set
            {
                numberOfTutorialsCompleted = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public int DefaultViewMode
        {
            get => defaultViewMode;
            set
            {
                defaultViewMode = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public int DefaultStake
        {
            get => defaultStake;
            set
            {
                defaultStake = value;
                IsDirty = true;
            }
        }

        [JsonIgnore]
        public int DefaultBetCalcStake
        {
            get => defaultBetCalcStake;
            set
            {
                defaultBetCalcStake = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter leaves IsDirty alone.
        /// Profile.DefaultFilterPreset sets the flag itself.
        /// </summary>
        [JsonIgnore]
        public FilterPreset DefaultFilterPreset { get; set; }

        /// <summary>
        /// Newtonsoft calls this before writing. It encodes DefaultFilterPreset into the two
        /// persisted fields. Both are cleared first so that old values are not written again. A
        /// built-in preset is saved by name only, and the early return keeps the index at -1. A
        /// user preset is saved as its position in filterPresets, found with ==. If it is not in
        /// the list, both fields stay cleared and the default is gone after reload.
        /// </summary>
        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            defaultPresetIndex = -1;
            defaultPresetBuiltInName = null;

            if (DefaultFilterPreset != null)
            {
                if (DefaultFilterPreset.BuiltIn)
                {
                    defaultPresetBuiltInName = DefaultFilterPreset.Name;
                    return;
                }

                if (filterPresets != null)
                {
                    var index = filterPresets.FindIndex(x => x == DefaultFilterPreset);
                    if (index >= 0)
                    {
                        defaultPresetIndex = index;
                    }
                }
            }
        }

        /// <summary>
        /// Newtonsoft calls this after filling the fields. A valid index wins over the built-in
        /// name. The name lookup scans FilterManager's builtInPresets and takes the first preset
        /// with the same name, so that singleton must already hold its presets when a save is
        /// loaded. The changes made here do not set IsDirty.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            if (filterPresets != null && defaultPresetIndex.IsInRange(0, filterPresets.Count))
            {
                DefaultFilterPreset = filterPresets[defaultPresetIndex];
            }
            else if (defaultPresetBuiltInName != null)
            {
                foreach (var preset in Singleton<FilterManager>.Instance.builtInPresets)
                {
                    if (preset.Name == defaultPresetBuiltInName)
                    {
                        DefaultFilterPreset = preset;
                        break;
                    }
                }
            }

            //local data migration
            foreach (var preset in filterPresets)
            {
                // Older saves may hold a preset whose Filter has no name. That filter takes the
                // preset's name, for example a preset "Maidens" with an empty Filter.Name ends up
                // with Filter.Name "Maidens".
                if (string.IsNullOrEmpty(preset.Filter.Name) && !string.IsNullOrEmpty(preset.Name))
                {
                    preset.Filter.Name = preset.Name;
                }
            }
        }
    }

    /// <summary>
    /// Per-user profile. Besides the fields it inherits, it owns one LocalSaveData, keyed by the
    /// identifier given to LoadLocalSaveData, and exposes that data through forwarding properties
    /// and setter methods.
    /// </summary>
    public class Profile : UserData
    {
        /// <summary>Width of barriers, default value is 1</summary>
        public float BarrierWidth = BarrierWidthDefault;
        /// <summary>Gap between horses, default value is 2.5</summary>
        public float LengthMeasurement = LengthMeasurementDefault;

        /// <summary>
        /// Start values for BarrierWidth and LengthMeasurement. These two fields are not part of
        /// LocalSaveData, so they are not written by SaveLocalData.
        /// </summary>
        public const float BarrierWidthDefault = 1.0f;
        public const float LengthMeasurementDefault = 2.5f;

        /// <summary>
        /// The file name stem kept by LoadLocalSaveData and used again by SaveLocalData to build
        /// the same path.
        /// </summary>
        private string localSaveIdentifier;
        /// <summary>
        /// Stays null until LoadLocalSaveData runs. Every forwarding property and most methods
        /// below dereference it.
        /// </summary>
        private LocalSaveData localSaveData = null;

        /// <summary>
        /// These properties read from and write to LocalSaveData. Their private setters go through
        /// its properties, so each write inside Profile marks the data dirty.
        /// </summary>
        public int OddsVendorIdSlot1 { get => localSaveData.OddsVendorIdSlot1; private set => localSaveData.OddsVendorIdSlot1 = value; }
        public int OddsVendorIdSlot2 { get => localSaveData.OddsVendorIdSlot2; private set => localSaveData.OddsVendorIdSlot2 = value; }

        public DistanceUnits DistanceUnits { get => localSaveData.DistanceUnits; private set => localSaveData.DistanceUnits = value; }
        public WeightUnits WeightUnits { get => localSaveData.WeightUnits; private set => localSaveData.WeightUnits = value; }

        public bool ToolTipActive { get => localSaveData.ToolTipActive; private set => localSaveData.ToolTipActive = value; }

        public bool HasLoggedInBefore { get => localSaveData.HasLoggedInBefore; private set => localSaveData.HasLoggedInBefore = value; }
        public bool HasDoneMeetingTutorial { get => localSaveData.HasDoneMeetingTutorial; private set => localSaveData.HasDoneMeetingTutorial = value; }
        public bool HasDoneFieldModeTutorial { get => localSaveData.HasDoneFieldModeTutorial; private set => localSaveData.HasDoneFieldModeTutorial = value; }
        public bool HasDoneGridModeTutorial { get => localSaveData.HasDoneGridModeTutorial; private set => localSaveData.HasDoneGridModeTutorial = value; }
        public bool HasDoneHorseFormTutorial { get => localSaveData.HasDoneHorseFormTutorial; private set => localSaveData.HasDoneHorseFormTutorial = value; }
        public bool HasDoneRaceAnalysisTutorial { get => localSaveData.HasDoneRaceAnalysisTutorial; private set => localSaveData.HasDoneRaceAnalysisTutorial = value; }
        public bool HasDoneOddsComparisonTutorial { get => localSaveData.HasDoneOddsComparisonTutorial; private set => localSaveData.HasDoneOddsComparisonTutorial = value; }
        public bool HasDoneFormFilterTutorial { get => localSaveData.HasDoneFormFilterTutorial; private set => localSaveData.HasDoneFormFilterTutorial = value; }
        public bool HasDoneBetCalcTutorial { get => localSaveData.HasDoneBetCalcTutorial; private set => localSaveData.HasDoneBetCalcTutorial = value; }

        public int DefaultViewMode { get => localSaveData.DefaultViewMode; private set => localSaveData.DefaultViewMode = value; }
        public int DefaultStake { get => localSaveData.DefaultStake; private set => localSaveData.DefaultStake = value; }
        public int DefaultBetCalcStake { get => localSaveData.DefaultBetCalcStake; private set => localSaveData.DefaultBetCalcStake = value; }
        public int NumberOfTutorialsCompleted { get => localSaveData.NumberOfTutorialsCompleted; private set => localSaveData.NumberOfTutorialsCompleted = value; }
        /// <summary>
        /// Sets IsDirty here because LocalSaveData.DefaultFilterPreset does not.
        /// </summary>
        public FilterPreset DefaultFilterPreset
        {
            get => localSaveData.DefaultFilterPreset;
            set
            {
                localSaveData.DefaultFilterPreset = value;
                localSaveData.IsDirty = true;
            }
        }

        /// <summary>
        /// Multicast delegates. The Add and Remove methods combine callbacks into them and take
        /// callbacks out. They are invoked only when SetDefaultWeightUnit or SetDefaultDistanceUnit
        /// actually changes a unit.
        /// </summary>
        private Action<WeightUnits> OnPreferedWeightUnitsChangedCallbacks;
        private Action<DistanceUnits> OnPreferedDistanceUnitsChangedCallbacks;

        public void AddPreferedWeightUnitChangedListener(Action<WeightUnits> callback)
        {
            OnPreferedWeightUnitsChangedCallbacks += callback;
        }

        public void RemovePreferedWeightUnitChangedListener(Action<WeightUnits> callback)
        {
            OnPreferedWeightUnitsChangedCallbacks -= callback;
        }

        public void AddPreferedDistanceUnitChangedListener(Action<DistanceUnits> callback)
        {
            OnPreferedDistanceUnitsChangedCallbacks += callback;
        }

        public void RemovePreferedDistanceUnitChangedListener(Action<DistanceUnits> callback)
        {
            OnPreferedDistanceUnitsChangedCallbacks -= callback;
        }

        /// <summary>
        /// Builds the path by plain concatenation. For example, identifier "abc" gives
        /// DirectoryPathProfiles + "abc.save", so that constant has to end with a directory
        /// separator. A missing file, JSON that yields null, or a parse exception each leave a new
        /// default LocalSaveData marked dirty, so the next SaveLocalData writes it out.
        /// File.ReadAllText sits outside the try, so its IO exceptions reach the caller.
        /// </summary>
        public void LoadLocalSaveData(string saveIdentifier)
        {
            localSaveIdentifier = saveIdentifier;

            string savePath = GameConstants.DirectoryPathProfiles + saveIdentifier + ".save";
            if (File.Exists(savePath))
            {
                string json = File.ReadAllText(savePath);
                try
                {
                    localSaveData = JsonConvert.DeserializeObject<LocalSaveData>(json);
                    if (localSaveData == null)
                    {
                        localSaveData = new LocalSaveData();
                        localSaveData.IsDirty = true;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Unable to load save data. Exception: " + e);
                    localSaveData = new LocalSaveData();
                    localSaveData.IsDirty = true;
                }
            }
            else
            {
                localSaveData = new LocalSaveData();
                localSaveData.IsDirty = true;
            }
        }

        /// <summary>
        /// Does nothing before a load or when nothing changed. Serializing runs
        /// LocalSaveData.OnSerializingMethod, which fixes how the default preset is stored. The
        /// dirty flag is cleared only after the write succeeds, so a failed write stays pending.
        /// </summary>
        public void SaveLocalData()
        {
            if ((localSaveData != null) && localSaveData.IsDirty)
            {
                string savePath = GameConstants.DirectoryPathProfiles + localSaveIdentifier + ".save";
                var json = JsonConvert.SerializeObject(localSaveData);
                if (!Directory.Exists(GameConstants.DirectoryPathProfiles))
                {
                    Directory.CreateDirectory(GameConstants.DirectoryPathProfiles);
                }
                File.WriteAllText(savePath, json);

                localSaveData.IsDirty = false;
            }
        }

        /// <summary>
        /// A null vendor, or a slot other than 1 or 2, changes nothing and sends no notification. A
        /// valid slot always notifies OddsManager, even if the Id is the same as before.
        /// </summary>
        public void SetDefaultBookieID(OddVendor vendorInfo, int slot = 1)
        {
            if (vendorInfo == null)
                return;

            if (1 == slot)
            {
                OddsVendorIdSlot1 = vendorInfo.Id;
            }
            else if (2 == slot)
            {
                OddsVendorIdSlot2 = vendorInfo.Id;
            }
            else
            {
                return;
            }

            OddsManager om = Singleton<OddsManager>.Instance;
            if (om != null)
                om.UserPreferedOddVendorChanged(this);
        }

        /// <summary>
        /// Acts only on a real change. The listeners then receive the new unit after it has been
        /// stored, so reading DistanceUnits inside a callback already gives the new value.
        /// </summary>
        public void SetDefaultDistanceUnit(DistanceUnits selectedDistanceUnit)
        {
            if (this.DistanceUnits != selectedDistanceUnit)
            {
                this.DistanceUnits = selectedDistanceUnit;
                localSaveData.IsDirty = true;
                OnPreferedDistanceUnitsChangedCallbacks?.Invoke(selectedDistanceUnit);
            }
        }

        public void SetDefaultWeightUnit(WeightUnits selectedWeightUnit)
        {
            if (this.WeightUnits != selectedWeightUnit)
            {
                this.WeightUnits = selectedWeightUnit;
                localSaveData.IsDirty = true;
                OnPreferedWeightUnitsChangedCallbacks?.Invoke(selectedWeightUnit);
            }
        }

        /// <summary>
        /// Subscription changes are passed on to UserAccountDetails unchanged. They are not part of
        /// LocalSaveData.
        /// </summary>
        public void UpdatePremiumDetails(RegionId regionId, SubscriptionStatus status, string subscriptionProvider, DateTime? newExpirationDate) => UserAccountDetails.UpdateSubscription(regionId, status, subscriptionProvider, newExpirationDate);

        public void SetDefaultToolTipOption(bool toolTipActive)
        {
            ToolTipActive = toolTipActive;
            localSaveData.IsDirty = true;
        }

        /// <summary>
        /// Resets only the counter. The individual HasDone* flags keep their values.
        /// </summary>
        public void ResetNumberOfCompletedTutorials()
        {
            NumberOfTutorialsCompleted = 0;
        }

        /// <summary>
        /// Only true is applied, so this method cannot clear the flag once it is set.
        /// </summary>
        public void SetHasLoggedInBefore(bool hasLoggedInBefore)
        {
            if (hasLoggedInBefore)
            {
                HasLoggedInBefore = hasLoggedInBefore;
            }
        }

        /// <summary>
        /// The same pattern is used by every SetHasDone* method below. The first false-to-true
        /// change adds one to NumberOfTutorialsCompleted, and true-to-false only clears the flag.
        /// For example, calling it with true, then false, then true raises the count by 2.
        /// </summary>
        public void SetHasDoneRaceAnalysisTutorial(bool hasDoneTutorial)
        {
            if (hasDoneTutorial && !HasDoneRaceAnalysisTutorial)
            {
                HasDoneRaceAnalysisTutorial = hasDoneTutorial;
                NumberOfTutorialsCompleted++;
            }
            else if (!hasDoneTutorial && HasDoneRaceAnalysisTutorial)
            {
                HasDoneRaceAnalysisTutorial = false;
            }
        }

        public void SetHasDoneHorseFormTutorial(bool hasDoneTutorial)
        {
            if (hasDoneTutorial && !HasDoneHorseFormTutorial)
            {
                HasDoneHorseFormTutorial = hasDoneTutorial;
                NumberOfTutorialsCompleted++;
            }
            else if (!hasDoneTutorial && HasDoneHorseFormTutorial)
            {
                HasDoneHorseFormTutorial = false;
            }
        }

        public void SetHasDoneFieldModeTutorial(bool hasDoneTutorial)
        {
            if (hasDoneTutorial && !HasDoneFieldModeTutorial)
            {
                HasDoneFieldModeTutorial = hasDoneTutorial;
                NumberOfTutorialsCompleted++;
            }
            else if (!hasDoneTutorial && HasDoneFieldModeTutorial)
            {
                HasDoneFieldModeTutorial = false;
            }
        }

        public void SetHasDoneGridModeTutorial(bool hasDoneTutorial)
        {
            if (hasDoneTutorial && !HasDoneGridModeTutorial)
            {
                HasDoneGridModeTutorial = hasDoneTutorial;
                NumberOfTutorialsCompleted++;
            }
            else if (!hasDoneTutorial && HasDoneGridModeTutorial)
            {
                HasDoneGridModeTutorial = false;
            }
        }

        public void SetHasDoneMeetingTutorial(bool hasDoneTutorial)
        {
            if (hasDoneTutorial && !HasDoneMeetingTutorial)
            {
                HasDoneMeetingTutorial = hasDoneTutorial;
                NumberOfTutorialsCompleted++;
            }
            else if (!hasDoneTutorial && HasDoneMeetingTutorial)
            {
                HasDoneMeetingTutorial = false;
            }
        }

        public void SetHasDoneOddsComparisonTutorial(bool hasDoneTutorial)
        {
            if (hasDoneTutorial && !HasDoneOddsComparisonTutorial)
            {
                HasDoneOddsComparisonTutorial = hasDoneTutorial;
                NumberOfTutorialsCompleted++;
            }
            else if (!hasDoneTutorial && HasDoneOddsComparisonTutorial)
            {
                HasDoneOddsComparisonTutorial = false;
            }
        }

        public void SetHasDoneFormFilterTutorial(bool hasDoneTutorial)
        {
            if (hasDoneTutorial && !HasDoneFormFilterTutorial)
            {
                HasDoneFormFilterTutorial = hasDoneTutorial;
                NumberOfTutorialsCompleted++;
            }
            else if (!hasDoneTutorial && HasDoneFormFilterTutorial)
            {
                HasDoneFormFilterTutorial = false;
            }
        }

        public void SetHasDoneBetCalcTutorial(bool hasDoneTutorial)
        {
            if (hasDoneTutorial && !HasDoneBetCalcTutorial)
            {
                HasDoneBetCalcTutorial = hasDoneTutorial;
                NumberOfTutorialsCompleted++;
            }
            else if (!hasDoneTutorial && HasDoneBetCalcTutorial)
            {
                HasDoneBetCalcTutorial = false;
            }
        }

        /// <summary>
        /// Compares first, so IsDirty is set only when the mode actually differs.
        /// </summary>
        public void SetDefaultViewMode(int newDefaultViewMode)
        {
            if (newDefaultViewMode != DefaultViewMode)
            {
                DefaultViewMode = newDefaultViewMode;
            }
        }

        public void SetDefaultStake(int newStake)
        {
            if (newStake != DefaultStake)
            {
                DefaultStake = newStake;
            }
        }

        public DistanceUnits GetDefaultDistanceUnit()
        {
            return localSaveData.DistanceUnits;
        }

        public WeightUnits GetDefaultWeightUnit()
        {
            return localSaveData.WeightUnits;
        }

        /// <summary>
        /// Both assignments mark the data dirty. Unlike SetDefaultBookieID, it does not notify
        /// OddsManager.
        /// </summary>
        public void SwapVendorsID()
        {
            int tmp = OddsVendorIdSlot1;
            OddsVendorIdSlot1 = OddsVendorIdSlot2;
            OddsVendorIdSlot2 = tmp;
        }

        public int GetFilterPresetCount()
        {
            return localSaveData.filterPresets.Count;
        }

        /// <summary>
        /// Returns null instead of throwing when the index fails the range check.
        /// </summary>
        public FilterPreset GetFilterPreset(int index)
        {
            if (index.IsInRange(0, localSaveData.filterPresets.Count))
            {
                return localSaveData.filterPresets[index];
            }
            else
            {
                return null;
            }
        }

        public void AddNewFilterPreset(FilterPreset filterPreset)
        {
            localSaveData.filterPresets.Add(filterPreset);
            localSaveData.IsDirty = true;
        }

        /// <summary>
        /// Clears the default first if it is this same preset, so DefaultFilterPreset never points
        /// at a preset that is no longer in the list. The dirty flag is set by the removal only
        /// when the preset was actually found.
        /// </summary>
        public void RemoveFilterPreset(FilterPreset filterPreset)
        {
            if (DefaultFilterPreset == filterPreset)
            {
                DefaultFilterPreset = null;
            }

            if (localSaveData.filterPresets.Remove(filterPreset))
            {
                localSaveData.IsDirty = true;
            }
        }
    }
}
