using System;
using System.Collections.Generic;
using System.Linq;
using Briteto.VELNETIX;
using RacingServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Briteto.Tests
{
	// Issue 7's racing screens in the booted program: log in through the login screen, then use the screens as their buttons do.
	public class RacingScreensTests : EngineTest
	{
		readonly RacingServerHost server = RacingServerHost.Start();
		readonly ITestOutputHelper output;
		public RacingScreensTests(ITestOutputHelper output) { this.output = output; Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url); }
		public override void Dispose() { base.Dispose(); server.Dispose(); }

		static string Meeting(int day, string location) => DateTime.UtcNow.Date.AddDays(day).ToString("yyyyMMdd") + "_" + location;
		static readonly string Yesterday = Meeting(-1, "AUS_NSW_RAN");

		static void Wait(double seconds) { var d = DateTime.UtcNow.AddSeconds(seconds); while (DateTime.UtcNow < d) { Frames(1); System.Threading.Thread.Sleep(1); } }
		static T[] All<T>(Component root) where T : Component => root.GetComponentsInChildren<T>(true);
		static string Text(Component c) => c.GetComponent<TMPro.TMP_Text>().text;

		// Boots scene 0, logs in as the demo user, and waits for the four meetings of the racing screen.
		ScreenHorseRacing Boot()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			SceneManager.LoadScene(0);
			StepUntil(() => GameObject.Find("EmailInput") != null, 20);
			GameObject.Find("EmailInput").GetComponent<TMPro.TMP_InputField>().text = "demo@example.com";
			GameObject.Find("PasswordInput").GetComponent<TMPro.TMP_InputField>().text = "Password1";
			GameObject.Find("LoginButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			StepUntil(() => SceneGameplay.Instance != null && SceneGameplay.Instance.ScreenHorseRacing != null
				&& SceneGameplay.Instance.ScreenHorseRacing.Enabled && All<UIMeetingSummaryUpdated>(SceneGameplay.Instance.ScreenHorseRacing.MeetingsView).Length == 4, 30);
			Wait(0.5);
			return SceneGameplay.Instance.ScreenHorseRacing;
		}

		static List<T> Shown<T>(Component root) where T : Component =>
			All<T>(root).Where(c => c.gameObject.activeSelf).OrderBy(c => c.transform.GetSiblingIndex()).ToList();

		// Opens a race as its button on the meeting card does, and waits for its runners.
		static EventView OpenRace(ScreenHorseRacing racing, string meetingId, int number)
		{
			var card = All<UIMeetingSummaryUpdated>(racing.MeetingsView).Single(m => m.MeetingData.Id.MeetingId == meetingId);
			card.GetRaceButton(number).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			var race = card.MeetingData.Races[number - 1];
			try { StepUntil(() => racing.ActiveRaceData == race && Rows(racing.EventView).Count == race.HorseCount, 10); }
			catch { Console.WriteLine("DBG " + racing.ActiveRaceData?.Id.EventId + " " + Rows(racing.EventView).Count + " " + race.HorseCount + " " + race.Horses?.Length + " " + string.Join(",", Rows(racing.EventView).Select(h => h.HorseName))); throw; }
			Wait(0.5);
			return racing.EventView;
		}

		static List<UIHorseSummaryUpdated> Rows(EventView view) => Shown<UIHorseSummaryUpdated>(view).Where(h => h.transform.parent.GetComponentInParent<UIHorseSummaryUpdated>() == null).ToList();
		static string[] Names(EventView view) => Rows(view).Select(h => h.HorseName).ToArray();

		[Fact]
		public void MeetingsListGroupsMeetingsByDayShowsTheNextRacesAndOpensARace()
		{
			server.SetSubscription("demo@example.com", "AsiaPacific", "ValidSubscription", DateTime.UtcNow.AddDays(30));
			var racing = Boot();
			var view = racing.MeetingsView;
			var meetings = All<UIMeetingSummaryUpdated>(view).Select(m => m.MeetingData).ToList();

			// Date separators in order, each followed by its day's meeting cards; only today's is expanded (premium user).
			var rows = All<BritetoBehaviour>(view).Where(c => c is UIMeetingSeparatorUpdated || c is UIMeetingSummaryUpdated).OrderBy(c => c.transform.GetSiblingIndex())
				.Select(c => c is UIMeetingSeparatorUpdated s ? (s.SortDate == DateTime.MinValue ? "next" : s.SortDate.ToString("MM-dd") + (s.Selected ? "+" : "")) : ((UIMeetingSummaryUpdated)c).MeetingData.Id.MeetingId.Substring(13));
			string Day(int d) => DateTime.Today.AddDays(d).ToString("MM-dd");
			Assert.Equal(new[] { "next", Day(-1), "NSW_RAN", Day(0) + "+", "QLD_EAG", "VIC_FLE", Day(1), "NSW_ROS" }, rows);

			// "Next races": the last jumped race, then the races still to run by start time.
			var races = meetings.SelectMany(m => m.Races).OrderBy(r => r.UserTime).ToList();
			var expected = races.Where(r => r.UserTime < DateTime.Now).TakeLast(1).Concat(races.Where(r => r.UserTime >= DateTime.Now).Take(10));
			Assert.Equal(expected.Select(r => r.Id.EventId), Shown<UIUpcomingSummaryUpdated>(view).Select(u => u.EventData.Id.EventId));

			// A card lists its races' times; a run race shows its result instead once it is in.
			var ran = All<UIMeetingSummaryUpdated>(view).Single(m => m.MeetingData.Id.MeetingId == Yesterday);
			var button = ran.GetRaceButton(2);
			Assert.Equal("R2", Text(button.transform.Find("raceNumber")));
			StepUntil(() => button.transform.Find("results").gameObject.activeSelf, 15);
			Frames(2);
			Assert.False(button.transform.Find("time").gameObject.activeSelf);
			Assert.Equal(RaceResultsManager.Instance.GetResults(button.RaceData.Id.EventId).GetResultsString(4, out _, " ", true, true), Text(button.transform.Find("results")));
			var eag = All<UIMeetingSummaryUpdated>(view).Single(m => m.MeetingData.Id.MeetingId == Meeting(0, "AUS_QLD_EAG"));
			Assert.StartsWith("Jumps in", Text(eag.GetComponentInChildren<EventJumpsInText>().GetComponentInChildren<TMPro.TMP_Text>()));

			OpenRace(racing, Yesterday, 2);
			Assert.Same(ran.MeetingData.Races[1], racing.EventView.GetComponentInChildren<UIHorseSummaryUpdated>().ActiveRaceData);
		}

		[Fact]
		public void RaceViewListsRunnersSortsThemAndShowsFinishPositions()
		{
			var racing = Boot();
			var view = OpenRace(racing, Yesterday, 2);
			var race = racing.ActiveRaceData;
			Assert.Equal(race.Horses.Select(h => h.Name), Names(view));
			Assert.Equal("1", Text(Rows(view)[0].transform.Find("horseNumber")));

			view.ButtonEvent_ChangeSortOrder((int)EventView.SortMode.HorseName);
			Assert.Equal(race.Horses.Select(h => h.Name).OrderBy(n => n), Names(view));
			view.ButtonEvent_ToggleAcsendingSortOrder();
			Assert.Equal(race.Horses.Select(h => h.Name).OrderByDescending(n => n), Names(view));
			view.ButtonEvent_ChangeSortOrder((int)EventView.SortMode.BarrierNo);
			Assert.Equal(race.Horses.OrderBy(h => h.BarrierNumber).Select(h => h.Name), Names(view));

			// Once the results are in, each runner shows its place and can be sorted by it.
			StepUntil(() => race.Horses.All(h => h.FinishPosition > 0), 15);
			var result = RaceResultsManager.Instance.GetResults(race.Id.EventId);
			view.ButtonEvent_ChangeSortOrder((int)EventView.SortMode.FinishPosition);
			Assert.Equal(race.Horses.OrderBy(h => result.GetHorsePosition(h.ProgramNumber)).Select(h => h.Name), Names(view));
			Frames(2);
			Assert.Equal("1st", Text(Rows(view)[0].transform.Find("silkPositionText")));

			// Win odds come from the profile's first preferred vendor.
			int vendor = OddsManager.Instance.GetPreferedOddVendorId(PreferedOddVendor.PreferedOddVendor1);
			StepUntil(() => Rows(view).All(h => h.OddsSlot1Win > 0), 10);
			view.ButtonEvent_ChangeSortOrder((int)EventView.SortMode.WinOdds);
			var odds = Rows(view).Select(h => h.OddsSlot1Win).ToList();
			Assert.Equal(odds.OrderBy(o => o), odds);
			Assert.Equal(race.Horses[0].EntryOdds.Top1, race.Horses[0].BookmakerOdds.HorseOdds[0].Top1);

			view.SetExoticBetModeTrifecta();
			Assert.Contains("rifecta", Text(view.transform.Find("exoticBetTypeText")), StringComparison.OrdinalIgnoreCase);
		}

		static string TextsOf(Component c) => string.Join(" | ", c.GetComponentsInChildren<TMPro.TMP_Text>(true).Where(t => t.text != "").Select(t => t.name + "=" + t.text.Replace("\n", "/") + (t.gameObject.activeInHierarchy ? "" : "(off)")));

		[Fact]
		public void Explore()
		{
			var racing = Boot();
			var view = OpenRace(racing, Yesterday, 2);
			var race = racing.ActiveRaceData;
			var sm = ScreenManagerTormeTia.Instance;
			Rows(view)[1].ButtonEvent_ShowHorseDetails();
			Wait(0.5);
			var overview = sm.GetScreen<ScreenHorseOverview>(GameConstants.ScreenHorseDetailsNameHash);
			Console.WriteLine("OVERVIEW enabled=" + overview.Enabled + " :: " + TextsOf(overview.GetComponentInChildren<ScreenHorseInformationUpdated>(true)));
			overview.ButtonEvent_ShowForm();
			Wait(1);
			var ss = overview.GetComponentInChildren<Briteto.Spreadsheet.Spreadsheet>(true);
			Console.WriteLine("FORM init=" + ss.Initialised + " rows=" + ss.DataSource.Count + " :: " + TextsOf(ss));
			view.ButtonEvent_SetFormGridMode(); Wait(0.5);
			foreach (var h in Rows(view)) Console.WriteLine("GRID " + h.HorseName + " :: " + TextsOf(h.GetComponentInChildren<UIFormGridHorseUpdated>(true)));
			view.ButtonEvent_SetFormGridViewToPacked(); Wait(0.5);
			foreach (var h in Rows(view)) Console.WriteLine("PACKED " + h.HorseName + " :: " + TextsOf(h.GetComponentInChildren<UIFormGridHorseUpdated>(true)));
			view.ButtonEvent_SetFormGridViewToWeekly(); Wait(0.5);
			foreach (var h in Rows(view)) Console.WriteLine("WEEKLY " + h.HorseName + " :: " + TextsOf(h.GetComponentInChildren<UIFormGridHorseUpdated>(true)));
			Console.WriteLine("KEYS " + TextsOf(view.formGridColorKey));
			var filter = sm.GetScreen<ScreenFormFilterUpdated>(GameConstants.ScreenFormFilterNameHash);
			Console.WriteLine("FILTER edited=" + (filter.EditedFilter != null) + " :: " + TextsOf(filter));
			var info = sm.GetComponentInChildren<ScreenMeetingInformationUpdated>(true);
			Console.WriteLine("MEETING " + TextsOf(info));
			view.ButtonEvent_SetAnalyseMode(); Wait(1);
			var an = view.GetComponentsInChildren<Briteto.Spreadsheet.Spreadsheet>(true)[0];
			Console.WriteLine("ANALYSIS init=" + an.Initialised + " rows=" + an.DataSource.Count + " :: " + TextsOf(an));
			view.ButtonEvent_SetPredictorMode(); Wait(1);
			foreach (var h in Rows(view)) Console.WriteLine("PRED " + h.HorseName + " :: " + TextsOf(h.PredictorComponent));
		}
	}
}
