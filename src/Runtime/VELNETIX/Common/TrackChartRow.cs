/*
 * Displays one row of the hit-rate chart: a venue name, a wins/bets label and a bar whose right
 * anchor animates to a weight. HistoricalBetsHitRate writes NumberOfBets, NumberOfWins and
 * TotalWinnings directly, then calls SetData with the row's weight.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class TrackChartRow : BritetoBehaviour
    {
        [Header("Configuration")]
        [SerializeField]
        private Color activeColor = Color.white;
        [SerializeField]
        private Color noDataColor = Color.white;

        [Header("SceneObjects")]
        [SerializeField]
        private BritetoTextMeshProAddOn trackNameText;
        [SerializeField]
        private BritetoTextMeshProAddOn trackWinNumberText;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private RectTransform winPercentageTransform;

        [SerializeField]
        private TouchAndHold TrackNameToolTip;

        public PlayerBets BettingResults;

        /// <summary>
        /// Bar width, as a fraction of the row, used for a weight of zero and after ResetGraph.
        /// </summary>
        private const float percentMinRange = 0.25f;

        public float TotalWinnings;
        public int NumberOfWins;
        public int NumberOfBets;

        private Coroutine transitionRoutine;

        protected override void Awake()
        {
            ResetGraph();
        }

        protected override void OnDestroy()
        {
            BettingResults = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Reset default properties 
        /// </summary>
        public void ResetGraph()
        {
            // Only the x of anchorMax changes; y is kept.
            winPercentageTransform.anchorMax = new Vector2(percentMinRange, winPercentageTransform.anchorMax.y);
            NumberOfWins = 0;
            NumberOfBets = 0;
        }

        public void SetPlayerBets(PlayerBets playerBets) 
        {
            BettingResults = playerBets;
        }

        /// <summary>
        /// Give references to data and set current weightings
        /// </summary>
        /// <param name="playerBets"></param>
        /// <param name="winPercent"></param>
        public void SetData(PlayerBets playerBets, float winPercent, int numberOfWins)
        {
            Color textColor = Color.white;

            BettingResults = playerBets;

            if(textColor.a == 0f)
            {
                textColor = Color.white;
            }
            RefreshColors();

            TrackNameToolTip.SetHelpTextString(playerBets.VenueName);

            trackNameText.SetText(playerBets.VenueName);

            // Shows the passed win count over the row's own NumberOfBets, such as "3/4".
            trackWinNumberText.SetText(string.Format("{0}/{1}", numberOfWins.ToString(), NumberOfBets.ToString()));

            // Maps a weight of 0 to 0.25 and a weight of 1 to 1; a weight of 0.5 gives 0.625.
            float winAnchor = (winPercent * 0.75f) + percentMinRange;

            if(transitionRoutine != null)
            {
                // Stops a running animation so two animations never write the anchor at once.
                TransitionManager.StopTransition(transitionRoutine);
            }

            // Animates anchorMax.x from its current value to winAnchor over one second with
            // smoothing.
            transitionRoutine = TransitionManager.StartTransition((newAnchorMax) =>
            {
                Vector2 newAnchor = new Vector2((float)newAnchorMax, winPercentageTransform.anchorMax.y);
                winPercentageTransform.anchorMax = newAnchor;

            }, new object[] { winPercentageTransform.anchorMax.x, winAnchor }, 1f, TransitionManager.TransitionSmooth);
        }

        private void RefreshColors()
        {
            // Dark row if already selected
            if (backgroundImage != null)
            {
                    // Whenever an image is assigned, it takes activeColor.
                    backgroundImage.color = activeColor;
            }
        }
    }
}
