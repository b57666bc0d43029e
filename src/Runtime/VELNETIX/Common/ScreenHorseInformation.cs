/*
 * Full-screen panel that shows one runner's details within a race: name and barrier, winnings,
 * breeding, connections, weight, country, recent starts and a placement pie chart. Open accepts
 * only an OpenData that pairs a RaceHorse with its RaceData, stores both, and calls RefreshScreen,
 * which redraws every field from the stored horse. The pie graph is created on the first refresh
 * that has starts and is then updated in place. PLACEMENT_FIELD_NAMES, piePlacementColors and
 * GetPlacementValues share one segment order: unplaced, third, second, first.
 */
using UnityEngine;
using System;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
	public class ScreenHorseInformation : UISlideBlockDraggable, IScreen
	{
		#region Classes
		/// <summary>
		/// Payload that Open expects; any other object passed to Open is logged and rejected.
		/// </summary>
		public class OpenData
		{
			public RaceHorse horseData;
			public RaceData raceData;

			public OpenData(RaceHorse newHorseData, RaceData newRaceData)
			{
				this.horseData = newHorseData;
				this.raceData = newRaceData;
			}
		}
		#endregion

		#region Variables
		[SerializeField] private BritetoTextMeshProAddOn nameField = default(BritetoTextMeshProAddOn);
		[SerializeField] private StartsPlacementHistoryDisplay startsField = default;
		[SerializeField] private BritetoTextMeshProAddOn winningsField = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn colorsField = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn sireField = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn dameField = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn ageField = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextDateTimeArgument ageFieldDateArg = default(BritetoTextDateTimeArgument);
		[SerializeField] private BritetoTextMeshProAddOn colorSexField = default(BritetoTextMeshProAddOn);
		
		[SerializeField] private GameObject jockeyDataRow = default(GameObject);
		[SerializeField] private BritetoTextMeshProAddOn jockeyField = default(BritetoTextMeshProAddOn);

		[SerializeField] private BritetoTextMeshProAddOn trainersField = default(BritetoTextMeshProAddOn);
		public BritetoTextMeshProAddOn ownersField = default(BritetoTextMeshProAddOn);
		[SerializeField] private GameObject breederDataRow = default(GameObject);
		[SerializeField] private BritetoTextMeshProAddOn breederField = default(BritetoTextMeshProAddOn);
		[SerializeField] private GameObject countryText = default(GameObject);
		public BritetoTextMeshProAddOn weightField = default(BritetoTextMeshProAddOn);
		public BritetoTextMeshProAddOn countryField = default;
		public Transform pieGraphParent = default;

		/// <summary>
		/// Static and resolved once when the type initialises, so the labels follow the language
		/// active at that moment. The index order (unplaced, third, second, first) must match
		/// GetPlacementValues and piePlacementColors.
		/// </summary>
		private static string[] PLACEMENT_FIELD_NAMES = new string[] { LocalisationManager.Parse("ui_noplacement", false), LocalisationManager.Parse("ui_Ordinal_Third", false), LocalisationManager.Parse("ui_Ordinal_Second", false), LocalisationManager.Parse("ui_Ordinal_First", false) };
		/// <summary>
		/// Static, so all instances share it. RefreshScreen rebuilds it from StaticReferences on
		/// every call, replacing the values Awake set.
		/// </summary>
		private static Color[] piePlacementColors;

		private RaceHorse selectedHorse;
		private RaceData selectedRace;

		/// <summary>
		/// Created on the first refresh that has starts in a supported layout, then reused for
		/// later refreshes.
		/// </summary>
		private WMG_Pie_Graph piePlacementGraph;

		private const string NO_VALUE_FIELD = "-";
		public MonoBehaviour MonoBehaviour
		{
			get
			{
				return this;
			}
		}
		#endregion

		protected override void Awake()
		{
			base.Awake();
			piePlacementColors = new Color[] {
				GameConstants.RacePositionColours[(int)RacePositionColour.Unplaced],
				GameConstants.RacePositionColours[(int)RacePositionColour.Third],
				GameConstants.RacePositionColours[(int)RacePositionColour.Second],
				GameConstants.RacePositionColours[(int)RacePositionColour.First]
			};
		}

		public override void Open(object data = null)
		{
			// This check runs before base.Open, so invalid data leaves the screen's state
			// untouched.
			if (!(data is OpenData))
			{
				FF7Debug.LogError("Invalid data passed into ScreenHorseInformation!");
				return;
			}
			base.Open(data);
			
			// If the other screens aren't closed this will cover the meeting info panel
			if (!ScreenManager.IsScreenOpen<ScreenHorseInformation>())
			{
				ScreenManager.CloseAllScreens();
			}
			// Both references are kept so that SelectHorseByIndex can later pick another runner
			// from the same race.
			var openData = data as OpenData;
			this.selectedHorse = openData.horseData;
			this.selectedRace = openData.raceData;

			// Refresh currently opened horse info
			RefreshScreen();
		}

		public override void Close()
		{
			base.Close();
		}
		
		public override void OnCloseButtonClicked()
		{
			ScreenManager.CloseScreen<ScreenHorseInformation>();
		}

		/// <summary>
		/// Requires Open to have run so that selectedRace is set, and index must be within
		/// selectedRace.Horses.
		/// </summary>
		private void SelectHorseByIndex(int index)
		{
			this.selectedHorse = selectedRace.Horses[index];
			RefreshScreen();
		}

		private void RefreshScreen()
		{
			piePlacementColors = new Color[]
			{
				Singleton<StaticReferences>.Instance.GetFormGridColorScheme((int)RacePositionColour.Unplaced, GridColorScheme.Position.ToString()),
				Singleton<StaticReferences>.Instance.GetFormGridColorScheme((int)RacePositionColour.Third, GridColorScheme.Position.ToString()),
				Singleton<StaticReferences>.Instance.GetFormGridColorScheme((int)RacePositionColour.Second, GridColorScheme.Position.ToString()),
				Singleton<StaticReferences>.Instance.GetFormGridColorScheme((int)RacePositionColour.First, GridColorScheme.Position.ToString())
			};
			
			// A program number, when present, leads the title: program 7, barrier 3 gives "7 -
			// Name (3)". Without one the title is "Name (3)".
			if(string.IsNullOrEmpty(selectedHorse.ProgramNumber))
			{
				nameField.SetText("{0} ({1})", 
					selectedHorse.Name, 
					selectedHorse.BarrierNumber.ToString());
			}
			else
			{
				nameField.SetText("{0} - {1} ({2})", 
					selectedHorse.ProgramNumber, 
					selectedHorse.Name, 
					selectedHorse.BarrierNumber.ToString());
			}

			winningsField.SetText(string.Format("{0}{1}",
				selectedHorse.PrizeMoneySymbol, 
				selectedHorse.PrizeMoneyWon.ToString("#,##0")), false);
			
			colorsField.SetText("{0}", 
				selectedHorse.SilkColours);

			// A missing sire or dam falls back to the dash placeholder.
			sireField.SetText(selectedHorse.Sire.HasValue ? selectedHorse.Sire.Value.Name : NO_VALUE_FIELD, false);
			dameField.SetText(selectedHorse.Dam.HasValue ? selectedHorse.Dam.Value.Name : NO_VALUE_FIELD, false);

			// Age must be set prior to updating text field if arguments are present
			ageField.SetText(GetAgeDescription(selectedHorse.Age, selectedHorse.FoalingDate), false);
			// Without a foaling date the date argument keeps its previous value, but
			// GetAgeDescription then adds no placeholder that would display it.
			if (selectedHorse.FoalingDate.HasValue)
			{
				ageFieldDateArg.SetDate(selectedHorse.FoalingDate.Value);
			}

			colorSexField.SetText(selectedHorse.HorseColour.GetLocalisedCode() + " " + selectedHorse.Sex.GetLocalisedCode(false), false);

			// The jockey row is hidden when there is no jockey or the name is empty, whereas a
			// missing trainer below shows a dash instead.
			if (selectedHorse.Jockey == null || String.IsNullOrEmpty(selectedHorse.Jockey.Name))
			{
				jockeyDataRow.SetActive(false);
			}
			else
			{
				jockeyDataRow.SetActive(true);
				if(selectedHorse.Jockey.Affiliation == Affilation.None)
				{
					jockeyField.SetText("{0}", selectedHorse.Jockey.Name);
				}
				else
				{
					// Any affiliation other than None adds its localisation code in brackets after
					// the name.
					jockeyField.SetText("{0} (" + selectedHorse.Jockey.Affiliation.GetLocalisationCode() + ")", selectedHorse.Jockey.Name);
				}
			}

			if (selectedHorse.Trainer == null || String.IsNullOrEmpty(selectedHorse.Trainer.Name))
			{
				trainersField.SetText(NO_VALUE_FIELD, false);
			}
			else if (selectedHorse.Trainer.Affiliation == Affilation.None)
			{
				trainersField.SetText("{0}", selectedHorse.Trainer.Name);
			}
			else
			{
				trainersField.SetText("{0} (" + selectedHorse.Trainer.Affiliation.GetLocalisationCode() + ")", selectedHorse.Trainer.Name);
			}
			
			ownersField.SetText("{0}", selectedHorse.Owners);


			if (String.IsNullOrEmpty(selectedHorse.Breeder))
			{
				breederDataRow.SetActive(false);
			}
			else
			{
				breederDataRow.SetActive(true);
				// The breeder is supplied only as a format argument, so the field's own text
				// pattern is kept.
				breederField.SetFormatArgs(selectedHorse.Breeder);
			}

			WeightUnits weightType;
			// GetWeight hands back the unit through the out parameter. The value is rounded to one
			// decimal and followed by that unit's label.
			float weight = selectedHorse.Weight.GetWeight(out weightType);

			weightField.SetText("{0} " + weightType.GetLocalisationCode(true), weight.Round(1).ToString());
			countryField.SetText("{0}", selectedHorse.Country);
			// Visibility is decided from the text actually rendered, so a country that renders as
			// empty hides its label.
			if(countryField.TextComponent.text == "")
			{
				countryText.gameObject.SetActive(false);
			}
			else
			{
				countryText.gameObject.SetActive(true);
			}

			startsField.SetPlacements(selectedHorse.LastTwentyStarts);
			
			float[] graphValues = GetPlacementValues(selectedHorse);
			// The chart is gated on the recent-starts text, although its values come from
			// Statistics. With no starts the whole graph parent is hidden.
			if (!String.IsNullOrEmpty(selectedHorse.LastTwentyStarts))
			{
				if(!pieGraphParent.gameObject.activeSelf)
				{
					pieGraphParent.gameObject.SetActive(true);
				}
				// Only LargeLandscape and SmallPortrait get a graph. In any other layout the
				// parent is activated but nothing is created or updated. Because UILayout holds
				// one value at a time, at most one of the two create-or-update pairs runs.
				if(null == piePlacementGraph && Singleton<ScreenManager>.Instance.UILayout == UILayout.LargeLandscape)
				{
					piePlacementGraph = Singleton<GraphManager>.Instance.CreatePieGraph(pieGraphParent, graphValues, PLACEMENT_FIELD_NAMES, piePlacementColors, true, 0.5f);
					piePlacementGraph.stretchToParent(piePlacementGraph.gameObject);
					piePlacementGraph.leftRightPadding = new Vector2(10f, 10f);
					piePlacementGraph.background.SetActive(false);
				}
				else if(null != piePlacementGraph && Singleton<ScreenManager>.Instance.UILayout == UILayout.LargeLandscape)
				{
					Singleton<GraphManager>.Instance.UpdatePieGraph(piePlacementGraph, graphValues, PLACEMENT_FIELD_NAMES, piePlacementColors);
				}
				
				if(null == piePlacementGraph && Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
				{
					piePlacementGraph = Singleton<GraphManager>.Instance.CreatePieGraph(pieGraphParent, graphValues, PLACEMENT_FIELD_NAMES, piePlacementColors, true, 0.5f);
					piePlacementGraph.stretchToParent(piePlacementGraph.gameObject);
					piePlacementGraph.leftRightPadding = new Vector2(10f, 10f);
					piePlacementGraph.background.SetActive(false);
				}
				else if(null != piePlacementGraph && Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
				{
					Singleton<GraphManager>.Instance.UpdatePieGraph(piePlacementGraph, graphValues, PLACEMENT_FIELD_NAMES, piePlacementColors);
				}
			}
			else
			{
				pieGraphParent.gameObject.SetActive(false);
			}
		}

		private float[] GetPlacementValues(RaceHorse raceHorse)
		{
			// Slots are 0 unplaced, 1 third, 2 second, 3 first, with unplaced derived as the
			// remainder. For example, Total 10, Firsts 2, Seconds 3 and Thirds 1 give [4, 1, 3,
			// 2]. Only the first statistics entry is read, and null Statistics returns all zeros.
			float[] placementValues = new float[4];

			float currentValue = 0;

			if (null != raceHorse.Statistics)
			{
				placementValues[3] = raceHorse.Statistics[0].Firsts;
				currentValue += placementValues[3];
				placementValues[2] = raceHorse.Statistics[0].Seconds;
				currentValue += placementValues[2];
				placementValues[1] = raceHorse.Statistics[0].Thirds;
				currentValue += placementValues[1];
				placementValues[0] = raceHorse.Statistics[0].Total - currentValue;
			}

			return placementValues;
		}

		/// <summary>
		/// Returns the dash when both inputs are missing. A known age takes precedence over the
		/// date. With only a foaling date, the birthday is taken as month 8, day 1 of the year
		/// after foaling, so a horse foaled in year Y is given the current year minus (Y + 1),
		/// whether or not that day has passed yet. When a foaling date exists, " ({0})" is appended
		/// for the date argument that RefreshScreen sets.
		/// </summary>
		private string GetAgeDescription(int? age, DateTime? foalingDate)
		{
			if (!age.HasValue && !foalingDate.HasValue)
			{
				return NO_VALUE_FIELD;
			}
			string ageString = NO_VALUE_FIELD;
			if (age.HasValue)
			{
				ageString = age.Value.ToString() + " ui_horseInfoYearsOld";
			}
			else if (foalingDate.HasValue)
			{
				DateTime birthday = new DateTime(foalingDate.Value.Year + 1, 8, 1);
				if (foalingDate.Value.Month < 8)
                {
					birthday.AddYears(1);
				}
				var difference = DateTime.Today.Year - birthday.Year;
				ageString = difference.ToString() + " ui_horseInfoYearsOld";
			}

			if (!foalingDate.HasValue)
			{
				return ageString;
			}

			return ageString + " ({0})";
		}
	}
}
