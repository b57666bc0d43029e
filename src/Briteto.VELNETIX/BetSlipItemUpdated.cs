/*
 * Drives one bet slip row in the bet management screen: it binds to a BetEntrySelectionUpdated,
 * shows venue, bet type, selections, stake, total stake and potential return, and turns input
 * events into calls on the parent ScreenBetManagement. Initialise must run first; it attaches this
 * slip to the selection, which immediately calls back into the refresh methods here. Straight bets
 * watch the race for odds from the selection's vendor, and OddsUpdated feeds the latest price into
 * the potential return. On destroy the odds watch is stopped and the selection is reset and
 * detached.
 */
using System;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class BetSlipItemUpdated : BritetoBehaviour
	{
		/// <summary>
		/// Placeholder odds until an update arrives; while it holds, the potential return is
		/// negative and shown as blank.
		/// </summary>
		protected const int DEFAULT_ODDS = -1;

		[Header("Common Bet Slip Objects")]
		[SerializeField]
		private BritetoTextMeshProAddOn venueNameText;

		[SerializeField]
		private BritetoTextMeshProAddOn BetTypeText;

		[SerializeField]
		private OddsVendorLogo oddsStreamLogo;

		[SerializeField]
		private BritetoTextMeshProAddOn entrySelectionTextElement;

		[SerializeField]
		private TMPro.TMP_InputField stakeInputTextField;

		[SerializeField]
		private BritetoTextMeshProAddOn totalStakeText;

		[SerializeField]
		private BritetoTextMeshProAddOn potentialReturnText;

		[SerializeField]
		private BritetoTextMeshProAddOn fixedToteText;

		[SerializeField]
		private Button createBetButton;

		[SerializeField]
		private BritetoTextMeshProAddOn betStatusText;

		[SerializeField]
		private Image betStatusImage;

		[SerializeField]
		private Color validBetColor = Color.white;

		[SerializeField]
		private Color invalidBetColor = Color.white;

		/// <summary>
		/// Stake bounds used by SetStake; they stay at 1 and int.MaxValue unless the primary
		/// affiliate supplies its own limits.
		/// </summary>
		private int minStake = 1;

		private int maxStake = int.MaxValue;

		protected ScreenBetManagement parentScreenBets { get; private set; }

		public int Stake { get; private set; }

		public int TotalStake { get; private set; }

		public float Odds { get; protected set; }

		public float PotentialReturn { get; private set; }

		protected BetType BetType { get; private set; }

		protected RaceData EventData { get; private set; }

		protected BetEntrySelectionUpdated EntrySelection { get; private set; }

		protected override void OnDestroy()
		{
			// Mirrors the watch started in Initialise, which is only made for straight bets.
			if (EntrySelection != null && EntrySelection.BetType.IsStraightBet())
			{
				OddsManager instance = Singleton<OddsManager>.Instance;
				if (instance != null)
				{
					instance.StopWatchingRaceForOdds(EntrySelection.EventData.Id, OddsUpdated, watchingAllOddVendors: false, EntrySelection.OddsStream.Id);
				}
			}
			if (EntrySelection != null)
			{
				EntrySelection.ResetEntrySelection();
			}
			EventData = null;
			base.OnDestroy();
		}

		public virtual void Initialise(ScreenBetManagement screenBets, BetEntrySelectionUpdated entrySelection, int initialStake = 100, bool fromBetCalc = false)
		{
			parentScreenBets = screenBets;
			// These three must be set before SetBetSlip, because SetBetSlip calls back
			// RefreshEntrySelectionDisplay, RefreshTotalStake and RefreshPotentialReturnsDisplay
			// on this slip, and those read them.
			EventData = entrySelection.EventData;
			BetType = entrySelection.BetType;
			EntrySelection = entrySelection;
			EntrySelection.SetBetSlip(this);
			Odds = DEFAULT_ODDS;
			if (entrySelection.BetType.IsStraightBet())
			{
				OddsManager instance = Singleton<OddsManager>.Instance;
				if (instance != null)
				{
					instance.WatchRaceForOdds(entrySelection.EventData.Id, OddsUpdated, executeCallbackNow: true, watchingAllOddVendors: false, entrySelection.OddsStream.Id);
				}
			}
			if (venueNameText != null)
			{
				venueNameText.SetText(string.Format("{0} R{1}", EventData.TrackData.Name, EventData.Id.EventNumber));
			}
			if (BetTypeText != null)
			{
				BetTypeText.SetText(entrySelection.BetType.GetLocalisedCode());
			}
			// Stake is set here with the default bounds and again at the end after the affiliate
			// limits are read, so the final value is clamped to those limits.
			SetStake(initialStake);
			if (stakeInputTextField != null)
			{
				stakeInputTextField.text = initialStake.ToString();
			}
			if (oddsStreamLogo != null)
			{
				oddsStreamLogo.SetBookmaker(entrySelection.OddsStream);
			}
			Affiliate primaryAffiliate = AffiliateManager.GetPrimaryAffiliate();
			if (primaryAffiliate != null && !primaryAffiliate.UseOddStreamStakeRestrictions)
			{
				// Affiliate limits are truncated to int, so a minimum of 2.5 becomes 2.
				minStake = (int)primaryAffiliate.GetAffiliateStakeMinimum;
				maxStake = (int)primaryAffiliate.GetAffiliateStakeMaximum;
			}
			SetStake(initialStake);
		}

		public void OddsUpdated(EventOdds raceOdds, int[] preferedOddVendorIds)
		{
			if (raceOdds.EventId != EntrySelection.EventData.Id.EventId)
			{
				return;
			}
			int id = EntrySelection.OddsStream.Id;
			int selectedEntryNumber = EntrySelection.GetSelectedEntryNumber();
			// Horse odds are indexed by horse number minus one: horse 3 needs at least three
			// entries and reads index 2. Numbers below 1 include the -1 returned when nothing is
			// selected.
			if (selectedEntryNumber < 1 || !raceOdds.BookmakerOdds.ContainsKey(id) || raceOdds.BookmakerOdds[id].HorseOdds.Count < selectedEntryNumber)
			{
				return;
			}
			float oddsForPool = raceOdds.BookmakerOdds[id].HorseOdds[selectedEntryNumber - 1].GetOddsForPool(EntrySelection.BetType.ToOddPool());
			// The display refreshes only when the price actually changes.
			if (oddsForPool != Odds)
			{
				Odds = oddsForPool;
				RefreshOddsDisplay();
			}
		}

		public virtual PlayerBets CreateBet()
		{
			// Returns null when no profile is active or the selection yields no bets.
			if (null != ProfileManager.Active && EntrySelection.IsCompleteAndValidSelection())
			{
				return PlayerBets.CreateNewBet(EntrySelection, DatabaseManager.LoginRegionId, Stake, TotalStake, BetStatus.Creating);
			}
			return null;
		}

		protected void SetStake(string stakeString)
		{
			float result = 0f;
			// Input is parsed as a float, raised to at least 1 and truncated: "12.9" gives 12 and
			// "0.5" gives 1; unparseable text puts the current stake back into the field.
			if (float.TryParse(stakeString, out result))
			{
				result = Mathf.Max(1f, result);
				SetStake((int)result);
			}
			else
			{
				stakeInputTextField.text = Stake.ToString();
			}
		}

		protected void SetStake(int stake)
		{
			// Clamping uses the current bounds, so with an affiliate range of 5 to 500 a stake of
			// 1000 becomes 500.
			Stake = Mathf.Clamp(stake, minStake, maxStake);
			stakeInputTextField.text = Stake.ToString();
			RefreshTotalStake();
			RefreshPotentialReturnsDisplay();
		}

		public void RefreshEntrySelectionDisplay()
		{
			string[] entryStrings = EntrySelection.CreateEntrySelectionText();
			SetEntrySelectionText(entryStrings, entrySelectionTextElement);
		}

		protected virtual void SetEntrySelectionText(string[] entryStrings, BritetoTextMeshProAddOn entryTextElements)
		{
			// Exotic bets other than Quinella show one labelled position per group unless the
			// selection is boxed; other bets use a single plain selection label.
			if (BetType.IsExotic() && BetType != BetType.Quinella)
			{
				entryTextElements.SetText(EntrySelection.IsBoxed ? "ui_betslip_boxedselections: {0}" : GetSelectionArgs(entryStrings.Length));
			}
			else
			{
				entrySelectionTextElement.SetText("ui_betslip_selection: {0}");
			}
			if (BetType.IsExotic())
			{
				fixedToteText.SetText("ui_tote");
			}
			else
			{
				fixedToteText.SetText("ui_fixed");
			}
			// Each group's text fills the format argument with the same index.
			for (int i = 0; i < entryStrings.Length; i++)
			{
				if (null != entryTextElements)
				{
					entryTextElements.SetFormatArg(i, entryStrings[i], refreshText: true);
				}
			}
		}

		private string GetSelectionArgs(int argCount)
		{
			// Counts of one to four map to templates with that many positions; any other count
			// falls back to the single-position template.
			return argCount switch
			{
				1 => "ui_betslip_first: {0}", 
				2 => "ui_betslip_first: ({0}) ui_betslip_second: ({1})", 
				3 => "ui_betslip_first: ({0}) ui_betslip_second: ({1}) ui_betslip_third: ({2})", 
				4 => "ui_betslip_first: ({0}) ui_betslip_second: ({1}) ui_betslip_third: ({2}) ui_betslip_fourth: ({3})", 
				_ => "ui_betslip_first: {0}", 
			};
		}

		public void RefreshTotalStake()
		{
			TotalStake = EntrySelection.CalculateTotalStake(Stake);
			// A total of zero or less marks the bet incomplete and disables the create button.
			bool isIncomplete = TotalStake <= 0;
			string key = string.Empty;
			Color color = Color.white;
			if (isIncomplete)
			{
				key = "ui_betslip_incompletebet";
				color = invalidBetColor;
			}
			else
			{
				key = "ui_betslip_createbet";
				color = validBetColor;
			}
			betStatusText.SetText(key);
			betStatusImage.color = color;
			createBetButton.interactable = !isIncomplete;
			if (totalStakeText != null)
			{
				totalStakeText.SetFormatArg(0, TotalStake.ToString("n0"), refreshText: true);
			}
		}

		public bool IsSlipValid()
		{
			return TotalStake > 0;
		}

		public void RefreshOddsDisplay()
		{
			RefreshPotentialReturnsDisplay();
		}

		public void RefreshPotentialReturnsDisplay()
		{
			PotentialReturn = CalculatePotentialReturn();
			if ((bool)potentialReturnText)
			{
				// Zero or negative returns, such as a stake of 100 times the default odds of -1,
				// leave the text blank.
				if (PotentialReturn <= 0f)
				{
					potentialReturnText.SetText("");
				}
				else
				{
					potentialReturnText.SetText("+$" + PotentialReturn.ToString("n"));
				}
			}
		}

		protected virtual float CalculatePotentialReturn()
		{
			// Stake times the current odds with nothing added back, so a stake of 100 at odds 3.5
			// gives 350.
			return (float)Stake * Odds;
		}

		[Obsolete("Stake entry is now via input fields")]
		public void ShowStakeAdjuster()
		{
			parentScreenBets.ShowStakeAdjusterForBet(this);
		}

		[Obsolete("Stake entry is now via input fields")]
		public void AdjustStake(int stakeAdjustment)
		{
			if (stakeAdjustment < 0)
			{
				return;
			}
			// Negative adjustments are ignored; positive ones are added and then clamped by
			// SetStake.
			SetStake(Stake + stakeAdjustment);
		}

		private void DeleteBetSlip()
		{
			if (null != parentScreenBets)
			{
				parentScreenBets.RemoveUnplacedBet(this);
			}
		}

		public void ButtonEvent_DeleteBetSlip()
		{
			DeleteBetSlip();
		}

		public void ButtonEvent_SetStake(string stake)
		{
			SetStake(stake);
			// After this slip's stake changes, the parent screen recomputes its overall total.
			parentScreenBets.UpdateTotalStake();
		}

		public void ButtonEvent_PlaceBet()
		{
			parentScreenBets.PlaceSingleBet(this);
		}
	}
}
