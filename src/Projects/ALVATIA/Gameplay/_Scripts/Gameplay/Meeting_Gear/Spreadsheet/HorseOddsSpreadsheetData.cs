/*
 * Holds one horse's row in a race odds spreadsheet: its name, program number, scratched state and
 * a per-vendor odds dictionary. The spreadsheet calls the update hooks and reads the attributed
 * properties, each paired by name with a _SortValue method, plus Odds_ShowValue and Odds_SortValue
 * for vendor columns. DisplayShowOdds switches every odds read between Top3 and Top1. Odds cells
 * flash when a vendor's win odds move, and the cells showing the highest odds get white text.
 */
using System;
using System.Collections.Generic;
using DataTypes.UI;
using Briteto.Spreadsheet;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	[Serializable]
	public sealed class HorseOddsSpreadsheetData : ISpreadsheetData
	{
		/// <summary>
		/// Set as an element's custom parameter data so an odds column knows which vendor id it
		/// shows.
		/// </summary>
		public class CustomOddsParameter
		{
			public int OddsVendorId;

			public CustomOddsParameter(int oddsVendorId)
			{
				OddsVendorId = oddsVendorId;
			}
		}

		/// <summary>
		/// Rebuilt on every odds-column update; it holds the vendor odds in ascending order.
		/// </summary>
		private List<KeyValuePair<int, EntryOdds>> sortedHorseOdds;
		private TextMeshProUGUI elementText;

		/// <summary>
		/// Keyed by vendor id; only the parameterless constructor leaves it null, which
		/// SortPriority and OnComponentPreUpdate test for.
		/// </summary>
		public Dictionary<int, EntryOdds> horseOdds;

		public string horseProgramNumber;

		/// <summary>
		/// Recomputed only when more than one vendor has odds, so with a single vendor it keeps its
		/// previous value, starting at 0.
		/// </summary>
		public float highestOdds;

		public bool scratched;

		private bool displayShowOdds;

		[Ignore]
		public string HorseName { get; private set; }

		public bool DisplayShowOdds
		{
			get
			{
				return displayShowOdds;
			}
			set
			{
				displayShowOdds = value;
			}
		}

		public RaceData RaceData { get; private set; }

		public RaceHorse RaceHorse { get; private set; }

		/// <summary>
		/// Without a RaceHorse it reads as true and ignores sets; otherwise it forwards the race
		/// data along with the new value.
		/// </summary>
		public bool Selected
		{
			get
			{
				if (RaceHorse != null)
				{
					return RaceHorse.Selected;
				}
				return true;
			}
			set
			{
				if (RaceHorse != null)
				{
					RaceHorse.SelectHorse(value, RaceData, true);
				}
			}
		}

		public bool CanChangeSelected
		{
			get
			{
				return !scratched;
			}
		}

		public HorseOddsSpreadsheetData()
		{
			HorseName = string.Empty;
			horseProgramNumber = null;
			displayShowOdds = false;
			horseOdds = null;
			scratched = false;
		}

		public HorseOddsSpreadsheetData(RaceData raceData, RaceHorse horse, bool showPlaceOdds)
		{
			RaceData = raceData;
			RaceHorse = horse;
			HorseName = horse.Name;
			horseProgramNumber = horse.ProgramNumber;
			displayShowOdds = showPlaceOdds;
			horseOdds = new Dictionary<int, EntryOdds>();
			scratched = false;
		}

		/// <summary>
		/// Checks run in order, so a scratched horse with no odds ranks LOW, not STANDARD.
		/// </summary>
		public SpreadsheetItem.Priority SortPriority
		{
			get
			{
				if (string.IsNullOrEmpty(HorseName))
				{
					return SpreadsheetItem.Priority.LOWEST;
				}
				if (horseOdds == null || horseOdds.Count == 0)
				{
					return SpreadsheetItem.Priority.LOW;
				}
				if (scratched)
				{
					return SpreadsheetItem.Priority.STANDARD;
				}
				return SpreadsheetItem.Priority.HIGH;
			}
		}

		public void OnRefreshComponentData(SpreadsheetComponent component)
		{
		}

		public void OnComponentPreUpdate(SpreadsheetComponent component)
		{
			Image image = component.GetComponent<Image>();
			if (null != image)
			{
				image.color = ((horseOdds == null || scratched) ? Color.gray : new Color(0.7607843f, 0.7372549f, 0.36078432f, 1f));
			}
		}

		public void OnComponentElementUpdate(string itemFullName, SpreadsheetComponentElement element)
		{
			if (!(null != element))
			{
				return;
			}
			// Alignment is set only on the first update, because the method marks every non-null
			// element initialised at its end.
			if (!element.Initialised)
			{
				if ("TAB Number" == itemFullName)
				{
					element.SetTextHorizonalAlignment(HorizontalAlignment.CENTER);
				}
				else if ("Horse Name" == itemFullName)
				{
					element.SetTextHorizonalAlignment(HorizontalAlignment.CENTER);
				}
			}
			if (string.Equals(element.ItemData.HiddenName, "OddsVendor", StringComparison.Ordinal))
			{
				CustomOddsParameter customOddsParameter = element.ItemData.CustomParameterData as CustomOddsParameter;
				if (customOddsParameter != null && horseOdds.ContainsKey(customOddsParameter.OddsVendorId))
				{
					// An increase takes precedence over a decrease, and there is no flash when
					// neither is reported.
					if (horseOdds[customOddsParameter.OddsVendorId].DidWinOddsIncrease())
					{
						element.StartBackgroundFlash(GameConstants.OddsIncreasedColor);
					}
					else if (horseOdds[customOddsParameter.OddsVendorId].DidWinOddsDecrease())
					{
						element.StartBackgroundFlash(GameConstants.OddsDecreasedColor);
					}
				}
				if (elementText != element.Text.TextComponent)
				{
					elementText = element.Text.TextComponent;
				}
				// Sorted ascending by the displayed odds type, so the last entry holds the highest
				// odds.
				sortedHorseOdds = new List<KeyValuePair<int, EntryOdds>>(horseOdds);
				sortedHorseOdds.Sort(delegate(KeyValuePair<int, EntryOdds> pair1, KeyValuePair<int, EntryOdds> pair2)
				{
					if (displayShowOdds)
					{
						return pair1.Value.Top3.CompareTo(pair2.Value.Top3);
					}
					return pair1.Value.Top1.CompareTo(pair2.Value.Top1);
				});
				if (sortedHorseOdds.Count > 1)
				{
					highestOdds = ((!displayShowOdds) ? sortedHorseOdds[sortedHorseOdds.Count - 1].Value.Top1 : sortedHorseOdds[sortedHorseOdds.Count - 1].Value.Top3);
				}
				// Compared against three renderings of highestOdds to match the "0.00" display: 5
				// matches "5.00", and 5.5 matches "5.50".
				if (elementText.text == string.Format("{0}.00", highestOdds) || elementText.text == string.Format("{0}0", highestOdds) || elementText.text == highestOdds.ToString())
				{
					elementText.color = Color.white;
				}
				else
				{
					elementText.color = Color.black;
				}
			}
			element.Initialised = true;
		}

		public void OnComponentPostUpdate(SpreadsheetComponent component, SpreadsheetComponentElement[] elements)
		{
		}

		[ItemName("ui_configurationdata_tabnumber", "ui_configurationdata_tabnumber_long")]
		[FilterDisplay(true, true, true)]
		public string TabNo
		{
			get
			{
				return horseProgramNumber;
			}
		}

		/// <summary>
		/// Nameless or scratched rows sort as null; others parse to int so "10" follows "9", and
		/// int.Parse throws on a non-numeric number.
		/// </summary>
		public object TabNo_SortValue()
		{
			if (HorseName == null)
			{
				return null;
			}
			if (RaceHorse.IsScratched)
			{
				return null;
			}
			return int.Parse(horseProgramNumber);
		}

		[ItemName("ui_configurationdata_horsename_long", "ui_configurationdata_horsename_short")]
		[MinimumSize(120f, -1f)]
		[PreferredSize(150f, -1f)]
		[FilterDisplay(true, true, true)]
		public string HorseNameDisplay
		{
			get
			{
				return HorseName;
			}
		}

		public object HorseNameDisplay_SortValue()
		{
			if (HorseName == null)
			{
				return null;
			}
			if (RaceHorse.IsScratched)
			{
				return null;
			}
			return HorseName;
		}

		/// <summary>
		/// Returns null when the vendor is absent or odds are 1 or less; otherwise it returns the
		/// boxed Top3 or Top1.
		/// </summary>
		private object GetOddsValue(int vendorID)
		{
			if (!horseOdds.ContainsKey(vendorID))
			{
				return null;
			}
			float odds = (displayShowOdds ? horseOdds[vendorID].Top3 : horseOdds[vendorID].Top1);
			if (1f >= odds)
			{
				return null;
			}
			return odds;
		}

		public string Odds_ShowValue(CustomOddsParameter oddVendorParams)
		{
			float? odds = (float?)GetOddsValue(oddVendorParams.OddsVendorId);
			if (!odds.HasValue)
			{
				return "-";
			}
			// A value of 3.5 shows as "3.50"; a null value shows as "-".
			return odds.Value.ToString("0.00");
		}

		/// <summary>
		/// Uses the same null rules as the display, so missing or 1-or-less odds sort together.
		/// </summary>
		public object Odds_SortValue(CustomOddsParameter oddVendorParams)
		{
			return GetOddsValue(oddVendorParams.OddsVendorId);
		}
	}
}
