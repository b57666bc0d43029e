/*
 * Shows the odds for one bet type of the parent summary's active race horse, flashes the odds text
 * when the value changes, and passes clicks to the parent as a straight-bet toggle.
 * RefreshOddsDisplay reads the horse's entry and bookmaker odds, decides hasOdds, updates the text
 * and canvases, starts a flash when the shown value changes, then reapplies button
 * interactability. bettingOpen, hasOdds, lastDisplayedOdds and flashCoroutine are shared between
 * these methods. Awake calls ResetOdds, which clears that state and hides every change indicator
 * before the first refresh.
 */
using Briteto;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using Briteto.VELNETIX;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class UIHorseSummaryBetButtonUpdated : BritetoBehaviour
    {
        [Header("Display Configuration")]
        [SerializeField] private BetType displayingbetType = BetType.Win;

        [Header("OddsDisplay")]
        [SerializeField] private CanvasGroup oddsDisplayCanvas;
        [SerializeField] private BritetoTextMeshProAddOn oddsDisplayText;
        [SerializeField] private CanvasGroup unknownOddsDisplayCanvas;

        [Header("Selected States")]
        [SerializeField] private ToggleButtonGraphic selectedToggle;
        [SerializeField] private CanvasGroup unknownOddsFillCanvas;

        [Header("Scene Objects")]
        [SerializeField] private UIHorseSummaryUpdated parentHorseSummary;
        [SerializeField] private Button createBetButton;

        /// <summary>
        /// Change indicators, all optional since every use is null-checked; each flash makes at
        /// most one of them visible, chosen by the trend value.
        /// </summary>
        [SerializeField] private CanvasGroup oddsIncreasedChangeCanvas;
        [SerializeField] private CanvasGroup trendingOddsIncreasedChangeCanvas;
        [SerializeField] private CanvasGroup oddsDecreasedChangeCanvas;
        [SerializeField] private CanvasGroup trendingOddsDecreasedChangeCanvas;

        /// <summary>
        /// Non-null only while a flash runs; cleared by the transition's completion callback or by
        /// StopFlashCoroutine.
        /// </summary>
        private Coroutine flashCoroutine = null;

        private bool bettingOpen = false;
        private bool hasOdds = false;
        /// <summary>
        /// Compared on each refresh to detect a change; 0 marks that the not-applicable text was
        /// last shown.
        /// </summary>
        private float lastDisplayedOdds = 0;

        public BetType DisplayingbetType => displayingbetType;

        protected override void Awake()
        {
            base.Awake();

            // parentHorseSummary must already be assigned, because the refresh dereferences it
            // without a check.
            ResetOdds();
        }

        public void SetInteractable(bool interactable)
        {
            bettingOpen = interactable;
            if (null != createBetButton)
            {
                // Both flags are needed: betting open but no odds still leaves the button
                // disabled.
                createBetButton.interactable = bettingOpen && hasOdds;
            }
        }

        private void StopFlashCoroutine()
        {
            if (flashCoroutine != null)
            {
                TransitionManager.StopTransition(flashCoroutine);
                // Stopping mid-transition would leave a partial green or red tint, so the colour
                // is forced back to white.
                oddsDisplayText.TextComponent.color = Color.white;
            }
            flashCoroutine = null;
        }

        public void ResetOdds()
        {
            hasOdds = false;
            // The button stays disabled after a reset until SetInteractable(true) is called again.
            bettingOpen = false;
            StopFlashCoroutine();

            if (null != oddsIncreasedChangeCanvas)
            {
                oddsIncreasedChangeCanvas.SetCanvasActive(false);
            }

            if (null != trendingOddsIncreasedChangeCanvas)
            {
                trendingOddsIncreasedChangeCanvas.SetCanvasActive(false);
            }

            if (null != oddsDecreasedChangeCanvas)
            {
                oddsDecreasedChangeCanvas.SetCanvasActive(false);
            }

            if (null != trendingOddsDecreasedChangeCanvas)
            {
                trendingOddsDecreasedChangeCanvas.SetCanvasActive(false);
            }

            RefreshOddsDisplay();
        }

        public void RefreshOddsDisplay()
        {
            RaceHorse raceHorse = parentHorseSummary.ActiveRaceHorse;
            if (raceHorse != null)
            {
                BetType betType = displayingbetType;
                // Stays -1 when the bookmaker offers no matching pool, so hasOdds remains false.
                float odds = -1.0f;
                EntryOdds entryInformation = raceHorse.EntryOdds;
                BookmakerRaceOdds bookmakerInformation = raceHorse.BookmakerOdds;

                hasOdds = false;
                if (entryInformation != null && bookmakerInformation != null)
                {
                    OddPools correctOddPool = betType.ToOddPool();
                    // Bitwise test that this bet type's pool flag is among the available pools.
                    if ((bookmakerInformation.AvaliableOddPools & correctOddPool) != 0)
                    {
                        odds = entryInformation.GetOddsForPool(correctOddPool);
                        hasOdds = odds > 0;

                        if (bookmakerInformation.IsFixedOdds())
                        {
                            // Fixed odds need both a positive price and open betting.
                            hasOdds &= bookmakerInformation.BettingOpen;
                        }
                        else
                        {
                            // For other pools, open betting alone is enough: odds 0 with betting
                            // open gives hasOdds true and the text "-".
                            hasOdds |= bookmakerInformation.BettingOpen;
                        }
                    }
                }

                if (hasOdds)
                {
                    if (odds > 0 || null == oddsDisplayCanvas) //intermediate state odds can go from X.XX to 0 with progressive pools.
                    {
                        oddsDisplayText.ShouldLocalise = false;
                        // "0.0#" keeps one or two decimals: 3.456 shows "3.46", 5 shows "5.0".
                        oddsDisplayText.SetText(odds <= 0 ? "-" : odds.ToString("0.0#"));
                    }
                    if (null != oddsDisplayCanvas)
                    {
                        oddsDisplayCanvas.SetCanvasVisible(odds > 0);
                    }
                    if (null != unknownOddsDisplayCanvas)
                    {
                        unknownOddsDisplayCanvas.SetCanvasVisible(odds <= 0);
                    }

                    // Flashes only for a positive value that differs, e.g. 3.0 to 3.5 flashes
                    // using the entry's trend; a drop to 0 updates lastDisplayedOdds without a
                    // flash.
                    if (lastDisplayedOdds != odds && odds > 0)
                    {
                        StartBackgroundFlash(entryInformation.OddTrends);
                    }
                    lastDisplayedOdds = odds;
                }
                else
                {
                    oddsDisplayText.ShouldLocalise = true;
                    oddsDisplayText.SetText("ui_NotApplicable");
                    if (null != oddsDisplayCanvas)
                    {
                        oddsDisplayCanvas.SetCanvasVisible(true);
                    }
                    if (null != unknownOddsDisplayCanvas)
                    {
                        unknownOddsDisplayCanvas.SetCanvasVisible(false);
                    }
                    // Moving from a shown value to not-applicable calls the flash with trend 0,
                    // which only hides the indicators and starts no colour transition.
                    if (lastDisplayedOdds != 0.0f)
                    {
                        StartBackgroundFlash();
                    }
                    lastDisplayedOdds = 0;
                }

                // Reapplies the stored bettingOpen against the newly computed hasOdds.
                SetInteractable(bettingOpen);
            }
            else
            {
                // With no horse, only the text changes; canvases, hasOdds and the button keep
                // their previous state.
                StopFlashCoroutine();

                oddsDisplayText.SetText("ui_NotApplicable");
                oddsDisplayText.ShouldLocalise = true;
            }
        }

        private void StartBackgroundFlash(float oddsTrends = 0.0f)
        {
            StopFlashCoroutine();

            const float FLASH_DURATION = 1.5f;
            if (null != oddsIncreasedChangeCanvas)
            {
                oddsIncreasedChangeCanvas.SetCanvasVisible(false);
            }
            if (null != oddsDecreasedChangeCanvas)
            {
                oddsDecreasedChangeCanvas.SetCanvasVisible(false);
            }
            if (null != trendingOddsIncreasedChangeCanvas)
            {
                trendingOddsIncreasedChangeCanvas.SetCanvasVisible(false);
            }
            if (null != trendingOddsDecreasedChangeCanvas)
            {
                trendingOddsDecreasedChangeCanvas.SetCanvasVisible(false);
            }

            CanvasGroup oddsTrendsCanvasGroup = null;
            // Trend 1 picks increased, above 1 trending increased, -1 decreased, below -1 trending
            // decreased; anything else, such as 0 or 0.5, picks nothing and starts no flash.
            if (oddsTrends == 1)
            {
                oddsTrendsCanvasGroup = oddsIncreasedChangeCanvas;
            }
            else if (oddsTrends > 1)
            {
                oddsTrendsCanvasGroup = trendingOddsIncreasedChangeCanvas;
            }
            else if (oddsTrends == -1)
            {
                oddsTrendsCanvasGroup = oddsDecreasedChangeCanvas;
            }
            else if (oddsTrends < -1)
            {
                oddsTrendsCanvasGroup = trendingOddsDecreasedChangeCanvas;
            }

            if (null != oddsTrendsCanvasGroup)
            {
                // The chosen indicator stays fully visible after the flash ends, until the next
                // flash or reset hides it.
                oddsTrendsCanvasGroup.alpha = 1.0f;
                // Any positive trend flashes green and any negative trend flashes red.
                Color flashColor = oddsTrends > 0 ? Color.green : Color.red;
                // Lerps the text colour from the flash colour to white over FLASH_DURATION; the
                // callback clears the handle so a later StopFlashCoroutine does not reset the
                // colour again.
                flashCoroutine = TransitionManager.StartTransition(lerp =>
                {
                    oddsDisplayText.TextComponent.color = Color.Lerp(flashColor, Color.white, (float)lerp);
                }, new object[] { 0.0f, 0.0f, 1.0f }, FLASH_DURATION, TransitionManager.TransitionSmooth, 1, 0.0f, () =>
                {
                    flashCoroutine = null;
                });
            }
        }

        public void PlaceBet_OnClick()
        {
            // Subtracts one from the enum value, so a bet type with value 1 toggles index 0.
            parentHorseSummary.ToggleStraightBetSelection((int)displayingbetType - 1);
        }

        public void SetSelected(bool selected)
        {
            if(selected)
            {
                selectedToggle.SetButtonActive(0);
            }
            else
            {
                selectedToggle.SetButtonInactive(0);
            }
            // Neither selectedToggle nor unknownOddsFillCanvas is null-checked here, so both must
            // be assigned before selection is changed.
            unknownOddsFillCanvas.SetCanvasVisible(selected);
        }
    }
}
