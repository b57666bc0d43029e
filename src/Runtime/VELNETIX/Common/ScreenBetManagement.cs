/*
 * Runs the bet screen: pending bet slips built from selections, a tab to switch between pending
 * slips and active bets, and placement of slips through the primary affiliate. Selections arrive
 * through AddBet or AddBetToSlip, which instantiate a prefab chosen by bet type and keep it in
 * unplacedBets. ButtonEvent_PlaceBets and PlaceSingleBet check guest status and the affiliate
 * balance. They then place at once or, for real-money affiliates, open a confirmation panel whose
 * buttons finish or cancel the placement. Changes to the pending list refresh the place and cancel
 * buttons and the overlay's pending count, and a change of primary affiliate clears every pending
 * slip.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class ScreenBetManagement : ALVATIAScreen
	{
		/// <summary>
		/// Immutable bundle of what a new slip needs; the stake defaults to 100 and the calculator
		/// flag to false.
		/// </summary>
		public class BetSlipCreationData
		{
			public BetEntrySelectionUpdated EntrySelection { get; private set; }
			public int InitialStake { get; private set; }
			public bool FromBetCalc { get; private set; }

			public BetSlipCreationData(BetEntrySelectionUpdated betEntrySelection, int initialStake = 100, bool fromBetCalc = false)
			{
				EntrySelection = betEntrySelection;
				InitialStake = initialStake;
				FromBetCalc = fromBetCalc;
			}
		}

		[Header("Prefabs")]
		[SerializeField, EnumArray(typeof(BetType))] private BetSlipItemUpdated[] BetSlipItemPrefabs = null;

		[Header("Scene Objects")]
		[SerializeField] private Image AffiliateLogo = null;

		[SerializeField] private RectTransform BetItemParent = null;
		[SerializeField] private ScrollRect BetSlipScrollRect = null;

		[SerializeField] private BritetoTextMeshProAddOn placeBetsText = null;					// icon - 'Place Bets {0}'
		[SerializeField] private BritetoTextMeshProAddOn betErrorText = null;
		[SerializeField] private BritetoTextMeshProAddOn betPlacedText = null;
		[SerializeField] private CanvasGroup betAdjustorCanvasGroup = null;

		[SerializeField] private BritetoTextMeshProAddOn totalStakesText = null;

		[Header("Confirmation Panel")]
		[SerializeField] private CanvasGroup confirmBetSelection = null;
		[SerializeField] private BritetoTextMeshProAddOn confirmBetsText = null;					// '*SITE-NAME* '

		[Header("Updated Objects")]
		[SerializeField] private ScrollRect pendingBetsScroll = null;
		[SerializeField] private ToggleButtonGraphic betTabs = null;
		[SerializeField] private Button cancelAllBetsButton = null;
		[SerializeField] private Button placeAllBetsButton = null;

		[Header("Pending Slips")]
		[SerializeField] private CanvasGroup pendingSlipsCanvasGroup = null;

		[SerializeField] private CanvasGroup pendingSlipsAlertCanvasGroup = null;
		[SerializeField] private BritetoTextMeshProAddOn betSlipCountText = null;

		[Header("Active Bets")]
		[SerializeField] private CanvasGroup activeBetsCanvasGroup = null;

		[SerializeField] private PanelActiveBets activeBetsContent = null;

		/// <summary>
		/// Slips added but not yet placed, in the order they were added. Each one's game object
		/// sits under BetItemParent and is destroyed when it leaves the list.
		/// </summary>
		readonly private List<BetSlipItemUpdated> unplacedBets = new List<BetSlipItemUpdated>();

		private BetSlipItemUpdated selectedBetSlip;
		/// <summary>
		/// Set while the confirmation panel is open for one slip. When null, confirming places
		/// every pending slip.
		/// </summary>
		private BetSlipItemUpdated singleBetToConfirm;
		private Affiliate currentAffiliate;

		private Coroutine panelTransition = null;

		/// <summary>
		/// Multicast delegate of listeners told whether an event has active bets; it is invoked
		/// only through TriggerDoesEventHaveBetsCallback.
		/// </summary>
		private Action<EventIdentifier, bool> doesEventHaveBetsCallbacks;

		#region startup-shutdown
		public override void ScreenAwake()
		{
			base.ScreenAwake();

			if (confirmBetSelection != null)
			{
				confirmBetSelection.SetCanvasActive(false);
			}

			var affiliateManager = Singleton<AffiliateManager>.Instance;
			if (affiliateManager != null)
			{
				// Applied once at once, so the logo and texts match the current affiliate before
				// any change notification. currentAffiliate starts null, so a non-null affiliate
				// passes the inequality check.
				PrimaryAffiliateChanged(affiliateManager.PrimaryAffiliate);
				affiliateManager.SubscribeToPrimaryAffiliateChanged(PrimaryAffiliateChanged);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			var affiliateManager = Singleton<AffiliateManager>.Instance;
			if (affiliateManager != null)
			{
				// Pairs with the subscription in ScreenAwake, so the manager stops calling into
				// this destroyed screen.
				affiliateManager.UnsubscribeToPrimaryAffiliateChanged(PrimaryAffiliateChanged);
			}
		}
		#endregion

		#region screen-navigation
		public override void Enable(bool instant = false)
		{
			base.Enable(instant);

			Singleton<BritetoScreenManager>.Instance.GetScreen<ScreenOverlay>(GameConstants.ScreenOverlayNameHash).BetScreenOpened();

			// Opens on the pending tab when slips are waiting and on active bets otherwise; tab
			// index 0 is pending and 1 is active.
			if (unplacedBets.Count > 0)
			{
				ButtonEvent_ViewPendingSlips();
				betTabs.SetButtonActive(0);
			}
			else
			{
				ButtonEvent_ViewActiveBets();
				betTabs.SetButtonActive(1);
			}

			RefreshPendingBetButtons();
			SetScrollToTop();
		}

		public void EnableAndShowBetsForEvent(EventIdentifier eventId, bool instant = false)
		{
			// Calls the base Enable directly and always lands on active bets for the given event,
			// skipping the pending-button refresh and scroll reset that Enable does.
			base.Enable(instant);

			Singleton<BritetoScreenManager>.Instance.GetScreen<ScreenOverlay>(GameConstants.ScreenOverlayNameHash).BetScreenOpened();

			ButtonEvent_ViewActiveBets();
			betTabs.SetButtonActive(1);
			activeBetsContent.ShowBetsForRace(eventId, true);
		}

		protected override bool StackNavigationPopped(ScreenManagerTormeTia screenManager)
		{
			if (Enabled == true)
			{
				// In landscape the screen stays open and reports the pop as not handled. In
				// portrait it closes itself and consumes the back navigation.
				if (screenManager.IsScreenLandscape())
				{
					return false;
				}

				Disable(false);
				return true;
			}

			return false;
		}

		public override void Disable(bool instant = false)
		{
			// The overlay is told the screen closed before the base disable runs; a missing
			// overlay is skipped.
			var screenOverlay = Singleton<BritetoScreenManager>.Instance.GetScreen<ScreenOverlay>(GameConstants.ScreenOverlayNameHash);
			if (screenOverlay != null)
			{
				screenOverlay.BetScreenClosed();
			}

			base.Disable(instant);
		}

		public void SubscribeToDoesEventHaveBetsCallback(Action<EventIdentifier, bool> setActiveBetButtonInteractible)
		{
			doesEventHaveBetsCallbacks += setActiveBetButtonInteractible;
		}

		public void UnsubscribeToDoesEventHaveBetsCallback(Action<EventIdentifier, bool> setActiveBetButtonInteractible)
		{
			doesEventHaveBetsCallbacks -= setActiveBetButtonInteractible;
		}

		public void TriggerDoesEventHaveBetsCallback(EventIdentifier eventId, bool hasActiveBets)
		{
			if (doesEventHaveBetsCallbacks != null)
			{
				doesEventHaveBetsCallbacks(eventId, hasActiveBets);
			}
		}

		public bool DoActiveBetsExistForEvent(EventIdentifier id)
		{
			return activeBetsContent.DoActiveBetsExistForEvent(id);
		}
		#endregion

		#region scrollrect
		public void SetScrollToTop()
		{
			// For a vertical ScrollRect, a normalised position of 1 is the top and 0 the bottom.
			pendingBetsScroll.verticalNormalizedPosition = 1;
		}

		public void SetScrollToBottom()
		{
			pendingBetsScroll.verticalNormalizedPosition = 0;
		}
		#endregion

		#region content

		#region appends-removals
		public void PrimaryAffiliateChanged(Affiliate affiliate)
		{
			// Repeated notifications for the same affiliate change nothing, so pending slips
			// survive them. A real change drops all pending slips and closes the confirmation
			// panel.
			if (currentAffiliate != affiliate)
			{
				currentAffiliate = affiliate;

				ClearAllUnplacedBets();

				if (confirmBetSelection != null)
				{
					confirmBetSelection.SetCanvasActive(false);
				}

				// When the new affiliate is null, the logo and name texts keep their previous
				// values.
				if (currentAffiliate != null)
				{
					if (AffiliateLogo != null)
					{
						AffiliateLogo.sprite = currentAffiliate.Icon;
					}

					if (placeBetsText != null)
					{
						placeBetsText.SetFormatArg(0, currentAffiliate.Name, true);
					}

					if (confirmBetsText != null)
					{
						confirmBetsText.SetFormatArg(0, currentAffiliate.Name, true);
					}
				}
			}
		}

		public void AddBet(BetEntrySelectionUpdated betEntrySelection)
		{
			if (betEntrySelection != null)
			{
				// The stake is 20 with no active profile and the profile's default stake
				// otherwise, overriding the BetSlipCreationData default of 100.
				var stakeAmount = 20;

				var profile = ProfileManager.Active;
				if (profile != null)
				{
					stakeAmount = profile.DefaultStake;
				}

				var betData = new BetSlipCreationData(betEntrySelection, stakeAmount);
				AddBetToSlip(betData);
			}
		}

		public void AddBetToSlip(BetSlipCreationData betData)
		{
			if (betData == null)
			{
				return;
			}

			// betData.EntrySelection must be non-null; only a null betData is rejected.
			var betType = betData.EntrySelection.BetType;
			var prefabIndex = (int)betType;

			// A bet type outside the prefab array, or with a null prefab, only logs an error; the
			// count and buttons below are still refreshed.
			if (prefabIndex.IsInRange(0, BetSlipItemPrefabs.Length))
			{
				var prefab = BetSlipItemPrefabs[prefabIndex];
				if (prefab != null)
				{
					var newBetSlip = prefab.InstantiatePrefab(BetItemParent);
					// The slip receives this screen along with the selection, starting stake and
					// calculator flag.
					newBetSlip.Initialise(this, betData.EntrySelection, betData.InitialStake, betData.FromBetCalc);
					unplacedBets.Add(newBetSlip);

					UpdateTotalStake();
				}
				else
				{
					TDebug.LogError("prefab set to null: " + betType);
				}
			}
			else
			{
				TDebug.LogError("Invalid prefab element: " + betType);
			}

			var betSlipCount = unplacedBets.Count;

			var screen = Singleton<BritetoScreenManager>.Instance.GetScreen<ScreenOverlay>(GameConstants.ScreenOverlayNameHash);
			screen.RefreshPendingBetSlipCount(betSlipCount);

			RefreshPendingBetButtons();
		}

		private void ConfirmPlaceBets()
		{
			var playerBetArray = new List<PlayerBets>();
			// Walks backwards because RemoveUnplacedBet shrinks unplacedBets during the loop, so
			// bets are collected newest first. A slip whose CreateBet returns null stays pending
			// and is not sent.
			for (var index = unplacedBets.Count - 1; index >= 0; --index)
			{
				var playerBet = unplacedBets[index].CreateBet();
				if (playerBet != null)
				{
					playerBetArray.Add(playerBet);
					RemoveUnplacedBet(unplacedBets[index]);
				}
			}

			// PlaceBets is still called, with an empty array, when no slip produced a bet.
			var primaryAffiliate = AffiliateManager.GetPrimaryAffiliate();
			if (primaryAffiliate != null)
			{
				primaryAffiliate.PlaceBets(playerBetArray.ToArray());
			}
		}

		private void ConfirmPlaceSingleBet(BetSlipItemUpdated betSlipItemUpdated)
		{
			var playerBetArray = new List<PlayerBets>();
			// If CreateBet returns null, the slip stays pending and an empty array is passed to
			// PlaceBets.
			var playerBet = betSlipItemUpdated.CreateBet();
			if (playerBet != null)
			{
				playerBetArray.Add(playerBet);
				RemoveUnplacedBet(betSlipItemUpdated);
			}

			var primaryAffiliate = AffiliateManager.GetPrimaryAffiliate();
			if (primaryAffiliate != null)
			{
				primaryAffiliate.PlaceBets(playerBetArray.ToArray());
			}
		}

		public void ClearAllUnplacedBets()
		{
			// Iterates backwards because each removal shifts the later entries down.
			for (var index = unplacedBets.Count - 1; index >= 0; --index)
			{
				RemoveUnplacedBet(unplacedBets[index]);
			}

			RefreshPendingBetButtons();
		}

		public void RemoveUnplacedBet(BetSlipItemUpdated betSlipItem)
		{
			// Unity defers Destroy to the end of the frame, so the item is still intact while it
			// is taken out of the list and the stake is recomputed.
			Destroy(betSlipItem.gameObject);
			unplacedBets.Remove(betSlipItem);
			UpdateTotalStake();

			RefreshPendingBetButtons();
		}
		#endregion

		#region stake-adjustment
		public void ShowStakeAdjusterForBet(BetSlipItemUpdated betSlipItem)
		{
		}

		public void UpdateTotalStake()
		{
		}
		#endregion

		#endregion

		#region single-element-transitions
		private void StopPanelTransition()
		{
			// Stops a tracked transition if there is one and clears the reference in both cases.
			if (panelTransition != null)
			{
				TransitionManager.StopTransition(panelTransition);
			}

			panelTransition = null;
		}
		#endregion

		#region ui-events

		public void PlaceSingleBet(BetSlipItemUpdated betSlipItemUpdated)
		{
			// ProfileManager.Active must be non-null here; guests are sent to the guest-disallowed
			// screen instead.
			if (ProfileManager.Active.UserAccountDetails.Guest)
			{
				ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenGuestDisallowedNameHash);
				return;
			}

			var primaryAffiliate = AffiliateManager.GetPrimaryAffiliate();
			if (primaryAffiliate != null)
			{
				// A stake above the balance opens the bet-slip error screen. For a real-money
				// affiliate, the slip is remembered and the confirmation panel opened, and nothing
				// is placed if no panel is assigned. Other affiliates place the bet at once, and
				// with no affiliate nothing happens.
				if (betSlipItemUpdated.TotalStake <= primaryAffiliate.AccountBalance)
				{
					if (primaryAffiliate.UsesRealMoney)
					{
						singleBetToConfirm = betSlipItemUpdated;
						if (confirmBetSelection != null)
						{
							confirmBetSelection.SetCanvasActive(true);
							return;
						}
					}
					else
					{
						ConfirmPlaceSingleBet(betSlipItemUpdated);
						return;
					}
				}
				else
				{
					ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenBetSlipErrorNameHash);
				}
			}
		}

		private void RefreshPendingBetButtons()
		{
			bool canPlaceBets = unplacedBets.Count > 0;
			if (canPlaceBets)
			{
				cancelAllBetsButton.interactable = true;
				placeAllBetsButton.interactable = true;

				pendingSlipsAlertCanvasGroup.SetCanvasVisible(true);

				// The badge is capped at 99, so 120 pending slips show 99, while the overlay still
				// receives the full count.
				var displayedCount = Mathf.Min(unplacedBets.Count, 99);
				betSlipCountText.SetText(displayedCount.ToString(), false);

			}
			else
			{
				pendingSlipsAlertCanvasGroup.SetCanvasVisible(false);
				cancelAllBetsButton.interactable = false;
				placeAllBetsButton.interactable = false;
			}

			var screen = Singleton<BritetoScreenManager>.Instance.GetScreen<ScreenOverlay>(GameConstants.ScreenOverlayNameHash);
			if (screen != null)
			{
				screen.RefreshPendingBetSlipCount(unplacedBets.Count);
			}
		}

		public void ButtonEvent_PlaceBets()
		{
			if (ProfileManager.Active.UserAccountDetails.Guest)
			{
				ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenGuestDisallowedNameHash);
				return;
			}

			if (unplacedBets.Count > 0)
			{
				var primaryAffiliate = AffiliateManager.GetPrimaryAffiliate();
				if (primaryAffiliate != null)
				{
					// Only slips that report themselves valid count toward the balance check;
					// slips of 50 and 30 with the 30 invalid give 50.
					var totalStake = 0;
					for (var index = 0; index < unplacedBets.Count; ++index)
					{
						if (unplacedBets[index].IsSlipValid())
						{
							totalStake += unplacedBets[index].TotalStake;
						}
					}

					// Same branching as PlaceSingleBet, but singleBetToConfirm stays null, so a
					// later confirm places every pending slip.
					if (totalStake <= primaryAffiliate.AccountBalance)
					{
						if (primaryAffiliate.UsesRealMoney)
						{
							if (confirmBetSelection != null)
							{
								confirmBetSelection.SetCanvasActive(true);
								return;
							}
						}
						else
						{
							ConfirmPlaceBets();
							return;
						}
					}
					else
					{
						ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenBetSlipErrorNameHash);
					}
				}
			}
		}

		public void ButtonEvent_ClearBets()
		{
			ClearAllUnplacedBets();
		}

		public void ButtonEvent_ViewPendingSlips()
		{
			activeBetsCanvasGroup.SetCanvasActive(false);
			pendingSlipsCanvasGroup.SetCanvasActive(true);
		}

		public void ButtonEvent_ViewActiveBets()
		{
			activeBetsCanvasGroup.SetCanvasActive(true);
			pendingSlipsCanvasGroup.SetCanvasActive(false);
		}

		public void ButtonEvent_RealMoneyBetConfirm()
		{
			// A null singleBetToConfirm means ButtonEvent_PlaceBets opened the panel, so all
			// pending slips are placed. In both cases the stored slip is cleared and the panel
			// closed.
			if (singleBetToConfirm == null)
			{
				ConfirmPlaceBets();
			}
			else
			{
				ConfirmPlaceSingleBet(singleBetToConfirm);
			}

			singleBetToConfirm = null;

			if (confirmBetSelection != null)
			{
				confirmBetSelection.SetCanvasActive(false);
			}
		}

		public void ButtonEvent_RealMoneyBetCancel()
		{
			// Cancelling leaves every slip pending.
			singleBetToConfirm = null;

			if (confirmBetSelection != null)
			{
				confirmBetSelection.SetCanvasActive(false);
			}
		}
		#endregion
	}
}
