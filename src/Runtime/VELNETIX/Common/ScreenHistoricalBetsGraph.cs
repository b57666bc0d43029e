/*
 * Gathers every bet from every affiliate into playerBetsList and drives the historical bets views
 * from it: the bar graph through ScreenRacing, the per-venue hit-rate chart and the graph
 * configuration controls. ClearGraphs reverses this by hiding and dropping pooled bar graphs and
 * destroying the hit-rate rows.
 */
using System.Collections.Generic;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class ScreenHistoricalBetsGraph : BritetoBehaviour
    {
        [HideInInspector]
        public List<PlayerBets> playerBetsList = new List<PlayerBets>();

        [SerializeField]
        private HistoricalBetsHitRate historicalBetsHitRate;
        [SerializeField]
        private ScreenHistoricalBets historicalBets;
        [SerializeField]
        private HistoricalBetsGraphConfiguration graphConfiguration;

        private GraphManager graphManager;
        public BritetoTextMeshProAddOn BarGraphModeText;

        public Transform contentTransform;
        public GraphManager.BarGraphMode BarGraphMode;

        public MonoBehaviour MonoBehaviour => this;

        public void CreateGraphs()
        {

            // The same list object is cleared and refilled, so HistoricalBetsGraphConfiguration,
            // which holds a reference to it, sees the new bets.
            playerBetsList.Clear();
            graphManager = GraphManager.Instance;

            // Get all bets from all affiliates
            AffiliateManager affiliateManager = AffiliateManager.Instance;
            if (affiliateManager != null)
            {
                for (int i = 0; i < affiliateManager.GetAffiliateCount(); i++)
                {
                    Affiliate affiliate = affiliateManager.GetAffiliateByIndex(i);
                    for (int j = 0; j < affiliate.GetBetCount(); j++)
                    {
                        playerBetsList.Add(affiliate.GetBetByIndex(j));
                    }
                }
            }

            ScreenRacing.Instance.ShowBetGraph(playerBetsList, graphConfiguration.DayInterval, historicalBets.CurrentTrackName);

            if (historicalBetsHitRate != null)
            {
                // Zeroes the existing rows' counts first so the bets are not added on top of the
                // previous run's totals.
                historicalBetsHitRate.Reset();
                historicalBetsHitRate.UpdateTrackField(playerBetsList.ToArray());
            }

            // Runs last because it reads this list to fill the track dropdown.
            graphConfiguration.InitialiseData();
        }

        public void ClearGraphs()
        {
            GraphManager graphManager = GraphManager.Instance;
            for (int i = 0; i < GraphManager.Instance.BarGraphPool.Count; i++)
            {
                // Pooled bar graphs are hidden before the pool is emptied.
                graphManager.BarGraphPool[i].SetActive(false);
            }

            if (graphManager != null)
            {
                graphManager.BarGraphPool.Clear();
                graphManager.ClearHistoricBetsGraph();
            }

            if (historicalBetsHitRate != null)
            {
                historicalBetsHitRate.ClearData();
            }
        }
    }
}
