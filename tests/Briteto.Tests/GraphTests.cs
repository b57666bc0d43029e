/*
 * Tests GraphManager's bet history bar graphs and horse form line graphs inside a booted scene 0,
 * against a local RacingServerHost started for each test. Boot loads the scene, waits for the
 * login screen, lets a test add its own scene objects, then instantiates the ScreenManager prefab.
 * Private fields that the program fills in the editor are set through reflection with Set. Small
 * Child objects stand in for the texts, transforms and buttons the screens need. Each check starts
 * a graph coroutine, steps a few frames, and reads the point values and axes off the pooled
 * WMG_Axis_Graph objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.ScreensModule;
using Briteto.ContentLibrary.UIModule;
using Briteto.VELNETIX;
using Newtonsoft.Json;
using RacingServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

#pragma warning disable 612 // IScreen and the older ScreenManager are obsolete in the program too

namespace Briteto.Tests
{
	// Graphs through the program's managers: bet history bar graphs and the horse form line graphs.
	public class GraphTests : EngineTest
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own server, and
		/// Dispose stops it.
		/// </summary>
		readonly RacingServerHost server = RacingServerHost.Start();

		public GraphTests()
		{
			DatabaseManager.LoginRegion = DistributionRegion.Australia;
			// This points the program at the local server; Dispose sets it to null, which removes
			// the variable so later tests do not inherit the URL.
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url);
		}

		public override void Dispose()
		{
			base.Dispose();
			server.Dispose();
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", null);
		}

		[Serializable] public class Ref { public GameObject prefab; }

		static void Set(object o, string field, object value)
		{
			// DeclaredOnly finds only fields declared on t itself, so the loop climbs base types
			// to reach private fields declared in a base class. A name that no type declares
			// throws rather than passing silently.
			for (var t = o.GetType(); t != null; t = t.BaseType)
				if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) { f.SetValue(o, value); return; }
			throw new ArgumentException(field);
		}

		// Boots scene 0 as the player does (GameManager makes GraphManager from its prefab), then the older ScreenManager
		// takes the screens already in the scene.
		static void Boot(Action sceneObjects = null)
		{
			SceneManager.LoadScene(0);
			StepUntil(() => ScreenManagerTormeTia.Instance?.Screens?.GetValueOrDefault(GameConstants.ScreenLoginNameHash)?.Enabled == true, 20);
			// Anything the callback creates already exists when the ScreenManager prefab is
			// instantiated on the next line.
			sceneObjects?.Invoke();
			UnityEngine.Object.Instantiate(JsonUtility.FromJson<Ref>("{\"prefab\": \"ScreenManager\"}").prefab);
		}

		static T Child<T>(Component parent, string name) where T : Component
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			// For T = RectTransform the object already carries one from its constructor, so that
			// one is returned.
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>
		/// The day only enters through the event id's date prefix, and the tests' bucket results
		/// depend on that date.
		/// </summary>
		static PlayerBets Bet(DateTime day, string track, string status, float dividends) => JsonConvert.DeserializeObject<PlayerBets>(
			"{\"EventId\":{\"EventId\":\"" + day.ToString("yyyyMMdd") + "_AUS_NSW_RAN_01\"},\"VenueName\":\"" + track + "\",\"Status\":\"" + status + "\",\"Dividends\":" + dividends + "}");

		[Fact]
		public void HistoricalBetsProfitIsSummedIntoDayAndMonthBucketsPerTrack()
		{
			Boot();
			var graphs = GraphManager.Instance;
			var screen = new GameObject("ScreenHistoricalBetsGraph").AddComponent<ScreenHistoricalBetsGraph>();
			screen.BarGraphModeText = Child<BritetoTextMeshProAddOn>(screen, "Mode");
			screen.contentTransform = Child<RectTransform>(screen, "Content");
			// GraphManager reads the bar graph mode from this private screen field.
			Set(graphs, "screenHistoricalBetsGraph", screen);
			var today = DateTime.Today;
			// Randwick wins today sum to 25 + 5 = 30. The −2 day win is 10. The −1 day loss and
			// the two-months-back win fall outside the ten-day Randwick result.
			var bets = new List<PlayerBets> { Bet(today, "Randwick", "Win", 25), Bet(today, "Belmont Park", "Win", 40), Bet(today.AddDays(-2), "Randwick", "Win", 10),
				Bet(today, "Randwick", "Win", 5), Bet(today.AddDays(-1), "Randwick", "Loss", 99), Bet(today.AddMonths(-2), "Randwick", "Win", 7) };

			Vector2[] Buckets(GraphManager.BarGraphMode mode, string track, int interval = 0)
			{
				// Clearing first makes BarGraphPool[0] the graph just built.
				screen.ClearGraphs();
				screen.BarGraphMode = mode;
				graphs.StartCoroutine(graphs.CreateHistoricalBetsGraph(screen.contentTransform, bets, interval, track));
				// The coroutine needs a few frames to finish building the graph.
				Frames(3);
				var graph = graphs.BarGraphPool[0].GetComponent<WMG_Axis_Graph>();
				Assert.Same(screen.contentTransform, graph.transform.parent);
				return graph.lineSeries[0].GetComponent<WMG_Series>().pointValues.ToArray();
			}

			// Ten day buckets ending today: Randwick's two bets today sum, the older one lands two buckets back; other tracks,
			// losses and bets before the range stay out.
			Assert.Equal(new[] { new Vector2(9, 30), new Vector2(7, 10), new Vector2(8, 0) }, Buckets(GraphManager.BarGraphMode.DAYS, "Randwick"));
			Assert.Equal(new[] { new Vector2(9, 40) }, Buckets(GraphManager.BarGraphMode.DAYS, "Belmont Park"));
			// The format key follows the mode used for the last build.
			Assert.Equal("ui_HistoricalBets_Title_BarGraph_Days", graphs.BarGraphFormat);

			// Twelve month buckets ending this month, every track.
			var months = Buckets(GraphManager.BarGraphMode.MONTHS, LocalisationManager.Parse("ui_HistoricalBets_AllTracks"));
			// The first point is the newest month, index 11. The win two months back sits at 11 −
			// 2 = 9.
			Assert.Equal(11, months[0].x);
			Assert.Contains(new Vector2(9, 7), months);
			// The loss of 99 is the only bet left out of the all-tracks total of 87.
			Assert.Equal(25 + 40 + 10 + 5 + 7, months.Sum(v => v.y));

			// A 100-day range makes ten 10-day buckets, whatever day interval the screen passes.
			graphs.SetDateRange(today.AddDays(-100), today);
			bets = new List<PlayerBets> { Bet(today.AddDays(-2), "Randwick", "Win", 10), Bet(today.AddDays(-15), "Randwick", "Win", 4) };
			// With the interval passed as 1, the wins two and fifteen days back still land in
			// buckets 8 and 7.
			Assert.Equal(new[] { new Vector2(8, 10), new Vector2(7, 4) }, Buckets(GraphManager.BarGraphMode.DAYS, "Randwick", 1));
			graphs.SetDateRange(DateTime.MinValue, DateTime.MinValue);
		}

		[Fact]
		public void HorseFormLineGraphIsAddedPerHorseOverTwoAxesRemovedAndInverted()
		{
			// The graphs screen in the scene: its content with a layout, a scroll view and the two axis buttons.
			ScreenGraphs screen = null;
			Boot(() =>
			{
				var go = new GameObject("ScreenGraphs", typeof(RectTransform));
				// Unity holds back Awake and OnEnable on an inactive object, so the screen only
				// starts after every field below is set.
				go.SetActive(false);
				screen = go.AddComponent<ScreenGraphs>();
				Set(screen, "content", Child<RectTransform>(screen, "Content"));
				Set(screen, "canvasGroup", go.AddComponent<CanvasGroup>());
				var layout = Child<EasyLayout.EasyLayout>(screen.Content, "Layout").gameObject;
				if (layout.GetComponent<EasyLayoutHelper>() == null) layout.AddComponent<EasyLayoutHelper>();
				Child<ScrollRect>(screen, "Scroll").verticalScrollbar = Child<Scrollbar>(screen, "Scrollbar");
				// Buttons are ordered finish position first and weight second, which matches
				// series 0 and 1 and the yAxis/yAxis2 pair inverted later.
				screen.AxisButtons = new[] { GraphManager.GraphDataType.FPOS, GraphManager.GraphDataType.WEIGHT }
					.Select(t => { var b = Child<WMG_LineGraphAxisButton>(screen, t.ToString()); b.graphDataType = t; return b; }).ToArray();
				go.SetActive(true);
			});
			Assert.Same(screen, ScreenManager.GetScreen<ScreenGraphs>());

			RaceHorse Horse(string number, string name, string form) =>
				JsonConvert.DeserializeObject<RaceHorse>("{\"ProgramNumber\":\"" + number + "\",\"HorseNumber\":" + number + ",\"Name\":\"" + name + "\",\"Form\":[" + form + "]}");
			// Buster has two runs, finishing 3 then 1 and carrying 56 then 58.5. Comet has one
			// run, finishing 7 with 54.
			var buster = Horse("1", "Buster", "{\"RunTime\":\"00:01:10\",\"Distance\":{\"unit\":\"Metres\",\"amount\":1200},\"WeightCarried\":56,\"Positions\":{\"FinishPos\":3}},{\"RunTime\":\"00:01:10\",\"Distance\":{\"unit\":\"Metres\",\"amount\":1200},\"WeightCarried\":58.5,\"Positions\":{\"FinishPos\":1}}");
			var comet = Horse("2", "Comet", "{\"RunTime\":\"00:01:10\",\"Distance\":{\"unit\":\"Metres\",\"amount\":1200},\"WeightCarried\":54,\"Positions\":{\"FinishPos\":7}}");
			var graphs = GraphManager.Instance;
			foreach (var horse in new[] { buster, comet })
			{
				graphs.StartCoroutine(graphs.CreateHorseFormGraph(screen.Content.transform, horse));
				Frames(3);
			}

			WMG_Axis_Graph Graph(int i) => graphs.LineGraphPool[i].GetComponent<WMG_Axis_Graph>();
			Vector2[] Points(WMG_Axis_Graph g, int series) => g.lineSeries[series].GetComponent<WMG_Series>().pointValues.ToArray();
			Assert.Equal(new[] { buster, comet }, graphs.LineGraphHorsePool);
			Assert.Equal(new[] { "1 - Buster", "2 - Comet" }, new[] { Graph(0).graphTitleString, Graph(1).graphTitleString });
			Assert.All(graphs.LineGraphPool, g => Assert.Same(screen.Content, g.transform.parent));
			// X is the run's index in the form list, and Y is its finish position.
			Assert.Equal(new[] { new Vector2(0, 3), new Vector2(1, 1) }, Points(Graph(0), 0));
			Assert.Equal(new[] { new Vector2(0, 56), new Vector2(1, 58.5f) }, Points(Graph(0), 1));
			Assert.Equal(new[] { new Vector2(0, 54) }, Points(Graph(1), 1));
			// Both graphs share the axes' range over every shown horse.
			Assert.Equal((1f, 7f, 54f, 58.5f), (Graph(0).yAxis.AxisMinValue, Graph(0).yAxis.AxisMaxValue, Graph(0).yAxis2.AxisMinValue, Graph(0).yAxis2.AxisMaxValue));
			Assert.Equal((1f, 7f), (Graph(1).yAxis.AxisMinValue, Graph(1).yAxis.AxisMaxValue));

			// Axis 2 is the second Y axis, holding weight, so only yAxis2 flips on every graph.
			screen.InvertAxis(2);
			Assert.All(graphs.LineGraphPool, g => Assert.True(g.GetComponent<WMG_Axis_Graph>().yAxis2.AxisInverted && !g.GetComponent<WMG_Axis_Graph>().yAxis.AxisInverted));

			// Removing Comet's graph (as the horse list's toggle does on the small layout) leaves Buster's.
			screen.Open(new ScreenGraphs.OpenData(comet, null));
			// Together with the opened horse, index 1 tells DeleteGraphSmall which pooled graph to
			// remove.
			screen.selectedHorses = 1;
			var removed = graphs.LineGraphPool[1];
			screen.DeleteGraphSmall();
			// Destroy takes effect at the end of the frame. Unity's overloaded == then reports the
			// destroyed graph as null.
			Frames(1);
			Assert.True(removed == null);
			Assert.Equal(new[] { buster }, graphs.LineGraphHorsePool);
			Assert.Single(graphs.LineGraphPool);
		}
	}
}
