/*
 * Builds the colour key shown for race form data and maps raw values onto it. GenerateRaceFormKeys
 * picks a key scale from the view mode and data type, rebuilding only when either of them changes.
 * The generator methods fill currentFormKeyScale with FormKey ranges, label, colour, show or hide
 * the colorButtons to match, then set the layout's column count. GetScaleIndexForValue and
 * GetColorIndexFromScaleIndex translate a value into a key slot and a colour index against the
 * last scale built, and the extension class supplies each data type's colour scheme.
 */
using System.Collections.Generic;
using Briteto.ContentLibrary;
using UnityEngine;
using static Briteto.VELNETIX.StaticReferences;

namespace Briteto.VELNETIX
{
    public static class RaceFormDataTypeExtentions
    {
        /// <summary>
        /// Any data type without a mapping here logs an error and returns Undefined.
        /// </summary>
        public static OrdinalColorSchemeIdentifier GetOrdinalColorScheme(this RaceFormDataType dataType)
        {
            switch (dataType)
            {
                case RaceFormDataType.Position: return OrdinalColorSchemeIdentifier.FinishPositions;
                case RaceFormDataType.Distance: return OrdinalColorSchemeIdentifier.RaceFormDistance;
                case RaceFormDataType.Weight: return OrdinalColorSchemeIdentifier.RaceFormWeight;
                case RaceFormDataType.Condition: return OrdinalColorSchemeIdentifier.RaceFormTrackRating;
                case RaceFormDataType.TrackLocation: return OrdinalColorSchemeIdentifier.RaceFormRegion;
                case RaceFormDataType.Margin: return OrdinalColorSchemeIdentifier.RaceFormMargin;
                default:
                    FF7Debug.LogError($"Missing color scheme for {dataType.ToString()}");
                    return OrdinalColorSchemeIdentifier.Undefined;
            }
        }
    }

    public class RaceFormViewController : BritetoBehaviour
    {
        #region Grid Keys
        /// <summary>
        /// Position keys, checked in order: exact matches for 1 to 4, then 5 or more, then 0 or
        /// below (colour 0). A value such as 4.5 matches none of them.
        /// </summary>
        private static FormKey[] TrackLocationKeys = new FormKey[] { new FormKey("ui_Ordinal_First", 1, 1), new FormKey("ui_Ordinal_Second", 2, 2), new FormKey("ui_Ordinal_Third", 3, 3), new FormKey("ui_Ordinal_Fourth", 4, 4), new FormKey("ui_Ordinal_Other", 5, 5, float.MaxValue, true), new FormKey("ui_Ordinal_DNF", 0, float.MinValue, 0, true) };
        /// <summary>
        /// Exact keys for codes 1 to 3; the last key spans every value below float.MaxValue, so,
        /// placed last, it catches any other value.
        /// </summary>
        private static FormKey[] RegionKeys = new FormKey[] { new FormKey(TrackLocation.Metropolitan.GetLocalisationCode(), 1, 1), new FormKey(TrackLocation.Provincial.GetLocalisationCode(), 2, 2), new FormKey(TrackLocation.Country.GetLocalisationCode(), 3, 3), new FormKey(TrackLocation.Unknown.GetLocalisationCode(), 0, float.MinValue, float.MaxValue, false) };
        

        /// <summary>
        /// Bucket boundaries, which GenerateScaleKeyNames turns into one more range than there are
        /// values, starting at 0: 0-900, 900-1100, up to 2900+. The same values serve both metres
        /// and yards.
        /// </summary>
        private static float[] DistanceKeyValues = new float[] { 900, 1100, 1300, 1500, 1700, 1900, 2100, 2300, 2500, 2700, 2900 };
        /// <summary>
        /// Gives 8 ranges, from 0-50 up to 62+.
        /// </summary>
        private static float[] WeightKeyValuesMetric = new float[] { 50, 52, 54, 56, 58, 60, 62 };
        /// <summary>
        /// Gives 10 ranges, from 0-100 up to 140+.
        /// </summary>
        private static float[] WeightKeyValuesImperial = new float[] { 100, 105, 110, 115, 120, 125, 130, 135, 140 };
        /// <summary>
        /// Gives 8 ranges: 0-0.5, 0.5-1, 1-2, and so on up to 10+.
        /// </summary>
        private static float[] MarginKeyValues = new float[]{ .5f, 1, 2, 4, 6, 8, 10 };
        #endregion Grid Keys
        
        #region Variables and Components

        [SerializeField] private ColorKeyButton[] colorButtons = null;
        [SerializeField] private EasyLayout.EasyLayout layout = null;
        /// <summary>
        /// Integer value of the unit chosen by the last distance or weight build, so callers can
        /// format values on the same scale.
        /// </summary>
        public int ExtraScaleData { get; private set; }
        
        // Currently Displayed Keys //
        private RaceFormViewMode currentView = RaceFormViewMode.Count;
        /// <summary>
        /// Count serves as a not-yet-built value, so the first GenerateRaceFormKeys call always
        /// builds keys.
        /// </summary>
        private RaceFormDataType currentDataKeys = RaceFormDataType.Count;
        /// <summary>
        /// The scale that GetScaleIndexForValue searches; null until a key set has been built.
        /// </summary>
        private FormKey[] currentFormKeyScale = null;
        #endregion Variables and Components
        public int GetScaleCount() { return currentFormKeyScale.Length; }
        /// <summary>
        /// Returns the first key whose range holds the value, so key order settles overlaps;
        /// returns -1 when nothing matches or no scale exists. For example, with Position keys, 7
        /// gives 4 and -3 gives 5.
        /// </summary>
        public int GetScaleIndexForValue(float value)
        {
            if(currentFormKeyScale != null)
            {
                for(int i = 0; i < currentFormKeyScale.Length; i++)
                {
                    if(currentFormKeyScale[i].IsInRange(value))
                    {
                        return i;   
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Falls back to -1 when no scale has been built or the index fails the range check.
        /// </summary>
        public int GetColorIndexFromScaleIndex(int scaleIndex)
        {
            if(currentFormKeyScale != null && scaleIndex.IsInRange(0, currentFormKeyScale.Length))
            {
                return currentFormKeyScale[scaleIndex].ColorIndex;
            }
            return -1;
        }

        
        #region Public Methods
        /// <summary>
        /// Rebuilds only when view or dataType differs from the last call; a different raceData
        /// alone keeps the existing keys.
        /// </summary>
        public void GenerateRaceFormKeys(RaceFormViewMode view, RaceFormDataType dataType, RaceData raceData)
        {
            if(currentView != view || currentDataKeys != dataType)
            {
                currentView = view;
                currentDataKeys = dataType;

                if(view == RaceFormViewMode.Summary)
                    GenerateSummaryKeys(dataType, raceData);
                else
                    GenerateGridKeys(dataType, raceData);
            }
        }
        #endregion

        #region Key Generation
        private void GenerateSummaryKeys(RaceFormDataType dataType, RaceData raceData)
        {
            switch (dataType)
            {
                // Discrete key sets assign the scale here, since GenerateDiscreetKeyNames only
                // styles the buttons.
                case RaceFormDataType.Position: 
                    currentFormKeyScale = TrackLocationKeys;
                    GenerateDiscreetKeyNames(TrackLocationKeys, dataType);
                    break;
                case RaceFormDataType.Distance:
                    // Uses the profile's unit, falls back to the race's own unit, then normalises
                    // the result to Metres or Yard.
                    DistanceUnits distanceUnits = ProfileManager.Active.GetDefaultDistanceUnit();
                    if(!distanceUnits.IsValidDistanceUnit())
                        distanceUnits = raceData.Distance.DefaultUnit;
                    float[] distanceValues = DistanceKeyValues;
                    if(distanceUnits.IsMetricUnit())
                    {
                        distanceUnits = DistanceUnits.Metres;
                    }
                    else
                    {
                        distanceUnits = DistanceUnits.Yard;
                    }

                    ExtraScaleData = (int)distanceUnits;
                    GenerateScaleKeyNames(distanceUnits.GetLocalisationCode(true), distanceValues, dataType);
                    break;
                case RaceFormDataType.Weight:
                    // The fallback reads the first horse's weight unit, so at least one horse is
                    // needed when the profile unit is invalid.
                    WeightUnits weightUnits = ProfileManager.Active.GetDefaultWeightUnit();
                    if(!weightUnits.IsValidWeightUnit())
                        weightUnits = raceData.Horses[0].Weight.DefaultUnit;
                    float[] weightValues;
                    if(weightUnits.IsMetricUnit())
                    {
                        weightUnits = WeightUnits.Kilograms;
                        weightValues = WeightKeyValuesMetric;
                    }
                    else
                    {
                        weightUnits = WeightUnits.Pounds;
                        weightValues = WeightKeyValuesImperial;
                    }
                    
                    ExtraScaleData = (int)weightUnits;
                    GenerateScaleKeyNames(weightUnits.GetLocalisationCode(true), weightValues, dataType);
                    break;
                case RaceFormDataType.Condition:
                    TrackConditionScale trackConditionScale = raceData.TrackConditionFlag;
                    // The keys come from the valid conditions for this race's track condition
                    // flag.
                    GenerateTrackRatingKeyNames(trackConditionScale.GetValidTrackCondition(), dataType);
                    break;
                case RaceFormDataType.TrackLocation :
                    currentFormKeyScale = RegionKeys;
                    GenerateDiscreetKeyNames(RegionKeys, dataType);
                    break;
                case RaceFormDataType.Margin:
                    GenerateScaleKeyNames(string.Empty, MarginKeyValues, dataType);
                    break;
                default: FF7Debug.LogError($"Unable to create Race Form Keys for {dataType.ToString()}"); break;
            }
        }

        /// <summary>
        /// Grid view always shows the finishing-position keys, whatever dataType is.
        /// </summary>
        private void GenerateGridKeys(RaceFormDataType dataType, RaceData raceData)
        {            
            currentFormKeyScale = TrackLocationKeys;
            GenerateDiscreetKeyNames(TrackLocationKeys, RaceFormDataType.Position);
        }

        #region Creating Keys
        /// <summary>
        /// Builds n + 1 half-open ranges from n ascending boundaries: the first starts at 0 and the
        /// last runs to float.MaxValue. Button i gets colour i from the scheme and a range label,
        /// and buttons past the last range are hidden. For example, margins give '0 - 0.5', '0.5 -
        /// 1', and so on up to '10+', with an empty unit.
        /// </summary>
        private void GenerateScaleKeyNames(string unitName, IList<float> values, RaceFormDataType currentFormGridType)
        {
            StaticReferences staticReferences = StaticReferences.Instance; 
            OrdinalColorSchemeIdentifier colorScheme = currentFormGridType.GetOrdinalColorScheme();
            
            float currentValue = 0f;
            float nextValue = 0f;
            // Doubled braces keep {0} and {1} as format placeholders while the unit string is
            // written in directly.
            string overScaleformat = $"{{0}}{unitName}+";
            string rangeFormat = $"{{0}}{unitName} - {{1}}{unitName}";
            
            currentFormKeyScale = new FormKey[values.Count + 1];
            for(int i = 0; i < colorButtons.Length; i++)
            {
                bool applyKeyToButton = false;
                // Using >= lets index values.Count through, which produces the open-ended last
                // range.
                if(values != null && values.Count >= i)
                {
                    currentValue = nextValue;
                    Color color = staticReferences.GetOrdinalColorScheme(colorScheme, i);
                    if(values.Count > i)
                    {
                        nextValue = values[i];
                        colorButtons[i].SetKeyData(rangeFormat, color, new string[]{currentValue.ToString(), nextValue.ToString()});
                    }
                    else
                    {
                        nextValue = float.MaxValue;
                        colorButtons[i].SetKeyData(overScaleformat, color, new string[]{currentValue.ToString()});
                    }
                    // Because the upper bound exceeds the lower, the key is [currentValue,
                    // nextValue) with an exclusive maximum.
                    currentFormKeyScale[i] = new FormKey(string.Empty, i, currentValue, nextValue);
                    applyKeyToButton = true;
                }

                if(colorButtons[i].gameObject.activeSelf != applyKeyToButton)
                    colorButtons[i].gameObject.SetActive(applyKeyToButton);
            }

            // With seven or more keys, the columns become ceil(count / 2), so 8 keys give 4
            // columns and 10 give 5; fewer keys keep 7 columns.
            int count = currentFormKeyScale.Length;
            if(count >= 7)
                layout.MaxColumns = (int)System.Math.Ceiling(count / 2f);
            else
                layout.MaxColumns = 7;
        }

        /// <summary>
        /// Labels and colours the buttons from fixed keys, taking each colour from the key's
        /// ColorIndex rather than its position. It does not set currentFormKeyScale, which callers
        /// assign first.
        /// </summary>
        private void GenerateDiscreetKeyNames(IList<FormKey> values, RaceFormDataType currentFormGridType)
        {
            StaticReferences staticReferences = StaticReferences.Instance; 
            OrdinalColorSchemeIdentifier colorScheme = currentFormGridType.GetOrdinalColorScheme();
            
            for(int i = 0; i < colorButtons.Length; i++)
            {
                bool applyKeyToButton = false;
                if(values != null && values.Count > i)
                {
                    Color color = staticReferences.GetOrdinalColorScheme(colorScheme, values[i].ColorIndex);
                    colorButtons[i].SetKeyData(values[i].KeyName, color);
                    applyKeyToButton = true;
                }
                if(colorButtons[i].gameObject.activeSelf != applyKeyToButton)
                    colorButtons[i].gameObject.SetActive(applyKeyToButton);
            }

            int count = values.Count;
            if(count >= 7)
                layout.MaxColumns = (int)System.Math.Ceiling(count / 2f);
            else
                layout.MaxColumns = 7;
        }

        /// <summary>
        /// Maps each condition to an exact-value key on its enum integer. An Unknown condition goes
        /// to the last slot and each other condition moves down one, so when Unknown comes first,
        /// [Unknown, A, B] becomes [A, B, Unknown]. Each entry keeps the colour of its original
        /// position, so Unknown keeps colour 0.
        /// </summary>
        private void GenerateTrackRatingKeyNames(IList<TrackCondition> values, RaceFormDataType currentFormGridType)
        {
            StaticReferences staticReferences = StaticReferences.Instance; 
            OrdinalColorSchemeIdentifier colorScheme = currentFormGridType.GetOrdinalColorScheme();
            currentFormKeyScale = new FormKey[values.Count];
            
            for(int i = 0; i < colorButtons.Length; i++)
            {
                bool applyKeyToButton = false;
                if(values != null && values.Count > i)
                {
                    int formIndex = values[i] == TrackCondition.Unknown ? values.Count - 1 : i - 1;
                    Color color = staticReferences.GetOrdinalColorScheme(colorScheme, i);
                    
                    currentFormKeyScale[formIndex] = new FormKey(null, i, (int)values[i], float.MinValue);
                    colorButtons[formIndex].SetKeyData(values[i].GetLocalisedCode(), color);
                    applyKeyToButton = true;
                }
                if(colorButtons[i].gameObject.activeSelf != applyKeyToButton)
                    colorButtons[i].gameObject.SetActive(applyKeyToButton);
            }

            int count = values.Count;
            if(count >= 7)
                layout.MaxColumns = (int)System.Math.Ceiling(count / 2f);
            else
                layout.MaxColumns = 7;
        }
        #endregion Creating Keys
        #endregion Key Generation
        
        /// <summary>
        /// One key's value range, together with the colour index shown for that key.
        /// </summary>
        private class FormKey
        {
            public string KeyName;
            public float RangeMin;
            public float RangeMax;
            public bool InclusiveMax;
            public int ColorIndex;

            /// <summary>
            /// An omitted or non-increasing maximum makes an exact-value key: RangeMax is set to
            /// RangeMin and made inclusive, so FormKey(name, 1, 1) matches only 1.
            /// </summary>
            public FormKey(string keyName, int colorIndex, float rangeMin, float rangeMax = float.MinValue, bool inclusiveMax = false)
            {
                this.KeyName = keyName;
                this.RangeMin = rangeMin;
                if(rangeMax > rangeMin)
                {
                    this.RangeMax = rangeMax;
                    this.InclusiveMax = inclusiveMax;
                }
                else
                {
                    this.RangeMax = RangeMin;
                    this.InclusiveMax = true;
                }
                this.ColorIndex = colorIndex;
            }

            /// <summary>
            /// The minimum is always inclusive, but the maximum is inclusive only when InclusiveMax
            /// is set; for example, [0.5, 1) holds 0.5 but not 1.
            /// </summary>
            public bool IsInRange(float value)
            {
                return value >= RangeMin && ((InclusiveMax && value <= RangeMax) || (value < RangeMax));
            }

            public override string ToString()
            {
                return $"{RangeMin} to {RangeMax} Inclusive: {InclusiveMax}";
            }
        }
    }
}
