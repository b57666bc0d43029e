/*
 * Drives the booted racing program end to end, the way a person would use it. Each test starts its
 * own RacingServerHost and passes its URL to the program through an environment variable. It then
 * boots scene 0, logs in through the login screen, opens meetings and races, and acts by invoking
 * button onClick handlers and reading the text those buttons produce. F and Text read serialized
 * fields by reflection and show what a component displays. Shown and Rows give active children in
 * sibling order, so assertions compare against on-screen order. Boot must come before OpenRace,
 * and the changes to the server clock and to the culture are undone in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteto.VELNETIX;
using RacingServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Briteto.Tests
{
	// The racing screens in the booted program: log in through the login screen, then use the screens as their buttons do.
	public class RacingScreensTests : EngineTest
	{
		/// <summary>
		/// xUnit constructs the class once per test, so every test gets a fresh server. Field
		/// initializers run before the constructor body, so Url is ready when the constructor reads
		/// it.
		/// </summary>
		readonly RacingServerHost server = RacingServerHost.Start();
		/// <summary>
		/// The variable is process-wide and is set before Boot loads any scene, so the program
		/// started by this test sees this instance's server. Each new test instance overwrites it
		/// with its own URL.
		/// </summary>
		public RacingScreensTests() { Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url); }
		/// <summary>
		/// The engine-side state is disposed first, and only then the server.
		/// </summary>
		public override void Dispose() { base.Dispose(); server.Dispose(); }

		/// <summary>
		/// Builds a meeting id from the UTC date offset by the given number of days. For example,
		/// day -1 with "AUS_NSW_RAN" gives yesterday as eight digits (yyyyMMdd), an underscore,
		/// then AUS_NSW_RAN.
		/// </summary>
		static string Meeting(int day, string location) => DateTime.UtcNow.Date.AddDays(day).ToString("yyyyMMdd") + "_" + location;
		/// <summary>
		/// Static and readonly, so this is computed once, from the UTC date at the moment the class
		/// is first used.
		/// </summary>
		static readonly string Yesterday = Meeting(-1, "AUS_NSW_RAN");

		/// <summary>
		/// Loops against the wall clock, stepping one frame and sleeping 1 ms per pass. Real
		/// seconds pass for time-driven UI, and the number of frames depends on machine speed.
		/// </summary>
		static void Wait(double seconds) { var d = DateTime.UtcNow.AddSeconds(seconds); while (DateTime.UtcNow < d) { Frames(1); System.Threading.Thread.Sleep(1); } }
		/// <summary>
		/// The true argument includes inactive children, so hidden parts of a prefab are found too.
		/// Callers filter on activeSelf where visibility matters.
		/// </summary>
		static T[] All<T>(Component root) where T : Component => root.GetComponentsInChildren<T>(true);
		/// <summary>
		/// A BritetoTextMeshProAddOn gives its wrapped TextComponent. Any other component is read
		/// through the TMP_Text on its own GameObject.
		/// </summary>
		static string Text(Component c) => (c is Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn t ? t.TextComponent : c.GetComponent<TMPro.TMP_Text>()).text;

		// A serialized field's value, as the prefab wired it (names of placeholder objects are the asset's business).
		static T F<T>(object owner, string field)
		{
			// Walks from the runtime type up through each base type. With DeclaredOnly each level
			// is searched on its own, because GetField on a derived type does not return private
			// fields declared in a base class. The first, most-derived match wins.
			for (var t = owner.GetType(); t != null; t = t.BaseType)
			{
				// Instance fields of any visibility, on this level only. The owner is typed
				// object, so boxed struct elements work too, such as the finish-position pairs
				// read in the filter test.
				var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
				if (f != null)
					return (T)f.GetValue(owner);
			}
			// Reached only when no level of the hierarchy declares the field. A field that exists
			// but holds another type fails at the cast instead.
			throw new MissingFieldException(owner.GetType().Name, field);
		}
		/// <summary>
		/// Reads the field as a Component and returns the text it shows.
		/// </summary>
		static string Text(object owner, string field) => Text(F<Component>(owner, field));

		// Clicks a shown button of the prefab (at that path under the root), as a person does.
		static void Click(Component root, string path = null)
		{
			// A null path means the root itself. Otherwise Transform.Find follows child names
			// separated by '/', relative to the root.
			var button = (path == null ? root.transform : root.transform.Find(path)).GetComponent<UnityEngine.UI.Button>();
			// A hidden or non-interactable button fails the test here, as it could not be pressed
			// by hand. The path is the failure message.
			Assert.True(button.gameObject.activeInHierarchy && button.interactable, path);
			// Invoke runs the listeners directly, with no pointer event or EventSystem involved.
			button.onClick.Invoke();
		}

		// Boots scene 0, logs in as the demo user, and waits for the four meetings of the racing screen.
		ScreenHorseRacing Boot()
		{
			// Written before the scene loads, so the boot code already finds this key set to 1.
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			SceneManager.LoadScene(0);
			// The login fields are looked up by GameObject name, so the scene must finish creating
			// them before they can be filled.
			StepUntil(() => GameObject.Find("EmailInput") != null, 20);
			// The same account is the one the first test gives a subscription on the server.
			GameObject.Find("EmailInput").GetComponent<TMPro.TMP_InputField>().text = "demo@example.com";
			GameObject.Find("PasswordInput").GetComponent<TMPro.TMP_InputField>().text = "Password1";
			// Pressing login directly; the handler reads the two fields set just above.
			GameObject.Find("LoginButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			// Four cards, counted including inactive ones: the first test's expected list shows
			// NSW_RAN, QLD_EAG, VIC_FLE and NSW_ROS.
			StepUntil(() => SceneGameplay.Instance != null && SceneGameplay.Instance.ScreenHorseRacing != null
				&& SceneGameplay.Instance.ScreenHorseRacing.Enabled && All<UIMeetingSummaryUpdated>(SceneGameplay.Instance.ScreenHorseRacing.MeetingsView).Length == 4, 30);
			// Half a second of real time after the cards exist, before the caller starts reading
			// them.
			Wait(0.5);
			return SceneGameplay.Instance.ScreenHorseRacing;
		}

		/// <summary>
		/// Uses activeSelf, so an object switched on under a hidden parent still counts. Sibling
		/// index orders only within one parent, so the order is meaningful where the items share a
		/// parent.
		/// </summary>
		static List<T> Shown<T>(Component root) where T : Component =>
			All<T>(root).Where(c => c.gameObject.activeSelf).OrderBy(c => c.transform.GetSiblingIndex()).ToList();

		// Opens a race as its button on the meeting card does, and waits for its runners.
		static EventView OpenRace(ScreenHorseRacing racing, string meetingId, int number)
		{
			// Single throws if no card, or more than one card, carries the id.
			var card = All<UIMeetingSummaryUpdated>(racing.MeetingsView).Single(m => m.MeetingData.Id.MeetingId == meetingId);
			// Race numbers are 1-based here, matching the Races[number - 1] lookup below.
			card.GetRaceButton(number).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			var race = card.MeetingData.Races[number - 1];
			// Compares ActiveRaceData by reference, and waits until as many shown rows exist as
			// the race has runners.
			StepUntil(() => racing.ActiveRaceData == race && Rows(racing.EventView).Count == race.HorseCount, 10);
			Wait(0.5);
			return racing.EventView;
		}

		/// <summary>
		/// Keeps only top-level runner rows. The search starts at the parent because
		/// GetComponentInParent also checks the object itself, which would exclude every row.
		/// </summary>
		static List<UIHorseSummaryUpdated> Rows(EventView view) => Shown<UIHorseSummaryUpdated>(view).Where(h => h.transform.parent.GetComponentInParent<UIHorseSummaryUpdated>() == null).ToList();
		/// <summary>
		/// Names in on-screen order, used to check sorting.
		/// </summary>
		static string[] Names(EventView view) => Rows(view).Select(h => h.HorseName).ToArray();

		[Fact]
		public void MeetingsListGroupsMeetingsByDayShowsTheNextRacesAndOpensARace()
		{
			// A subscription valid for 30 days makes the demo user premium, which the
			// date-separator check relies on.
			server.SetSubscription("demo@example.com", "AsiaPacific", "ValidSubscription", DateTime.UtcNow.AddDays(30));
			var racing = Boot();
			var view = racing.MeetingsView;

			// Date separators in order, each followed by its day's meeting cards; only today's is expanded (premium user).
			var rows = All<BritetoBehaviour>(view).Where(c => c is UIMeetingSeparatorUpdated || c is UIMeetingSummaryUpdated).OrderBy(c => c.transform.GetSiblingIndex())
				.Select(c => c is UIMeetingSeparatorUpdated s ? (s.SortDate == DateTime.MinValue ? "next" : s.SortDate.ToString("MM-dd") + (s.Selected ? "+" : "")) : ((UIMeetingSummaryUpdated)c).MeetingData.Id.MeetingId.Substring(13));
			string Day(int d) => DateTime.UtcNow.Date.AddDays(d).ToString("MM-dd");
			// The "next" separator comes first, then yesterday, today (expanded) and tomorrow,
			// each followed by its cards.
			Assert.Equal(new[] { "next", Day(-1), "NSW_RAN", Day(0) + "+", "QLD_EAG", "VIC_FLE", Day(1), "NSW_ROS" }, rows);

			// "Next races": the last jumped race, then the races still to run.
			var upcoming = new RaceData[10];
			// Filled by the call below through ref, together with the array.
			RaceData lastJumped = null;
			EventDataManager.Instance.PopulateUpcomingRacesArray(ref upcoming, ref lastJumped);
			// Null slots of the array are unused, so the expected list is the non-null races with
			// the last jumped race put first.
			Assert.Equal(upcoming.Where(r => r != null).Prepend(lastJumped), Shown<UIUpcomingSummaryUpdated>(view).Select(u => u.EventData));
			// The race button sits behind a serialized field of each upcoming entry. A 1400 m race
			// must start with "1400m, ".
			Assert.All(Shown<UIUpcomingSummaryUpdated>(view), u => Assert.StartsWith(u.EventData.Distance.GetDistance(DistanceUnits.Metres) + "m, ", Text(F<Component>(u, "raceButton"), "raceDescription")));

			// A card lists its races' times; a run race shows its result instead once it is in.
			var ran = All<UIMeetingSummaryUpdated>(view).Single(m => m.MeetingData.Id.MeetingId == Yesterday);
			// This button is kept and checked again after the race is opened.
			var button = ran.GetRaceButton(2);
			Assert.Equal("R2", Text(button, "raceNumber"));
			// Results arrive asynchronously, so this waits for the results child to show.
			StepUntil(() => F<Component>(button, "results").gameObject.activeSelf, 15);
			Frames(2);
			// Once the result shows, the start time is hidden in its place.
			Assert.False(F<Component>(button, "time").gameObject.activeSelf);
			// The expected string comes from the same results manager and formatter the button
			// uses.
			Assert.Equal(RaceResultsManager.Instance.GetResults(button.RaceData.Id.EventId).GetResultsString(4, out _, " ", true, true), Text(button, "results"));

			// Expanding a day shows its cards' countdowns to their next race.
			var tomorrow = All<UIMeetingSeparatorUpdated>(view).Single(s => s.SortDate == DateTime.UtcNow.Date.AddDays(1));
			// Click also asserts that the expand button is shown and interactable.
			Click(tomorrow, "ExpandButton");
			Frames(2);
			// Tomorrow's Rosehill card, found by an id built the same way as Yesterday.
			var ros = All<UIMeetingSummaryUpdated>(view).Single(m => m.MeetingData.Id.MeetingId == Meeting(1, "AUS_NSW_ROS"));
			Assert.True(tomorrow.Selected);
			Assert.StartsWith("Jumps in", Text(F<EventJumpsInText>(ros, "eventJumpsInText"), "textElement"));
			// The format "h:mm tt" follows the current culture, as the card's own text does.
			Assert.Equal(ros.MeetingData.Races[0].UserTime.ToString("h:mm tt"), Text(ros.GetRaceButton(1), "time"));
			// Expands yesterday's day so its card's countdown text is live too.
			Click(All<UIMeetingSeparatorUpdated>(view).Single(s => s.SortDate == DateTime.UtcNow.Date.AddDays(-1)), "ExpandButton");
			Frames(2);
			// Every race of yesterday's meeting is in the past.
			Assert.Equal("All races run", Text(F<EventJumpsInText>(ran, "eventJumpsInText"), "textElement"));

			// The opened race's button describes it.
			OpenRace(racing, Yesterday, 2);
			// Same race-2 button as earlier; once the race is opened its description shows
			// distance, class and type.
			Assert.Equal("1400m, BM78, Handicap", Text(button, "raceDescription"));

			// A race to come whose odds name a runner scratched: that runner shows scratched, last.
			var race = OpenRace(racing, Meeting(1, "AUS_NSW_ROS"), 2);
			// The scratching comes in with the odds, after the runners, so this waits on the last
			// row.
			StepUntil(() => Rows(race).Last().ActiveRaceHorse.IsScratched, 10);
			var scratched = Rows(race).Last().transform;
			// A tuple comparison, so name, badge visibility and badge text are checked in one
			// assertion.
			Assert.Equal(("Silverwater", true, "Scratched"), (scratched.GetComponent<UIHorseSummaryUpdated>().HorseName, scratched.Find("Scratched").gameObject.activeSelf, Text(scratched.Find("Scratched"))));
			// Rows reused from the race opened before show no finish position for a race still to run.
			Assert.All(Rows(race), r => Assert.Contains(F<Component>(r, "silkPositionText").GetComponentsInParent<CanvasGroup>(), g => g.alpha == 0f));

			// A Win bet on it from the bet screen; back on the meetings list, its active bets group opens the race again.
			var raceData = racing.ActiveRaceData;
			// The Win button lives under each row at this path.
			var win = Rows(race)[0].transform.Find("StraightBets/WinButton").GetComponent<UnityEngine.UI.Button>();
			// The odds enable the button later, so this waits instead of using Click, which
			// asserts at once.
			StepUntil(() => win.interactable, 10);
			win.onClick.Invoke();
			// The bet management screen lives under the screen manager and is found including when
			// inactive.
			var betScreen = Screen<ScreenBetManagement>();
			Click(betScreen, "PendingBets/PlaceBetsButton");
			// Waits until the placed bet is known for this event and exactly one active-bets group
			// exists.
			StepUntil(() => betScreen.DoActiveBetsExistForEvent(raceData.Id) && All<ActiveBetsEventGroup>(betScreen).Length == 1, 10);
			Click(racing, "BackToMeetingsButton");
			// Going back clears the active race.
			StepUntil(() => racing.ActiveRaceData == null, 5);
			// Single fails if the bet produced no group or more than one.
			Click(All<ActiveBetsEventGroup>(betScreen).Single(), "EventButton");
			StepUntil(() => racing.ActiveRaceData == raceData, 10);

			// When the next race jumps the "next races" list shrinks, and the rows left over hide.
			var clock = server.UtcNow;
			// The try covers every change to the clock, so a failed assertion still restores the
			// server.
			try
			{
				// Read afresh, since races may have moved since the first read.
				EventDataManager.Instance.PopulateUpcomingRacesArray(ref upcoming, ref lastJumped);
				var next = upcoming[0];
				// The time until the next race plus two minutes. If it starts in 10 minutes, the
				// shift is 12, and the server then reads two minutes after its start.
				var shift = next.TimeUtc.Value - DateTime.UtcNow + TimeSpan.FromMinutes(2);
				// From here on the server answers as if it were that much later.
				server.UtcNow = () => DateTime.UtcNow + shift;
				// Moves the client's copy of the race two minutes into the past as well, so both
				// sides agree it has jumped.
				next.TimeUtc = DateTime.UtcNow.AddMinutes(-2);
				// Waits until the race status reports closed.
				StepUntil(() => next.Status.IsClosed(), 20);
				Frames(2);
				EventDataManager.Instance.PopulateUpcomingRacesArray(ref upcoming, ref lastJumped);
				// The race just jumped is now the last jumped, and the list below must shrink to
				// match.
				Assert.Same(next, lastJumped);
				Assert.Equal(upcoming.Where(r => r != null).Prepend(lastJumped), Shown<UIUpcomingSummaryUpdated>(view).Select(u => u.EventData));
			}
			finally { server.UtcNow = clock; }
		}

		[Fact]
		public void RaceViewListsRunnersSortsThemAndShowsFinishPositions()
		{
			var racing = Boot();
			var view = OpenRace(racing, Yesterday, 2);
			var race = racing.ActiveRaceData;
			// Before any sort, rows follow race.Horses order; later tests index rows and Horses
			// alike.
			Assert.Equal(race.Horses.Select(h => h.Name), Names(view));
			// Horse number and the jockey-and-weight line of the first row.
			Assert.Equal("1", Text(Rows(view)[0], "horseNumber"));
			Assert.Equal("C Wilmot 59kg", Text(Rows(view)[0], "subInformationText"));

			// The sort buttons order the runners and name the order; the arrow reverses it.
			Click(view, "Sorting/SortByHorseNameButton");
			// Checked with no frame step, so the name sort reorders the rows within the click.
			Assert.Equal(race.Horses.Select(h => h.Name).OrderBy(n => n), Names(view));
			// The sort label updates a frame later than the rows do.
			Frames(1);
			Assert.Equal("Horse", Text(view.transform.Find("Sorting/SortTypeText")));
			// Flips the direction of the current name sort.
			Click(view, "Sorting/AscendingButton");
			Assert.Equal(race.Horses.Select(h => h.Name).OrderByDescending(n => n), Names(view));
			Click(view, "Sorting/SortByBarrierNoButton");
			// OrderBy is stable, so runners with equal barrier numbers keep their listed order.
			Assert.Equal(race.Horses.OrderBy(h => h.BarrierNumber).Select(h => h.Name), Names(view));

			// Once the results are in, each runner shows its place; the race opened again can be sorted by it.
			StepUntil(() => race.Horses.All(h => h.FinishPosition > 0), 15);
			// The positions come from the results manager, the same source the race view reads.
			var result = RaceResultsManager.Instance.GetResults(race.Id.EventId);
			Click(racing, "BackToMeetingsButton");
			// Reopened so the view loads the race again with its results in.
			view = OpenRace(racing, Yesterday, 2);
			Click(view, "Sorting/SortByFinishPositionButton");
			// Runners ordered by place as the results manager reports it.
			Assert.Equal(race.Horses.OrderBy(h => result.GetHorsePosition(h.ProgramNumber)).Select(h => h.Name), Names(view));
			Frames(2);
			// The first row after the sort shows its place as an ordinal.
			Assert.Equal("1st", Text(Rows(view)[0], "silkPositionText"));

			// Once the odds are in, runners sort by their win odds.
			StepUntil(() => Rows(view).All(h => h.OddsSlot1Win > 0), 10);
			Click(view, "Sorting/SortByWinOddsButton");
			var odds = Rows(view).Select(h => h.OddsSlot1Win).ToList();
			// The shown order must already be ascending by win odds; ties keep any order.
			Assert.Equal(odds.OrderBy(o => o), odds);

			// The exotics tab's bet type buttons: the type's name and a header per leg.
			Click(view, "Tabs/ExoticsTab");
			// Chooses the trifecta bet type in the exotics header.
			Click(view, "ExoticHeader/TrifectaButton");
			Frames(2);
			Assert.Equal("Trifecta", Text(view, "exoticBetTypeText"));
			// Only the headers switched on, in array order, one per leg of the bet.
			Assert.Equal(new[] { "1st", "2nd", "3rd" }, F<GameObject[]>(view, "exoticHeaders").Where(h => h.activeSelf).Select(h => Text(h.GetComponent<TMPro.TMP_Text>())));

			// The refresh button loads the race's form again: the form grid counts the same runners and runs.
			string[] Counts() => Rows(view).Select(h => h.HorseName + " " + Text(h.GetComponentInChildren<UIFormGridHorseUpdated>(true), "totalRaceText")).ToArray();
			// The form grid is read before the refresh for comparison.
			Click(view, "Tabs/FormTab");
			Frames(2);
			var counts = Counts();
			Click(view, "RefreshFormButton");
			Frames(2);
			// After the refresh the rows are rebuilt with their bets showing, so no form grid is
			// visible.
			Assert.DoesNotContain(Rows(view), h => h.GetComponentInChildren<UIFormGridHorseUpdated>(true).gameObject.activeInHierarchy); // reloaded rows show their bets
			// The form tab is opened again to read the reloaded grid.
			Click(view, "Tabs/FormTab");
			Frames(2);
			// One entry per runner, so both lists compare counts for the same runners.
			Assert.Equal(race.HorseCount, counts.Length);
			Assert.Equal(counts, Counts());

			// A locked premium race: its preview's subscribe button opens the subscription management screen.
			view = OpenRace(racing, Meeting(1, "AUS_NSW_ROS"), 1);
			// Tomorrow's first race is locked for this user, who has no subscription here.
			Click(view, "Tabs/PremiumTab");
			Click(view, "Premium/PremiumScreenButton");
			Frames(2);
			// Screens are keyed by the hash of their name.
			Assert.True(ScreenManagerTormeTia.Instance.Screens[GameConstants.ScreenSubscriptionManagementNameHash].Enabled);
		}

		/// <summary>
		/// The first component of that type under the screen manager, including inactive screens.
		/// </summary>
		static T Screen<T>() where T : Component => ScreenManagerTormeTia.Instance.GetComponentInChildren<T>(true);

		[Fact]
		public void HorseInformationShowsTheRunnerAndStepsToTheNextOne()
		{
			var view = OpenRace(Boot(), Yesterday, 2);
			var race = SceneGameplay.Instance.ScreenHorseRacing.ActiveRaceData;
			// Row 1 is race.Horses[1], since rows start in Horses order.
			Rows(view)[1].ButtonEvent_ShowHorseDetails();
			Frames(2);
			var overview = Screen<ScreenHorseOverview>();
			var info = overview.GetComponentInChildren<ScreenHorseInformationUpdated>(true);
			var horse = race.Horses[1];
			Assert.True(overview.Enabled);
			// Number, name, then a bracketed value, as the name field formats it.
			Assert.Equal("2 - Paddington Star (5)", Text(info, "nameField"));
			Assert.Equal(("James Whitlock", "Peter Mossman", "-"), (Text(info, "jockeyField"), Text(info, "trainersField"), Text(info, "sireField")));
			// Age first, then a space and whatever the field adds after it.
			Assert.StartsWith(horse.Age + " ", Text(info, "ageField"));
			// The starts display uses rich-text tags; removing every <...> leaves the plain
			// history to compare.
			Assert.Equal(horse.LastTwentyStarts, System.Text.RegularExpressions.Regex.Replace(Text(F<StartsPlacementHistoryDisplay>(info, "startsField").GetComponentInChildren<TMPro.TMP_Text>(true)), "<[^>]*>", ""));
			// The pie graph labels are legacy UI Text children, read in hierarchy order.
			string[] Pie() => info.pieGraphParent.GetComponentInChildren<WMG_Pie_Graph>(true).GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text).ToArray();
			Assert.Equal(new[] { "Unplaced: 1", "3rd: 0", "2nd: 1", "1st: 0" }, Pie());

			// The selector's next button is reached through two serialized fields.
			F<UnityEngine.UI.Button>(F<HorseSelectorUpdated>(info, "horseSelector"), "SelectNextHorseButton").onClick.Invoke();
			Frames(2);
			// The next runner is number 3, race.Horses[2].
			Assert.Equal("3 - Golden Dray (1)", Text(info, "nameField"));
			Assert.Equal(new[] { "Unplaced: 1", "3rd: 0", "2nd: 0", "1st: 0" }, Pie());

			// The form tab shows the runner stepped to.
			overview.ButtonEvent_ShowForm();
			// The form tab's spreadsheet fills its data asynchronously.
			var sheet = overview.GetComponentInChildren<Briteto.Spreadsheet.Spreadsheet>(true);
			StepUntil(() => sheet.Initialised);
			Frames(2);
			// The spreadsheet lists the form of the runner stepped to, in the same order.
			Assert.Equal(race.Horses[2].Form, sheet.DataSource.Select(i => ((HorseFormSpreadsheetDataUpdated)i.Data).HorseForm));
		}

		[Fact]
		public void HorseFormListsThePastRunsFilteredAndItsColumnsAreConfigurable()
		{
			var view = OpenRace(Boot(), Yesterday, 2);
			var race = SceneGameplay.Instance.ScreenHorseRacing.ActiveRaceData;
			// The first row's runner, race.Horses[0].
			Rows(view)[0].ButtonEvent_ShowHorseDetails();
			var overview = Screen<ScreenHorseOverview>();
			overview.ButtonEvent_ShowForm();
			var form = overview.GetComponentInChildren<ScreenHorseFormUpdated>(true);
			var sheet = form.GetComponentInChildren<Briteto.Spreadsheet.Spreadsheet>(true);
			StepUntil(() => sheet.Initialised);
			Frames(2);
			Assert.Equal(race.Horses[0].Form, sheet.DataSource.Select(i => ((HorseFormSpreadsheetDataUpdated)i.Data).HorseForm));
			// A filter set on the race applies to the list; the filter button shows all runs again.
			IEnumerable<HorseForm> Listed() => sheet.DataSource.Select(i => ((HorseFormSpreadsheetDataUpdated)i.Data).HorseForm);
			// Loads the built-in "This Track" preset straight into the filter screen.
			Screen<ScreenFormFilterUpdated>().LoadFilter(FilterManager.Instance.builtInPresets.Single(p => p.Name == "This Track").Filter, true);
			// Only the runs whose passesFilter is set, in their original order.
			Assert.Equal(race.Horses[0].Form.Where(f => f.passesFilter), Listed());
			// Makes sure this preset removes at least one run from this runner's form.
			Assert.True(Listed().Count() < race.Horses[0].Form.Length);
			// Toggles the filter off for the list, without changing the race's filter.
			form.ButtonEvent_ToggleFilterApplied();
			Assert.Equal(race.Horses[0].Form, Listed());

			// The spreadsheet configuration side tab lists its columns; switching one off hides it.
			var toggle = Screen<Briteto.Spreadsheet.ScreenSpreadsheetConfiguration>().GetComponentsInChildren<UnityEngine.UI.Toggle>(true).First(t => t.isOn && sheet.ItemData.Any(d => d.FullName == t.name));
			var item = sheet.ItemData.Single(d => d.FullName == toggle.name);
			// The toggle's label shows the column's long name as raw text.
			Assert.Equal(item.LongName, toggle.GetComponentInChildren<Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn>(true).RawText); // its label
			// Setting isOn through the property fires the toggle's value-changed listeners, as a
			// tap would.
			toggle.isOn = false;
			Frames(3);
			Assert.False(item.VisibleData);
			// Every cell element of that column, in every row, is hidden.
			Assert.All(sheet.GetComponentsInChildren<Briteto.Spreadsheet.SpreadsheetComponentElement>(true).Where(e => e.ItemData == item), e => Assert.False(e.gameObject.activeSelf));
		}

		[Fact]
		public void SpreadsheetHeaderSortsEitherWayWithRowsLackingAValueLast()
		{
			var view = OpenRace(Boot(), Yesterday, 2);
			Rows(view)[0].ButtonEvent_ShowHorseDetails();
			Screen<ScreenHorseOverview>().ButtonEvent_ShowForm();
			var sheet = Screen<ScreenHorseFormUpdated>().GetComponentInChildren<Briteto.Spreadsheet.Spreadsheet>(true);
			StepUntil(() => sheet.Initialised);
			// A run with only a meeting date and a finish position. Passing "null" leaves
			// FinishPos null.
			HorseFormSpreadsheetDataUpdated Run(string finish) => new HorseFormSpreadsheetDataUpdated(DateTime.Today, "Run " + finish,
				Newtonsoft.Json.JsonConvert.DeserializeObject<HorseForm>("{\"MeetingDate\":\"2024-01-01\",\"Positions\":{\"FinishPos\":" + finish + "}}"));
			// A row with no HorseForm at all.
			var noForm = new HorseFormSpreadsheetDataUpdated(DateTime.Today, "No form", null);
			// Replaces the sheet's rows in a deliberately mixed order: 3, none, null, 1, 2.
			sheet.ChangeData(new Briteto.Spreadsheet.ISpreadsheetData[] { Run("3"), noForm, Run("null"), Run("1"), Run("2") });
			Frames(2);
			// Five spreadsheet components carry content, one for each supplied row.
			Assert.Equal(5, sheet.GetComponentsInChildren<Briteto.Spreadsheet.SpreadsheetComponent>().Count(c => c.ContentData != null));

			// The finish-position column's header button.
			var header = sheet.GetComponentsInChildren<Briteto.Spreadsheet.SpreadsheetComponentElementButton>().Single(b => b.ItemData.FullName == "ui_SortBy_FinishPosition");
			// Each row as its position. The no-form row shows "none" and a null position shows
			// "null", since HorseForm?. yields null for both.
			string Order() => string.Join(",", sheet.DataSource.Select(i => ((HorseFormSpreadsheetDataUpdated)i.Data).HorseForm?.Positions.FinishPos?.ToString() ?? (i.Data == noForm ? "none" : "null")));
			header.Button.onClick.Invoke();
			// The first press sorts ascending.
			Assert.Equal("1,2,3,null,none", Order());
			header.Button.onClick.Invoke();
			// The second press reverses the positions, but both rows without a value stay last,
			// null before none.
			Assert.Equal("3,2,1,null,none", Order());
		}

		[Fact]
		public void FormGridCountsPastStartsAndLaysThemOutWithSpellsAndWeeks()
		{
			var view = OpenRace(Boot(), Yesterday, 2);
			var buster = Rows(view).Single(h => h.HorseName == "Southerly Buster").GetComponentInChildren<UIFormGridHorseUpdated>(true);
			var cells = buster.formRow;
			// A cell with no text counts as "".
			string Cell(int i) => Text(cells[i], "text") ?? "";

			Click(view, "Tabs/FormTab");
			Frames(2);
			// The colour key shows six scale entries.
			Assert.Equal(6, view.formGridColorKey.GetScaleCount());
			Assert.Equal("2", Text(buster, "totalRaceText"));
			// By default, only the cells for the runner's two runs are shown.
			Assert.Equal(new[] { "1", "1" }, cells.Where(c => c.gameObject.activeSelf).Select(c => Text(c, "text")));

			// Packed: runs side by side, a break of 28 days or more marked before the older run (B under 42 days).
			Click(view, "FormGridControls/PackedButton");
			Frames(2);
			Assert.Equal("Packed", Text(view, "formGridViewModeText"));
			// Newest run first: 2nd, then a break marker, then the older 1st.
			Assert.Equal(new[] { "2nd", "B", "1st" }, new[] { Cell(0), Cell(1), Cell(2) });

			// Weekly: one cell a week, blank weeks between the runs (20 and 28 days back).
			Click(view, "FormGridControls/WeeklyButton");
			Frames(2);
			// Seven week cells; the two runs land in cells 2 and 6, and the other weeks are blank.
			Assert.Equal(new[] { "", "", "2nd", "", "", "", "1st" }, Enumerable.Range(0, 7).Select(Cell));

			// A run's cell opens the form information tab on that run (the one Southerly Buster won).
			Assert.Same(buster.RaceHorse.Form[1], cells[6].CellData.Form);
			// Click also requires the cell itself to carry an interactable Button.
			Click(cells[6]);
			Frames(2);
			var info = Screen<ScreenFormInformationUpdated>();
			Assert.True(info.Enabled);
			Assert.StartsWith("Southerly Buster", Text(info.transform.Find("Content/FormView/First/Entry")));
			// The won run was over 1500 m, which the distance view below also shows.
			Assert.Equal("1500m", Text(F<Component>(info, "formView"), "distanceRow"));

			// The data type switch shows the runs' distances, and in the summary counts them in the key's ranges.
			Click(view, "FormGridControls/DistanceButton");
			Frames(1);
			// The 1400 m run in cell 2 and the 1500 m run in cell 6.
			Assert.Equal(("Distance", "1400m", "1500m"), (Text(view, "formGridViewTypeText"), Cell(2), Cell(6)));
			Click(view, "FormGridControls/SummaryButton");
			Frames(1);
			// The test expects the 1400 m run counted under "1300m - 1500m" and the 1500 m run
			// under "1500m - 1700m".
			Assert.Equal(("1300m - 1500m", "1", "1500m - 1700m", "1"), (Text(view.transform.Find("FormGridKey/Key4/Text")), Cell(3), Text(view.transform.Find("FormGridKey/Key5/Text")), Cell(4)));
			Click(view, "FormGridControls/TrackLocationButton");
			Frames(1);
			// Track location switches the key to location categories.
			Assert.Equal("Metropolitan", Text(view.transform.Find("FormGridKey/Key1/Text")));

			// A filter applied on the form filter tab counts only the runs it passes; the grid's filter toggle shows all again.
			Click(view, "FormGridControls/PositionButton");
			// The form filter screen, found including when inactive.
			var filter = Screen<ScreenFormFilterUpdated>();
			// Flips the 1st-place toggle, which changes the finish positions the filter passes.
			Click(filter, "Content/FinishPositions/Position1Toggle");
			Click(filter, "Content/ApplyFilterButton");
			Frames(1);
			// Only one of the two runs passes the applied filter.
			Assert.Equal("1", Text(buster, "totalRaceText"));
			Click(view, "FormGridControls/FilterButton");
			Frames(1);
			// The grid's filter toggle ignores the filter, so both runs count again.
			Assert.Equal("2", Text(buster, "totalRaceText"));
		}

		[Fact]
		public void FormFilterEditsACopyAndPresetsAreCreatedDefaultedDeletedAndLoaded()
		{
			var view = OpenRace(Boot(), Yesterday, 2);
			var race = SceneGameplay.Instance.ScreenHorseRacing.ActiveRaceData;
			var filter = Screen<ScreenFormFilterUpdated>();
			// The filter screen edits a separate object from the race's FormFilter.
			Assert.NotNull(filter.EditedFilter);
			Assert.NotSame(race.FormFilter, filter.EditedFilter);

			// Its panels show the edited copy and write changes back to it; applying makes the copy the race's filter.
			var panel = filter.GetComponentInChildren<FormFilterComponentFinishPositionsUpdated>(true);
			// Each private pair is read through F, with its toggle and the position it stands for.
			var pairs = F<Array>(panel, "toggleFinishPosPairs").Cast<object>().Select(p => (toggle: F<ToggleGraphicColor>(p, "Toggle"), position: F<int>(p, "positionValue"))).ToList();
			// A null FinishPositions is treated as empty.
			Assert.Empty(race.FormFilter.FinishPositions ?? new int[0]);
			Assert.All(pairs, p => Assert.True(p.toggle.IsOn));
			// Switching off the last position leaves the others in the edited copy.
			pairs.Last().toggle.ButtonEvent_ToggleIsOn();
			var kept = pairs.SkipLast(1).Select(p => p.position).ToArray();
			Assert.Equal(kept, filter.EditedFilter.FinishPositions);
			// The race's own filter is untouched until Apply.
			Assert.Empty(race.FormFilter.FinishPositions ?? new int[0]);
			// The distance panel's dials, from 4000 m down to 1400 m: the form grid counts the runs within it.
			var to = F<DialSpinner[]>(filter.GetComponentInChildren<FormFilterComponentDistanceUpdated>(true), "toDistanceSpinners");
			// These dial presses change only the edited copy.
			for (int i = 0; i < 3; i++) F<UnityEngine.UI.Button>(to[0], "downButton").onClick.Invoke();
			for (int i = 0; i < 4; i++) F<UnityEngine.UI.Button>(to[1], "upButton").onClick.Invoke();
			// Switches the race view to the form grid.
			view.ButtonEvent_SetFormGridMode();
			Frames(2);
			var buster = Rows(view).Single(h => h.HorseName == "Southerly Buster").GetComponentInChildren<UIFormGridHorseUpdated>(true);
			// Still 2, since the race's filter has not changed yet.
			Assert.Equal("2", Text(buster, "totalRaceText"));
			// Apply copies the edits to the race. Of the runs at 1400 m (2nd) and 1500 m (1st),
			// only the 1400 m one is within the new top of 1400 m.
			filter.ButtonEvent_ApplyFilter();
			Frames(2);
			Assert.Equal(kept, race.FormFilter.FinishPositions);
			Assert.Equal("1", Text(buster, "totalRaceText"));
			// The summary line reflects every part of the applied filter.
			Assert.Equal("<color=#FFCC00></color>Distance 0 to 1400m, All margins, Weight 50 to 90kg, All locations, All starts, All dates, " +
				"Finishing positions: 1st, 2nd, 3rd, All track ratings", Text(filter, "filterDetailsText"));

			filter.ButtonEvent_ShowFilterPresets();
			var presets = Screen<ScreenFilterPresetsUpdated>();
			List<FilterSavePresets> Panels() => Shown<FilterSavePresets>(presets).Where(p => p.FilterPreset != null).ToList();
			// Three built-in presets; built-ins cannot be deleted.
			Assert.Equal(new[] { "Last 5 Starts", "This Track", "Similar Distance" }, Panels().Select(p => p.FilterPreset.Name));
			Assert.All(Panels(), p => Assert.False(p.deleteButton.interactable));

			presets.ButtonEvent_ShowNewPresetNameInput();
			presets.GetComponentInChildren<TMPro.TMP_InputField>(true).text = "Mine";
			// Saves the current filter as a new preset named "Mine".
			presets.ButtonEvent_ConfirmNewPreset();
			var profile = ProfileManager.Active;
			var mine = Panels()[0];
			// The new preset is listed first and is the profile's only saved preset; built-ins are
			// not counted there, and it can be deleted.
			Assert.Equal(("Mine", 1, true), (mine.FilterPreset.Name, profile.GetFilterPresetCount(), mine.deleteButton.interactable));
			Assert.Same(profile.GetFilterPreset(0), mine.FilterPreset);

			mine.ButtonEvent_SetAsDefaultPreset();
			Assert.Same(mine.FilterPreset, profile.DefaultFilterPreset);
			// Only one default indicator is on at a time.
			Assert.Equal(new[] { true, false, false, false }, Panels().Select(p => p.isDefaultIndicator.activeSelf));
			Panels()[1].ButtonEvent_SetAsDefaultPreset();
			Assert.Equal(new[] { false, true, false, false }, Panels().Select(p => p.isDefaultIndicator.activeSelf));
			// Clearing from the current default leaves the profile with no default.
			Panels()[1].ButtonEvent_ClearDefaultPreset();
			Assert.Null(profile.DefaultFilterPreset);

			mine.ButtonEvent_DeletePreset();
			// Deleting takes a second confirming call.
			presets.ButtonEvent_ConfirmDeletePreset();
			Frames(1);
			Assert.Equal(0, profile.GetFilterPresetCount());
			// The three built-ins remain.
			Assert.Equal(3, Panels().Count);

			// Loading a preset applies a copy of it to the race.
			var similar = Panels()[2];
			// Loads the "Similar Distance" preset onto the race.
			similar.ButtonEvent_LoadPreset();
			// The race gets a copy, not the preset's own object, but with equal JSON.
			Assert.NotSame(similar.FilterPreset.Filter, race.FormFilter);
			Assert.Equal(JsonUtility.ToJson(similar.FilterPreset.Filter), JsonUtility.ToJson(race.FormFilter));
			// On a system whose decimal separator is a comma, a preset loads the same.
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			// The culture is changed only inside try, so finally always restores it.
			try
			{
				// de-DE writes decimals with a comma.
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				// After the deletion, panel 1 is "This Track".
				Panels()[1].ButtonEvent_LoadPreset();
			}
			finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
			Assert.Equal(JsonUtility.ToJson(Panels()[1].FilterPreset.Filter), JsonUtility.ToJson(race.FormFilter));
		}

		[Fact]
		public void AnalysisAveragesEachRunnersTimesAndPredictsTodaysTimeFromTheBarrier()
		{
			var view = OpenRace(Boot(), Yesterday, 2);
			var race = SceneGameplay.Instance.ScreenHorseRacing.ActiveRaceData;
			view.ButtonEvent_SetAnalyseMode();
			// Picks the analysis sheet by a column whose name contains predictedTime.
			var sheet = view.GetComponentsInChildren<Briteto.Spreadsheet.Spreadsheet>(true).Single(s => s.ItemData != null && s.ItemData.Any(d => d.FullName.Contains("predictedTime")));
			Frames(2);
			var rows = sheet.DataSource.Select(i => ((HorseAnalysisSpreadsheetDataUpdated)i.Data).Data).ToList();
			// Rows run in ascending order of each runner's average time.
			Assert.Equal(race.Horses.OrderBy(h => rows.Single(r => r.RaceHorse == h).AnalysedData.TimeAverage), rows.Select(r => r.RaceHorse));
			float width = ProfileManager.Active.BarrierWidth;
			foreach (var row in rows)
			{
				var runs = row.RaceHorse.Form;
				// A recorded run time where present, else the calculated one.
				var times = runs.Select(f => (f.RunTime ?? f.CalculatedRunTime).TotalSeconds).ToList();
				var speeds = runs.Select(f => (double)f.CalculatedRunSpeed).ToList();
				// The race distance plus barrier width times barrier number. If the width were 2
				// m, barrier 3 of a 1400 m race would give 1406 m.
				double distance = race.Distance.GetDistance(DistanceUnits.Metres) + width * row.RaceHorse.BarrierNumber;
				var data = row.AnalysedData;
				// The last argument is the number of decimal places compared.
				Assert.Equal(times.Average(), data.TimeAverage.TotalSeconds, 2);
				Assert.Equal(times.Min(), data.TimeBest.TotalSeconds, 3);
				Assert.Equal(times.Max(), data.TimeWorst.TotalSeconds, 3);
				Assert.Equal(distance / speeds.Average(), data.CalculatedRunTimeAverage.TotalSeconds, 2);
				// The best calculated time comes from the fastest speed, so Max here and Min on
				// the next line.
				Assert.Equal(distance / speeds.Max(), data.CalculatedRunTimeBest.TotalSeconds, 2);
				Assert.Equal(distance / speeds.Min(), data.CalculatedRunTimeWorst.TotalSeconds, 2);
			}
			// Each runner's row of the grid shows its values.
			var shown = sheet.GetComponentsInChildren<Briteto.Spreadsheet.SpreadsheetComponent>().Where(c => c.ContentData is HorseAnalysisSpreadsheetDataUpdated).ToList();
			// One shown spreadsheet row per runner.
			Assert.Equal(race.Horses.Length, shown.Count);
			foreach (var component in shown)
			{
				var data = (HorseAnalysisSpreadsheetDataUpdated)component.ContentData;
				// A cell's text, found by its column's full name.
				string Cell(string column) => component.ComponentElements.Single(e => e.ItemData.FullName == column).Text.TextComponent.text;
				Assert.Equal((data.Data.RaceHorse.Name, data.PredictedTimeAverage), (Cell("ui_configurationdata_horsename_long"), Cell("ui_configurationdata_predictedtimeaverage_long")));
			}

			// The predictor turns the weighted, normalised fields into each runner's win chance: here the barrier alone.
			view.ButtonEvent_SetPredictorMode();
			var sliders = view.GetComponentsInChildren<AnalysisPredictorWeightSlider>(true);
			foreach (var slider in sliders)
				slider.GetComponentInChildren<UnityEngine.UI.Slider>(true).value = slider.PredictorField == PredictorField.BarrierNumber ? 0.5f : 0f;
			// Forty frames for the predictor to recompute after the slider changes.
			Frames(40);
			foreach (var row in Rows(view))
				Assert.Equal((1f - (row.ActiveRaceHorse.BarrierNumber - 1) / 5f).ToString("P0"), Text(row.PredictorComponent, "predictedPercentageText"));
		}

		[Fact]
		public void MeetingInformationShowsTrackWeatherImageAndRaceDetails()
		{
			var racing = Boot();
			OpenRace(racing, Yesterday, 2);
			var info = Screen<ScreenMeetingInformationUpdated>();
			var panel = F<PanelRaceInformation>(info, "raceInfoPanel");
			var map = F<UnityEngine.UI.Image>(info, "trackMapSprite");
			// The track map image loads asynchronously.
			StepUntil(() => map.gameObject.activeSelf, 5);
			Assert.Equal(("Randwick", "Australia, NSW", "Coogee Handicap", "6", "1400m"), (Text(info, "meetingNameText"), Text(info, "trackLocationText"), Text(panel, "RaceName"), Text(panel, "Runners"), Text(panel, "Distance")));
			// ToShortTimeString follows the current culture, as does the panel's text.
			Assert.StartsWith("Race 2 - " + racing.ActiveRaceData.UserTime.ToShortTimeString(), Text(panel, "RaceNoAndLocationTime"));
			Assert.NotNull(map.sprite.texture);
			Assert.False(F<Component>(info, "noTrackImageText").gameObject.activeSelf);
			// Waits for the weather data until the temperature text ends in "C".
			StepUntil(() => Text(F<EventWeatherUI>(info, "weatherUI"), "temperatureText").EndsWith("C"), 5);
		}
	}
}
