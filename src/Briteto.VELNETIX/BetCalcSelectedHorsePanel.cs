/*
 * Shows one chosen horse in a bet-calculation panel: its number or short name, silk, bracket
 * coloring, odds and, for best odds, the bookmaker's logo. SetHorse is the single entry point, and
 * ClearHorse reuses it with nulls. The canvas group stays hidden from Awake until a non-null horse
 * arrives. Number and silk are redrawn only when the horse reference changes, while odds and logo
 * are refreshed on every call.
 */
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class BetCalcSelectedHorsePanel : BritetoBehaviour
	{
		[Header("Scene Objects")]
		[SerializeField]
		private HorseSilk silk;

		[SerializeField]
		private BritetoTextMeshProAddOn horseNumber;

		[SerializeField]
		private HorseNumberPanel bracketColoring;

		[SerializeField]
		private BritetoTextMeshProAddOn oddsText;

		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private OddsVendorLogo oddVendorLogo;

		public RaceHorse activeRaceHorse { get; private set; }

		public RaceData activeRaceData { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			SetCanvasActive(active: false);
		}

		public void SetHorse(RaceHorse raceHorse, RaceData raceData, bool bestOdds)
		{
			// The race data is only stored here, so DeselectHorse can hand it back to the horse
			// later.
			if (activeRaceData != raceData)
			{
				activeRaceData = raceData;
			}
			// Passing the same horse again skips redrawing the number and silk, but the odds and
			// logo below still update, so a call that only flips bestOdds switches the displayed
			// odds.
			if (activeRaceHorse != raceHorse)
			{
				activeRaceHorse = raceHorse;
				if (raceHorse != null)
				{
					if (string.IsNullOrEmpty(raceHorse.ProgramNumber))
					{
						horseNumber.SetText(raceHorse.ShortName);
					}
					else
					{
						horseNumber.SetText(raceHorse.GetDisplayNumber());
					}
					silk.SetSilk(raceHorse);
					bracketColoring.RefreshHorseNumberDisplay(activeRaceHorse);
					SetCanvasActive(active: true);
				}
				else
				{
					horseNumber.SetText("-");
					silk.SetSilk(null);
					SetOdds(null);
					oddVendorLogo.SetBookmaker(null);
					SetCanvasActive(active: false);
				}
			}
			if (activeRaceHorse != null)
			{
				if (bestOdds)
				{
					OddVendor bookmaker = null;
					// raceHorse is non-null here because it either was just stored as
					// activeRaceHorse or already equalled it; without best bookmaker odds the logo
					// is hidden.
					if (raceHorse.BestBookmakerOdds != null)
					{
						bookmaker = Singleton<OddsManager>.Instance.GetOddVendor(raceHorse.BestBookmakerOdds.BookmakerId);
					}
					oddVendorLogo.SetBookmaker(bookmaker);
					oddVendorLogo.gameObject.SetActive(bookmaker != null);
				}
				else
				{
					oddVendorLogo.SetBookmaker(null);
					oddVendorLogo.gameObject.SetActive(value: false);
				}
				SetOdds(bestOdds ? raceHorse.BestEntryOdds : raceHorse.EntryOdds);
			}
			else
			{
				oddVendorLogo.SetBookmaker(null);
				oddVendorLogo.gameObject.SetActive(value: false);
			}
		}

		public void ClearHorse()
		{
			SetHorse(null, null, bestOdds: false);
		}

		private void SetOdds(EntryOdds odds)
		{
			// A Top1 of zero or below shows "-" just like missing odds, so 0 never appears as a
			// price.
			if (odds != null && odds.Top1 > 0f)
			{
				oddsText.SetText(odds.Top1.ToString());
			}
			else
			{
				oddsText.SetText("-");
			}
		}

		public void DeselectHorse()
		{
			if (activeRaceHorse != null)
			{
				// Only the horse's own selection changes; this panel keeps showing it until
				// SetHorse or ClearHorse is called.
				activeRaceHorse.SelectHorse(select: false, activeRaceData);
			}
		}

		private void SetCanvasActive(bool active)
		{
			if (null != canvasGroup)
			{
				canvasGroup.SetCanvasActive(active);
			}
		}
	}
}
