/*
 * Exercises the racing data path against a local RacingServerHost, which DatabaseManager reaches
 * through the BRITETO_SERVER_URL environment variable. Each test builds the managers with
 * CreateManagers, then drives Unity frames with StepUntil, Frames or WaitReal until callbacks
 * arrive. Call and Download turn callback requests into blocking steps, and LogIn chains the real
 * login reply into LoadProfile and BeginSession, which starts the polling that needs a session.
 * The server's UtcNow hook counts server clock reads, and a test can swap the hook to shift the
 * server's time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Briteto.VELNETIX;
using RacingServer;
using UnityEngine;
using Xunit;

namespace Briteto.Tests
{
	// The racing data through DatabaseManager and the managers, against the racing server stand-in.
	public class RacingDataTests : EngineTest
	{
		/// <summary>
		/// xUnit builds a new class instance for every fact, so each test gets its own server and
		/// its own request counter.
		/// </summary>
		readonly RacingServerHost server = RacingServerHost.Start();
		/// <summary>
		/// Counts server clock reads, incremented atomically in the UtcNow hook; the results test
		/// compares it before and after many frames to show that polling has stopped.
		/// </summary>
		int requests;

		public RacingDataTests()
		{
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url);
			// Any server call that reads the time goes through this hook. The odds test later
			// replaces the hook with a shifted clock, which also stops the counting.
			server.UtcNow = () => { Interlocked.Increment(ref requests); return DateTime.UtcNow; };
		}

		public override void Dispose()
		{
			base.Dispose();
			// The engine is torn down first, then there is a 100 ms real-time pause, and only then
			// is the server shut down.
			Thread.Sleep(100);
			server.Dispose();
		}

		// Meeting ids as the server lays them out from today (UTC): RAN yesterday, FLE and EAG today, ROS tomorrow.
		static string Meeting(int day, string location) => DateTime.UtcNow.Date.AddDays(day).ToString("yyyyMMdd") + "_" + location;
		/// <summary>
		/// These are computed once, from the UTC date when the class is first used. For example,
		/// Meeting(-1, "AUS_NSW_RAN") is yesterday's date as yyyyMMdd followed by "_AUS_NSW_RAN".
		/// </summary>
		static readonly string Yesterday = Meeting(-1, "AUS_NSW_RAN"), Tomorrow = Meeting(1, "AUS_NSW_ROS");

		// The managers GameManager instantiates from its prefabs, in its order, then the Initialise calls it makes.
		static void CreateManagers()
		{
			// Created before the other managers, because the RemoveUpdate call below acts on this
			// manager.
			new GameObject("BritetoBehaviourManager").AddComponent<BritetoBehaviourManager>();
			DataModelTests.Manager<DatabaseManager>();
			var profiles = DataModelTests.Manager<ProfileManager>();
			var time = DataModelTests.Manager<TimeManager>();
			var affiliates = DataModelTests.Manager<AffiliateManager>();
			DataModelTests.Manager<EventDataManager>();
			DataModelTests.Manager<OddsManager>();
			DataModelTests.Manager<RaceResultsManager>();
			DataModelTests.Manager<SessionManager>();
			// The built-in filter presets that the profile test checks come from the FilterManager
			// made here.
			DataModelTests.CreateFilterManager();
			// Only the profile, time and affiliate managers get an Initialise call, in this order;
			// the rest are used without one.
			profiles.Initialise();
			// Its update renews subscriptions through GameManager's application settings, which these tests do not build.
			BritetoBehaviourManager.RemoveUpdate(profiles);
			time.Initialise();
			affiliates.Initialise();
		}

		/// <summary>
		/// The callback only stores the reply; frames are stepped until it is non-null, so a
		/// request whose callback never runs ends at StepUntil's limit.
		/// </summary>
		static WWWDataResponse Call(Action<Action<WWWDataResponse>> request)
		{
			WWWDataResponse response = null;
			request(r => response = r);
			StepUntil(() => response != null);
			return response;
		}

		/// <summary>
		/// A separate done flag is needed because the callback can deliver null, as it does for a
		/// meeting the server does not know.
		/// </summary>
		static MeetingData Download(string meetingId)
		{
			MeetingData meeting = null;
			bool done = false;
			EventDataManager.Instance.RequestMeetingData(meetingId, onMeetingDownloadedCallback: m => { meeting = m; done = true; });
			StepUntil(() => done);
			return meeting;
		}

		/// <summary>
		/// Tests pass a fresh Guid-based saveId so no earlier local save is read; only the odds
		/// test writes its save file before logging in.
		/// </summary>
		static void LogIn(string saveId)
		{
			var login = Call(r => DatabaseManager.UserLogin("demo@example.com", "Password1", r));
			ProfileManager.Instance.LoadProfile(login.data, saveId);
			SessionManager.BeginSession();
		}

		/// <summary>
		/// Steps one frame at a time with a 1 ms sleep until real time has passed, for work that
		/// waits on wall-clock time rather than a frame count.
		/// </summary>
		static void WaitReal(double seconds)
		{
			var until = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < until) { Frames(1); Thread.Sleep(1); }
		}

		[Fact]
		public void CurrentMeetingsArriveOnceWithRacesSortedAndPastRacesJumped()
		{
			CreateManagers();
			var events = EventDataManager.Instance;
			var announced = new List<string>();
			// The subscription is made before the request, so no announcement can be missed.
			EventDataManager.SubscribeToNewMeetingAvaliable(m => announced.Add(m.Id.MeetingId));
			string[] expected = { Yesterday, Meeting(0, "AUS_VIC_FLE"), Meeting(0, "AUS_QLD_EAG"), Tomorrow };

			events.RequestCurrentMeetings();
			StepUntil(() => expected.All(id => events.GetMeetingData(id) != null));
			Frames(2);

			// The comparison sorts both lists and drops repeats, so it checks only which meetings
			// were announced.
			Assert.Equal(expected.OrderBy(x => x), announced.Distinct().OrderBy(x => x));
			// Twenty slots leave room above the ten races. Unused slots stay null, and the Where
			// below drops them.
			var upcoming = new RaceData[20];
			RaceData lastJumped = null;
			events.PopulateUpcomingRacesArray(ref upcoming, ref lastJumped);
			var next = upcoming.Where(r => r != null).ToList();
			var all = expected.SelectMany(id => events.GetMeetingData(id).Races).ToList();
			Assert.Equal(10, all.Count);
			// A race counts as upcoming while its UserTime is no more than a minute past: one that
			// started 30 seconds ago is listed, one two minutes ago is jumped and
			// UnconfirmedClosed.
			Assert.Equal(all.Count(r => r.UserTime >= DateTime.Now.AddMinutes(-1)), next.Count);
			Assert.Equal(next.OrderBy(r => r.UserTime), next);
			Assert.All(next, r => Assert.False(r.HasEventJumped()));
			Assert.True(lastJumped.HasEventJumped() && lastJumped.UserTime < DateTime.Now.AddMinutes(-1));
			Assert.All(all.Where(r => r.UserTime < DateTime.Now.AddMinutes(-1)), r => Assert.Equal(EventStatus.UnconfirmedClosed, r.Status));

			// The next race to run jumps once its (new) start has passed, and the status subscribers hear of it.
			var jumped = new List<RaceData>();
			EventDataManager.SubscribeToEventStatusUpdate((race, results) => jumped.Add(race));
			// Moving the start two minutes back puts it past the one-minute mark, so a single
			// frame is enough for the jump to be noticed and announced.
			next[0].TimeUtc = DateTime.UtcNow.AddMinutes(-2);
			Frames(1);
			Assert.Equal(new[] { next[0] }, jumped);
			Assert.True(next[0].HasEventJumped());

			// A meeting already held is answered at once; one the server does not know arrives as null.
			Assert.Same(events.GetMeetingData(Yesterday), Download(Yesterday));
			Assert.Null(Download(Meeting(0, "AUS_NSW_XXX")));
		}

		[Fact]
		public void RaceFormDownloadsOnceThenComesFromTheCache()
		{
			CreateManagers();
			var race = Download(Yesterday).Races[0];
			var answers = new List<EventEntryData>();
			// Two requests are made before any reply arrives; both callbacks get the same form
			// object, and its entries become the race's Horses.
			EventDataManager.Instance.RequestFullRaceData(race.Id, false, (id, form) => answers.Add(form));
			EventDataManager.Instance.RequestFullRaceData(race.Id, false, (id, form) => answers.Add(form));
			StepUntil(() => answers.Count == 2);

			Assert.Same(answers[0], answers[1]);
			Assert.Equal(6, race.Horses.Length);
			Assert.Same(answers[0].Entries, race.Horses);
			// The form is now cached, so this third request answers at once, without stepping any
			// frames.
			EventDataManager.Instance.RequestFullRaceData(race.Id, false, (id, form) => answers.Add(form));
			Assert.Same(answers[0], answers[2]);

			// Form from today on is premium: without a subscription or an unlock the server withholds it.
			var premium = Download(Tomorrow).Races[0];
			// A race from tomorrow is premium. Without a subscription or unlock the callback gets
			// null, and the race keeps no entry data.
			EventDataManager.Instance.RequestFullRaceData(premium.Id, false, (id, form) => answers.Add(form));
			StepUntil(() => answers.Count == 4);
			Assert.Null(answers[3]);
			Assert.False(premium.HasEntryData());
		}

		[Fact]
		public void DatabaseManagerReportsAMissingServer()
		{
			CreateManagers();
			// Port 9 on loopback has no server listening. The address is set after the managers
			// exist, so the request must read it when it is made.
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", "http://127.0.0.1:9/");
			Assert.Equal(WWWError.NoResponse, Call(r => DatabaseManager.GetAllOddVendors(r)).Error);
		}

		[Fact]
		public void StartTimesArePolledWhileLoggedInForRacesStillToRun()
		{
			CreateManagers();
			var past = Download(Yesterday).Races[1];
			var future = Download(Tomorrow).Races[0];
			TimeManager.Instance.SubscribeToRaceStartTime(past);
			TimeManager.Instance.SubscribeToRaceStartTime(future);
			// Gives the first start-time poll time to fill TimeUtc for both races.
			WaitReal(0.3);
			DateTime pastStart = past.TimeUtc.Value, futureStart = future.TimeUtc.Value;
			var changed = new List<RaceData>();
			EventDataManager.SubscribeToEventTimeUpdate((race, time) => changed.Add(race));

			past.TimeUtc = pastStart.AddHours(-1);
			future.TimeUtc = futureStart.AddHours(1);
			// Without a login, 3700 frames pass and the shifted future start is still not
			// corrected, so polling needs a session.
			Frames(3700);
			WaitReal(0.3);
			Assert.Equal(futureStart.AddHours(1), future.TimeUtc);

			LogIn("times-" + Guid.NewGuid());
			// After login the future race gets its server start back. The past race keeps its
			// shifted time, and only the future race is reported as changed.
			StepUntil(() => future.TimeUtc == futureStart);
			Assert.Equal(pastStart.AddHours(-1), past.TimeUtc);
			Assert.Equal(new[] { future }, changed);

			future.TimeUtc = futureStart.AddHours(1);
			Frames(3600);
			// Shifting the time again is corrected again after 3600 more frames, so polling
			// repeats rather than running once.
			StepUntil(() => future.TimeUtc == futureStart);
		}

		[Fact]
		public void OddsOfAWatchedRaceMergeAndFollowTheProfilesPreferredVendor()
		{
			CreateManagers();
			string saveId = "odds-" + Guid.NewGuid();
			Directory.CreateDirectory(GameConstants.DirectoryPathProfiles);
			// The save sets vendor 3 in slot 1 before login. LoadProfile reads it, and slot 2 then
			// resolves to vendor 1.
			File.WriteAllText(GameConstants.DirectoryPathProfiles + saveId + ".save", "{\"oddsVendorIdSlot1\":3}");
			var race = Download(Tomorrow).Races[0];
			LogIn(saveId);
			var odds = OddsManager.Instance;
			StepUntil(() => odds.GetOddVendors().Count == 3);
			Assert.Equal(new[] { 3, 1 }, new[] { odds.GetPreferedOddVendorId(PreferedOddVendor.PreferedOddVendor1), odds.GetPreferedOddVendorId(PreferedOddVendor.PreferedOddVendor2) });

			var updates = new List<(EventOdds odds, int[] vendors)>();
			odds.WatchRaceForOdds(race.Id, (o, v) => updates.Add((o, v.ToArray())));
			StepUntil(() => updates.Count == 1);
			var first = updates[0].odds;
			Assert.Equal(new[] { 1, 2, 3 }, first.BookmakerOdds.Keys.OrderBy(x => x));
			Assert.Equal(6, first.BookmakerOdds[3].HorseOdds.Count);
			Assert.Equal(new[] { 3, 1 }, updates[0].vendors);
			float[] was = first.BookmakerOdds[1].HorseOdds.Select(h => h.Top1).ToArray();

			// Watching all vendors asks again at once; the newer odds merge into the cached ones.
			server.UtcNow = () => DateTime.UtcNow.AddMinutes(40);
			odds.WatchRaceForOdds(race.Id, (o, v) => updates.Add((o, v)), watchingAllOddVendors: true);
			StepUntil(() => updates.Count >= 3);
			// Later updates carry the same EventOdds object: new prices are merged into it, and
			// odd trends are set where prices moved.
			Assert.Same(first, updates.Last().odds);
			Assert.NotEqual(was, first.BookmakerOdds[1].HorseOdds.Select(h => h.Top1).ToArray());
			Assert.Contains(first.BookmakerOdds[1].HorseOdds, h => h.OddTrends != 0);
		}

		[Fact]
		public void VendorListKeepsDisplayOrderAndSkipsUnknownPreferredVendors()
		{
			CreateManagers();
			LogIn("vendors-" + Guid.NewGuid());
			var odds = OddsManager.Instance;
			StepUntil(() => odds.GetOddVendors().Count == 3);
			// The fourth argument sets display order: C=3, A=1, B=2 sorts to A, B, C. B, the only
			// vendor with false as its fifth argument, is hidden, while null counts as visible.
			odds.SetNewVendorsList(new List<OddVendor> { new OddVendor("C", 7, true, 3, true, 0), new OddVendor("A", 5, false, 1, null, 0), new OddVendor("B", 6, true, 2, false, 0) });
			Assert.Equal(new[] { "A", "B", "C" }, odds.GetOddVendors().Select(v => v.Name));
			Assert.Equal(new[] { "A", "C" }, odds.GetVisibleOddVendors().Select(v => v.Name));

			var profile = ProfileManager.Active;
			profile.SetDefaultBookieID(new OddVendor("Gone", 9, true, 9, true, 0), 1);
			profile.SetDefaultBookieID(odds.GetOddVendor("C"), 2);
			// The unknown id 9 in slot 1 is skipped. C from slot 2 moves up to first preferred,
			// and the second falls to A (5).
			Assert.Equal(7, odds.GetPreferedOddVendorId(PreferedOddVendor.PreferedOddVendor1));
			Assert.Equal(5, odds.GetPreferedOddVendorId(PreferedOddVendor.PreferedOddVendor2));
			// Asking for the Count position gives InvalidBookmakerId.
			Assert.Equal(OddsManager.InvalidBookmakerId, odds.GetPreferedOddVendorId(PreferedOddVendor.Count));
		}

		[Fact]
		public void ResultsOfWatchedRacesPastTheirStartReachTheRaceAndWatchingStops()
		{
			CreateManagers();
			var race = Download(Yesterday).Races[0];
			var statuses = new List<EventStatus>();
			EventDataManager.SubscribeToEventStatusUpdate((r, results) => statuses.Add(r.Status));
			// Before login, watching gives no results yet.
			Assert.Null(RaceResultsManager.WatchRace(race.Id.EventId));
			LogIn("results-" + Guid.NewGuid());

			StepUntil(() => RaceResultsManager.Instance.GetResults(race.Id.EventId) != null);
			var result = RaceResultsManager.Instance.GetResults(race.Id.EventId);
			Assert.Equal(EventStatus.Completed, race.Status);
			Assert.Same(result, race.CurrentResults);
			Assert.Equal(new[] { EventStatus.Completed }, statuses);
			// Horses 1 to 6 hold every place from 1 to 6 exactly once.
			Assert.Equal(Enumerable.Range(1, 6), Enumerable.Range(1, 6).Select(n => result.GetHorsePosition(n.ToString())).OrderBy(p => p));
			Assert.Equal(3, result.GetResultsString(3).Split(' ').Length);

			int before = requests;
			Frames(700);
			WaitReal(0.3);
			// No server clock reads happened over 700 frames and a real-time wait, so watching
			// stopped once results came.
			Assert.Equal(before, requests);
			Assert.Same(result, RaceResultsManager.WatchRace(race.Id.EventId));
		}

		[Fact]
		public void SessionBeginsOnceAndItsEndLogsOutAffiliatesAndClearsCookiesAndTheDownloadCache()
		{
			CreateManagers();
			var states = new List<string>();
			SessionManager.Instance.SubscribeToSessionStateChange((on, reason) => states.Add(on + ":" + reason));
			Download(Yesterday);
			LogIn("session-" + Guid.NewGuid());
			// A second BeginSession adds no state change; the first records True with an empty
			// reason.
			SessionManager.BeginSession();
			StepUntil(() => OddsManager.Instance.GetOddVendors().Count == 3);
			var booki = AffiliateManager.GetAffiliate<AffiliateFantasyBooki>();
			Assert.Same(booki, AffiliateManager.GetPrimaryAffiliate());
			Assert.Equal(("Demo User", 1000f), (booki.AccountUserName, booki.AccountBalance));
			Assert.Equal(WWWError.None, Call(r => DatabaseManager.GetRemainingUnlocks(r)).Error);

			SessionManager.EndSession("ui_TOS_rejected");
			// A repeated EndSession is ignored, so only the first reason is recorded.
			SessionManager.EndSession("again");
			Assert.False(SessionManager.IsLoggedIn());
			Assert.Equal(new[] { "True:", "False:ui_TOS_rejected" }, states);
			// Ending the session clears the downloaded meetings and the affiliate's account name,
			// and later calls are NotAuthenticated.
			Assert.Null(EventDataManager.Instance.GetMeetingData(Yesterday));
			Assert.Null(booki.AccountUserName);
			Assert.Equal(WWWError.NotAuthenticated, Call(r => DatabaseManager.GetRemainingUnlocks(r)).Error);
		}

		[Fact]
		public void ProfileLoadsFromTheLoginReplyAndKeepsItsLocalSave()
		{
			CreateManagers();
			var filters = FilterManager.Instance;
			Assert.Equal(new[] { "Last 5 Starts", "This Track", "Similar Distance" }, filters.builtInPresets.Select(p => p.Name));
			Assert.All(filters.builtInPresets, p => Assert.True(p.BuiltIn));
			var login = Call(r => DatabaseManager.UserLogin("demo@example.com", "Password1", r));
			var profiles = ProfileManager.Instance;
			var selected = new List<Profile>();
			profiles.RegisterSetProfileCallback(selected.Add);
			string saveId = "demo-" + Guid.NewGuid();

			profiles.LoadProfile(login.data, saveId);
			var profile = ProfileManager.Active;
			Assert.Equal(new[] { profile }, selected);
			Assert.Equal("Demo", profile.UserAccountDetails.FirstName);
			Assert.Equal(1000f, profile.FantasyBooki.Balance);
			// A profile with no local save starts with slot 1 at -1, a stake of 2 and unset
			// distance units.
			Assert.Equal((-1, 2, DistanceUnits.Unset), (profile.OddsVendorIdSlot1, profile.DefaultStake, profile.DistanceUnits));

			var distances = new List<DistanceUnits>();
			profile.AddPreferedDistanceUnitChangedListener(distances.Add);
			profile.SetDefaultDistanceUnit(DistanceUnits.Furlong);
			// Setting the same unit twice notifies listeners only once.
			profile.SetDefaultDistanceUnit(DistanceUnits.Furlong);
			Assert.Equal(new[] { DistanceUnits.Furlong }, distances);
			profile.SetHasDoneMeetingTutorial(true);
			// Marking the tutorial done twice counts it once, as the reload's
			// NumberOfTutorialsCompleted of 1 shows.
			profile.SetHasDoneMeetingTutorial(true);
			profile.SetDefaultStake(5);
			profile.SetDefaultBookieID(new OddVendor("Fixed Odds Co", 2, true, 2, true, 0), 2);
			var mine = new FilterPreset("Mine", filters.builtInPresets[2].Filter.Clone());
			profile.AddNewFilterPreset(mine);
			profile.DefaultFilterPreset = filters.builtInPresets[1];
			profile.SaveLocalData();

			profiles.UnloadActiveProfile();
			Assert.Null(selected.Last());
			Assert.False(ProfileManager.HasActiveProfile);
			// Reloading from the same reply and saveId restores every setting saved above, and a
			// built-in default preset resolves to the same instance.
			profiles.LoadProfile(login.data, saveId);
			profile = ProfileManager.Active;
			Assert.Equal((DistanceUnits.Furlong, 5, 2, true, 1), (profile.DistanceUnits, profile.DefaultStake, profile.OddsVendorIdSlot2, profile.HasDoneMeetingTutorial, profile.NumberOfTutorialsCompleted));
			Assert.Equal("Mine", profile.GetFilterPreset(0).Name);
			Assert.Same(filters.builtInPresets[1], profile.DefaultFilterPreset);

			// A user preset as default is kept by its index; an unreadable save starts afresh; an unreadable reply loads no profile.
			profile.DefaultFilterPreset = profile.GetFilterPreset(0);
			profile.SaveLocalData();
			// A user preset chosen as default is saved by its index and found again on load.
			profiles.LoadProfile(login.data, saveId);
			Assert.Same(ProfileManager.Active.GetFilterPreset(0), ProfileManager.Active.DefaultFilterPreset);
			File.WriteAllText(GameConstants.DirectoryPathProfiles + saveId + ".save", "{ not json");
			profiles.LoadProfile(login.data, saveId);
			// After an unreadable save the profile still loads, with the default stake of 2 and no
			// user presets.
			Assert.Equal((2, 0), (ProfileManager.Active.DefaultStake, ProfileManager.Active.GetFilterPresetCount()));
			// An empty save starts afresh as well.
			File.WriteAllText(GameConstants.DirectoryPathProfiles + saveId + ".save", "");
			profiles.LoadProfile(login.data, saveId);
			Assert.True(ProfileManager.HasActiveProfile);
			Assert.Equal((2, 0), (ProfileManager.Active.DefaultStake, ProfileManager.Active.GetFilterPresetCount()));
			// A reply that is not a profile leaves no active profile, and the callbacks are told
			// null.
			profiles.LoadProfile("<html>", saveId);
			Assert.False(ProfileManager.HasActiveProfile);
			Assert.Null(selected.Last());
		}
	}
}
