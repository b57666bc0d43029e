/*
 * Fills a race form card for one horse: meeting header, track location, top finishers, the
 * selected horse's own result, and the race conditions, restrictions and prize money. SetData
 * looks up each top place among the form's other runners and gives it to a PlaceGetterDisplay row.
 * If the selected horse finished in the first three, its data overwrites that row and the separate
 * row is hidden; otherwise the separate row shows it. Each row takes its text colour from the
 * finish-position colour scheme.
 */
using System;
using TMPro;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
	public class FormInformationFormView : RacingView
	{
		/// <summary>
		/// One serialisable result row on the card; its root object is hidden whenever there is
		/// nothing to show.
		/// </summary>
		[Serializable]
		public class PlaceGetterDisplay
		{
			[SerializeField] private GameObject RootGameObject = null;
			[SerializeField] private BritetoTextMeshProAddOn PositionText = null;
			[SerializeField] private BritetoTextMeshProAddOn EntryText = null;
			[SerializeField] private WeightUnitTextArgument EntryWeightTextArg = null;
			[SerializeField] private BritetoTextMeshProAddOn TimeText = null;
			[SerializeField] private UnityEngine.UI.Image positionColorBg = null;
			[SerializeField] private UnityEngine.UI.Image selectionIndicator = null;

			#region populate-data
			/// <summary>
			/// Shows another runner's result, and a null entry hides the row. The position text is
			/// left as laid out in the scene, and the selection indicator is switched off because
			/// this row is not the selected horse.
			/// </summary>
			public void SetEntry(FormHorseSummary entry, TimeSpan eventDuration, int finishPosition)
			{
				var isActive = entry != null;
				if (RootGameObject.activeSelf != isActive)
				{
					RootGameObject.SetActive(isActive);
				}

				if (isActive == true)
				{
					EntryText.SetFormatArg(0, entry.Horse, true);
					EntryText.SetFormatArg(1, entry.Jockey, true);
					// With no WeightCarried, the plain Weight number is read as kilograms.
					EntryWeightTextArg.SetUnit(entry.WeightCarried ?? new Weight(entry.Weight, WeightUnits.Kilograms));

					// The winner shows the race's run time. Every other runner shows its margin
					// with an L suffix, so a margin of 2 reads 2L.
					if (entry.Position == 1)
					{
						TimeText.SetText(eventDuration.ToStringReadable(), false);
					}
					else
					{
						TimeText.SetText(entry.Margin.ToString() + "L", false);
					}

					// The background colour is keyed by the finishPosition argument, and one
					// foreground colour is derived from it and shared by the position, entry and
					// time texts.
					var colorScheme = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, finishPosition);
					var testColor = colorScheme.GetForgroundColorByBackgroundBrightness(0.5f);

					PositionText.TextComponent.color = testColor;
					EntryText.TextComponent.color = testColor;
					TimeText.TextComponent.color = testColor;
					positionColorBg.color = colorScheme;

					selectionIndicator.enabled = false;
				}
			}

			/// <summary>
			/// Shows the selected horse's own form, and a null form hides the row. Unlike the other
			/// overload, it writes the position text and lights the selection indicator in the
			/// foreground colour to mark this horse.
			/// </summary>
			public void SetEntry(string horseName, HorseForm form, TimeSpan eventDuration, int finishPosition)
			{
				var isActive = form != null;
				if (RootGameObject.activeSelf != isActive)
				{
					RootGameObject.SetActive(isActive);
				}

				if (isActive == true)
				{
					EntryText.SetFormatArg(0, horseName, true);
					EntryText.SetFormatArg(1, form.Jockey.GetDisplayName(true), true);
					EntryWeightTextArg.SetUnit(form.Weight);

					// Three cases: a winner shows the run time; a runner with a margin shows the
					// margin, then the calculated run time in faded, non-breaking rich text; with
					// no margin, a dash.
					if (form.Positions.FinishPos != null && form.Positions.FinishPos == 1)
					{
						TimeText.SetText(eventDuration.ToStringReadable(), false);
					}
					else if(form.Margin.HasValue)
					{
						TimeText.SetText(string.Format("{0}L <alpha=#AA><nobr>({1})*", form.Margin.Value, form.CalculatedRunTime.ToStringReadable()), false);
					}
					else
					{
						TimeText.SetText("-", false);
					}
					
					// A horse without a finish position shows a dash instead of an ordinal.
					if (form.Positions.FinishPos != null)
					{
						PositionText.SetText(HelperFunctions.Ordinal(form.Positions.FinishPos.Value), false);
					}
					else
					{
						PositionText.SetText("-", false);
					}
					
					// When called for the separate row, finishPosition can be 0 or above 3, and
					// the colour scheme lookup receives that value as is.
					var colorScheme = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, finishPosition);
					var testColor = colorScheme.GetForgroundColorByBackgroundBrightness(0.5f);

					PositionText.TextComponent.color = testColor;
					EntryText.TextComponent.color = testColor;
					TimeText.TextComponent.color = testColor;
					positionColorBg.color = colorScheme;

					selectionIndicator.color = testColor;
					selectionIndicator.enabled = true;
				}
			}

			/// <summary>
			/// Only hides the row; its texts and colours keep their last values until the next
			/// SetEntry.
			/// </summary>
			public void ClearEntry()
			{
				if(RootGameObject.activeSelf == true)
				{
					RootGameObject.SetActive(false);
				}
			}
			#endregion
		}

		[Header("Form View Scene Objects")]
		[SerializeField] private BritetoTextMeshProAddOn meetingName = null;
		[SerializeField] private BritetoTextMeshProAddOn raceAndDate = null;
		[SerializeField] private BritetoTextMeshProAddOn trackLocationText = null;

		[Header("Form Placings")]
		[SerializeField] private PlaceGetterDisplay[] winningHorsePlacings = null;

		[SerializeField] private PlaceGetterDisplay thisHorsePlacing = null;

		[Header("Horse Form info")]
		[SerializeField] private BritetoTextMeshProAddOn StewardsReportText = null;
		[SerializeField] private BritetoTextMeshProAddOn prizeMoney = null;

		[Header("Race info")]
		[SerializeField] private InformationRow distanceRow = null;
		[SerializeField] private BritetoTextMeshProAddOn TrackConditionText = null;
		[SerializeField] private BritetoTextMeshProAddOn JockeyRestrictionText = null;
		[SerializeField] private BritetoTextMeshProAddOn AgeRestrictionText = null;
		[SerializeField] private BritetoTextMeshProAddOn SexRestrictionText = null;
		[SerializeField] private BritetoTextMeshProAddOn prizeMoneyText = null;

		[SerializeField] private BritetoTextMeshProAddOn otherRunnersText = null;

		#region populate-data
		/// <summary>
		/// The form must have non-null Track, Race, OtherRunners, Positions, Course and
		/// Restrictions, because each is dereferenced directly.
		/// </summary>
		public void SetData(RaceHorse horse, HorseForm form)
		{
			// Map card header information
			meetingName.SetText(form.Track.Name, false);
			raceAndDate.SetText($" R{form.Race.Number} - {form.MeetingDate.ToStringReadableDate()}", false);

			// A missing country code gives a dash. Otherwise the location is the country followed
			// by ", State" when a state exists: a recognised code shows its localised name, and an
			// unknown one shows the raw code.
			if (string.IsNullOrEmpty(form.Track.Country) == true)
			{
				trackLocationText.SetText("-", false);
			}
			else
			{
				string stateExtension = string.IsNullOrEmpty(form.Track.State) ? string.Empty : ", " + form.Track.State;
				var countryInfo = CountryInfo.GetCountryByCode(form.Track.Country);
				if (countryInfo == null || countryInfo.Country == CountryInfo.CountryEnum.Unknown)
				{
					trackLocationText.SetText("{0}{1}", new string[] { form.Track.Country, stateExtension });
				}
				else
				{
					// The country's localisation code forms the text itself, and the state suffix
					// (or an empty string) fills the {0} argument.
					trackLocationText.SetText(countryInfo.CountryNameLocalisedCode + "{0}", new string[] { stateExtension });
				}
			}

			// Map card top placings information
			for (var index = 0; index < winningHorsePlacings.Length; ++index)
			{
				// Row index 0 shows first place, index 1 second, and so on. A place with no
				// matching runner passes null and hides that row.
				var position = index + 1;
				var isWinner = form.OtherRunners.Find(x => x.Position == position);

				winningHorsePlacings[index].SetEntry(isWinner, form.EventDuration, position);
			}

			// A missing finish position becomes 0. Positions 1 to 3 overwrite the matching top
			// row, so finishing 2nd replaces winningHorsePlacings[1]; this needs at least three
			// rows. Any other value, including 0, goes to thisHorsePlacing.
			var finishPosition = form.Positions.FinishPos ?? 0;
			if (finishPosition > 0 && finishPosition <= 3)
			{
				winningHorsePlacings[finishPosition - 1].SetEntry(horse.Name, form, form.EventDuration, finishPosition);
				thisHorsePlacing.ClearEntry();
			}
			else
			{
				thisHorsePlacing.SetEntry(horse.Name, form, form.EventDuration, finishPosition);
			}

			// Race conditions text
			StewardsReportText.SetText(string.IsNullOrEmpty(form.StewardsReport) ? "-" : form.StewardsReport, false);
			// The horse's own prize money shows as $0 when absent; the "n" format adds group
			// separators.
			prizeMoney.SetText("$" + (form.HorsePrizeMoney != null ? form.HorsePrizeMoney.Value.ToString("n") : "0"), false);

			distanceRow.SetDistance(form.Distance);
			TrackConditionText.SetText(form.Course.Condition.GetLocalisedCode(false), false);

			// Race restrictions
			JockeyRestrictionText.SetText("{0}", new string[] { form.Restrictions.Jockey ?? "ui_OpenRestriction" });
			// As with the jockey line, a missing age or sex restriction falls back to the
			// open-restriction text key, passed as the {0} argument.
			AgeRestrictionText.SetText("{0}", new string[] { form.Restrictions.Age ?? "ui_OpenRestriction" });
			SexRestrictionText.SetText("{0}", new string[] { form.Restrictions.Sex ?? "ui_OpenRestriction" });

			var currency = "$";
			// Event prize money is prefixed with a fixed dollar sign whatever the track's country.
			prizeMoneyText.SetText(currency + form.EventPrizeMoney.ToString("n"), false);
			// The number of starters is written as a plain integer.
			otherRunnersText.SetText(form.Starters.ToString(), false);
		}
		#endregion
	}
}
