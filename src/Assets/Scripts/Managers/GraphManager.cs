/*
 * Builds and refreshes the statistics charts on the graphs screens: pie charts made on demand,
 * line charts of a horse's past form, and a bar chart of betting profit grouped by day or month.
 * Line charts are kept in LineGraphPool with their horse at the same index in LineGraphHorsePool.
 * Both vertical axes of every pooled chart share one range, which GetMinMaxOfCurrentGraphs
 * computes before RePopulateHorseFormGraph applies it. The bar chart path starts in
 * CreateBarGraph, which builds the x-axis labels in SetBarGraphXAxis and then sums each bet's
 * gross profit into a bucket in RePopulateHistoricalBetsGraph. UpdateBarGraphValues then pushes
 * the points, widens the cached profit extremes and sets a y axis centred on zero. Bucket flags,
 * sums and extremes persist between calls, so ClearHistoricBetsGraph has to run before a fresh
 * build or the new bets add onto the old sums.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Briteto.ContentLibrary.LocalisationModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// This script handles the instantiation, update, and statistics plotting of both bar graph of pie graph prefabs that
    /// make up the statistics graph. It uses an object pool that allows different form graphs to become active or in-active
    /// when the user changes the horse and axes.
    /// </summary>
    public class GraphManager : Singleton<GraphManager>
    {
        /// <summary>
        /// This is the object pool that stores the bar graph prefab.
        /// </summary>
        public List<GameObject> BarGraphPool = new List<GameObject>();

        /// <summary>
        /// This is the object pool that stores the line graph prefab.
        /// </summary>
        public List<GameObject> LineGraphPool = new List<GameObject>();

        /// <summary>
        /// This is the object pool that stores the associated <see cref="RaceHorse"/> instances.
        /// </summary>
        public List<RaceHorse> LineGraphHorsePool = new List<RaceHorse>();

        /// <summary>
        /// This is the object pool that stores the associated <see cref="PlayerBets"/> instances.
        /// </summary>
        public List<PlayerBets> BarGraphBetsPool = new List<PlayerBets>();

        /// <summary>
        /// This stores the Prefab of the Bar Graph.
        /// </summary>
        [SerializeField] private GameObject BarGraphPrefab;

        /// <summary>
        /// This stores the Prefab of the Line Graph.
        /// </summary>
        [SerializeField] private GameObject LineGraphPrefab;

        /// <summary>
        /// This stores the Prefab of the Pie Graph.
        /// </summary>
        [SerializeField] private GameObject PieGraphPrefab;

        /// <summary>
        /// String representation of the format for the Bar Graph
        /// </summary>
        public string BarGraphFormat = string.Empty;

        /// <summary>
        /// Enumeration for the two types of bar graphs.
        /// </summary>
        public enum BarGraphMode
        {
            /// <summary>
            /// Ten day-based buckets, labelled from dayLabels.
            /// </summary>
            DAYS,
            MONTHS,
            /// <summary>
            /// Number of real modes; no switch below handles it, so selecting it produces no labels
            /// and no bars.
            /// </summary>
            COUNT
        }

        /// <summary>
        /// Enumeration for the kinds of form data that can be plotted on a line graph axis.
        /// </summary>
        public enum GraphDataType
        {
            /// <summary>
            /// Run time in minutes, from CalculatedRunTimeInSeconds divided by 60.
            /// </summary>
            TIME,
            WEIGHT,
            FPOS,
            FIELD,
            DIST,
            BARRIER,
            /// <summary>
            /// The axis shows nothing: no points are plotted for it and its title is blank.
            /// </summary>
            NONE,
            COUNT
        }

        [Header("BarGraph")]
        private DateTime startDateRange = DateTime.MinValue;
        /// <summary>
        /// startDateRange and endDateRange both equal to DateTime.MinValue means no custom range,
        /// and the day axis then counts back from today; SetDateRange sets both.
        /// </summary>
        private DateTime endDateRange = DateTime.MinValue;
        /// <summary>
        /// Running extremes of the summed bar values. They start at opposite ends of the float
        /// range so the first value replaces both, and they only widen until ClearHistoricBetsGraph
        /// resets them.
        /// </summary>
        private float barGraphMaxValueCache = float.MinValue;
        private float barGraphMinValueCache = float.MaxValue;

        /// <summary>
        /// Series that holds the bar points; SetSeriesColors waits on its node count, so
        /// RePopulateHistoricalBetsGraph must assign it before colouring starts.
        /// </summary>
        private WMG_Series barGraphSeries;
        private WMG_Series barGraphSeries1;
        private WMG_Series barGraphSeries2;

        private WMG_Axis_Graph currentLineGraph;
        /// <summary>
        /// Set by RePopulateHistoricalBetsGraph only when it receives a non-null bet list;
        /// CreateBarGraph and CreateHistoricalBetsGraph use it after that step.
        /// </summary>
        private WMG_Axis_Graph currentBarGraph;

        /// <summary>
        /// Looked up lazily from ScreenManager on first use; its AxisButtons decide which
        /// GraphDataType each vertical axis shows.
        /// </summary>
        private ScreenGraphs screenGraphs;
        /// <summary>
        /// Supplies BarGraphMode, which both SetBarGraphXAxis and RePopulateHistoricalBetsGraph
        /// read, so labels and bucketing within one build depend on it staying the same between
        /// those calls.
        /// </summary>
        [SerializeField] private ScreenHistoricalBetsGraph screenHistoricalBetsGraph;
        /// <summary>
        /// Bar graph instance shared across CreateBarGraph calls; it is created only when
        /// BarGraphPool is empty.
        /// </summary>
        private GameObject graph;

        /// <summary>
        /// Bar points as (bucket index, summed gross profit), at most one per bucket, in the order
        /// buckets were first hit rather than in bucket order.
        /// </summary>
        private List<Vector2> axisValues;

        /// <summary>
        /// Point list of the current bar series, captured in RePopulateHistoricalBetsGraph and
        /// written in UpdateBarGraphValues, so those two must run in that order.
        /// </summary>
        private WMG_List<Vector2> listAxis1;

        /// <summary>
        /// Ten bucket start dates as dd/MM/yyyy, filled by SetBarGraphXAxis and parsed back during
        /// bucketing; the array length fixes the number of day buckets.
        /// </summary>
        private string[] dayLabels = new string[10];
        /// <summary>
        /// Abbreviated names of the last twelve months, oldest first; bets are matched by name
        /// alone, so the year is not compared.
        /// </summary>
        private string[] monthLabels = new string[12];
        /// <summary>
        /// Per-bucket flags that mark whether axisValues already has a point for that bucket, so
        /// later bets add to it instead of adding a duplicate.
        /// </summary>
        private bool[] daysAddedToGraph = new bool[10];
        private bool[] monthsAddedToGraph = new bool[12];

        private WMG_Axis yAxis;
        private WMG_Axis xAxis;

        /// <summary>
        /// Shared vertical range for the first axis of every line graph, computed by
        /// GetMinMaxOfCurrentGraphs.
        /// </summary>
        private float axis1Min = float.MaxValue;
        private float axis1Max = -float.MaxValue;

        /// <summary>
        /// Shared range for the second axis (yAxis2), computed the same way.
        /// </summary>
        private float axis2Min = float.MaxValue;
        private float axis2Max = -float.MaxValue;

        /// <summary>
        /// Scratch value holding the current bet's gross profit while it is being bucketed.
        /// </summary>
        private float grossProfit;

        /// <summary>
        /// This method is used to instantiate a prefab pie graph on the <see cref="ScreenGraphs"/> and is called to initially present
        /// a pie graph on the screen.
        /// </summary>
        /// <param name="parent">The parent of the pie graph</param>
        /// <param name="sliceValues">Represents the slice values of the pie graph typically corresponding to a wins percentage</param>
        /// <param name="sliceLabels">Represents the labels that will appear below the pie graph.</param>
        /// <param name="sliceColors">Represents the colors for the slices in the pie graph.</param>
        /// <param name="createLabel">If true, the legend will be hidden on the pie graph and vice versa.</param>
        /// <param name="animationDuration">The desired time that the graph will take to be generated.</param>
        public WMG_Pie_Graph CreatePieGraph(Transform parent, float[] sliceValues, string[] sliceLabels, Color[] sliceColors, bool createLabel, float animationDuration = .5f)
        {
            // A new instance on each call; pie graphs are not pooled, so the caller keeps the
            // returned component and passes it to UpdatePieGraph later.
            GameObject graph = Instantiate(PieGraphPrefab);
            WMG_Pie_Graph pieGraph = graph.GetComponent<WMG_Pie_Graph>();
            pieGraph.Init();

            // The lists may be absent after Init, so each is created before SetList replaces its
            // contents with the given array.
            if (pieGraph.sliceValues == null)
            {
                pieGraph.sliceValues = new WMG_List<float>();
            }

            pieGraph.sliceValues.SetList(sliceValues);

            if (pieGraph.sliceLabels == null)
            {
                pieGraph.sliceLabels = new WMG_List<string>();
            }

            pieGraph.sliceLabels.SetList(sliceLabels);

            if (pieGraph.sliceColors == null)
            {
                pieGraph.sliceColors = new WMG_List<Color>();
            }

            pieGraph.sliceColors.SetList(sliceColors);

            pieGraph.animationDuration = animationDuration;
            pieGraph.legend.hideLegend = createLabel;
            // No sorting keeps slice i aligned with label i and colour i as passed in.
            pieGraph.sortBy = WMG_Pie_Graph.sortMethod.None;
            pieGraph.Refresh();

            // Passing false keeps the prefab's local layout values under the new parent; a zero
            // anchoredPosition places it on its anchor.
            graph.transform.SetParent(parent, false);
            graph.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            return pieGraph;
        }

        /// <summary>
        /// Updates the pie graph with the desired slice values, labels and colors
        /// </summary>
        /// <param name="pieGraph">The desired pie graph</param>
        /// <param name="sliceValues">Represents the slice values of the pie graph typically corresponding to a wins percentage</param>
        /// <param name="sliceLabels">Represents the labels that will appear below the pie graph.</param>
        /// <param name="sliceColors">Represents the colors for the slices in the pie graph.</param>
        public void UpdatePieGraph(WMG_Pie_Graph pieGraph, float[] sliceValues, string[] sliceLabels, Color[] sliceColors)
        {
            // Only the data lists change here; animation duration, legend visibility and sorting
            // stay as CreatePieGraph set them.
            if (pieGraph.sliceValues == null)
            {
                pieGraph.sliceValues = new WMG_List<float>();
            }

            pieGraph.sliceValues.SetList(sliceValues);

            if (pieGraph.sliceLabels == null)
            {
                pieGraph.sliceLabels = new WMG_List<string>();
            }

            pieGraph.sliceLabels.SetList(sliceLabels);

            if (pieGraph.sliceColors == null)
            {
                pieGraph.sliceColors = new WMG_List<Color>();
            }

            pieGraph.sliceColors.SetList(sliceColors);

            pieGraph.Refresh();
        }

        /// <summary>
        /// This method is used to instantiate a prefab line graph on the <see cref="ScreenGraphs"/> and is called to initially present
        /// a line graph on the screen.
        /// </summary>
        /// <param name="parent">The parent of the line graph</param>
        /// <param name="horse"><see cref="RaceHorse"/> The horse object that the statistics are being generated for.</param>  
        public IEnumerator CreateLineGraph(Transform parent, RaceHorse horse)
        {
            // Each call makes a new line graph and adds it to the pools; no inactive pooled graph
            // is reused.
            GameObject graph = Instantiate(LineGraphPrefab);

            WMG_Axis_Graph lineGraph = graph.GetComponent<WMG_Axis_Graph>();
            lineGraph.Init();

            // Populated before the frame wait using whatever axis ranges are cached now;
            // CreateHorseFormGraph recomputes the ranges and repopulates every graph afterwards.
            RePopulateHorseFormGraph(lineGraph, horse);

            lineGraph.resizeEnabled = true;
            // Waiting until the end of the frame lets layout size the new graph before Refresh
            // redraws it with resizeEnabled on.
            yield return new WaitForEndOfFrame();
            lineGraph.Refresh();

            // Parented to the manager first with scale reset to one, then moved under the
            // requested parent.
            graph.transform.SetParent(transform, false);
            graph.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            graph.transform.localScale = Vector3.one;

            currentLineGraph = lineGraph;
            // currentLineGraph always refers to the most recently created line graph.
            currentLineGraph.transform.SetParent(parent, false);

            // Both pools are appended together so index i in each refers to the same graph and
            // horse.
            LineGraphPool.Add(graph);
            LineGraphHorsePool.Add(horse);
        }

        /// <summary>
        /// Divides the event time by the position; any position below 1 returns the time unchanged.
        /// For example, eventTime 120 with position 3 gives 40, and with position 0 gives 120.
        /// </summary>
        private float GetHorseTime(float eventTime, int position)
        {
            if (1 > position)
            {
                return eventTime;
            }

            return eventTime / position;
        }

        /// <summary>
        /// Adds a line graph for the horse, resizes the scroll content and scrolls the panel. It
        /// then recalculates the shared axis ranges so every pooled graph, the new one included, is
        /// redrawn on the same scale.
        /// </summary>
        public IEnumerator CreateHorseFormGraph(Transform parent, RaceHorse horse)
        {
            List<Vector2> TimeValues = new List<Vector2>();
            List<Vector2> DistanceValues = new List<Vector2>();

            int runCount = horse.Form == null ? 0 : horse.Form.Length;

            for (int i = 0, k = 0; k < runCount && i < 16; k++)
            {
                var entry = horse.Form[k];

                var time = entry.CalculatedRunTimeInSeconds;

                if (0 < time && !float.IsPositiveInfinity(time))
                {
                    TimeValues.Add(new Vector2(k, time / 60));
                    DistanceValues.Add(new Vector2(k, entry.Distance.GetDistance(DistanceUnits.Metres)));
                    i++;
                }
            }

            // Line Graph
            yield return StartCoroutine(CreateLineGraph(parent, horse));

            // Resize the layout to fit
            ScreenManager.GetScreen<ScreenGraphs>().GetComponentInChildren<EasyLayoutHelper>().ResizeContent();

            // Started without waiting, so the scroll animation runs alongside the range
            // recalculation below.
            StartCoroutine(ScrollGraphPanel());

            // The ranges now include the new horse, since CreateLineGraph has already added it to
            // LineGraphHorsePool.
            GetMinMaxOfCurrentGraphs();

            RePopulateAllGraphs();
        }

        /// <summary>
        /// Populates the given line graph with the form of the given horse on the selected axes, or hides the graph
        /// when no horse is given.
        /// </summary>
        public void RePopulateHorseFormGraph(WMG_Axis_Graph graph, RaceHorse horse)
        {
            // Fetched once and then cached; the AxisButtons on this screen decide what each axis
            // plots.
            if (screenGraphs == null)
            {
                screenGraphs = ScreenManager.GetScreen<ScreenGraphs>();
            }

            // A null horse only hides the graph; its old points and title stay in place.
            if (horse == null)
            {
                graph.gameObject.SetActive(false);
                return;
            }

            graph.gameObject.SetActive(true);

            // Series 0 feeds the first vertical axis and series 1 the second. Both are cleared
            // first, so an axis with no valid points ends up empty.
            var tempListAxis1 = graph.lineSeries[0].GetComponent<WMG_Series>().pointValues;
            var tempListAxis2 = graph.lineSeries[1].GetComponent<WMG_Series>().pointValues;

            tempListAxis1.Clear();
            tempListAxis2.Clear();

            // One list per axis, indexed by AxisButtons position, so AxisButtons must have at most
            // two entries.
            List<Vector2>[] values = new List<Vector2>[2]
            {
                new List<Vector2>(),
                new List<Vector2>(),
            };

            if (horse.Form != null && horse.Form.Length != 0)
            {
                int length = horse.Form.Length;

                // k walks every form entry and is used as the x value, so skipped entries leave
                // gaps on the x axis. i counts accepted values across both axes, NONE axes
                // included, and the walk stops once it reaches 32; with two plotting axes that is
                // about sixteen races.
                for (int i = 0, k = 0; k < length && i < 32; k++)
                {
                    HorseForm entry = horse.Form[k];

                    for (int j = 0; j < screenGraphs.AxisButtons.Length; j++)
                    {
                        GraphDataType graphDataType = screenGraphs.AxisButtons[j].graphDataType;

                        switch (graphDataType)
                        {
                            case GraphDataType.TIME:
                                var time = entry.CalculatedRunTimeInSeconds;

                                // Zero, negative or infinite run times are skipped. The continue
                                // moves on to the next axis button, not the next form entry.
                                if (0 >= time || float.IsPositiveInfinity(time))
                                {
                                    continue;
                                }

                                // Seconds to minutes; for example, 95 seconds is plotted as about
                                // 1.58.
                                values[j].Add(new Vector2(k, time / 60));
                                i++;
                                break;
                            case GraphDataType.BARRIER:
                                values[j].Add(new Vector2(k, entry.BarrierNumber));
                                i++;
                                break;
                            case GraphDataType.DIST:
                                values[j].Add(new Vector2(k, entry.Distance.GetDistance(DistanceUnits.Metres)));
                                i++;
                                break;
                            case GraphDataType.FIELD:
                                values[j].Add(new Vector2(k, entry.Starters));
                                i++;
                                break;
                            case GraphDataType.FPOS:
                                // A missing finish position is plotted as 0.
                                values[j].Add(new Vector2(k, entry.Positions.FinishPos.GetValueOrDefault()));
                                i++;
                                break;
                            case GraphDataType.WEIGHT:
                                values[j].Add(new Vector2(k, entry.WeightCarried));
                                i++;
                                break;
                            // NONE adds no point but still counts towards the 32 limit.
                            case GraphDataType.NONE:
                                i++;
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Add the points to the graph.
                if (values[0].Count > 0)
                {
                    // SetList runs only when there are points; otherwise the list cleared above
                    // stays empty.
                    tempListAxis1.SetList(values[0]);
                }

                if (values[1].Count > 0)
                {
                    tempListAxis2.SetList(values[1]);
                }

                // The ranges come from GetMinMaxOfCurrentGraphs so all horses share one scale; if
                // no value was found, they are still at the extremes set when they were reset.
                graph.yAxis.AxisMinValue = axis1Min;
                graph.yAxis.AxisMaxValue = axis1Max;

                if (graph.yAxis2 != null)
                {
                    graph.yAxis2.AxisMinValue = axis2Min;
                    graph.yAxis2.AxisMaxValue = axis2Max;
                }

                // Set the Graph's properties
                for (int i = 0; i < screenGraphs.AxisButtons.Length; i++)
                {
                    WMG_Axis axis = null;

                    if (i == 0)
                    {
                        axis = graph.yAxis;
                    }
                    else if (graph.yAxis2 != null)
                    {
                        axis = graph.yAxis2;
                    }

                    // Five ticks by default; some cases below set the count again or change it.
                    axis.AxisNumTicks = 5;

                    // Auto grow and shrink are turned off so this graph's own data cannot change
                    // the shared range set above.
                    axis.MaxAutoGrow = false;
                    axis.MinAutoGrow = false;
                    axis.MinAutoShrink = false;
                    axis.MaxAutoShrink = false;

                    GraphDataType graphDataType = screenGraphs.AxisButtons[i].graphDataType;

                    switch (graphDataType)
                    {
                        case GraphDataType.TIME:
                            axis.AxisTitleString = LocalisationManager.Parse("ui_Header_Time ") + string.Format("({0})", "timeUnit_minute_medium");
                            // One decimal place, since run times in minutes are fractional.
                            axis.numDecimalsAxisLabels = 1;
                            break;
                        case GraphDataType.BARRIER:
                            axis.AxisTitleString = LocalisationManager.Parse("ui_SortBy_BarrierNo ") + "#";
                            axis.numDecimalsAxisLabels = 0;
                            axis.AxisNumTicks = 5;
                            break;
                        case GraphDataType.DIST:
                            axis.AxisTitleString = LocalisationManager.Parse("ui_MeetingInformation_Distance ") + string.Format("({0})", "distance_metres_short");
                            axis.numDecimalsAxisLabels = 0;
                            axis.AxisNumTicks = 5;
                            break;
                        case GraphDataType.FIELD:
                            axis.AxisTitleString = LocalisationManager.Parse("ui_SortBy_FieldSize") + "(#)";
                            axis.numDecimalsAxisLabels = 0;
                            axis.AxisNumTicks = 5;
                            break;
                        case GraphDataType.FPOS:
                            axis.AxisTitleString = LocalisationManager.Parse("ui_SortBy_FinishPosition");
                            axis.numDecimalsAxisLabels = 0;
                            axis.AxisNumTicks = 5;
                            break;
                        case GraphDataType.WEIGHT:
                            axis.AxisTitleString = LocalisationManager.Parse("ui_SortBy_Weight") + string.Format("({0})", "weight_kilograms");
                            axis.numDecimalsAxisLabels = 1;
                            // Weight uses six ticks and one decimal place.
                            axis.AxisNumTicks = 6;
                            break;
                        case GraphDataType.NONE:
                            axis.AxisTitleString = "";
                            break;
                        default:
                            break;
                    }
                }
            }

            // The title is set even when the horse has no form; with a program number it reads
            // like "3 - " followed by the name.
            if (string.IsNullOrEmpty(horse.ProgramNumber))
            {
                graph.graphTitleString = horse.Name;
            }
            else
            {
                graph.graphTitleString = horse.ProgramNumber + " - " + horse.Name;
            }
        }

        /// <summary>
        /// Calculates the minimum and maximum values the graphs currently hold on each vertical axis. This is used
        /// to calculate the max/min when scrolling through the axes.
        /// </summary>
        public void GetMinMaxOfCurrentGraphs()
        {
            if (screenGraphs == null)
            {
                screenGraphs = ScreenManager.GetScreen<ScreenGraphs>();
            }

            // Reset before scanning so the ranges reflect only horses now in the pool. If no
            // usable value is found, min stays at float.MaxValue and max at float.MinValue.
            axis1Min = float.MaxValue;
            axis1Max = float.MinValue;

            axis2Min = float.MaxValue;
            axis2Max = float.MinValue;

            for (int i = 0; i < LineGraphPool.Count; i++)
            {
                // LineGraphHorsePool is indexed using LineGraphPool's count, which relies on both
                // pools having the same length.
                if (LineGraphHorsePool[i].Form != null)
                {
                    int length = LineGraphHorsePool[i].Form.Length;

                    // Walks the entries the same way as RePopulateHorseFormGraph, with the same
                    // 32-value cap, so the range covers the entries that get plotted.
                    for (int j = 0, k = 0; k < length && j < 32; k++)
                    {
                        HorseForm entry = LineGraphHorsePool[i].Form[k];

                        for (int a = 0; a < screenGraphs.AxisButtons.Length; a++)
                        {
                            float value = 0f;
                            GraphDataType graphDataType = screenGraphs.AxisButtons[a].graphDataType;

                            switch (graphDataType)
                            {
                                case GraphDataType.TIME:
                                    var time = entry.CalculatedRunTimeInSeconds;

                                    // Skips this axis for this entry without counting it towards
                                    // the cap.
                                    if (0 >= time || float.IsPositiveInfinity(time))
                                    {
                                        continue;
                                    }

                                    value = time / 60f;
                                    j++;
                                    break;
                                case GraphDataType.BARRIER:
                                    value = entry.BarrierNumber;
                                    j++;
                                    break;
                                case GraphDataType.DIST:
                                    value = entry.Distance.GetDistance(DistanceUnits.Metres);
                                    j++;
                                    break;
                                case GraphDataType.FIELD:
                                    value = entry.Starters;
                                    j++;
                                    break;
                                case GraphDataType.FPOS:
                                    value = entry.Positions.FinishPos.GetValueOrDefault();
                                    j++;
                                    break;
                                case GraphDataType.WEIGHT:
                                    value = entry.WeightCarried;
                                    j++;
                                    // The count advances before this check, so a zero weight uses
                                    // up part of the cap but is left out of the range, while
                                    // RePopulateHorseFormGraph still plots it as 0.
                                    if (entry.WeightCarried == 0)
                                    {
                                        continue;
                                    }
                                    break;
                                case GraphDataType.NONE:
                                    // A NONE axis uses its own button index as its value, so its
                                    // range collapses to that single number.
                                    value = a;
                                    j++;
                                    break;
                                default:
                                    // Any other type leaves the range untouched.
                                    continue;
                            }

                            // Button 0 drives the first axis range; every other button index feeds
                            // the second.
                            if (a == 0)
                            {
                                axis1Min = Mathf.Min(axis1Min, value);
                                axis1Max = Mathf.Max(axis1Max, value);
                            }
                            else
                            {
                                axis2Min = Mathf.Min(axis2Min, value);
                                axis2Max = Mathf.Max(axis2Max, value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inverts the graph. 
        /// </summary>
        /// <param name="axis">int defining which axis to invert. 1 or 2.</param>
        public void InvertAxis(int axis)
        {
            // An axis value of 1 inverts each graph's first vertical axis; any other value inverts
            // yAxis2 where it exists. The change applies to every pooled line graph.
            for (int i = 0; i < LineGraphPool.Count; i++)
            {
                WMG_Axis_Graph graph = LineGraphPool[i].GetComponent<WMG_Axis_Graph>();

                if (axis == 1)
                {
                    graph.yAxis.InvertAxis();
                }
                else if (graph.yAxis2 != null)
                {
                    graph.yAxis2.InvertAxis();
                }
            }
        }

        /// <summary>
        /// Builds or reuses the bar graph, then, once that coroutine has finished, pushes the
        /// summed values and sets the y axis.
        /// </summary>
        public IEnumerator CreateHistoricalBetsGraph(Transform parent, List<PlayerBets> playerBets, int intervalOverride = 0, string trackName = "ui_HistoricalBets_AllTracks")
        {
            yield return StartCoroutine(CreateBarGraph(parent, playerBets, intervalOverride, trackName));

            // currentBarGraph is assigned during CreateBarGraph's repopulation step, which happens
            // only when the bet list is not null.
            UpdateBarGraphValues(currentBarGraph);
        }

        private IEnumerator CreateBarGraph(Transform parent, List<PlayerBets> playerBets, int intervalOverride = 0, string trackName = "ui_HistoricalBets_AllTracks")
        {
            // The bar graph is created once; later calls reuse the graph field and add it to
            // BarGraphPool again.
            if (BarGraphPool.Count < 1)
            {
                graph = Instantiate(BarGraphPrefab);
            }

            // Created lazily and otherwise kept, so earlier sums remain until
            // ClearHistoricBetsGraph clears them.
            if (axisValues == null)
            {
                axisValues = new List<Vector2>();
            }

            WMG_Axis_Graph barGraph = graph.GetComponent<WMG_Axis_Graph>();
            barGraph.Init();

            // Large landscape layouts give this graph a minimum size of 475 by 250.
            if (ScreenManager.Instance.UILayout == UILayout.LargeLandscape)
            {
                barGraph.GetComponent<LayoutElement>().minWidth = 475f;
                barGraph.GetComponent<LayoutElement>().minHeight = 250f;
            }

            BarGraphBetsPool = playerBets;
            BarGraphPool.Add(graph);

            barGraph.resizeEnabled = true;
            // One frame is allowed for layout before Refresh.
            yield return new WaitForEndOfFrame();
            barGraph.Refresh();
            // The x axis is built first because it fills dayLabels and monthLabels, which the
            // bucketing in RePopulateHistoricalBetsGraph reads.
            SetBarGraphXAxis(barGraph, intervalOverride);

            RePopulateHistoricalBetsGraph(barGraph, playerBets, intervalOverride, trackName);
            graph.transform.SetParent(transform, false);
            graph.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            graph.transform.localScale = Vector3.one;

            // currentBarGraph refers to the graph that was just repopulated; it is moved under the
            // requested parent with its legend hidden.
            currentBarGraph.transform.SetParent(parent, false);
            currentBarGraph.legend.hideLegend = true;
        }

        /// <summary>
        /// Resets all accumulated bar state: bucket flags, value extremes and summed points. The
        /// labels and the graph object are kept.
        /// </summary>
        public void ClearHistoricBetsGraph()
        {
            for (int i = 0; i < daysAddedToGraph.Length; i++)
            {
                daysAddedToGraph[i] = false;
            }
            for (int i = 0; i < monthsAddedToGraph.Length; i++)
            {
                monthsAddedToGraph[i] = false;
            }

            barGraphMaxValueCache = float.MinValue;
            barGraphMinValueCache = float.MaxValue;
            if (axisValues != null)
            {
                axisValues.Clear();
            }
        }

        private void RePopulateHistoricalBetsGraph(WMG_Axis_Graph graph, List<PlayerBets> playerBets, int intervalOverride = 0, string trackName = "ui_HistoricalBets_AllTracks")
        {
            if (playerBets != null)
            {
                barGraphSeries1 = graph.lineSeries[0].GetComponent<WMG_Series>();
                graph.Refresh();

                // Captured for UpdateBarGraphValues; the graph's own points are cleared here, but
                // axisValues is not.
                listAxis1 = graph.lineSeries[0].GetComponent<WMG_Series>().pointValues;
                listAxis1.Clear();

                // trackName is used as the format string with BarGraphFormat as its argument, so a
                // trackName containing {0} gets the mode title inserted.
                graph.graphTitleString = string.Format(trackName, BarGraphFormat);

                for (int i = 0; i < playerBets.Count; i++)
                {
                    grossProfit = playerBets[i].GetGrossProfit();

                    switch (screenHistoricalBetsGraph.BarGraphMode)
                    {
                        case BarGraphMode.DAYS:
                            // Buckets are scanned from newest to oldest and the first match wins,
                            // so a bet lands in the latest bucket that starts on or before its
                            // date and whose width still covers it.
                            for (int j = daysAddedToGraph.Length - 1; j >= 0; j--)
                            {
                                // Formatting and then parsing back with dd/MM/yyyy drops the time
                                // of day, so the comparisons are by calendar date.
                                string temp = playerBets[i].EventId.MeetingDate.ToString("dd/MM/yyyy");

                                DateTime startDay = DateTime.ParseExact(dayLabels[j], "dd/MM/yyyy", null);
                                DateTime betDay = DateTime.ParseExact(temp, "dd/MM/yyyy", null);
                                // Bucket width in days: with no custom range it is
                                // intervalOverride, or 7 when that is zero; with a range it is the
                                // range length divided by ten, at least 1. For example, a 45-day
                                // range gives 4-day buckets.
                                DateTime EndDay = DateTime.ParseExact(startDay.AddDays(startDateRange == DateTime.MinValue && endDateRange == DateTime.MinValue ? (intervalOverride > 0 ? intervalOverride : 7) : Math.Max(1, (int)((endDateRange - startDateRange).TotalDays / dayLabels.Length))).ToString("dd/MM/yyyy"), "dd/MM/yyyy", null);

                                if (startDay <= betDay && betDay < EndDay)
                                {
                                    // The bet counts when trackName equals the localised
                                    // all-tracks text or the bet's venue name.
                                    if (trackName == LocalisationManager.Parse("ui_HistoricalBets_AllTracks") || playerBets[i].VenueName == trackName)
                                    {
                                        // The first bet in a bucket adds a point; later bets add
                                        // their profit to that point's y value.
                                        if (daysAddedToGraph[j])
                                        {
                                            for (int k = 0; k < axisValues.Count; k++)
                                            {
                                                if (axisValues[k].x == j)
                                                {
                                                    axisValues[k] = new Vector2(j, axisValues[k].y + grossProfit);
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            daysAddedToGraph[j] = true;
                                            axisValues.Add(new Vector2(j, grossProfit));
                                        }

                                        break;
                                    }
                                }
                            }
                            break;
                        case BarGraphMode.MONTHS:
                            for (int j = monthLabels.Length - 1; j >= 0; j--)
                            {
                                // Matched on the abbreviated month name only, so bets from the
                                // same month in different years share a bucket.
                                if (playerBets[i].EventId.MeetingDate.ToString("MMM") == monthLabels[j])
                                {
                                    if (trackName == LocalisationManager.Parse("ui_HistoricalBets_AllTracks") || playerBets[i].VenueName == trackName)
                                    {
                                        if (monthsAddedToGraph[j])
                                        {
                                            for (int k = 0; k < axisValues.Count; k++)
                                            {
                                                if (axisValues[k].x == j)
                                                {
                                                    axisValues[k] = new Vector2(j, axisValues[k].y + grossProfit);
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            monthsAddedToGraph[j] = true;
                                            axisValues.Add(new Vector2(j, grossProfit));
                                        }

                                        break;
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                barGraphSeries = graph.lineSeries[0].GetComponent<WMG_Series>();
                // Assigned here, so currentBarGraph changes only when playerBets is not null.
                currentBarGraph = graph;

                // If the range is just 0's actually enable the no data on BG, otherwise disable
                if (axisValues.Count == 0 || ((axisValues.Count >= 0) && axisValues[0].y == 0))
                {
                    // Only the first point is checked for zero. The extremes are set to 0 as a
                    // starting point, and UpdateBarGraphValues may still widen them from other
                    // points.
                    graph.noDataTextObject.SetActive(true);
                    barGraphMinValueCache = 0f;
                    barGraphMaxValueCache = 0f;
                }
                else if (graph.noDataTextObject.activeInHierarchy)
                {
                    graph.noDataTextObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Fills the label arrays and x-axis labels for the current mode and sets BarGraphFormat,
        /// which also becomes the mode text on screen.
        /// </summary>
        private void SetBarGraphXAxis(WMG_Axis_Graph graph, int intervalOverride = 0)
        {
            DateTime tempDate;
            DateTime Today = DateTime.Today;
            string timeToday = DateTime.Today.ToString();
            int interval = 1;
            xAxis = graph.xAxis;

            if (intervalOverride > 0)
            {
                interval = intervalOverride;
            }

            switch (screenHistoricalBetsGraph.BarGraphMode)
            {
                case BarGraphMode.DAYS:
                    string[] axisLabels = new string[dayLabels.Length];

                    // No custom range: ten labels ending today, spaced interval days apart.
                    if (startDateRange == DateTime.MinValue && endDateRange == DateTime.MinValue)
                    {
                        if (intervalOverride > 0)
                        {
                            interval = intervalOverride;
                        }
                        else
                        {
                            interval = 1;
                        }

                        BarGraphFormat = "ui_HistoricalBets_Title_BarGraph_Days";
                        xAxis.numDecimalsAxisLabels = 0;
                        // Starts one full span before today so that ten steps of interval end
                        // exactly on today; with interval 7 the labels run from 63 days ago to
                        // today.
                        tempDate = Convert.ToDateTime(timeToday).AddDays(-interval * dayLabels.Length);

                        for (int i = 0; tempDate.AddDays(interval) <= Today; i++)
                        {
                            tempDate = tempDate.AddDays(interval);
                            // dayLabels keeps the full date for bucketing, while axisLabels keeps
                            // only day and month for display.
                            dayLabels[i] = tempDate.ToString("dd/MM/yyyy");
                            axisLabels[i] = tempDate.ToString("dd/MM");
                        }

                        xAxis.axisLabels.SetList(axisLabels);
                        xAxis.AxisMaxValue = dayLabels.Length;
                        // The axis maximum equals the label count and there is one more tick than
                        // labels.
                        xAxis.AxisNumTicks = dayLabels.Length + 1;
                    }
                    else if ((endDateRange - startDateRange).TotalDays < dayLabels.Length)
                    {
                        // Range shorter than ten days: daily labels for the ten days ending on
                        // endDateRange, from endDateRange minus 9 days up to endDateRange.
                        interval = 1;

                        BarGraphFormat = "ui_HistoricalBets_Title_BarGraph_Days";
                        xAxis.numDecimalsAxisLabels = 0;
                        tempDate = endDateRange.AddDays(-dayLabels.Length);

                        for (int i = 0, j = 0; j < dayLabels.Length; i++, j++)
                        {
                            tempDate = tempDate.AddDays(interval);
                            dayLabels[i] = tempDate.ToString("dd/MM/yyyy");
                            axisLabels[i] = tempDate.ToString("dd/MM");
                        }

                        xAxis.axisLabels.SetList(axisLabels);
                        xAxis.AxisMaxValue = dayLabels.Length;
                        xAxis.AxisNumTicks = dayLabels.Length + 1;
                    }
                    else
                    {
                        // Longer range: interval is the whole number of days per bucket, and
                        // labels start one interval after startDateRange. For example, a 30-day
                        // range gives interval 3 and labels from start plus 3 to start plus 30.
                        interval = (int)((endDateRange - startDateRange).TotalDays / dayLabels.Length);

                        BarGraphFormat = "ui_HistoricalBets_Title_BarGraph_Days";
                        xAxis.numDecimalsAxisLabels = 0;
                        tempDate = startDateRange;

                        for (int i = 0, j = 0; j < dayLabels.Length; i++, j++)
                        {
                            tempDate = tempDate.AddDays(interval);
                            dayLabels[i] = tempDate.ToString("dd/MM/yyyy");
                            axisLabels[i] = tempDate.ToString("dd/MM");
                        }

                        xAxis.axisLabels.SetList(axisLabels);
                        xAxis.AxisMaxValue = dayLabels.Length;
                        xAxis.AxisNumTicks = dayLabels.Length + 1;
                    }
                    break;
                case BarGraphMode.MONTHS:
                    BarGraphFormat = "ui_HistoricalBets_Title_BarGraph_Months";
                    xAxis.numDecimalsAxisLabels = 0;
                    // Twelve monthly steps from one year ago end on the current month, so
                    // monthLabels lists the last twelve months, oldest first.
                    tempDate = Convert.ToDateTime(timeToday).AddMonths(-12);

                    for (int i = 0; tempDate.AddMonths(1) <= Today; i++)
                    {
                        tempDate = tempDate.AddMonths(1);
                        monthLabels[i] = tempDate.ToString("MMM");
                    }

                    xAxis.axisLabels.SetList(monthLabels);
                    xAxis.AxisMaxValue = monthLabels.Length;
                    xAxis.AxisNumTicks = monthLabels.Length + 1;
                    break;
            }

            // The mode text shows the title key chosen above.
            screenHistoricalBetsGraph.BarGraphModeText.SetText(BarGraphFormat, false);
        }

        /// <summary>
        /// Makes the y axis symmetric around zero, using the larger of the biggest profit and the
        /// size of the biggest loss. For example, max 50 and min -20 give -50 to 50, and max 10 and
        /// min -30 give -30 to 30.
        /// </summary>
        private void SetBarGraphYAxis(WMG_Axis_Graph graph)
        {
            yAxis = graph.yAxis;

            if (barGraphMaxValueCache >= Mathf.Abs(barGraphMinValueCache))
            {
                yAxis.AxisMinValue = -barGraphMaxValueCache;
                yAxis.AxisMaxValue = barGraphMaxValueCache;
            }
            else
            {
                yAxis.AxisMinValue = barGraphMinValueCache;
                yAxis.AxisMaxValue = -barGraphMinValueCache;
            }

            // Auto grow and shrink are turned off so the symmetric range is kept.
            yAxis.MaxAutoGrow = false;
            yAxis.MinAutoGrow = false;
            yAxis.MinAutoShrink = false;
            yAxis.MaxAutoShrink = false;

            yAxis.AxisTitleString = string.Format("{0}({1})", LocalisationManager.Parse("ui_HistoricalBets_profit"), "ui_Currency");
            yAxis.numDecimalsAxisLabels = 0;
            // Nine ticks split the range into eight steps, which puts zero on the middle tick.
            yAxis.AxisNumTicks = 9;
        }

        /// <summary>
        /// Pushes the summed points to the series captured by RePopulateHistoricalBetsGraph and
        /// widens the cached extremes from them; nothing here narrows the extremes.
        /// </summary>
        private void UpdateBarGraphValues(WMG_Axis_Graph graph)
        {
            if (axisValues.Count > 0)
            {
                listAxis1.SetList(axisValues);

                for (int i = 0; i < axisValues.Count; i++)
                {
                    if (barGraphMaxValueCache < axisValues[i].y)
                    {
                        barGraphMaxValueCache = axisValues[i].y;
                    }

                    if (barGraphMinValueCache > axisValues[i].y)
                    {
                        barGraphMinValueCache = axisValues[i].y;
                    }
                }
            }

            if (axisValues.Count > 0)
            {
                // Colouring starts only when there are points, since it waits for the series to
                // create one node per value.
                StartCoroutine(SetSeriesColors());
            }

            // The y axis is set from whatever extremes are cached, even when there are no points.
            SetBarGraphYAxis(graph);
        }

        /// <summary>
        /// Waits one frame at a time until the series has one node per value, then colours node i
        /// from axisValues[i]: a negative profit gets LoseColor, and zero or a positive profit gets
        /// WinColor.
        /// </summary>
        private IEnumerator SetSeriesColors()
        {
            while (barGraphSeries.getPoints().Count != axisValues.Count)
            {
                yield return null;
            }

            for (int i = 0; i < axisValues.Count; i++)
            {
                // Guards against the node list changing size after the wait.
                if (i < barGraphSeries.getPoints().Count)
                {
                    WMG_Node node = barGraphSeries.getPoints()[i].GetComponent<WMG_Node>();

                    if (axisValues[i].y < 0f)
                    {
                        currentBarGraph.changeSpriteColor(node.objectToColor, StaticReferences.Instance.LoseColor);
                    }
                    else
                    {
                        currentBarGraph.changeSpriteColor(node.objectToColor, StaticReferences.Instance.WinColor);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the range used by the next bar graph build and does not redraw anything. Passing
        /// DateTime.MinValue for both dates returns to counting back from today.
        /// </summary>
        public void SetDateRange(DateTime startDate, DateTime EndDate)
        {
            startDateRange = startDate;
            endDateRange = EndDate;
        }

        /// <summary>
        /// Ranges are recomputed before each graph is repopulated so every graph uses the same
        /// scale.
        /// </summary>
        public void RePopulateAllGraphs()
        {
            GetMinMaxOfCurrentGraphs();

            for (int i = 0; i < LineGraphPool.Count; i++)
            {
                WMG_Axis_Graph graph = LineGraphPool[i].GetComponent<WMG_Axis_Graph>();
                RePopulateHorseFormGraph(graph, LineGraphHorsePool[i]);
            }
        }

        /// <summary>
        /// Waits until the end of the frame so the resized content is laid out, then animates the
        /// vertical scrollbar from its current value to 0 over 0.2 seconds.
        /// </summary>
        private IEnumerator ScrollGraphPanel()
        {
            ScreenGraphs screenGraphs = ScreenManager.GetScreen<ScreenGraphs>();

            ScrollRect graphScrollRect = screenGraphs.GetComponentInChildren<ScrollRect>();

            yield return new WaitForEndOfFrame();

            TransitionManager.StartTransition((value) =>
            {
                graphScrollRect.verticalScrollbar.value = (float)value;
            }, new object[] { graphScrollRect.verticalScrollbar.value, 0f }, 0.2f, EasingMethod: TransitionManager.TransitionSmooth);
        }

        /// <summary>
        /// Empty overrides, so the base class's OnEnable and OnDisable logic is not called from
        /// here.
        /// </summary>
        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }
    }
}
