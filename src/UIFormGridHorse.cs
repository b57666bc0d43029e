/*
 * Draws one horse's past-race form as a row of UIFormGridRace cells, either as a timeline of
 * individual races or as a summary of counts per category. SetEntryData binds the horse.
 * UpdateDisplay caches its arguments and then either hands off to UpdateDisplayAsSummary or walks
 * the horse's Form array in order. In both modes GetNextValidRace skips entries that fail the
 * filter when analysedOnly is set. The timeline puts gap cells before races, for rest periods in
 * the day view and for empty weeks in the weekly view. The summary tallies races into buckets
 * through GetCounts, GetTrackCounts or GetLocationCounts and sizes each cell by its share, and
 * every cell write in both modes goes through SetFormCell.
 */
namespace Briteto.VELNETIX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Briteto.ContentLibrary.UIModule;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class UIFormGridHorse : BritetoBehaviour
    {
        /// <summary>
        /// Chooses which attribute a timeline cell shows, or how summary mode buckets the races.
        /// Count is a sentinel, and passing it to the summary reaches the default branch, which
        /// logs an error and returns.
        /// </summary>
        public enum FormGridDataType
        {
            Position = 0,
            Distance,
            Weight,
            Condition,
            Region,
            Margin,
            Count,
        }

        /// <summary>
        /// Summary is routed to UpdateDisplayAsSummary. Packed and Weekly both use the timeline
        /// loop: Packed measures gaps between races in days, and Weekly spends one cell per 7 days.
        /// </summary>
        public enum FormGridDataView
        {
            Summary = 0,
            Packed,
            Weekly,
            Count,
        }

        /// <summary>
        /// Yields 0 when formRow is unassigned, so every loop bounded by it does nothing instead of
        /// throwing.
        /// </summary>
        private int gridLength
        {
            get
            {
                if (formRow == null)
                {
                    return 0;
                }

                return formRow.Length;
            }
        }

        /// <summary>
        /// Assigned only by SetEntryData. When it or its Form array is null, both views treat the
        /// horse as having no races.
        /// </summary>
        public RaceHorse RaceHorse { get; private set; }
        /// <summary>
        /// Replaced on every UpdateDisplay call. The summary's Condition case reads its
        /// TrackConditionFlag directly.
        /// </summary>
        public RaceData RaceData { get; private set; }

        [HeaderAttribute("Scene Objects")]
        [SerializeField]
        private HorizontalLayoutGroup layoutGroup = null;

        /// <summary>
        /// Hidden again each time a new horse is bound in SetEntryData.
        /// </summary>
        [SerializeField]
        private RectTransform highlight = null;

        /// <summary>
        /// Separate total-count cell. The timeline hides it, and the summary shows it in place of
        /// the in-row total cell outside LargeLandscape.
        /// </summary>
        [SerializeField]
        private UIFormGridRace totalRace = null;

        /// <summary>
        /// Overwritten with the current summary's label array on every summary build. It is public,
        /// so the labels stay readable after the build.
        /// </summary>
        public string[] stringNames;
		/// <summary>
		/// Cells in display order. Its length is gridLength, and the summary uses the leading cells
		/// as buckets.
		/// </summary>
		public UIFormGridRace[] formRow;

        /// <summary>
        /// Stamps each cell with its slot position and the horse. The timeline later overwrites
        /// FormIndex with the index of the form that cell shows.
        /// </summary>
        public void SetEntryData(RaceHorse horse)
        {
            RaceHorse = horse;
            highlight.gameObject.SetActive(false);

            for (int f = 0; f < formRow.Length; ++f)
            {
                formRow[f].FormIndex = f;
                formRow[f].Horse = horse;
            }
        }

        /// <summary>
        /// Scans forward from currentIndex + 1 and returns the first index whose form passes the
        /// filter, or any index when analysedOnly is false. It returns totalFormCount when nothing
        /// remains. Starting at -1 yields the first valid race. Example: passesFilter is [false,
        /// true, false] with analysedOnly true; from -1 it returns 1, and from 1 it returns 3,
        /// which ends the caller's loop.
        /// </summary>
        private int GetNextValidRace(int currentIndex, int totalFormCount, bool analysedOnly)
        {
            while (++currentIndex < totalFormCount)
            {
                HorseForm form = RaceHorse.Form[currentIndex];
                if (analysedOnly && !form.passesFilter)
                {
                    continue;
                }

                break;
            }

            return currentIndex;
        }

        /// <summary>
        /// Last arguments given to UpdateDisplay, kept so UpdateGridColors can replay the same
        /// view.
        /// </summary>
        private FormGridDataView viewTypeUpdate;
        private FormGridDataType dataTypeUpdate;
        private RaceData raceDataUpdate;
        private bool analysedOnlyUpdate;
        public void UpdateDisplay(FormGridDataView view, FormGridDataType dataType, RaceData raceData, bool analysedOnly)
        {
            viewTypeUpdate = view;
            dataTypeUpdate = dataType;
            raceDataUpdate = raceData;
            analysedOnlyUpdate = analysedOnly;

            this.RaceData = raceData;

            // In SmallPortrait the summary turns off forced child expansion so its proportional
            // widths apply, while the timeline turns it back on so the cells stretch evenly.
            if (view == FormGridDataView.Summary)
            {
                UpdateDisplayAsSummary(dataType, analysedOnly);
                if (Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
                {
                    layoutGroup.childForceExpandWidth = false;
                }
                return;
            }
            else
            {
                if (Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
                {
                    layoutGroup.childForceExpandWidth = true;
                }
            }

            // Packed counts days between races; Weekly steps through time in 7-day slots.
            bool isByDays = view != FormGridDataView.Weekly;

            int totalFormCount = (RaceHorse != null && RaceHorse.Form != null) ? RaceHorse.Form.Length : 0;
            // With no form, totalFormCount is 0 and this returns 0, so thisForm stays null and
            // every slot is blanked.
            int nextRaceIndex = GetNextValidRace(-1, totalFormCount, analysedOnly);
            
            HorseForm thisForm = null;
            if (RaceHorse != null && RaceHorse.Form != null && nextRaceIndex < totalFormCount)
            {
                thisForm = RaceHorse.Form[nextRaceIndex];
            }
            
            //days
            DateTime respectiveTime = Singleton<ScreenRacing>.Instance.ActiveRaceData.UserTime;
            // Starting gap, in days, from the user's current race time back to the first valid
            // form's meeting. It is 0 when there is no form. The cast truncates, so 10.9 days
            // becomes 10.
            TimeSpan spaceBetween = thisForm != null ? respectiveTime - thisForm.MeetingDate : new TimeSpan();
            int daysBetween = (int)spaceBetween.TotalDays;

            totalRace.gameObject.SetActive(false);
            UIFormGridRace race;
            // c can also advance inside the body when a rest cell takes a slot, so one iteration
            // may fill two cells.
            for (int c = 0; c < gridLength; ++c)
            {
                race = formRow[c];
                race.FormIndex = nextRaceIndex;
                // Each slot starts marked as rest, and the flag is cleared only once a race result
                // is written into it.
                race.isRest = true;

                race.gameObject.SetActive(true);

                if (nextRaceIndex < totalFormCount)
                {
                    // Day view only. A gap of at least DaysForRestShort gets a grey label cell
                    // ahead of the race. The thresholds are tested longest first, so the longest
                    // matching band picks the label.
                    if (isByDays && GameConstants.DaysForRestShort <= daysBetween)
                    {
                        string sText;
                        if (GameConstants.DaysForRestLong <= daysBetween)
                        {
                            sText = "S";
                        }
                        else if (GameConstants.DaysForRestMedium <= daysBetween)
                        {
                            sText = "L";
                        }
                        else
                        {
                            sText = "B";
                        }

                        // The gap cell records the raw day count for whatever reads
                        // daysSinceLastRun.
                        race.daysSinceLastRun = daysBetween;
                        SetFormCell(c, true, sText, Color.grey);
                        // The race itself moves to the next slot. If the gap cell used the last
                        // slot, the race is not drawn.
                        if (++c >= gridLength)
                        {
                            break;
                        }

                        race = formRow[c];
                        race.FormIndex = nextRaceIndex;
                        race.gameObject.SetActive(true);
                    }
                    else if (!isByDays && 7 < daysBetween)
                    {
                        // Weekly view: each 7 days beyond the first week uses one blank cell, and
                        // the same race is tried again in the next slot. Example: 20 days gives
                        // blank (13), blank (6), then the race in the third slot.
                        daysBetween -= 7;
                        SetFormCell(c, false, "", Color.clear);
                        continue;
                    }

                    string sValue = "";
                    if (!thisForm.Positions.FinishPos.HasValue)
                    {
                        Debug.Log("finish Position is null!");
                    }

                    // A missing finish is treated as 0 here and is shown as a placing abbreviation
                    // below.
                    int position = thisForm.Positions.FinishPos ?? 0;
                    // Colour slot for positions 1 to 4 maps to 0 to 3, and anything from 5th on
                    // clamps to 4. Example: 7th gives 4. Slot 5 is reserved for non-placings.
                    int index = Mathf.Clamp(position - 1, 0, 4);
                    if (thisForm.Positions.FinishPos.HasValue && position > 0)
                    {
                        switch (dataType)
                        {
                            case FormGridDataType.Position:
                                {
                                    sValue = position.ToString();
                                    break;
                                }

                            case FormGridDataType.Condition:
                                {
                                    sValue = thisForm.Course.Condition.GetLocalisedCode(true);
                                    break;
                                }

                            case FormGridDataType.Distance:
                                {
                                    sValue = "DISTANCE";
                                    break;
                                }

                            case FormGridDataType.Region:
                                {
                                    sValue = thisForm.Track.Location.GetLocalisationCode(true);
                                    break;
                                }

                            case FormGridDataType.Weight:
                                {
                                    sValue = "WEIGHT";
                                    break;
                                }

                            case FormGridDataType.Margin:
                                {
                                    sValue = thisForm.Margin.ToString();
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // A missing or non-positive finish is cast to HorsePlacingValues and shown
                        // as its abbreviation, whatever dataType is selected.
                        index = 5;
                        sValue = ((HorsePlacingValues)position).ToAbbrevString();
                    }

                    race.isRest = false;
                    // The colour always comes from the "Position" scheme, so cells are coloured by
                    // finish even when another attribute is shown.
                    SetFormCell(c, true, sValue, Singleton<StaticReferences>.Instance.GetFormGridColorScheme(index, "Position"));
                    nextRaceIndex = GetNextValidRace(nextRaceIndex, totalFormCount, analysedOnly);

                    if (nextRaceIndex < totalFormCount)
                    {
                        // Day view measures this race's meeting minus the next form's meeting, so
                        // the gap is positive when the next form is older.
                        DateTime currRaceStartTime = thisForm.MeetingDate;
                        thisForm = RaceHorse.Form[nextRaceIndex];
                        if (isByDays)
                        {
                            spaceBetween = currRaceStartTime - thisForm.MeetingDate;
                            daysBetween = (int)spaceBetween.TotalDays;

                        }
                        else
                        {
                            // Weekly view measures the next race against the user's time, less the
                            // 7-day slots already used through slot c. Example: c = 2 and 30 days
                            // gives 9, which leaves one blank cell (9 becomes 2) and then the
                            // race.
                            spaceBetween = Singleton<ScreenRacing>.Instance.ActiveRaceData.UserTime - thisForm.MeetingDate;
                            daysBetween = (int)spaceBetween.TotalDays - (c + 1) * 7;
                        }
                    }
                }
                else
                {
                    // Slots past the last valid race are blanked. The empty text also makes
                    // SetFormCell disable the button.
                    SetFormCell(c, false, "", Color.clear);
                }
            }
        }

        private void UpdateDisplayAsSummary(FormGridDataType dataType, bool analysedOnly)
        {
            // The data type's name is the key passed to GetFormGridColorScheme for every bucket
            // colour.
            string locKey = dataType.ToString();

            int totalFormCount = (RaceHorse != null && RaceHorse.Form != null) ? RaceHorse.Form.Length : 0;
            int nextRaceIndex = GetNextValidRace(-1, totalFormCount, analysedOnly);

            // totalRaceCount counts the filtered races. otherRaceCount counts races that fit no
            // bucket, and only the Position case increments it. Width ratios divide by their
            // difference.
            int totalRaceCount = 0;
            int otherRaceCount = 0;
            int count = 0;
            int[] counters = null;
            string[] strings = null;
            HorseForm thisForm;

            // Bucket labels are shown with their counts only in LargeLandscape; other layouts show
            // the bare count.
            bool isLocalizedText = false;
            if (Singleton<ScreenManager>.Instance.UILayout == UILayout.LargeLandscape)
            {
                isLocalizedText = true;
            }

            switch (dataType)
            {
                // Buckets 0 to 3 hold finishes 1 to 4, bucket 4 holds 5th or worse, and bucket 5
                // holds negative finishes. A finish of 0 goes to otherRaceCount. A null finish
                // does too, because it becomes -1 and the lifted null < 0 comparison is false.
                case FormGridDataType.Position:
                    {
                        totalRaceCount = 0;
                        totalRace.gameObject.SetActive(false);

                        count = 6;
                        counters = new int[count];
                        // Localisation keys with a trailing separator; the count is appended after
                        // them when labels are shown.
                        strings = new string[] { "ui_Ordinal_First - ",
                            "ui_Ordinal_Second - ",
                            "ui_Ordinal_Third - ",
                            "ui_Ordinal_Fourth - ",
                            "ui_Ordinal_Other - ",
                            "ui_Ordinal_DNF - " };

                        stringNames = strings;
                        var colours = GameConstants.RacePositionColours;
                        int position;
                        while (nextRaceIndex < totalFormCount)
                        {
                            thisForm = RaceHorse.Form[nextRaceIndex];
                            position = thisForm.Positions.FinishPos ?? -1;
                            ++totalRaceCount;
                            if (4 < position)
                            {
                                ++counters[4]; //"OTHER"
                            }
                            else if (0 < position)
                            {
                                ++counters[position - 1];
                            }
                            else if (thisForm.Positions.FinishPos < 0)
                            {
                                ++counters[5]; //"DNF"
                            }
                            else
                            {
                                ++otherRaceCount;
                            }
                            nextRaceIndex = GetNextValidRace(nextRaceIndex, totalFormCount, analysedOnly);
                        }

                        break;
                    }

                // Twelve buckets keyed by upper bound in metres. Example: 1149 m fails 1100 and
                // lands in the 1200 bucket (index 2). Anything above 2100 also falls into the last
                // bucket.
                case FormGridDataType.Distance:
                    {
                        totalRaceCount = 0;
                        totalRace.gameObject.SetActive(false);

                        count = 12;
                        counters = new int[count];

                        // Every cell is hidden first, and the final loop re-enables only the
                        // buckets that have counts.
                        for (int c = 0; c < formRow.Length; ++c)
                        {
                            formRow[c].gameObject.SetActive(false);
                        }

                        strings = new string[] { "+/- 50 1000m - ",
                            "+/- 50 1100m - ",
                            "+/- 50 1200m - ",
                            "+/- 50 1300m - ",
                            "+/- 50 1400m - ",
                            "+/- 50 1500m - ",
                            "+/- 50 1600m - ",
                            "+/- 50 1700m - ",
                            "+/- 50 1800m - ",
                            "+/- 50 1900m - ",
                            "+/- 50 2000m - ",
                            "2100m + " };

                        stringNames = strings;
                        float[] maxValues = new float[] { 1000, 1100, 1200, 1300, 1400, 1500, 1600, 1700, 1800, 1900, 2000, 2100 };
                        List<float> allValues = new List<float>();
                        while (nextRaceIndex < totalFormCount)
                        {
                            thisForm = RaceHorse.Form[nextRaceIndex];
                            allValues.Add(thisForm.Distance.GetDistance(DistanceUnits.Metres));
                            nextRaceIndex = GetNextValidRace(nextRaceIndex, totalFormCount, analysedOnly);
                            ++totalRaceCount;
                        }

                        counters = GetCounts(allValues.ToArray(), maxValues);

                        // SmallPortrait shows the separate total cell. The final loop may still
                        // toggle it when it reaches slot count.
                        if (Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
                        {
                            totalRace.gameObject.SetActive(true);
                        }

                        break;
                    }

                // Nine one-kilogram buckets. Example: 55.4 kg rounds to 55 and lands at index 4,
                // and 60 kg overflows into the last bucket.
                case FormGridDataType.Weight:
                    {
                        totalRaceCount = 0;
                        totalRace.gameObject.SetActive(false);

                        count = 9;
                        counters = new int[count];

                        for (int c = 0; c < formRow.Length; ++c)
                        {
                            formRow[c].gameObject.SetActive(false);
                        }

                        strings = new string[] { "51kg - ",
                            "52kg - ",
                            "53kg - ",
                            "54kg - ",
                            "55kg - ",
                            "56kg - ",
                            "57kg - ",
                            "58kg - ",
                            "59kg + " };

                        stringNames = strings;
                        float[] maxValues = new float[] { 51, 52, 53, 54, 55, 56, 57, 58, 59 };
                        List<float> allValues = new List<float>();
                        while (nextRaceIndex < totalFormCount)
                        {
                            thisForm = RaceHorse.Form[nextRaceIndex];
                            allValues.Add(thisForm.WeightCarried);
                            nextRaceIndex = GetNextValidRace(nextRaceIndex, totalFormCount, analysedOnly);
                            ++totalRaceCount;
                        }
                        counters = GetCounts(allValues.ToArray(), maxValues);

                        if (Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
                        {
                            totalRace.gameObject.SetActive(true);
                        }

                        break;
                    }

                case FormGridDataType.Condition:
                    {
                        totalRaceCount = 0;
                        totalRace.gameObject.SetActive(false);

                        // The buckets come from the race's track-condition scale, so count varies
                        // with RaceData. This requires UpdateDisplay to have received a non-null
                        // raceData.
                        var scale = RaceData.TrackConditionFlag;
                        var validConditions = scale.GetValidTrackCondition();
                        count = validConditions.Length;

                        strings = new string[count];
                        for (int i = 0; i < count; ++i)
                        {
                            strings[i] = validConditions[i].GetLocalisedCode(false) + " - ";
                        }
                        stringNames = strings;

                        counters = new int[count];
                        for (int c = 0; c < formRow.Length; ++c)
                        {
                            formRow[c].gameObject.SetActive(false);
                        }

                        List<TrackCondition> allValues = new List<TrackCondition>();
                        while (nextRaceIndex < totalFormCount)
                        {
                            thisForm = RaceHorse.Form[nextRaceIndex];
                            allValues.Add(thisForm.Course.Condition);
                            nextRaceIndex = GetNextValidRace(nextRaceIndex, totalFormCount, analysedOnly);
                            ++totalRaceCount;
                        }

                        // Conditions that the scale treats as unknown are folded into Unknown
                        // before matching, and conditions that match no bucket go to the last one.
                        counters = GetTrackCounts(allValues.ToArray(), validConditions, scale);

                        if (Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
                        {
                            totalRace.gameObject.SetActive(true);
                        }

                        break;
                    }

                // Three buckets in the order Metropolitan, Provincial, Country.
                case FormGridDataType.Region:
                    {
                        totalRaceCount = 0;
                        totalRace.gameObject.SetActive(false);

                        count = 3;
                        counters = new int[count];

                        for (int c = 0; c < formRow.Length; ++c)
                        {
                            formRow[c].gameObject.SetActive(false);
                        }

                        strings = new string[] {
                            "tracklocation_metropolitan_short - ",
                            "tracklocation_provincial_short - ",
                            "tracklocation_country_short - " };
                        stringNames = strings;

                        List<TrackLocation> allValues = new List<TrackLocation>();
                        TrackLocation[] LocationArray = new TrackLocation[]
                        {
							TrackLocation.Metropolitan,
                            TrackLocation.Provincial,
                            TrackLocation.Country,
                        };

                        while (nextRaceIndex < totalFormCount)
                        {
                            thisForm = RaceHorse.Form[nextRaceIndex];
                            allValues.Add(thisForm.Track.Location);
                            nextRaceIndex = GetNextValidRace(nextRaceIndex, totalFormCount, analysedOnly);
                            ++totalRaceCount;
                        }

                        // GetLocationCounts compares with <=, so each location lands in the first
                        // listed entry whose enum value is at least its own. This relies on the
                        // enum order.
                        counters = GetLocationCounts(allValues.ToArray(), LocationArray);

                        if (Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
                        {
                            totalRace.gameObject.SetActive(true);
                        }

                        break;
                    }

                // Nine buckets of margin upper bounds. A missing margin counts as 0 through
                // GetValueOrDefault.
                case FormGridDataType.Margin:
                    {
                        totalRaceCount = 0;
                        totalRace.gameObject.SetActive(false);

                        count = 9;
                        counters = new int[count];

                        for (int c = 0; c < formRow.Length; ++c)
                        {
                            formRow[c].gameObject.SetActive(false);
                        }

                        strings = new string[] { "0.5 - ", "1 - ", "2 - ", "4 - ", "6 - ", "8 - ", "10 - ", "12 - ", "14 + " };
                        stringNames = strings;
                        var maxValues = new float[] { 0.5f, 1f, 2f, 4f, 6f, 8f, 10f, 12f, 14f };
                        var allValues = new List<float>();
                        while (nextRaceIndex < totalFormCount)
                        {
                            thisForm = RaceHorse.Form[nextRaceIndex];
                            allValues.Add(thisForm.Margin.GetValueOrDefault());
                            nextRaceIndex = GetNextValidRace(nextRaceIndex, totalFormCount, analysedOnly);
                            ++totalRaceCount;
                        }

                        // Rounding happens before comparison, and Mathf.Round sends .5 to the even
                        // integer. So 0.5 rounds to 0 and stays in the first bucket, 0.7 rounds to
                        // 1 and lands in the second, and 1.5 rounds to 2 and lands in the third.
                        counters = GetCounts(allValues.ToArray(), maxValues);

                        if (Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
                        {
                            totalRace.gameObject.SetActive(true);
                        }

                        break;
                    }

                default:
                    {
                        // Reached by FormGridDataType.Count. It returns before any cell is sized,
                        // so the grid keeps its previous contents.
                        Debug.LogError(string.Format("Form grid summary view for {0} has not been implemented!", dataType.ToString()));
                        return;
                    }
            }

            var rect = transform as RectTransform;
            // Usable row width is this rect less horizontal padding; SmallPortrait uses the
            // parent's width instead. Example: limit 600, 10 cells, spacing 2 gives minWidth 60 -
            // 18 = 42, or 60 - 9 = 51 in SmallPortrait.
            float limit = rect.rect.width - layoutGroup.padding.left - layoutGroup.padding.right;
            if (Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
            {
                limit = transform.parent.GetComponent<RectTransform>().rect.width;
            }
            float minWidth = Mathf.Floor(limit / gridLength) - Mathf.Ceil(layoutGroup.spacing * (gridLength - 1));
            if (Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
            {
                minWidth = Mathf.Floor(limit / gridLength) - (gridLength - 1);
            }

            // The width left over after the minimum, shared out among visible buckets in
            // proportion to their counts.
            float preferredWidth = limit - minWidth;
            for (int c = 0; c < gridLength; ++c)
            {
                // When every race is unbucketable, including the case of no races at all (0 == 0),
                // the first cell shows the not-applicable key.
                if (otherRaceCount == totalRaceCount && c == 0)
                {
                    formRow[c].gameObject.SetActive(true);
                    SetFormCell(c, false, "ui_NotApplicable", Color.gray, minWidth, preferredWidth);
                }
                else if (c < count)
                {
                    if (c < 0 || c >= counters.Length)
                    {
                        Debug.LogError("Cell index out of bounds: " + c);
                        continue;
                    }

                    // Empty buckets are hidden, so only categories that occurred take space.
                    if (counters[c] == 0)
                    {
                        formRow[c].gameObject.SetActive(false);
                        continue;
                    }

                    // Share of the bucketable races. Example: 3 of 12 gives 0.25, and the cell
                    // gets floor(0.25 * preferredWidth). A nonzero counter means the denominator
                    // is at least 1.
                    float ratio = counters[c] / (float)(totalRaceCount - otherRaceCount);
                    formRow[c].gameObject.SetActive(true);

                    string sText;
                    if (isLocalizedText && strings != null)
                    {
                        sText = string.Format(" {0}{1}", strings[c], counters[c]);
                    }
                    else
                    {
                        sText = counters[c].ToString();
                    }
                    SetFormCell(c, false, sText, Singleton<StaticReferences>.Instance.GetFormGridColorScheme(c, locKey), minWidth, Mathf.Floor(ratio * preferredWidth));
                }
                else if (c == count)
                {
                    // The slot right after the last bucket holds the total. This check uses
                    // GameManager's selected layout: LargeLandscape draws the total in that row
                    // cell at fixed width, and other layouts hide the cell and use totalRace.
                    if (GameManager.Instance.SelectedLayout == UILayout.LargeLandscape)
                    {
                        formRow[c].gameObject.SetActive(true); 
                        totalRace.gameObject.SetActive(false);
                        SetFormCell(c, false, totalRaceCount.ToString(), new Color(1.0f, 0.7f, 0.2f), minWidth, minWidth);
                    }
                    else
                    {
                        formRow[count].gameObject.SetActive(false);
                        totalRace.gameObject.SetActive(true);
                        totalRace.UpdateLayout(30, 30);
                        totalRace.GetComponentInChildren<BritetoTextMeshProAddOn>().SetText(totalRaceCount.ToString(), false);
                    }
                }
                else
                {
                    // Cells beyond the bucket and total slots are hidden.
                    formRow[c].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Puts each value in the first bucket whose rounded upper bound is at least the rounded
        /// value. This assumes maxValues is ascending, so the first match is the tightest bucket.
        /// Values above every bound go into the last bucket, and empty input gives all zeros.
        /// </summary>
        private int[] GetCounts(float[] values, float[] maxValues)
        {
            int[] counters = new int[maxValues.Length];

            for (int i = 0; i < values.Length; ++i)
            {
                bool found = false;
                for (int j = 0; j < maxValues.Length; ++j)
                {
                    if (Mathf.Round(values[i]) <= Mathf.Round(maxValues[j]))
                    {
                        counters[j]++;
                        found = true;
                        break;
                    }
                }
                
                if (!found)
                {
                    counters[counters.Length - 1]++;
                }
            }

            return counters;
        }

        /// <summary>
        /// Matches exactly after normalising unknown conditions for the given scale. Anything
        /// unmatched is added to the last bucket, whichever condition that is.
        /// </summary>
        private int[] GetTrackCounts(TrackCondition[] values, TrackCondition[] maxValues, TrackConditionScale scale)
        {
            int[] counters = new int[maxValues.Length];
            
            for (int i = 0; i < values.Length; ++i)
            {
                bool found = false;
                var value = values[i];

                if (scale.IsUknownCondition(value))
                {
                    value = TrackCondition.Unknown;
                }

                for (int j = 0; j < maxValues.Length; ++j)
                {
                    if (value == maxValues[j])
                    {
                        counters[j]++;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    counters[counters.Length - 1]++;
                }
            }

            return counters;
        }

        /// <summary>
        /// Uses an enum-order &lt;= comparison instead of equality, with the same overflow into the
        /// last bucket.
        /// </summary>
        private int[] GetLocationCounts(TrackLocation[] values, TrackLocation[] maxValues)
        {
            int[] counters = new int[maxValues.Length];

            for (int i = 0; i < values.Length; ++i)
            {
                bool found = false;
                for (int j = 0; j < maxValues.Length; ++j)
                {
                    if (values[i] <= maxValues[j])
                    {
                        counters[j]++;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    counters[counters.Length - 1]++;
                }
            }
            return counters;
        }


        /// <summary>
        /// Empty or null text forces the cell non-interactive. The -1 width defaults are passed
        /// straight through to UpdateLayout.
        /// </summary>
        private void SetFormCell(int rowIndex, bool interactable, string s, Color c, float minWidth = -1, float preferredWidth = -1)
        {
            if (string.IsNullOrEmpty(s))
            {
                interactable = false;
            }

            UIFormGridRace race = formRow[rowIndex];
            race.UpdateText(s);
            race.UpdateBGColor(c);
            race.UpdateLayout(minWidth, preferredWidth);
            race.SetButtonInteractable(interactable);
        }

        /// <summary>
        /// These override without calling base, so the base class's enable and disable handling
        /// does not run for this component.
        /// </summary>
        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        public void ButtonFormGridClicked(UIFormGridRace formCell)
        {
            for (int i = 0; i < Singleton<ScreenRacing>.Instance.horseList.horseSummaryPool.Count; ++i)
            {
            }
        }

        /// <summary>
        /// Rebuilds the whole grid, colours included, from the arguments cached by the last
        /// UpdateDisplay call.
        /// </summary>
        private void UpdateGridColors()
        {
            UpdateDisplay(viewTypeUpdate, dataTypeUpdate, raceDataUpdate, analysedOnlyUpdate);
        }
    }
}
