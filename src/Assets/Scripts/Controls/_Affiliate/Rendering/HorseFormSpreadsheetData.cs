/*
 * Turns one past-race HorseForm record, plus the name of the horse it belongs to, into a row for
 * the spreadsheet UI. Each [ItemName] property gives a column's display text, a matching
 * _SortValue method gives a raw comparable value, and some columns add a static
 * _CheckExclusionFlags test on race-data flags. The constructor works out IsScratched and
 * IsOfficialRace once, and most getters and sort values then return null for rows that are
 * scratched or have no form. OnComponentPreUpdate colours the row by finishing position and
 * applies the filter-driven selection, and it remembers the component so UpdateColors can repaint
 * that row later. The fractional columns share GetFractional, which finds a race section by its
 * fraction number or by the final-stretch flag.
 */
using System;
using System.Linq;
using UnityEngine;
using Briteto.Spreadsheet;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Ionic.Zip;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// A null HorseForm is accepted everywhere and yields a row with no past race; SortPriority
    /// gives such a row LOW, or LOWEST when there is also no horse name.
    /// </summary>
    [Serializable]
    public sealed class HorseFormSpreadsheetData : ISpreadsheetData
    {
		/// <summary>
		/// Selection follows the form's passesFilter flag, and a row without a form always counts
		/// as selected; the setter discards any assigned value, so selection cannot be changed
		/// through it.
		/// </summary>
		public bool Selected { get { return HorseForm == null || HorseForm.passesFilter; } set { } }

		/// <summary>
		/// Scratched rows cannot be toggled, and that includes every row without a form.
		/// </summary>
		public bool CanChangeSelected { get { return !IsScratched; } }

		/// <summary>
		/// The last component passed to AssignColors, kept so UpdateColors can repaint the same
		/// row; it stays null until a pre-update arrives with a non-null component.
		/// </summary>
		SpreadsheetComponent spreadSheetComponentUpdate;
		public HorseForm HorseForm { get; private set; }
		public bool IsOfficialRace { get; private set; }
		public bool IsScratched { get; private set; }
		string horseName;
		/// <summary>
		/// The finish position cached by AssignColors; it is 0 when the form has none.
		/// </summary>
		int position;

		//======================================================================
		public HorseFormSpreadsheetData(DateTime raceUserTime, string horseName, HorseForm horseForm)
		{
			this.horseName = horseName;
			HorseForm = horseForm;
			// Classes is read before IsScratched is assigned, so here it still sees IsScratched as
			// false and returns the race name for any non-null form; swapping this line with the
			// next would make Classes return null for scratched forms and so mark them official. A
			// race whose lowercased name contains "trl" (e.g. "TRL Heat" becomes "trl heat") is
			// unofficial, while a null form or a null race name counts as official.
			IsOfficialRace = horseForm == null || Classes == null || !Classes.ToLower().Contains("trl");
			// FinishPosition is null unless FinishPos is above zero, so a form with a missing,
			// zero or negative finish position counts as scratched, and so does a missing form.
			IsScratched = horseForm == null || FinishPosition == null || FinishPosition.Contains("-");
		}

		//======================================================================
		public SpreadsheetItem.Priority SortPriority
		{
			get
			{
				// The checks run in order, so a row with no name is LOWEST even when it has a
				// form, and a missing form (also scratched) gets LOW rather than STANDARD; only a
				// named, unscratched row with a form reaches HIGH.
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

				return SpreadsheetItem.Priority.HIGH;
			}
		}

		//======================================================================
		public SpreadsheetConfigurationType ConfigurationType
		{
			get { return SpreadsheetConfigurationType.RaceAnalysis; }
		}

		//======================================================================
		public void OnRefreshComponentData(SpreadsheetComponent component)
		{

		}

		//======================================================================
		public void OnComponentPreUpdate(SpreadsheetComponent component)
		{
			// Colours are set before selection is applied, and AssignColors also records the
			// component for later UpdateColors calls.
			if (component != null)
			{
				AssignColors(component);
		    	component.SetSelected(Selected);
		    }
		}

		//======================================================================
		public void OnComponentElementUpdate(string itemFullName, SpreadsheetComponentElement element)
		{
			
		}

		//======================================================================
		public void OnComponentPostUpdate(SpreadsheetComponent component, SpreadsheetComponentElement[] elements)
		{
			
		}

		#region Item Getters
		//======================================================================
		[ItemName("Date"), MinimumSize(88), FilterDisplay(true, false, true, false, false, false)]
		public string Date
		{
			get
			{
				// The localised "ui_Date" text is used as the DateTime format string, so the date
				// layout follows the active language.
				string dateFormat = LocalisationManager.Get("ui_Date");

				if (HorseForm != null)
				{
					return HorseForm.MeetingDate.ToString(dateFormat);
				}

				// Without a form the key itself is returned as the cell text rather than a
				// localised string.
				return "ui_NoPastRace";
			}
		}
		public object Date_SortValue()
		{
			// Unlike most sort values, this one is not cleared for scratched rows, so every row
			// with a form sorts by its meeting date.
			if (HorseForm != null)
			{
				return HorseForm.MeetingDate;
			}

			return null;
		}

		//======================================================================
		[ItemName("ui_configurationdata_estimatedfinishtime_long", "ui_configurationdata_estimatedfinishtime_short")]
		public string EstimatedFinishTime
		{
			get
			{
			    // If the runtime is 0 then do not print the value as the calculation was not performed.
			    if (HorseForm == null || HorseForm.CalculatedRunTimeInSeconds <= 0)
			    {
			        return null;
			    }

			    var runtime = HorseForm.CalculatedRunTimeInSeconds;
                if (runtime > 0)
			    {
			        // TimeSpan.FromSeconds turns a runtime such as 72.5 into 1 minute 12.5 seconds
			        // before ToStringReadable formats it.
			        return TimeSpan.FromSeconds(runtime).ToStringReadable();
			    }

			    return "-";
			}
		}

		/// <summary>
		/// Returns the raw seconds rather than the formatted text, so finish times compare as
		/// numbers.
		/// </summary>
		public object EstimatedFinishTime_SortValue()
		{
            // If the runtime is the default value (-1), or the horse has been scratched then it is not available
            if ((HorseForm == null || HorseForm.CalculatedRunTimeInSeconds <= 0) || IsScratched)
			{
			    return null;
			}

		    return HorseForm.CalculatedRunTimeInSeconds;
		}

		/// <summary>
		/// Returns false when the flags mark the finish time as estimated.
		/// ExactFinishTime_CheckExclusionFlags tests the same flag the other way round, so whenever
		/// one of the two finish-time tests returns false the other returns true.
		/// </summary>
		public static bool EstimatedFinishTime_CheckExclusionFlags(int exclusionFlags)
		{
		    if (RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.IsFinishTimeEstimated))
		    {
		        return false;
		    }

		    return true;
		}

	    //======================================================================
	    [ItemName("ui_configurationdata_exactfinishtime_long", "ui_configurationdata_exactfinishtime_short")]
		public string ExactFinishTime
		{
			// Shows the same CalculatedRunTimeInSeconds value as EstimatedFinishTime; the two
			// columns differ only in their exclusion-flag tests.
			get
			{
                // If the runtime is 0 then do not print the value as the calculation was not performed.
                if (HorseForm == null || HorseForm.CalculatedRunTimeInSeconds <= 0)
                {
                    return null;
                }

                var runtime = HorseForm.CalculatedRunTimeInSeconds;
                if (runtime > 0)
                {
                    return TimeSpan.FromSeconds(runtime).ToStringReadable();
                }

			    return "-";
			}
		}
		public object ExactFinishTime_SortValue()
		{
            // If the runtime is the default value (-1), or the horse has been scratched then it is not available
            if ((HorseForm == null || HorseForm.CalculatedRunTimeInSeconds <= 0) || IsScratched)
			{
			    return null;
			}

			return HorseForm.CalculatedRunTimeInSeconds;
		}
		/// <summary>
		/// Returns false when IsFinishTimeEstimated is absent from the flags, which is exactly the
		/// case where EstimatedFinishTime_CheckExclusionFlags returns true.
		/// </summary>
		public static bool ExactFinishTime_CheckExclusionFlags(int exclusionFlags)
		{
		    if (RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.IsFinishTimeEstimated) == false)
		    {
		        return false;
		    }

		    return true;
		}

		//======================================================================
		[ItemName("ui_SortBy_FinishPosition", "ui_configurationdata_finishposition_short"), PreferredSize(80)]
		public string FinishPosition
		{
			get
			{
				// Positions.FinishPos is nullable, and the lifted comparison is false for null, so
				// missing, zero and negative positions all show as an empty cell.
				if (HorseForm != null && HorseForm.Positions.FinishPos > 0)
				{
					return HorseForm.Positions.FinishPos.ToString();
				}

				return null;
			}
		}
		public object FinishPosition_SortValue()
		{
			// A row that is not scratched always has a positive FinishPos, so the boxed value here
			// is never null or below one.
			if (HorseForm != null && !IsScratched)
			{
				return HorseForm.Positions.FinishPos;
			}

			return null;
		}

		//======================================================================
		[ItemName("ui_Header_Margin"), PreferredSize(80)]
		public string Margin
		{
			get
			{
				if (HorseForm != null && HorseForm.Margin.HasValue)
				{
					return HorseForm.Margin.Value.ToString();
				}

				return null;
			}
		}
		public object Margin_SortValue()
		{
			// Returns the unwrapped margin so sorting compares numbers, and clears it for
			// scratched rows even though the text column still shows their margin.
			if (HorseForm != null && HorseForm.Margin.HasValue && IsScratched == false)
			{
				return HorseForm.Margin.Value;
			}

			return null;
		}
		/// <summary>
		/// Returns false when the flags include HasMarginToFirst and true otherwise;
		/// SpeedFigure_CheckExclusionFlags and TrackLocation_CheckExclusionFlags follow the same
		/// pattern with their own flag.
		/// </summary>
		public static bool Margin_CheckExclusionFlags(int exclusionFlags)
		{
			if (RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.HasMarginToFirst))
			{
				return false;
			}

			return true;
		}

		//======================================================================
		[ItemName("ui_configurationdata_eventduration_long"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string EventDuration // Race Time
		{
			get
			{
				if (HorseForm == null)
				{
					return null;
				}

				// Shown for scratched rows as well; only the sort value below leaves them out.
				return HorseForm.EventDuration.ToStringReadable();
			}
		}
		public object EventDuration_SortValue()
		{
			if (HorseForm != null && IsScratched == false)
			{
				// Sorting uses TotalSeconds, a double, rather than the TimeSpan itself, so a
				// duration of 1 minute 12.5 seconds sorts as 72.5.
				return HorseForm.EventDuration.TotalSeconds;
			}

			return null;
		}

		//======================================================================
		[ItemName("ui_Header_SpeedFigure", "ui_Header_SpeedFigure_short"), PreferredSize(50)]
		public string SpeedFigure
		{
			get
			{
				if (HorseForm == null || !HorseForm.SpeedFigure.HasValue)
				{
					return null;
				}

				return HorseForm.SpeedFigure.Value.ToString();
			}
		}
		public object SpeedFigure_SortValue()
		{
			if (HorseForm != null && HorseForm.SpeedFigure.HasValue && IsScratched == false)
			{
				return HorseForm.SpeedFigure.Value;
			}

			return null;
		}
		public static bool SpeedFigure_CheckExclusionFlags(int exclusionFlags)
		{
			if (RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.HasSpeedFigure))
			{
				return false;
			}

			return true;
		}

		//======================================================================
		RaceFractional GetFractional(int fraction, bool isFinalStretch = false)
		{
			// Array.Find returns the first match or null, so a duplicated fraction number resolves
			// to its earliest entry and a missing one gives null. When isFinalStretch is set, the
			// fraction argument is ignored and the first entry flagged IsFinalStretch is taken;
			// callers pass 0 in that case.
			if (HorseForm != null && HorseForm.FormFractionals != null)
			{
				if (isFinalStretch)
				{
					return Array.Find<RaceFractional>(HorseForm.FormFractionals, x => x.IsFinalStretch);
				}
				else
				{
					return Array.Find<RaceFractional>(HorseForm.FormFractionals, x => x.Fraction == fraction);
				}
			}

			return null;
		}

		//======================================================================
		[ItemName("ui_firstfractional_time"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string FirstFractionalTime
		{
			get
			{
				// The display getter and the sort value each call GetFractional, so every read
				// scans FormFractionals again; the text is still shown for scratched rows, and
				// only the sort value is cleared.
				RaceFractional fractional = GetFractional(1);

				if (fractional != null)
				{
					return fractional.Time.ToStringReadable();
				}

				return null;
			}
		}
		public object FirstFractionalTime_SortValue()
		{
			RaceFractional fractional = GetFractional(1);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			// Returns the Time value itself rather than its text, so ordering follows the value's
			// own comparison.
			return fractional.Time;
		}

		//======================================================================
		[ItemName("ui_firstfractional_position"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string FirstFractionalPosition
		{
			get
			{
				RaceFractional fractional = GetFractional(1);

				if (fractional != null)
				{
					return fractional.Position.ToString();
				}

				return null;
			}
		}
		public object FirstFractionalPosition_SortValue()
		{
			RaceFractional fractional = GetFractional(1);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Position;
		}

		//======================================================================
		[ItemName("ui_firstfractional_margin"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string FirstFractionalMargin
		{
			get
			{
				RaceFractional fractional = GetFractional(1);

				if (fractional != null)
				{
					return fractional.Margin.ToString();
				}

				return null;
			}
		}
		public object FirstFractionalMargin_SortValue()
		{
			RaceFractional fractional = GetFractional(1);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Margin;
		}

		//======================================================================
		[ItemName("ui_secondfractional_time"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string SecondFractionalTime
		{
			get
			{
				// The second, third and fourth fractional columns repeat the first-fraction
				// pattern; only the fraction number passed to GetFractional changes.
				RaceFractional fractional = GetFractional(2);

				if (fractional != null)
				{
					return fractional.Time.ToStringReadable();
				}

				return null;
			}
		}
		public object SecondFractionalTime_SortValue()
		{
			RaceFractional fractional = GetFractional(2);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Time;
		}

		//======================================================================
		[ItemName("ui_secondfractional_position"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string SecondFractionalPosition
		{
			get
			{
				RaceFractional fractional = GetFractional(2);

				if (fractional != null)
				{
					return fractional.Position.ToString();
				}

				return null;
			}
		}
		public object SecondFractionalPosition_SortValue()
		{
			RaceFractional fractional = GetFractional(2);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Position;
		}

		//======================================================================
		[ItemName("ui_secondfractional_margin"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string SecondFractionalMargin
		{
			get
			{
				RaceFractional fractional = GetFractional(2);

				if (fractional != null)
				{
					return fractional.Margin.ToString();
				}

				return null;
			}
		}
		public object SecondFractionalMargin_SortValue()
		{
			RaceFractional fractional = GetFractional(2);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Margin;
		}

		//======================================================================
		[ItemName("ui_thirdfractional_time"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string ThirdFractionalTime
		{
			get
			{
				RaceFractional fractional = GetFractional(3);

				if (fractional != null)
				{
					return fractional.Time.ToStringReadable();
				}

				return null;
			}
		}
		public object ThirdFractionalTime_SortValue()
		{
			RaceFractional fractional = GetFractional(3);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Time;
		}

		//======================================================================
		[ItemName("ui_thirdfractional_position"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string ThirdFractionalPosition
		{
			get
			{
				RaceFractional fractional = GetFractional(3);

				if (fractional != null)
				{
					return fractional.Position.ToString();
				}

				return null;
			}
		}
		public object ThirdFractionalPosition_SortValue()
		{
			RaceFractional fractional = GetFractional(3);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Position;
		}

		//======================================================================
		[ItemName("ui_thirdfractional_margin"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string ThirdFractionalMargin
		{
			get
			{
				RaceFractional fractional = GetFractional(3);

				if (fractional != null)
				{
					return fractional.Margin.ToString();
				}

				return null;
			}
		}
		public object ThirdFractionalMargin_SortValue()
		{
			RaceFractional fractional = GetFractional(3);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Margin;
		}

		//======================================================================
		[ItemName("ui_fourthfractional_time"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string FourthFractionalTime
		{
			get
			{
				RaceFractional fractional = GetFractional(4);

				if (fractional != null)
				{
					return fractional.Time.ToStringReadable();
				}

				return null;
			}
		}
		public object FourthFractionalTime_SortValue()
		{
			RaceFractional fractional = GetFractional(4);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Time;
		}

		//======================================================================
		[ItemName("ui_fourthfractional_position"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string FourthFractionalPosition
		{
			get
			{
				RaceFractional fractional = GetFractional(4);

				if (fractional != null)
				{
					return fractional.Position.ToString();
				}

				return null;
			}
		}
		public object FourthFractionalPosition_SortValue()
		{
			RaceFractional fractional = GetFractional(4);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Position;
		}

		//======================================================================
		[ItemName("ui_fourthfractional_margin"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string FourthFractionalMargin
		{
			get
			{
				RaceFractional fractional = GetFractional(4);

				if (fractional != null)
				{
					return fractional.Margin.ToString();
				}

				return null;
			}
		}
		public object FourthFractionalMargin_SortValue()
		{
			RaceFractional fractional = GetFractional(4);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Margin;
		}

		//======================================================================
		[ItemName("ui_stretchfractional_time"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string StretchFractionalTime
		{
			get
			{
				// Found by the IsFinalStretch flag instead of a fraction number, so the stretch
				// section is located however many fractions the race records.
				RaceFractional fractional = GetFractional(0, true);

				if (fractional != null)
				{
					return fractional.Time.ToStringReadable();
				}

				return null;
			}
		}
		public object StretchFractionalTime_SortValue()
		{
			RaceFractional fractional = GetFractional(0, true);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Time;
		}

		//======================================================================
		[ItemName("ui_stretchfractional_position"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string StretchFractionalPosition
		{
			get
			{
				RaceFractional fractional = GetFractional(0, true);

				if (fractional != null)
				{
					return fractional.Position.ToString();
				}

				return null;
			}
		}
		public object StretchFractionalPosition_SortValue()
		{
			RaceFractional fractional = GetFractional(0, true);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Position;
		}

		//======================================================================
		[ItemName("ui_stretchfractional_margin"), PreferredSize(80), FilterDisplay(true, true, false, true, true, false)]
		public string StretchFractionalMargin
		{
			get
			{
				RaceFractional fractional = GetFractional(0, true);

				if (fractional != null)
				{
					return fractional.Margin.ToString();
				}

				return null;
			}
		}
		public object StretchFractionalMargin_SortValue()
		{
			RaceFractional fractional = GetFractional(0, true);

			if (fractional == null || IsScratched)
			{
				return null;
			}

			return fractional.Margin;
		}

		//======================================================================
		[ItemName("ui_header_weightcarried", "ui_header_weightcarried_short")]
		public string WeightCarried
		{
			get
			{
				if (HorseForm != null && HorseForm.Weight != null)
				{
					WeightUnits speedUnit;
					// GetWeight reports through the out parameter the unit its value is in. The
					// value is rounded to one decimal and followed by that unit's localisation
					// code, so each cell keeps its own unit.
					var weight = HorseForm.Weight.GetWeight(out speedUnit);
					return weight.Round(1).ToString() + speedUnit.GetLocalisationCode(true);
				}

				// A missing weight shows "-" instead of the empty cell most other columns use.
				return "-";
			}
		}
		public object WeightCarried_SortValue()
		{
			if (HorseForm == null || HorseForm.Weight == null || IsScratched)
			{
				return null;
			}

			// Sorting uses the SI-unit value, so weights recorded in different units still compare
			// correctly.
			return HorseForm.Weight.GetWeightSIUnit();
		}

		//======================================================================
		[ItemName("ui_MeetingInformation_Distance", "ui_Header_Distance_Short")]
		public string Distance
		{
			get
			{
				if (HorseForm != null && HorseForm.Distance != null)
				{
					DistanceUnits distance;
					// Same approach as WeightCarried: the value is in the unit reported through
					// the out parameter, rounded to one decimal, with that unit's code appended.
					var dist = HorseForm.Distance.GetDistance(out distance);
					return dist.Round(1).ToString() + distance.GetLocalisationCode(true);
				}

				return "-";
			}
		}
		public object Distance_SortValue()
		{
			if (HorseForm == null || HorseForm.Distance == null || IsScratched)
			{
				return null;
			}

			// Sorting by the SI-unit distance keeps races recorded in different units in true
			// order.
			return HorseForm.Distance.GetDistanceSIUnit();
		}

		//======================================================================
		[ItemName("ui_configurationdata_trackrating_long", "ui_configurationdata_trackrating_short"), PreferredSize(90)]
		public string TrackCondition
		{
			get
			{
				if (HorseForm == null)
				{
					return null;
				}

				// The condition enum is turned into a localisation code and then resolved to text,
				// unlike TrackLocation, which returns the code itself.
				return LocalisationManager.Get(HorseForm.Course.Condition.GetLocalisedCode(true));
			}
		}
		public object TrackCondition_SortValue()
		{
			if (HorseForm == null || IsScratched)
			{
				return null;
			}

			// AusSynthetic is given 3.5 so it sorts between the conditions whose enum values are 3
			// and 4; every other condition sorts by its integer value.
			return HorseForm.Course.Condition == Briteto.VELNETIX.TrackCondition.AusSynthetic ? 3.5f : (int)HorseForm.Course.Condition;
		}

		//======================================================================
	    [ItemName("ui_header_barriernumber", "ui_header_barriernumber_short")]
	    public string BarrierNumber
		{
			get
			{
				if (HorseForm != null)
				{
					return HorseForm.BarrierNumber.ToString();
				}

				return null;
			}
		}
		public object BarrierNumber_SortValue()
		{
			if (HorseForm == null || IsScratched)
			{
				return null;
			}

			return HorseForm.BarrierNumber;
		}

		//======================================================================
		[ItemName("ui_SortBy_JockeyName"), PreferredSize(165)]
		public string Jockey
		{
			get
			{
				if (HorseForm == null || IsScratched)
				{
					return null;
				}

				// A blank first name falls back to the surname, and then to the full Name;
				// otherwise the first name is cut to its initial, so FirstName "Abc" with Surname
				// "Xyz" gives "A. Xyz".
				if (string.IsNullOrEmpty(HorseForm.Jockey.FirstName))
				{
					return string.IsNullOrEmpty(HorseForm.Jockey.Surname) ? HorseForm.Jockey.Name : HorseForm.Jockey.Surname;
				}

				return string.Format("{0}. {1}", HorseForm.Jockey.FirstName[0], HorseForm.Jockey.Surname);
			}
		}

		//======================================================================
		[ItemName("ui_configurationdata_prizemoneywon_long", "ui_configurationdata_prizemoneywon_short"), PreferredSize(75)]
		public string PrizeMoneyWon
		{
			get
			{
				// Skip this values if it's missing and the racedataflags validation has occured
				if (HorseForm == null || !HorseForm.HorsePrizeMoney.HasValue || HorseForm.HorsePrizeMoney.Value < 1f)
				{
					return null;
				}
					
				// Values below 1 are left blank. Otherwise the localised currency text is put in
				// front, and "#,##0" rounds to whole units with grouping, so 12500.4 becomes
				// "12,500" under a culture that groups digits with commas.
				return string.Format("{0}{1}", LocalisationManager.Parse("ui_Currency"), HorseForm.HorsePrizeMoney.Value.ToString("#,##0"));
			}
		}
		public object PrizeMoneyWon_SortValue()
		{
			// Skip this values if it's missing and the racedataflags validation has occured
			if (HorseForm == null || !HorseForm.HorsePrizeMoney.HasValue || HorseForm.HorsePrizeMoney.Value < 1f || IsScratched)
			{
				return null;
			}

			return HorseForm.HorsePrizeMoney.Value;
		}

		//======================================================================
		[ItemName("ui_firstplace", "ui_Ordinal_First"), PreferredSize(188), FilterDisplay(true, true, false, true, true, false)]
		public string Winner1
		{
			get
			{
				if (HorseForm == null || IsScratched)
				{
					return null;
				}

				// If this horse finished first, its own name is returned; otherwise OtherRunners
				// is scanned for the first entry at position 1, and null is returned if no runner
				// holds it, so with two runners at position 1 the earlier one is shown.
				if (1 == HorseForm.Positions.FinishPos)
				{
					return horseName;
				}
				else
				{
					int numberOfHorses = HorseForm.OtherRunners.Count;
					for (int i = 0; i < numberOfHorses; ++i)
					{
						if (1 == HorseForm.OtherRunners[i].Position)
						{
							return HorseForm.OtherRunners[i].Horse;
						}
					}
				}

				return null;
			}
		}

		//======================================================================
		[ItemName("ui_secondplace", "ui_Ordinal_Second"), PreferredSize(188), FilterDisplay(true, true, false, true, true, false)]
		public string Winner2
		{
			get
			{
				if (HorseForm == null || IsScratched)
				{
					return null;
				}

				// Same lookup as Winner1, for position 2.
				if (2 == HorseForm.Positions.FinishPos)
				{
					return horseName;
				}
				else
				{
					int numberOfHorses = HorseForm.OtherRunners.Count;
					for (int i = 0; i < numberOfHorses; ++i)
					{
						if (2 == HorseForm.OtherRunners[i].Position)
						{
							return HorseForm.OtherRunners[i].Horse;
						}
					}
				}

				return null;
			}
		}

		//======================================================================
		[ItemName("ui_thirdplace", "ui_Ordinal_Third"), PreferredSize(188), FilterDisplay(true, true, false, true, true, false)]
		public string Winner3
		{
			get
			{
				if (HorseForm == null || IsScratched)
				{
					return null;
				}

				// Same lookup as Winner1, for position 3.
				if (3 == HorseForm.Positions.FinishPos)
				{
					return horseName;
				}
				else
				{
					int numberOfHorses = HorseForm.OtherRunners.Count;
					for (int i = 0; i < numberOfHorses; ++i)
					{
						if (3 == HorseForm.OtherRunners[i].Position)
						{
							return HorseForm.OtherRunners[i].Horse;
						}
					}
				}

				return null;
			}
		}

		//======================================================================
	    [ItemName("ui_configurationdata_starters"), FilterDisplay(true, true, false, true, true, false)]
	    public string Starters
		{
			get
			{
				if (HorseForm != null)
				{
					return HorseForm.Starters.ToString();
				}

				return null;
			}
		}
		public object Starters_SortValue()
		{
			if (HorseForm != null && IsScratched == false)
			{
				return HorseForm.Starters;
			}

			return null;
		}

		//======================================================================
		[ItemName("ui_MeetingInformation_Classes"), MinimumSize(165)]
		public string Classes
		{
			get
			{
				// Scratched rows get null; the constructor reads this property before IsScratched
				// is set, which is what lets it see the race name there.
				if (HorseForm != null && IsScratched == false)
				{
					return HorseForm.Race.Name;
				}

				return null;
			}
		}

		//======================================================================
	    [ItemName("ui_header_trackname", "ui_header_trackname_short"), PreferredSize(165), FilterDisplay(true, true, false, true, true, false)]
	    public string TrackName
		{
		    get
			{
				if (HorseForm != null && IsScratched == false)
				{
				    return HorseForm.Track.Name;
				}

				return null;
			}
		}

		//======================================================================
		[ItemName("ui_configurationdata_tracklocation_long", "ui_Header_Location"), PreferredSize(110), FilterDisplay(true, true, false, true, true, false)]
		public string TrackLocation
		{
		    get
			{
				if (HorseForm != null)
				{
				    // Returns the location's localisation code, not resolved text, and unlike the
				    // sort value it is not cleared for scratched rows.
				    return HorseForm.Track.Location.GetLocalisationCode(false);
				}

				return null;
			}
		}
		public object TrackLocation_SortValue()
		{
			if (HorseForm == null || IsScratched)
			{
				return null;
			}

			// Sorts by the enum's integer value, not by the displayed code.
			return (int)HorseForm.Track.Location;
		}
		public static bool TrackLocation_CheckExclusionFlags(int exclusionFlags)
		{
			if (RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.HasTrackLocation))
			{
				return false;
			}

			return true;
		}
		#endregion

		//======================================================================
		void AssignColors(SpreadsheetComponent component)
		{
			Color color = Color.magenta;
			// Stored before the null check, so UpdateColors can later repaint even a row without a
			// form.
			spreadSheetComponentUpdate = component;

			if (HorseForm != null)
			{
				// GetValueOrDefault turns a missing finish position into 0.
				position = HorseForm.Positions.FinishPos.GetValueOrDefault();
				if (HorseForm.Positions.FinishPos > 0)
				{
					// Places 1 to 4 use entries 0 to 3 of the "Position" colour scheme, and every
					// later place shares entry 4, so 2nd uses entry 1 and 9th uses entry 4.
					if (position < 5)
					{
						color = Singleton<StaticReferences>.Instance.GetFormGridColorScheme(position - 1, "Position");
					}
					else
					{
						color = Singleton<StaticReferences>.Instance.GetFormGridColorScheme(4, "Position");
					}
				}
				else
				{
					if (position == 0)
					{
						color = Singleton<StaticReferences>.Instance.GetFormGridColorScheme(4, "Position");
					}
				}

				// Scratched rows are painted gray whatever colour was chosen above.
				if (IsScratched)
				{
					color = Color.gray;
				}

				component.Background.color = color;
				for (int i = 0; i < component.ComponentElements.Length; i++)
				{
					// Each element's text is set to white or black depending on the background's
					// brightness, compared against a 0.5 threshold.
					component.ComponentElements[i].Text.TextComponent.color = UtilityColor.GetForgroundColorByBackgroundBrightness(color, UnityEngine.Color.white, UnityEngine.Color.black, 0.5f);
				}
			}
		}

		//======================================================================
		public void UpdateColors()
		{
			// Does nothing until OnComponentPreUpdate has received a component. After that it
			// repeats this row's pre-update on that component and then runs the pre-update of the
			// component's current ContentData.
			if (spreadSheetComponentUpdate != null)
			{
				OnComponentPreUpdate(spreadSheetComponentUpdate);
	            spreadSheetComponentUpdate.ContentData.OnComponentPreUpdate(spreadSheetComponentUpdate);
			}
		}
		[Obsolete("Variable may be unused")] static bool colorUnofficialRaces = true;
	}
}
