/*
 * Supplies one row of a horse's past-form table to the spreadsheet system, one row per earlier
 * race the horse ran. Each public string property tagged with ItemName is a column's display text,
 * a matching _SortValue method gives that column's sort key, and a static _CheckExclusionFlags
 * method, where present, decides from race data flags whether the column is hidden. The
 * constructor works out IsOfficialRace and IsScratched once from the HorseForm, and most sort keys
 * are null for scratched rows. OnComponentPreUpdate colours the row by finish position and caches
 * the component so UpdateColors can repaint it later.
 */
using System;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.Spreadsheet;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    //sortable by time, sortable by position, sortable by margin

    /// <summary>
    /// This is the spreadsheet data for a formform history, however the display for this is different from the Spreadsheet data as the Horse Form doesn't correspond to the track the user is browsing for it needs to display things differently as such it's been moved so we can
    /// update the display.
    /// </summary>
    [Serializable]
    public sealed class HorseFormSpreadsheetDataUpdated : ISpreadsheetData
    {
        /// <summary>
        /// Set by AssignColors on each pre-update, so UpdateColors can repaint the same component;
        /// it stays null until the first OnComponentPreUpdate with a non-null component.
        /// </summary>
        private SpreadsheetComponent spreadSheetComponentUpdate;

        [Obsolete("Variable may be unused")]
        private static bool colorUnofficialRaces = true;

        /// <summary>
        /// Name of the horse this form belongs to; the Winner columns show it when this horse
        /// filled the place, and SortPriority drops rows with an empty name to the lowest priority.
        /// </summary>
        private string horseName;

        /// <summary>
        /// Row selection follows the form's filter state, so rows without a form always count as
        /// selected; writes are ignored, and the getter recomputes the value on every read.
        /// </summary>
        public bool Selected
        {
            get
            {
                return HorseForm == null || HorseForm.passesFilter;
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Scratched rows can't be toggled; that covers rows with no form or no positive finish
        /// position.
        /// </summary>
        public bool CanChangeSelected
        {
            get
            {
                return !IsScratched;
            }
        }

        /// <summary>
        /// May be null, meaning there is no past race to show; nearly every column checks for null
        /// before reading it.
        /// </summary>
        public HorseForm HorseForm
        {
            get;
            private set;
        }

        /// <summary>
        /// False when there is no form or the form is a barrier trial; set once in the constructor.
        /// </summary>
        public bool IsOfficialRace
        {
            get;
            private set;
        }

        /// <summary>
        /// Set once in the constructor; most _SortValue methods then return null, and Jockey,
        /// TrackName and the Winner columns return null, for scratched rows.
        /// </summary>
        public bool IsScratched
        {
            get;
            private set;
        }

        /// <summary>
        /// Finish position last used to pick the row colour; 0 when the form has no finish
        /// position.
        /// </summary>
        int position;

        /// <summary>
        /// Builds one row from a horse name and one past form, which may be null.
        /// </summary>
        public HorseFormSpreadsheetDataUpdated(DateTime raceUserTime, string horseName, HorseForm horseForm)
        {
            this.horseName = horseName;
            // HorseForm must be assigned before IsScratched is worked out, because FinishPosition
            // reads HorseForm; in the other order every row would count as scratched.
            HorseForm = horseForm;
            IsOfficialRace = horseForm != null && !horseForm.IsBarrierTrial;
            // A row is scratched when there is no form or FinishPosition is null, which happens
            // when FinishPos is missing or not above zero; for example FinishPos 0 yields null
            // here and marks the row scratched.
            IsScratched = horseForm == null || FinishPosition == null || FinishPosition.Contains("-");
        }

        /// <summary>
        /// Get the sorting priority of this element. Items with a higher priority will appear at the top of a list by default
        /// </summary>
        public SpreadsheetItem.Priority SortPriority
        {
            // Checks are ordered so the first matching case wins: an empty name ranks lowest even
            // when a form exists, and a missing form ranks below a scratched run.
            get
            {
                if (string.IsNullOrEmpty(horseName))
                {
                    return SpreadsheetItem.Priority.LOWEST;
                }
                else if (HorseForm == null)
                {
                    return SpreadsheetItem.Priority.LOW;
                }
                else if (IsScratched)
                {
                    return SpreadsheetItem.Priority.STANDARD;
                }
                else
                {
                    // Only rows with a name, a form and a positive finish position reach HIGH.
                    return SpreadsheetItem.Priority.HIGH;
                }
            }
        }

        /// <summary>
        /// Our own, complete refresh of the component data which uses the Horse Form which makes it more flexible than the OnComponentPreUpdate
        /// </summary>
        /// <param name="component"></param>
        public void OnRefreshComponentData(SpreadsheetComponent component)
        {
            // We don't do anything
        }

        /// <summary>
        /// Called on the component before we have updated the element values in it before the component is diapled
        /// </summary>
        /// <param name="component"></param>
        public void OnComponentPreUpdate(SpreadsheetComponent component)
        {
            // A null component is skipped; otherwise colours are set before selection, and
            // AssignColors also caches the component for UpdateColors.
            if (component != null)
            {
                AssignColors(component);
                // Pushes the filter-driven Selected value onto the component each time it is
                // prepared.
                component.SetSelected(Selected);
            }
        }

        /// <summary>
        /// Called for every element after the element is assigned it's value and optional color
        /// </summary>
        /// <param name="itemFullName"></param>
        /// <param name="element"></param>
        public void OnComponentElementUpdate(string itemFullName, SpreadsheetComponentElement element)
        {

        }

        /// <summary>
        /// Called on the component at the end of the data displaying
        /// </summary>
        /// <param name="component"></param>
        public void OnComponentPostUpdate(SpreadsheetComponent component, SpreadsheetComponentElement[] elements)
        {

        }

        /// <summary>
        /// Get the displayed name of this item.
        ///
        /// This is displayed on a component using the get function and to set the header of a component. If not given we use the nameof(functionName)
        /// </summary>
        [ItemName("Date", null, null, null)]
        [MinimumSize(130f, -1)]
        [FilterDisplay(true, false, true, false, false, false)]
        public string Date
        {
            // Shows the meeting date in the localised date format; with no form the column shows
            // the key "ui_NoPastRace" as its text.
            get
            {
                // The localised string for "ui_Date" is used directly as a DateTime format
                // pattern.
                var format = LocalisationManager.Get("ui_Date");
                return (HorseForm != null) ? HorseForm.MeetingDate.ToString(format) : "ui_NoPastRace";
            }
        }

        // This function will be called when sorting the table and should return a value that is comparable to other values of the same type
        public object Date_SortValue()
        {
            // Sorts by the DateTime itself, not the formatted text, so ordering stays
            // chronological whatever the format; scratched rows and rows without a form give null.
            return (HorseForm != null && !IsScratched) ? (object)HorseForm.MeetingDate : null;
        }

        [ItemName("ui_configurationdata_estimatedfinishtime_long", "ui_configurationdata_estimatedfinishtime_short")]
        [PreferredSize(220, -1)]
        public string EstimatedFinishTime
        {
            get
            {
                if (HorseForm == null) return null;

                // Both finish time columns read the same calculated run time; only the exclusion
                // flags choose which header is shown.
                var time = HorseForm.CalculatedRunTimeInSeconds;
                // A time of zero or less shows "-"; a positive time is turned into a TimeSpan and
                // written in readable form.
                return time > 0 ? TimeSpan.FromSeconds(time).ToStringReadable() : "-";
            }
        }

        public object EstimatedFinishTime_SortValue()
        {
            // Sorts on the raw seconds, so 62.5 orders before 63.0 even when both format alike.
            return HorseForm != null && !IsScratched ? 
                (object)HorseForm.CalculatedRunTimeInSeconds : 
                null;
        }

        /// <summary>
        /// Override if a function is to not be displayed without a certain condition
        ///
        /// Return false if this function should be displayed
        /// </summary>
        /// <param name="exclusionFlags"></param>
        /// <returns></returns>
        public static bool EstimatedFinishTime_CheckExclusionFlags(int exclusionFlags)
        {
            // Returning true hides the column, so this estimated time column is shown only when
            // IsFinishTimeEstimated is set in the flags.
            return !RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.IsFinishTimeEstimated);
        }

        [ItemName("ui_configurationdata_exactfinishtime_long", "ui_configurationdata_exactfinishtime_short")]
        [PreferredSize(130, -1)]
        public string ExactFinishTime
        {
            get
            {
                if (HorseForm == null) return null;

                // Same time source and formatting as EstimatedFinishTime.
                var time = HorseForm.CalculatedRunTimeInSeconds;
                return time > 0 ? TimeSpan.FromSeconds(time).ToStringReadable() : "-";
            }
        }
        public object ExactFinishTime_SortValue()
        {
            return HorseForm != null && !IsScratched ? 
                (object)HorseForm.CalculatedRunTimeInSeconds : 
                null;
        }

        public static bool ExactFinishTime_CheckExclusionFlags(int exclusionFlags)
        {
            // The mirror of EstimatedFinishTime_CheckExclusionFlags: for any flag value exactly
            // one of the two time columns is shown; with IsFinishTimeEstimated set this one is
            // hidden.
            return RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.IsFinishTimeEstimated);
        }

        [ItemName("ui_SortBy_FinishPosition", "ui_configurationdata_finishposition_short")]
        [PreferredSize(130, -1)]
        public string FinishPosition
        {
            get
            {
                // A missing or non-positive finish position shows as blank, and the constructor
                // uses that same null to mark the row scratched.
                return HorseForm != null && HorseForm.Positions.FinishPos > 0 ? HorseForm.Positions.FinishPos.ToString() : null;
            }
        }
        public object FinishPosition_SortValue()
        {
            // Returns the nullable position itself, which is null for scratched rows or rows
            // without a form.
            return HorseForm != null && !IsScratched ? HorseForm.Positions.FinishPos : default(int?);
        }

        [ItemName("ui_Header_Margin")]
        [PreferredSize(180, -1)]
        public string Margin
        {
            get
            {
                // Margin is nullable; no margin gives a blank cell rather than zero.
                return (HorseForm != null && HorseForm.Margin != null) ? HorseForm.Margin.Value.ToString() : null;
            }
        }
        public object Margin_SortValue()
        {
            // Unwraps the margin before boxing, so the sort key is the plain numeric value.
            return (HorseForm != null && HorseForm.Margin != null && !IsScratched) ? (object)HorseForm.Margin.Value : null;
        }

        public static bool Margin_CheckExclusionFlags(int exclusionFlags)
        {
            // Hidden unless the race data has the HasMarginToFirst flag.
            return !RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.HasMarginToFirst);
        }

        [ItemName("ui_configurationdata_eventduration_long")]
        [PreferredSize(200, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string EventDuration
        {
            get
            {
                // EventDuration is shown in readable form whenever a form exists, scratched or
                // not.
                return (HorseForm != null) ? HorseForm.EventDuration.ToStringReadable() : null;
            }
        }
        public object EventDuration_SortValue()
        {
            // Sorts on total seconds as a double, so durations compare numerically.
            return (HorseForm != null && !IsScratched) ? (object)HorseForm.EventDuration.TotalSeconds : null;
        }

        [ItemName("ui_Header_SpeedFigure", "ui_Header_SpeedFigure_short")]
        [PreferredSize(130, -1)]
        public string SpeedFigure
        {
            get
            {
                // A missing speed figure gives a blank cell.
                return (HorseForm != null && HorseForm.SpeedFigure != null) ? HorseForm.SpeedFigure.Value.ToString() : null;
            }
        }
        public object SpeedFigure_SortValue()
        {
            // Boxing a nullable that has a value boxes the underlying value, so the sort key is a
            // plain number.
            return (HorseForm != null) && HorseForm.SpeedFigure != null && !IsScratched ? (object)HorseForm.SpeedFigure : null;
        }
        public static bool SpeedFigure_CheckExclusionFlags(int exclusionFlags)
        {
            // Hidden unless the race data has the HasSpeedFigure flag.
            return !RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.HasSpeedFigure);
        }

        /// <summary>
        /// Finds the first fractional for the given fraction number, or the first one marked as the
        /// final stretch when isFinalStretch is true, in which case fraction is ignored; returns
        /// null when there is no form, no fractional array or no match.
        /// </summary>
        private RaceFractional GetFractional(int fraction, bool isFinalStretch = false)
        {
            if (HorseForm != null && HorseForm.FormFractionals != null)
            {
                if (isFinalStretch)
                {
                    // Array.Find returns the first match, so only the first final stretch entry is
                    // ever used.
                    return Array.Find<RaceFractional>(HorseForm.FormFractionals, x => x.IsFinalStretch);
                }

                // Fraction numbers 1 to 4 are asked for by the First to Fourth columns; a race
                // without that fraction yields null and blank cells.
                return Array.Find<RaceFractional>(HorseForm.FormFractionals, x => x.Fraction == fraction);
            }
            return null;
        }

        [ItemName("ui_firstfractional_time", "ui_firstfractional_time_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string FirstFractionalTime
        {
            get
            {
                // Each fractional column runs its own lookup, so one row with all fifteen
                // fractional columns searches the array fifteen times per refresh.
                RaceFractional fractional = GetFractional(1);
                return fractional != null ? fractional.Time.ToStringReadable() : null;
            }
        }
        public object FirstFractionalTime_SortValue()
        {
            RaceFractional fractional = GetFractional(1);
            // The raw fractional time is the sort key, and it is null for scratched rows even when
            // a fractional exists.
            return fractional != null && !IsScratched ? (object)fractional.Time : null;
        }


        [ItemName("ui_firstfractional_position", "ui_firstfractional_position_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string FirstFractionalPosition
        {
            get
            {
                RaceFractional fractional = GetFractional(1);
                // The display shows the position even for scratched rows; only the sort key is
                // withheld.
                return (fractional != null) ? fractional.Position.ToString() : null;
            }
        }
        public object FirstFractionalPosition_SortValue()
        {
            RaceFractional fractional = GetFractional(1);
            return (fractional != null && !IsScratched) ? (object)fractional.Position : null;
        }

        [ItemName("ui_firstfractional_margin", "ui_firstfractional_margin_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string FirstFractionalMargin
        {
            get
            {
                RaceFractional fractional = GetFractional(1);
                // Same pattern as the time and position columns, reading the fractional's margin.
                return (fractional != null) ? fractional.Margin.ToString() : null;
            }
        }

        public object FirstFractionalMargin_SortValue()
        {
            RaceFractional fractional = GetFractional(1);
            return (fractional != null && !IsScratched) ? (object)fractional.Margin : null;
        }

        [ItemName("ui_secondfractional_time", "ui_secondfractional_time_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string SecondFractionalTime
        {
            get
            {
                RaceFractional fractional = GetFractional(2);
                // Second fractional; same pattern as the first, with fraction number 2.
                return fractional != null ? fractional.Time.ToStringReadable() : null;
            }
        }
        public object SecondFractionalTime_SortValue()
        {
            RaceFractional fractional = GetFractional(2);
            return fractional != null && !IsScratched ? (object)fractional.Time : null;
        }

        [ItemName("ui_secondfractional_position", "ui_secondfractional_position_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string SecondFractionalPosition
        {
            get
            {
                RaceFractional fractional = GetFractional(2);
                return (fractional != null) ? fractional.Position.ToString() : null;
            }
        }
        public object SecondFractionalPosition_SortValue()
        {
            RaceFractional fractional = GetFractional(2);
            return (fractional != null && !IsScratched) ? (object)fractional.Position : null;
        }

        [ItemName("ui_secondfractional_margin", "ui_secondfractional_margin_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string SecondFractionalMargin
        {
            get
            {
                RaceFractional fractional = GetFractional(2);
                return (fractional != null) ? fractional.Margin.ToString() : null;
            }
        }

        public object SecondFractionalMargin_SortValue()
        {
            RaceFractional fractional = GetFractional(2);
            return (fractional != null && !IsScratched) ? (object)fractional.Margin : null;
        }

        [ItemName("ui_thirdfractional_time", "ui_thirdfractional_time_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string ThirdFractionalTime
        {
            get
            {
                RaceFractional fractional = GetFractional(3);
                // Third fractional; same pattern, with fraction number 3.
                return fractional != null ? fractional.Time.ToStringReadable() : null;
            }
        }
        public object ThirdFractionalTime_SortValue()
        {
            RaceFractional fractional = GetFractional(3);
            return fractional != null && !IsScratched ? (object)fractional.Time : null;
        }

        [ItemName("ui_thirdfractional_position", "ui_thirdfractional_position_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string ThirdFractionalPosition
        {
            get
            {
                RaceFractional fractional = GetFractional(3);
                return (fractional != null) ? fractional.Position.ToString() : null;
            }
        }
        public object ThirdFractionalPosition_SortValue()
        {
            RaceFractional fractional = GetFractional(3);
            return (fractional != null && !IsScratched) ? (object)fractional.Position : null;
        }

        [ItemName("ui_thirdfractional_margin", "ui_thirdfractional_margin_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string ThirdFractionalMargin
        {
            get
            {
                RaceFractional fractional = GetFractional(3);
                return (fractional != null) ? fractional.Margin.ToString() : null;
            }
        }

        public object ThirdFractionalMargin_SortValue()
        {
            RaceFractional fractional = GetFractional(3);
            return (fractional != null && !IsScratched) ? (object)fractional.Margin : null;
        }

        [ItemName("ui_fourthfractional_time", "ui_fourthfractional_time_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string FourthFractionalTime
        {
            get
            {
                RaceFractional fractional = GetFractional(4);
                // Fourth fractional; same pattern, with fraction number 4.
                return fractional != null ? fractional.Time.ToStringReadable() : null;
            }
        }
        public object FourthFractionalTime_SortValue()
        {
            RaceFractional fractional = GetFractional(4);
            return fractional != null && !IsScratched ? (object)fractional.Time : null;
        }

        [ItemName("ui_fourthfractional_position", "ui_fourthfractional_position_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string FourthFractionalPosition
        {
            get
            {
                RaceFractional fractional = GetFractional(4);
                return (fractional != null) ? fractional.Position.ToString() : null;
            }
        }
        public object FourthFractionalPosition_SortValue()
        {
            RaceFractional fractional = GetFractional(4);
            return (fractional != null && !IsScratched) ? (object)fractional.Position : null;
        }

        [ItemName("ui_fourthfractional_margin", "ui_fourthfractional_margin_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string FourthFractionalMargin
        {
            get
            {
                RaceFractional fractional = GetFractional(4);
                return (fractional != null) ? fractional.Margin.ToString() : null;
            }
        }
        public object FourthFractionalMargin_SortValue()
        {
            RaceFractional fractional = GetFractional(4);
            return (fractional != null && !IsScratched) ? (object)fractional.Margin : null;
        }

        [ItemName("ui_stretchfractional_time")]
        [PreferredSize(200, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string StretchFractionalTime
        {
            get
            {
                // The 0 passed here is ignored because isFinalStretch is true; the lookup picks
                // the entry flagged as the final stretch.
                RaceFractional fractional = GetFractional(0, true);
                return fractional != null ? fractional.Time.ToStringReadable() : null;
            }
        }
        public object StretchFractionalTime_SortValue()
        {
            RaceFractional fractional = GetFractional(0, true);
            return fractional != null && !IsScratched ? (object)fractional.Time : null;
        }

        [ItemName("ui_stretchfractional_position")]
        [PreferredSize(200, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string StretchFractionalPosition
        {
            get
            {
                RaceFractional fractional = GetFractional(0, true);
                // Final stretch position; null when no entry is flagged as the final stretch.
                return (fractional != null) ? fractional.Position.ToString() : null;
            }
        }
        public object StretchFractionalPosition_SortValue()
        {
            RaceFractional fractional = GetFractional(0, true);
            return (fractional != null && !IsScratched) ? (object)fractional.Position : null;
        }

        [ItemName("ui_stretchfractional_margin")]
        [PreferredSize(200, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string StretchFractionalMargin
        {
            get
            {
                RaceFractional fractional = GetFractional(0, true);
                // Final stretch margin; same lookup as the other stretch columns.
                return (fractional != null) ? fractional.Margin.ToString() : null;
            }
        }
        public object StretchFractionalMargin_SortValue()
        {
            RaceFractional fractional = GetFractional(0, true);
            return (fractional != null && !IsScratched) ? (object)fractional.Margin : null;
        }

        [ItemName("ui_header_weightcarried", "ui_header_weightcarried_short")]
        [FilterDisplay(true, true, true, true, true, true)]
        [PreferredSize(200, -1)]
        public string WeightCarried
        {
            get
            {
                // Unlike most columns, a missing weight shows "-" instead of a blank cell.
                if (HorseForm != null && HorseForm.Weight != null)
                {
                    WeightUnits units;
                    // GetWeight returns the value in its own units through the out parameter, and
                    // the displayed number is rounded with Round(1).
                    var weight = HorseForm.Weight.GetWeight(out units).Round(1);
                    // The unit's localisation code is appended straight after the number, with no
                    // space between them.
                    return weight + units.GetLocalisationCode(true);
                }
                return "-";
            }
        }
        public object WeightCarried_SortValue()
        {
            // Sorts on the SI value, so weights recorded in different units still compare
            // correctly.
            return HorseForm != null && HorseForm.Weight != null && !IsScratched ? (object)HorseForm.Weight.GetWeightSIUnit() : null;
        }

        [ItemName("ui_MeetingInformation_Distance", "ui_Header_Distance_Short")]
        [FilterDisplay(true, true, true, true, true, true)]
        [PreferredSize(130, -1)]
        public string Distance
        {
            get
            {
                if (HorseForm != null && HorseForm.Distance != null)
                {
                    DistanceUnits units;
                    var distance = HorseForm.Distance.GetDistance(out units).Round(1);
                    // Same pattern as WeightCarried: rounded value followed by the unit's
                    // localisation code.
                    return distance + units.GetLocalisationCode(true);
                }
                return "-";
            }
        }
        public object Distance_SortValue()
        {
            // Sorts on the SI distance so mixed units compare correctly.
            return HorseForm != null && HorseForm.Distance != null && !IsScratched ? (object)HorseForm.Distance.GetDistanceSIUnit() : null;
        }

        [ItemName("ui_configurationdata_trackrating_long", "ui_configurationdata_trackrating_short")]
        [PreferredSize(250, -1)]
        public string TrackCondition
        {
            get
            {
                if (HorseForm == null) return null;
                // Turns the course condition into its localisation code and looks that up; with no
                // form the cell is blank.
                return LocalisationManager.Get(HorseForm.Course.Condition.GetLocalisedCode(true));
            }
        }

        public object TrackCondition_SortValue()
        {
            // Sorts by the enum's integer value, except AusSynthetic, which is given 3.5 so it
            // falls between the conditions numbered 3 and 4.
            return HorseForm != null && !IsScratched ? (object)(HorseForm.Course.Condition == Briteto.VELNETIX.TrackCondition.AusSynthetic ? 3.5f : (int)HorseForm.Course.Condition) : null;
        }

        [ItemName("ui_header_barriernumber", "ui_header_barriernumber_short")]
        [PreferredSize(130, -1)]
        public string BarrierNumber
        {
            get
            {
                // The barrier number is shown even for scratched rows.
                return (HorseForm != null) ? HorseForm.BarrierNumber.ToString() : null;
            }
        }
        public object BarrierNumber_SortValue()
        {
            // Scratched rows give no sort key here.
            return HorseForm != null && !IsScratched ? (object)HorseForm.BarrierNumber : null;
        }

        [ItemName("ui_SortBy_JockeyName")]
        [PreferredSize(400, -1)]
        public string Jockey
        {
            get
            {
                // Scratched rows show no jockey, and this column has no _SortValue method.
                if (HorseForm == null || IsScratched) return null;

                // With no first name, fall back to the surname, and to the full Name if the
                // surname is empty too.
                if (string.IsNullOrEmpty(HorseForm.Jockey.FirstName))
                {
                    return string.IsNullOrEmpty(HorseForm.Jockey.Surname) ? HorseForm.Jockey.Name : HorseForm.Jockey.Surname;
                }
                else
                {
                    // With a first name, show its initial then the surname; for example FirstName
                    // "Ann" and Surname "Grey" give "A. Grey".
                    return string.Format("{0}. {1}", HorseForm.Jockey.FirstName[0], HorseForm.Jockey.Surname);
                }
            }
        }

        [ItemName("ui_configurationdata_prizemoneywon_long", "ui_configurationdata_prizemoneywon_short")]
        [PreferredSize(180, -1)]
        public string PrizeMoneyWon
        {
            get
            {
                // Amounts below 1 are treated as no prize; "#,##0" groups thousands and drops
                // decimals, so 12500.6 shows as "12,501" after the parsed currency prefix.
                return (HorseForm == null || HorseForm.HorsePrizeMoney == null || HorseForm.HorsePrizeMoney.Value < 1f) ? null : 
                    string.Format("{0}{1}", LocalisationManager.Parse("ui_Currency"), HorseForm.HorsePrizeMoney.Value.ToString("#,##0"));
            }
        }

        public object PrizeMoneyWon_SortValue()
        {
            // Uses the same threshold of 1 as the display, so a row shows a blank cell exactly
            // when its sort key is null.
            return HorseForm != null && HorseForm.HorsePrizeMoney != null && HorseForm.HorsePrizeMoney.Value >= 1f && !IsScratched ? (object)HorseForm.HorsePrizeMoney : null;
        }

        [ItemName("ui_firstplace", "ui_Ordinal_First")]
        [PreferredSize(400, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string Winner1
        {
            get
            {
                //FIN-5806: On scratched horses we don't know the proper name
                if (HorseForm == null || IsScratched) return null;

                // If this horse won, its own name is used, because OtherRunners holds the other
                // horses in the race.
                if (1 == HorseForm.Positions.FinishPos)
                    return horseName;
                else
                {
                    // Otherwise the first other runner recorded at position 1 is returned; null if
                    // no runner has it.
                    var count = HorseForm.OtherRunners.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (1 == HorseForm.OtherRunners[i].Position)
                            return HorseForm.OtherRunners[i].Horse;
                    }
                }

                return null;
            }
        }

        [ItemName("ui_secondplace", "ui_Ordinal_Second")]
        [PreferredSize(400, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string Winner2
        {
            get
            {
                //FIN-5806: On scratched horses we don't know the proper name
                if (HorseForm == null || IsScratched) return null;

                // Same lookup as Winner1 for second place.
                if (2 == HorseForm.Positions.FinishPos)
                    return horseName;
                else
                {
                    var count = HorseForm.OtherRunners.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (2 == HorseForm.OtherRunners[i].Position)
                            return HorseForm.OtherRunners[i].Horse;
                    }
                }

                return null;
            }
        }

        [ItemName("ui_thirdplace", "ui_Ordinal_Third")]
        [PreferredSize(400, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string Winner3
        {
            get
            {
                //FIN-5806: On scratched horses we don't know the proper name
                if (HorseForm == null || IsScratched) return null;

                // Same lookup as Winner1 for third place.
                if (3 == HorseForm.Positions.FinishPos)
                    return horseName;
                else
                {
                    var count = HorseForm.OtherRunners.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (3 == HorseForm.OtherRunners[i].Position)
                            return HorseForm.OtherRunners[i].Horse;
                    }
                }

                return null;
            }
        }

        [ItemName("ui_configurationdata_starters")]
        [FilterDisplay(true, true, false, true, true, false)]
        public string Starters
        {
            get
            {
                // Starter count is shown whenever a form exists, scratched or not.
                return HorseForm != null ? HorseForm.Starters.ToString() : null;
            }
        }
        public object Starters_SortValue()
        {
            return HorseForm != null && !IsScratched ? (object)HorseForm.Starters : null;
        }

        [ItemName("ui_header_trackname", "ui_header_trackname_short")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, false)]
        public string TrackName
        {
            get
            {
                // Scratched rows show no track name, and this column has no sort method.
                return HorseForm != null && !IsScratched ? HorseForm.Track.Name : null;
            }
        }

        [ItemName("ui_configurationdata_tracklocation_long", "ui_Header_Location")]
        [PreferredSize(300, -1)]
        [FilterDisplay(true, true, false, true, true, true)]
        public string TrackLocation
        {
            get
            {
                // Shows the location's localisation code; the display ignores IsScratched but the
                // sort key does not.
                return HorseForm != null ? HorseForm.Track.Location.GetLocalisationCode(false) : null;
            }
        }
        public object TrackLocation_SortValue()
        {
            // Sorts by the location's enum integer, not by its text.
            return HorseForm != null && !IsScratched ? (object)(int)HorseForm.Track.Location : null;
        }

        public static bool TrackLocation_CheckExclusionFlags(int exclusionFlags)
        {
            // Hidden unless the race data has the HasTrackLocation flag.
            return !RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.HasTrackLocation);
        }

        private void AssignColors(SpreadsheetComponent component)
        {
            var color = Color.magenta;

            // Cached even when HorseForm is null, so UpdateColors still has a component to work
            // with.
            spreadSheetComponentUpdate = component;

            // Without a form nothing is painted and the component keeps its previous colours.
            if (HorseForm != null)
            {
                // A missing finish position maps to 0 before the ordinal colour scheme is asked
                // for a colour.
                position = HorseForm.Positions.FinishPos ?? 0;

                // Background colour comes from the shared finish position scheme, looked up by
                // ordinal position.
                color = StaticReferences.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, position);

                // if scratched color is gray
                if (IsScratched)
                {
                    // Scratched overrides the position colour, so it must come after the lookup.
                    color = Color.gray;
                }

                component.Background.color = color;

                // we want to calculate the textColor we want to use based on the background color. If the colors are too close together we assign white or black
                for (int i = 0; i < component.ComponentElements.Length; ++i)
                {
                    // Each element's text becomes white or black depending on the background's
                    // brightness, with 0.5 as the threshold, so text stays readable whatever the
                    // position colour.
                    component.ComponentElements[i].Text.TextComponent.color = color.GetForgroundColorByBackgroundBrightness(Color.white, Color.black, 0.5f);
                }
            }
        }

        // have a new function to let this script update the colors in itself once the component has been created and is ready to be updated
        public void UpdateColors()
        {
            // Does nothing until a pre-update has cached a component.
            if (spreadSheetComponentUpdate != null)
            {
                // Reapplies this row's colours and selection first.
                OnComponentPreUpdate(spreadSheetComponentUpdate);
                // Then runs the component's own content data pre-update, so its settings are
                // applied last and win where both touch the same thing.
                spreadSheetComponentUpdate.ContentData.OnComponentPreUpdate(spreadSheetComponentUpdate);
            }

        }
    }
}
