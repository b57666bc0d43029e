/*
 * Exercises the game's betting features against a local racing server. It covers bet selections
 * and their stake totals, the bet slip and its limits, the fantasy bookie's balance, the bet
 * calculator, the active-bets panel, bet history, hit-rate rows, pie graphs, affiliates, odds
 * merging, vendor logos and zipped offline history. Most tests first call StartServerAndManagers,
 * which starts the server, points the game at it through an environment variable and creates the
 * manager singletons, and then LogIn, which waits until Booki refers to the freshly rebuilt
 * fantasy bookie. Server replies arrive asynchronously, so helpers such as Call, Download, Place
 * and OddsOf pump frames with StepUntil until a callback fires or a status changes. Settlement
 * tests move the server's UtcNow into the early hours of yesterday so yesterday's races still take
 * bets, then restore it and log in again so the bets are paid out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Briteto.ContentLibrary.UIModule;
using Briteto.VELNETIX;
using Briteto.VELNETIX.FantasyBooki;
using Newtonsoft.Json.Linq;
using RacingServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Briteto.Tests
{
	// Betting: bet selection and slip, calculator, active bets, history, graphs, fantasy bookie, odds model, offline history.
	public class BettingTests : EngineTest
	{
		/// <summary>
		/// Set only by StartServerAndManagers; tests that never start a server leave it null, so
		/// Dispose skips it.
		/// </summary>
		RacingServerHost server;
		/// <summary>
		/// Inactive parent created lazily by Make, so components built under it stay asleep until
		/// Wake moves them to the scene root.
		/// </summary>
		GameObject shelf;


		/// <summary>
		/// Engine teardown runs first; the server is stopped after a short pause, and only if this
		/// test started one.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (server != null) { Thread.Sleep(100); server.Dispose(); }
		}

		#region Setup
		/// <summary>
		/// Wrapper whose single GameObject field lets JsonUtility turn a prefab name into the
		/// prefab object.
		/// </summary>
		[Serializable] public class Ref { public GameObject p; }

		// A prefab of src/Assets/Data by name, and an instance of it as the program makes.
		static GameObject Asset(string name) => JsonUtility.FromJson<Ref>("{\"p\":\"" + name + "\"}").p;

		static GameObject Prefab(string name) => UnityEngine.Object.Instantiate(Asset(name));

		/// <summary>
		/// Each call makes a fresh GameObject named after the component type and adds one T to it,
		/// the way the manager singletons are created here.
		/// </summary>
		static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

		/// <summary>
		/// DeclaredOnly means each lookup sees one class at a time, so Field walks the base types
		/// itself.
		/// </summary>
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// Searches the object's own type, then each base type, for a field of that name, public or
		/// not. A name that no type declares runs past object, and the loop then fails on a null
		/// type instead of returning null.
		/// </summary>
		static FieldInfo Field(object o, string field)
		{
			for (var t = o.GetType(); ; t = t.BaseType)
				if (t.GetField(field, Declared) is FieldInfo f) return f;
		}

		/// <summary>
		/// Writes private serialized fields, so affiliates and components can be configured as the
		/// inspector would configure them.
		/// </summary>
		static void Set(object o, string field, object value) => Field(o, field).SetValue(o, value);

		/// <summary>
		/// Reads a field and casts it to T; a wrong T throws InvalidCastException.
		/// </summary>
		static T Get<T>(object o, string field) => (T)Field(o, field).GetValue(o);

		// A component asleep on an inactive shelf (as a prefab), its given fields set (a function of its transform makes a
		// child) and its left-out serialized references given blank children, as the stand-in does for a prefab's.
		T Make<T>(Transform parent = null, params object[] fields) where T : Component
		{
			// The shelf is built once per test and kept inactive, so Awake and OnEnable of
			// everything under it wait until Wake.
			if (shelf == null) { shelf = new GameObject("Shelf"); shelf.SetActive(false); }
			var go = new GameObject(typeof(T).Name, typeof(RectTransform));
			go.transform.SetParent(parent ?? shelf.transform, false);
			var c = go.AddComponent<T>();
			// Fields come in name/value pairs: fields[0] is a name, fields[1] its value, and so
			// on. A Func<Transform, object> value is called with the new object's transform so it
			// can build a child there; any other value, such as a component from another Make, is
			// stored as given.
			for (int i = 0; i < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1] is Func<Transform, object> child ? child(go.transform) : fields[i + 1]);
			// Filling runs after the given fields are set, so only references that are still null
			// receive blank children.
			Fill(c, 0);
			return c;
		}

		/// <summary>
		/// Walks from the concrete type up to MonoBehaviour or Component, excluding those. Each
		/// null public or [SerializeField] field whose type is GameObject or a non-abstract
		/// component gets a new child object. Components created this way are filled in turn, down
		/// to depth 3, which ends chains of components whose fields name each other's types.
		/// </summary>
		static void Fill(Component c, int depth)
		{
			for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(Declared))
				{
					// Graphic is abstract and can't be added, so fields of that type receive an
					// Image instead.
					var ft = f.FieldType == typeof(Graphic) ? typeof(Image) : f.FieldType;
					if (f.GetValue(c) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && depth < 3 && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract))
					{
						var child = new GameObject(f.Name);
						child.transform.SetParent(c.transform, false);
						// A GameObject field takes the child itself, and a Transform field takes
						// the child's existing transform; any other type is added to the child as
						// a new component.
						var value = ft == typeof(GameObject) ? (object)child : ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
						f.SetValue(c, value);
						// Transforms are not filled further, since they hold no serialized
						// references.
						if (value is Component v && !(v is Transform)) Fill(v, depth + 1);
					}
				}
		}

		/// <summary>
		/// Detaching to the root takes the object off the inactive shelf, which activates it and
		/// runs its Awake; the same component is returned for chaining.
		/// </summary>
		static T Wake<T>(T c) where T : Component { c.transform.SetParent(null, false); return c; }

		// A text's first format argument (shown unlocalised through a "{0}" text).
		static string Arg(BritetoTextMeshProAddOn text)
		{
			// With localisation off, the "{0}" pattern is formatted as it stands, so DisplayText
			// becomes the bare first argument, e.g. "1,000.00" for the account balance.
			text.ShouldLocalise = false;
			text.SetText("{0}");
			return text.DisplayText;
		}

		// The managers as GameManager makes them (its manager prefabs where they hold data), then its Initialise calls.
		void StartServerAndManagers(string affiliates = null)
		{
			// Each test gets its own server, and its Url is published before any manager is
			// created that could read BRITETO_SERVER_URL.
			server = RacingServerHost.Start();
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url);
			Add<BritetoBehaviourManager>();
			Add<DatabaseManager>();
			Add<EventDataManager>();
			Add<SessionManager>();
			Add<OddsManager>();
			Add<RaceResultsManager>();
			DataModelTests.CreateFilterManager();
			Prefab("StaticReferences");
			Prefab("ScreenManagerTormeTia");
			// When affiliate JSON is given, it overwrites the prefab's serialized fields before
			// Initialise, so a test can choose which region affiliates exist.
			var manager = Prefab("AffiliateManager").GetComponent<AffiliateManager>();
			if (affiliates != null) JsonUtility.FromJsonOverwrite(affiliates, manager);
			var time = Add<TimeManager>();
			// ProfileManager is initialised before TimeManager and AffiliateManager, and is then
			// taken off BritetoBehaviourManager's update list.
			Add<ProfileManager>().Initialise();
			BritetoBehaviourManager.RemoveUpdate(ProfileManager.Instance);
			time.Initialise();
			manager.Initialise();
		}

		/// <summary>
		/// Looked up on every read, so after a login rebuilds the affiliates it returns the new
		/// bookie instead of the old one.
		/// </summary>
		static AffiliateFantasyBooki Booki => AffiliateManager.GetAffiliate<AffiliateFantasyBooki>();

		/// <summary>
		/// Issues the request with a callback that stores the reply, then pumps frames until the
		/// reply is set.
		/// </summary>
		static WWWDataResponse Call(Action<Action<WWWDataResponse>> request)
		{
			WWWDataResponse response = null;
			request(r => response = r);
			StepUntil(() => response != null);
			return response;
		}

		// Logs in as the login screen does; the vendor list that follows rebuilds the affiliates.
		static void LogIn(bool guest = false)
		{
			// Any open session is ended first, so a second LogIn in one test, such as switching to
			// a guest, starts from no session.
			if (SessionManager.IsLoggedIn()) SessionManager.EndSession("test");
			// The previous bookie is remembered so that the wait below ends only when the vendor
			// list has made a different instance.
			var before = Booki;
			var login = Call(r => { if (guest) DatabaseManager.GuestLogin(r); else DatabaseManager.UserLogin("demo@example.com", "Password1", r); });
			ProfileManager.Instance.LoadProfile(login.data, "betting-" + Guid.NewGuid());
			SessionManager.BeginSession();
			StepUntil(() => Booki != null && Booki != before);
			Frames(2);
		}

		/// <summary>
		/// Logs in again on a separate request and reads FantasyBooki.Balance from the reply, the
		/// amount held by the server, for comparison with the client's AccountBalance.
		/// </summary>
		static float ServerBalance() => (float)JObject.Parse(Call(r => DatabaseManager.UserLogin("demo@example.com", "Password1", r)).data)["FantasyBooki"]["Balance"];

		/// <summary>
		/// Builds a meeting id from today's UTC date shifted by day, in yyyyMMdd form, then "_" and
		/// the location code; day -1 gives yesterday's meeting.
		/// </summary>
		static string Meeting(int day, string location) => DateTime.UtcNow.Date.AddDays(day).ToString("yyyyMMdd") + "_" + location;

		static MeetingData Download(string meetingId)
		{
			MeetingData meeting = null;
			// Completion is seen only through the downloaded callback, which sets meeting and ends
			// the wait.
			EventDataManager.Instance.RequestMeetingData(meetingId, onMeetingDownloadedCallback: m => meeting = m);
			StepUntil(() => meeting != null);
			return meeting;
		}

		/// <summary>
		/// Initialises a selection for the type, race and odds vendor and puts every given horse in
		/// group 0, so several horses form a boxed exotic selection; race may be null when a test
		/// only prices the selection.
		/// </summary>
		static BetEntrySelectionUpdated Selection(BetType type, RaceData race, int vendor, params int[] horses)
		{
			var selection = new BetEntrySelectionUpdated();
			selection.Initialise(type, race, vendor);
			foreach (int horse in horses) selection.AddEntry(horse, 0, false);
			return selection;
		}

		static PlayerBets Bet(RaceData race, BetType type, int stake, int vendor, params int[] horses)
		{
			var selection = Selection(type, race, vendor, horses);
			// The bet records both the unit stake and the selection's total over all combinations,
			// e.g. a boxed trifecta of three runners at 10 totals 6 × 10 = 60.
			return PlayerBets.CreateNewBet(selection, DatabaseManager.LoginRegionId, stake, selection.CalculateTotalStake(stake));
		}

		static PlayerBets[] Place(params PlayerBets[] bets)
		{
			Booki.PlaceBets(bets);
			// Waits until every bet has left pending server validation, whether it was accepted or
			// refused.
			StepUntil(() => bets.All(b => !b.Status.IsPendingServerValidation()));
			return bets;
		}

		// The bet screen from its prefab as the gameplay scene loads it, with the screens it opens (overlay, slip error, guest refusal).
		static ScreenBetManagement OpenBetScreen()
		{
			var screens = ScreenManagerTormeTia.Instance;
			// Each screen is registered under its name's hash before the bet screen loads, so
			// lookups by hash find these instances.
			foreach (var name in new[] { "PF_ScreenOverlay", "PF_ScreenBetSlipError", "PF_ScreenGuestDisallowed" })
				screens.Screens[name.ToHash()] = Prefab(name).GetComponent<BritetoScreen>();
			var screen = screens.LoadScreen<ScreenBetManagement>(Asset("PF_ScreenBetManagement"));
			Frames(2);
			return screen;
		}

		/// <summary>
		/// Looks a registered screen up by hash and reports whether it is enabled, which shows
		/// which screen an action opened.
		/// </summary>
		static bool Enabled(int screenHash) => ScreenManagerTormeTia.Instance.GetScreen(screenHash).Enabled;

		static EventOdds OddsOf(RaceData race)
		{
			EventOdds odds = null;
			// The watcher may report other events, so only odds whose EventId matches this race
			// are kept.
			OddsManager.Instance.WatchRaceForOdds(race.Id, (o, v) => { if (o.EventId == race.Id.EventId) odds = o; }, true);
			StepUntil(() => odds != null);
			return odds;
		}

		// Win bets on yesterday's Randwick R1, then Belmont R1, then Place bets on Randwick R2, each on every runner, placed while
		// the server's clock stood before the races; settled at the next login: one winner a Win race, two a Place race.
		PlayerBets[] SettledBets()
		{
			var ran = Download(Meeting(-1, "AUS_NSW_RAN"));
			var bel = Download(Meeting(-1, "USA_NY_BEL"));
			// With the server's clock at 01:00 UTC on yesterday's date, yesterday's races are
			// still ahead of it, so the server accepts the bets.
			server.UtcNow = () => DateTime.UtcNow.Date.AddDays(-1).AddHours(1);
			// Each pair places one bet of 10 on every runner of that race with vendor 2, so every
			// race holds exactly one bet per runner.
			foreach (var (race, type) in new[] { (ran.Races[0], BetType.Win), (bel.Races[0], BetType.Win), (ran.Races[1], BetType.Place) })
				Place(Enumerable.Range(1, race.HorseCount).Select(n => Bet(race, type, 10, 2, n)).ToArray());
			// Restoring real time puts the races in the past, and the login that follows returns
			// them settled and paid.
			server.UtcNow = () => DateTime.UtcNow;
			LogIn();
			// Reads back by index every bet the new bookie reports after that login.
			return Enumerable.Range(0, Booki.GetBetCount()).Select(Booki.GetBetByIndex).ToArray();
		}
		#endregion

		[Fact]
		public void BetSelectionKeepsItsGroupsKnowsABoxAndRefusesAnIncompleteSelection()
		{
			// Runner 2 is added twice and runner 3 comes first, yet the slip shows 1, 2, 3, so the
			// repeat is dropped and the group is kept in order.
			var trifecta = Selection(BetType.Trifecta, null, -1, 3, 1, 2, 2);
			// Group 3 lies beyond a trifecta's three positions (0 to 2), and the asserts below
			// show that the selection is unchanged by it.
			trifecta.AddEntry(9, 3, false);
			Assert.True(trifecta.IsBoxed);
			Assert.Equal(new[] { new[] { 1, 2, 3 } }, trifecta.GetEntrySelectionForBetSlip());
			Assert.Equal(new[] { "1, 2, 3", "", "" }, trifecta.CreateEntrySelectionText());
			// Boxed over three runners and three positions gives 3 × 2 × 1 = 6 orders, so a unit
			// stake of 5 totals 30.
			Assert.Equal(6 * 5, trifecta.CalculateTotalStake(5));

			// A runner in group 1 ends the box, and with group 2 still empty the selection is
			// incomplete and prices at 0.
			trifecta.AddEntry(4, 1, false);
			Assert.False(trifecta.IsBoxed);
			Assert.False(trifecta.IsCompleteAndValidSelection());
			Assert.Equal(0, trifecta.CalculateTotalStake(5));
			trifecta.AddEntry(1, 2, false);
			Assert.True(trifecta.IsCompleteAndValidSelection());
			Assert.Equal(new[] { new[] { 1, 2, 3 }, new[] { 4 }, new[] { 1 } }, trifecta.GetEntrySelectionForBetSlip());
			// Groups {1,2,3}, {4}, {1}: first place can't be 4 or 1, since those hold second and
			// third, leaving 2 or 3, so 2 combinations × 5 = 10.
			Assert.Equal(2 * 5, trifecta.CalculateTotalStake(5));

			var exacta = Selection(BetType.Exacta, null, -1, 1, 2);
			// Group 1 receives the same two runners as group 0, and the selection still counts as
			// boxed; differing runners in the groups, added below, end the box.
			exacta.AddEntry(2, 1, false);
			exacta.AddEntry(1, 1, false);
			Assert.True(exacta.IsBoxed);
			exacta.AddEntry(3, 0, false);
			exacta.AddEntry(4, 1, false);
			Assert.False(exacta.IsBoxed);
			// A single runner can't fill both quinella places, so the selection is incomplete.
			Assert.False(Selection(BetType.Quinella, null, -1, 4).IsCompleteAndValidSelection());
		}

		// Counts the ways to fill the positions from the groups (group 1 alone is boxed), no runner in two positions.
		static int Combinations(int positions, List<int>[] groups)
		{
			// When only group 0 holds runners, the selection is boxed and group 0 stands for every
			// position; e.g. 2 positions over {1,2} give (1,2) and (2,1), two ways.
			var used = groups.Skip(1).All(g => g.Count == 0) ? Enumerable.Repeat(groups[0], positions) : groups;
			// Starts from one empty order and extends each partial order by every runner of the
			// next group that it doesn't already contain, so the count is built position by
			// position.
			IEnumerable<int[]> ways = new[] { new int[0] };
			foreach (var group in used)
				ways = ways.SelectMany(w => group.Where(n => !w.Contains(n)).Select(n => w.Append(n).ToArray())).ToList();
			return ways.Count();
		}

		[Fact]
		public void StakeTotalIsCombinationsTimesStakeForEveryBetType()
		{
			// L is shorthand that builds a group list from runner numbers.
			List<int> L(params int[] n) => n.ToList();
			var one = new[] { L(4) };
			// One runner at stake 3: the single-pool types total 3, the two-pool types 6 and the
			// three-pool type 9, so each pool is priced as its own bet.
			Assert.Equal(new[] { 3, 3, 3, 6, 6, 9 }, new[] { BetType.Win, BetType.Place, BetType.Show, BetType.WinPlace, BetType.WinShow, BetType.WinPlaceShow }.Select(t => t.CalculateStakeTotal(3, one)));
			// Five quinella runners give 5 × 4 / 2 = 10 unordered pairs, times the stake of 2.
			Assert.Equal(10 * 2, BetType.Quinella.CalculateStakeTotal(2, L(1, 2, 3, 4, 5)));
			Assert.Equal(0, BetType.Quinella.CalculateStakeTotal(2, L(1)));
			Assert.Equal(0, BetType.Win.CalculateStakeTotal(2, L()));
			// An exacta needs two different runners, so runner 1 over runner 1 gives no
			// combination and a total of 0.
			Assert.Equal(0, BetType.Exacta.CalculateStakeTotal(2, L(1), L(1)));
			Assert.Equal(0, BetType.Invalid.CalculateStakeTotal(2, L(1)));

			// The fixed seed makes the random groups the same on every run.
			var random = new System.Random(8);
			foreach (var (type, positions) in new[] { (BetType.Exacta, 2), (BetType.Trifecta, 3), (BetType.FirstFour, 4) })
				for (int i = 0; i < 150; i++)
				{
					// Group 0 takes each of runners 1 to 8 with chance 1/2 and later groups with
					// chance 1/4, so groups overlap at random and may be empty.
					var groups = Enumerable.Range(0, positions).Select(g => Enumerable.Range(1, 8).Where(n => random.Next(g == 0 ? 2 : 4) == 0).ToList()).ToArray();
					// Every third case clears the later groups, which exercises the boxed path.
					if (i % 3 == 0) for (int g = 1; g < positions; g++) groups[g].Clear();
					int expected = Combinations(positions, groups);
					// The out overload must match the brute-force count, and its total must be
					// that count times the stake, e.g. 7 combinations at 2 give 14.
					Assert.Equal(expected * 2, type.CalculateStakeTotal(2, out int combinations, groups));
					Assert.Equal(expected, combinations);
				}
		}

		[Fact]
		public void BetSlipPricesEachSelectionAndPlacesTheSlipsWithTheFantasyBookie()
		{
			StartServerAndManagers();
			LogIn();
			var screen = OpenBetScreen();
			var race = Download(Meeting(1, "AUS_NSW_ROS")).Races[0];
			// The preferred vendor's id is used for both bets, so the slip's odds can be checked
			// against that vendor's prices.
			int vendor = OddsManager.Instance.GetPreferedOddVendorId(PreferedOddVendor.PreferedOddVendor1);

			// As the horse summary's bet buttons do: a straight bet per runner, one exotic selection per type and vendor.
			var win = new BetEntrySelectionUpdated();
			win.Initialise(BetType.Win, race, vendor);
			win.AddEntry(2);
			// The straight Win on runner 2 is registered with the race, while the trifecta
			// selection is fetched from the race by type and vendor; the bet screen then shows one
			// slip for each.
			race.AddStraightBet(win);
			var trifecta = race.GetExoticBetEntrySelectionData(BetType.Trifecta, vendor);
			trifecta.AddEntry(1);
			var slips = screen.GetComponentsInChildren<BetSlipItemUpdated>();
			Assert.Equal(2, slips.Length);
			// With runner 1 alone, the trifecta is incomplete, so its slip is invalid.
			Assert.False(slips[1].IsSlipValid());
			trifecta.AddEntry(2);
			trifecta.AddEntry(3);
			// A Win stake of 2 on one runner totals 2; the boxed trifecta over 1, 2, 3 has 6
			// orders at 2, totalling 12.
			Assert.Equal((2, 2, 12), (slips[0].Stake, slips[0].TotalStake, slips[1].TotalStake));

			// Odds arrive from the server after the slip appears, so the test waits for a positive
			// value.
			StepUntil(() => slips[0].Odds > 0f);
			// HorseOdds index 1 belongs to runner 2, the runner that was backed.
			Assert.Equal(OddsOf(race).BookmakerOdds[vendor].HorseOdds[1].Top1, slips[0].Odds);
			Assert.Equal(2 * slips[0].Odds, slips[0].PotentialReturn);

			screen.ButtonEvent_PlaceBets();
			// The 2 + 12 = 14 staked leaves the bookie's balance as soon as the bets are placed,
			// before the server answers.
			Assert.Equal(1000f - 14f, Booki.AccountBalance);
			StepUntil(() => Booki.GetBetCount() == 2);
			Frames(1);
			Assert.Empty(screen.GetComponentsInChildren<BetSlipItemUpdated>());
			Assert.Empty(race.GetStraightBetEntrySelectionDataList());
			// Sorting by type puts the Win bet first, matching the order of the tuple checked
			// below.
			var bets = Enumerable.Range(0, 2).Select(Booki.GetBetByIndex).OrderBy(b => b.Type).ToArray();
			Assert.All(bets, b => Assert.True(b.Status == BetStatus.Active && b.BetId != null && b.OddVendorId == vendor));
			Assert.Equal(("2", "1,2,3", 12), (bets[0].GetFullEntryString(), bets[1].GetFullEntryString(), bets[1].TotalStake));
			// The server holds the same 1000 − 14 = 986.
			Assert.Equal(986f, ServerBalance());
		}

		[Fact]
		public void SlipStakeKeepsToTheAffiliatesLimitsAndPlacingChecksBalanceAndGuests()
		{
			StartServerAndManagers();
			LogIn();
			var screen = OpenBetScreen();
			var race = Download(Meeting(1, "AUS_NSW_ROS")).Races[0];
			// Server-side stake restrictions are turned off so that the affiliate's own minimum of
			// 5 and maximum of 2000 apply.
			Set(Booki, "useOddStreamStakeRestrictions", false);
			Set(Booki, "minStake", 5f);
			Set(Booki, "maxStake", 2000f);
			Selection(BetType.Place, race, 1).AddEntry(3);
			var slip = screen.GetComponentInChildren<BetSlipItemUpdated>();
			// The new Place selection appears on the slip at the minimum stake of 5, both in the
			// stake value and in the input text.
			Assert.Equal((5, "5"), (slip.Stake, slip.GetComponentInChildren<TMPro.TMP_InputField>().text));
			// "1" is below the minimum and is raised to 5; "5000" below is cut to the 2000
			// maximum.
			slip.ButtonEvent_SetStake("1");
			Assert.Equal(5, slip.Stake);
			slip.ButtonEvent_SetStake("5000");
			Assert.Equal(2000, slip.TotalStake);

			// A stake of 2000 exceeds the 1000 balance, so placing opens the slip error screen.
			slip.ButtonEvent_PlaceBet();
			Assert.True(Enabled(GameConstants.ScreenBetSlipErrorNameHash));
			slip.ButtonEvent_SetStake("900");
			// A stake of 900 fits, and after placing 1000 − 900 = 100 remains.
			screen.ButtonEvent_PlaceBets();
			StepUntil(() => Booki.GetBetCount() == 1);
			Assert.Equal(100f, Booki.AccountBalance);

			// A guest login brings a fresh bookie at 1000 with no bets; the guest still gets a
			// slip, but placing opens the guest refusal screen and takes nothing.
			LogIn(guest: true);
			Selection(BetType.Win, race, 1).AddEntry(3);
			Assert.Single(screen.GetComponentsInChildren<BetSlipItemUpdated>());
			screen.ButtonEvent_PlaceBets();
			Assert.True(Enabled(GameConstants.ScreenGuestDisallowedNameHash));
			Assert.Equal((1000f, 0), (Booki.AccountBalance, Booki.GetBetCount()));
		}

		[Fact]
		public void FantasyBookieBalanceTakesStakesReturnsFailuresAndCancelsAndAddsDividends()
		{
			StartServerAndManagers();
			LogIn();
			var yesterday = Download(Meeting(-1, "AUS_NSW_RAN"));
			var race = yesterday.Races[0];
			server.UtcNow = () => DateTime.UtcNow.Date.AddDays(-1).AddHours(1);
			// The 6 × 10 + 7 = 67 staked is taken at placement, leaving 933 before the cancel.
			var bets = Place(Enumerable.Range(1, 6).Select(n => Bet(race, BetType.Win, 10, 2, n)).ToArray());
			var cancelled = Place(Bet(race, BetType.Win, 7, 2, 1))[0];
			Assert.Equal(1000f - 67f, Booki.AccountBalance);
			Booki.CancelBet(cancelled);
			// The bet stays in Cancelling until the server answers; then the 7 comes back, giving
			// 933 + 7 = 940 with six bets left.
			Assert.Equal(BetStatus.Cancelling, cancelled.Status);
			StepUntil(() => cancelled.Status == BetStatus.Cancelled);
			Assert.Equal((940f, 6), (Booki.AccountBalance, Booki.GetBetCount()));

			server.UtcNow = () => DateTime.UtcNow;
			// With real time restored, race 2 has already run and the server refuses the bet: the
			// 50 is taken first (890) and returned when it fails (940).
			var refused = Bet(yesterday.Races[1], BetType.Win, 50, 2, 1);
			Booki.PlaceBets(new[] { refused });
			Assert.Equal(890f, Booki.AccountBalance);
			StepUntil(() => refused.Status == BetStatus.FailedToCreate);
			Assert.Equal(940f, Booki.AccountBalance);
			// Cancelling a bet on a race that has already run is refused, so the bet returns to
			// Active and the balance is unchanged.
			Booki.CancelBet(bets[0]);
			StepUntil(() => bets[0].Status != BetStatus.Cancelling);
			Assert.Equal((BetStatus.Active, 940f), (bets[0].Status, Booki.AccountBalance));

			// With one bet per runner in a Win race, exactly one bet wins, and every dividend is
			// added to the 940.
			StepUntil(() => bets.All(b => b.Status.IsPaidOut()));
			Assert.Single(bets, b => b.Status == BetStatus.Win && b.Dividends > 10f);
			Assert.Equal(940f + bets.Sum(b => b.Dividends), Booki.AccountBalance, 2);
			Assert.Equal(Booki.AccountBalance, ServerBalance(), 2);
		}

		[Fact]
		public void BetCalculatorSpreadsTheStakeByOddsOverFlaggedRunnersAndAddsTheWinBets()
		{
			StartServerAndManagers();
			LogIn();
			var screen = OpenBetScreen();
			var screens = ScreenManagerTormeTia.Instance;
			var tabs = screens.LoadScreen<ScreenSideTabs>(Asset("PF_ScreenSideTabs"));
			var calculator = screens.LoadScreen<ScreenBetCalculator>(Asset("PF_ScreenSideBetCalculator"));
			var meeting = Download(Meeting(1, "AUS_NSW_ROS"));
			var race = meeting.Races[0];
			bool unlocked = false;
			// Full race data is requested, and the test waits until the race has entries, which
			// the calculator works from.
			EventDataManager.Instance.RequestFullRaceData(race.Id, true, (id, form) => unlocked = true);
			StepUntil(() => unlocked && race.HasEntryData());

			// The race screen hands the horses their odds: Fixed Odds Co preferred; Bookie Bros best for runner 1; the tote is no fixed price.
			BookmakerRaceOdds Odds(string name, int id, params float[] win) => new BookmakerRaceOdds(name, id, true, OddPools.Top1, win.Select(o => new EntryOdds(o, 1f, 1f)).ToList());
			// Vendor 1 prices every runner at 50, vendor 2 (the preferred list) prices runners 1
			// and 2 at 2 and 4, and vendor 3 prices every runner at 3.
			race.UpdateEventOdds(new EventOdds(race.Id.EventId) { BookmakerOdds = { [1] = Odds("Tote", 1, 50, 50, 50, 50, 50, 50), [2] = Odds("Fixed Odds Co", 2, 2, 4, 5, 6, 7, 8), [3] = Odds("Bookie Bros", 3, 3, 3, 3, 3, 3, 3) } }, new[] { 2 });
			tabs.ActivateRace(meeting, race);
			// Selecting the first two horses flags them for the calculator.
			race.Horses[0].SelectHorse(true, race);
			race.Horses[1].SelectHorse(true, race);

			// Reads the first line of one cell, the stake text for one flagged horse in one
			// calculator row.
			string Cell(string column, int row) => Get<BritetoTextMeshProAddOn[]>(calculator, column)[row].RawText.Split('\n')[0];
			var percent = Get<BritetoTextMeshProAddOn[]>(calculator, "BetCalcPercent");
			// Row 0 splits 100 by inverse odds: 1/2 + 1/4 = 0.75, so runner 1 gets 0.5 / 0.75 ≈ 67
			// and runner 2 gets 33; rows 1 and 2 each put the whole 100 on one runner.
			Assert.Equal(new[] { "$67", "$33", "$100", "-", "-", "$100" }, new[] { Cell("BetCalcHorse0Bets", 0), Cell("BetCalcHorse1Bets", 0), Cell("BetCalcHorse0Bets", 1), Cell("BetCalcHorse1Bets", 1), Cell("BetCalcHorse0Bets", 2), Cell("BetCalcHorse1Bets", 2) });
			Assert.Equal(new[] { "132%", "200%", "400%" }, percent.Take(3).Select(p => p.RawText));

			// The prefab's best odds toggle: runner 1 at Bookie Bros' 3, its name on the horse panel; off, back to Fixed Odds Co's 2.
			var bestOdds = calculator.transform.Find("Content/BestOddsToggle").GetComponent<Toggle>();
			var logo = calculator.transform.Find("Content/Horses/Horse1/VendorLogo").gameObject;
			string Panel(string path) => logo.transform.parent.Find(path).GetComponent<BritetoTextMeshProAddOn>().RawText;
			bestOdds.isOn = true;
			// With best odds on, runner 1 is priced at vendor 3's 3: 1/3 + 1/4 ≈ 0.583, giving 57
			// and 43, and 100 / 0.583 ≈ 171%.
			Assert.Equal((true, "Bookie Bros", "3", "$57", "$43", "171%"), (logo.activeSelf, Panel("VendorLogo/Name"), Panel("Odds"), Cell("BetCalcHorse0Bets", 0), Cell("BetCalcHorse1Bets", 0), percent[0].RawText));
			bestOdds.isOn = false;
			Assert.Equal((false, "2", "$67", "132%"), (logo.activeSelf, Panel("Odds"), Cell("BetCalcHorse0Bets", 0), percent[0].RawText));
			bestOdds.isOn = true;
			// Pressing the row-0 button turns that row into Win slips whose stake equals their
			// total.
			var placeRow = Get<Button[]>(calculator, "BetCalcBetRowButton")[0];
			Assert.True(placeRow.interactable);
			placeRow.onClick.Invoke();
			var slips = screen.GetComponentsInChildren<BetSlipItemUpdated>();
			Assert.Equal(new[] { (57, 57), (43, 43) }, slips.Select(x => (x.Stake, x.TotalStake)));
			Assert.True(screen.Enabled);
			screen.ButtonEvent_PlaceBets();
			StepUntil(() => Booki.GetBetCount() == 2);
			// Sorted by entry, runner 1's bet carries vendor 3 (the best odds) and runner 2's
			// carries the preferred vendor 2.
			Assert.Equal(new int?[] { 3, 2 }, Enumerable.Range(0, 2).Select(Booki.GetBetByIndex).OrderBy(b => b.GetEntry()).Select(b => b.OddVendorId));

			// A flagged runner left without a price gets no stake.
			race.Horses[1].BookmakerOdds.MergeOdds(Odds("Fixed Odds Co", 2, 2, 0, 5, 6, 7, 8));
			bestOdds.isOn = false;
			Assert.Equal(new[] { "$100", "-" }, new[] { Cell("BetCalcHorse0Bets", 0), Cell("BetCalcHorse1Bets", 0) });

			// A flagged runner scratched by the odds is deselected and unflagged.
			race.UpdateEventOdds(new EventOdds(race.Id.EventId) { Scratchings = { race.Horses[1].ProgramNumber } }, new[] { 2 });
			Assert.Equal((true, false), (race.Horses[1].IsScratched, race.Horses[1].Selected));
			Assert.DoesNotContain(race.Horses[1].HorseNumber, race.FlaggedHorses);
		}

		[Fact]
		public void ActiveBetsGroupByMeetingAndRaceShowPoolOddsAndCancel()
		{
			StartServerAndManagers();
			LogIn();
			var screen = OpenBetScreen();
			var ros = Download(Meeting(1, "AUS_NSW_ROS"));
			var bel = Download(Meeting(1, "USA_NY_BEL"));
			// Stakes are 5, 2 × 2 = 4 for the boxed exacta over 1 and 3, then 4 and 3, totalling
			// 16.
			var bets = Place(Bet(ros.Races[0], BetType.Win, 5, 1, 2), Bet(ros.Races[0], BetType.Exacta, 2, 1, 1, 3), Bet(ros.Races[1], BetType.Win, 4, 2, 3), Bet(bel.Races[0], BetType.Win, 3, 2, 1));
			var panel = screen.GetComponentInChildren<PanelActiveBets>();
			var indicator = Get<BritetoTextMeshProAddOn>(panel, "activeBetsIndicatorText");
			// The indicator counts active bets and reaches 4 once every placement is shown.
			StepUntil(() => indicator.RawText == "4");

			var meetings = panel.GetComponentsInChildren<ActiveBetsMeetingGroup>();
			// Meetings are ordered by name: one meeting holds one bet of 3, the other holds three
			// bets totalling 5 + 4 + 4 = 13 over two races.
			Assert.Equal(new[] { (1f, 3f, 1), (3f, 13f, 2) }, meetings.Select(m => (m.TotalPendingBets, m.TotalPendingStake, m.GetEventCountForMeeting())));
			Assert.Equal(new object[] { "Belmont Park", "Rosehill" }, meetings.Select(m => m.GetSortingValue()));
			Assert.True(screen.DoActiveBetsExistForEvent(ros.Races[1].Id));
			Assert.False(screen.DoActiveBetsExistForEvent(bel.Races[1].Id));

			// Showing race 2's bets expands only that race's group; race 1 and the other meeting
			// stay collapsed.
			screen.EnableAndShowBetsForEvent(ros.Races[1].Id);
			var races = meetings[1].GetComponentsInChildren<ActiveBetsEventGroup>();
			Assert.Equal(new object[] { 1, 2 }, races.Select(r => r.GetSortingValue()));
			Assert.Equal(new[] { false, true }, races.Select(r => Get<GameObject>(r, "contentObject").activeSelf));
			Assert.False(Get<GameObject>(meetings[0], "contentObject").activeSelf);

			// Inactive slips are included because collapsed groups hide them.
			var toteSlip = panel.GetComponentsInChildren<ActiveBetSlip>(true).Single(s => s.BetData == bets[0]);
			var oddsText = Get<BritetoTextMeshProAddOn>(toteSlip, "oddsText");
			// The odds text reads "?" until pool odds arrive.
			StepUntil(() => Arg(oddsText) != "?");
			Assert.Equal(OddsOf(ros.Races[0]).BookmakerOdds[1].HorseOdds[1].Top1.ToString("n"), Arg(oddsText));

			toteSlip.CancelBet();
			StepUntil(() => indicator.RawText == "3");
			Assert.Equal(BetStatus.Cancelled, bets[0].Status);
			// Cancelling the 5 leaves that meeting with 2 bets and 4 + 4 = 8; 16 − 5 = 11 stays
			// staked, so both balances read 989.
			Assert.Equal((2f, 8f), (meetings[1].TotalPendingBets, meetings[1].TotalPendingStake));
			Assert.DoesNotContain(panel.GetComponentsInChildren<ActiveBetSlip>(true), s => s.BetData == bets[0]);
			Assert.Equal(1000f - 11f, Booki.AccountBalance);
			Assert.Equal(989f, ServerBalance());

			// The prefab's sort control: meetings by name the other way, then races by time; collapse all and expand all.
			var sort = panel.transform.Find("SortOrder");
			// The sort button reverses the meeting order.
			sort.Find("SortOrderButton").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(new object[] { "Rosehill", "Belmont Park" }, panel.GetComponentsInChildren<ActiveBetsMeetingGroup>().Select(m => m.GetSortingValue()));
			sort.Find("SortModeDropdown").GetComponent<Dropdown>().value = 1;
			Assert.Equal(new object[] { bel.Races[0].TimeUtc.Value, ros.Races[1].TimeUtc.Value, ros.Races[0].TimeUtc.Value },
				panel.GetComponentsInChildren<ActiveBetsEventGroup>().Select(r => r.GetSortingValue()));
			bool[] Open() => panel.GetComponentsInChildren<ActiveBetsEventGroup>().Select(r => Get<GameObject>(r, "contentObject").activeSelf).ToArray();
			panel.transform.Find("CollapseAllButton").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(new[] { false, false, false }, Open());
			panel.transform.Find("ExpandAllButton").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(new[] { true, true, true }, Open());

			// A meeting's only bet cancelled twice before either answer arrives leaves its meeting, and later bets still show.
			Booki.CancelBet(bets[3]);
			Thread.Sleep(300);
			Booki.CancelBet(bets[3]);
			Thread.Sleep(300);
			StepUntil(() => bets[3].Status == BetStatus.Cancelled);
			Frames(120);
			Assert.Equal("2", indicator.RawText);
			Place(Bet(ros.Races[1], BetType.Win, 4, 2, 2));
			StepUntil(() => indicator.RawText == "3");
		}

		[Fact]
		public void BetHistoryListsResolvedBetsFilteredByTrackAndDates()
		{
			StartServerAndManagers();
			LogIn();
			var bets = SettledBets();
			// 17 bets are paid out, and four of them won: one in each Win race and two in the
			// Place race.
			Assert.Equal((17, 4), (bets.Count(b => b.Status.IsPaidOut()), bets.Count(b => b.Status == BetStatus.Win)));
			var history = Prefab("PF_ScreenBetHistory").GetComponent<ScreenBetHistory>();
			Frames(2);
			var spreadsheet = Get<Spreadsheet.Spreadsheet>(history, "spreadsheet");
			PlayerBets[] Listed() => spreadsheet.DataSource.Select(i => (PlayerBets)i.Data).ToArray();
			// Before any filter is chosen, the list holds every settled bet.
			Assert.True(bets.ToHashSet().SetEquals(Listed()));
			// The prefab's filters: a track, then dates from a start date past the bets' day, as the calendar picks it.
			var filters = history.transform.Find("Filters");
			var tracks = filters.Find("TrackDropdown").GetComponent<Dropdown>();
			// The first option is a localisation key, followed by the two tracks in alphabetical
			// order.
			Assert.Equal(new[] { "ui_HistoricalBets_AllTracks", "Belmont Park", "Randwick" }, tracks.options.Select(o => o.text));

			// Index 2 selects the third option, the second track.
			tracks.value = 2;
			Assert.Equal(3, Listed().Length);
			Assert.All(Listed(), b => Assert.True(b.VenueName == "Randwick" && b.GetGrossProfit() > 0f));
			var startDate = filters.Find("StartDateButton").GetComponent<Button>();
			var filterDates = filters.Find("FilterDatesToggle").GetComponent<Toggle>();
			// The start date button is interactable only while date filtering is on.
			Assert.False(startDate.interactable);
			filterDates.isOn = true;
			Assert.Equal(3, Listed().Length);
			Assert.True(startDate.interactable);
			startDate.onClick.Invoke();
			Frames(30);
			// Once opened, the calendar's alpha has reached 1 within 30 frames.
			Assert.Equal(1f, filters.Find("StartDateCalendar").GetComponent<CanvasGroup>().alpha);
			// A start date of today is after yesterday's bets, so nothing is listed.
			filters.Find("StartDateCalendar").GetComponent<UIWidgets.Calendar>().Date = DateTime.Today;
			Assert.Empty(Listed());
			filterDates.isOn = false;
			tracks.value = 0;
			Assert.Equal(4, Listed().Length);
		}

		[Fact]
		public void HitRateTalliesWinsPerTrackWeightsAndSortsTheRows()
		{
			StartServerAndManagers();
			LogIn();
			// Keeps only bets whose gross profit is nonzero, which are the four winners.
			var wins = SettledBets().Where(b => b.GetGrossProfit() != 0f).ToArray();
			// The row prefab is a shelved TrackChartRow, while the woken hit-rate component
			// receives blank children for its other serialized references.
			var hitRate = Wake(Make<HistoricalBetsHitRate>(null, "trackRowPrefab", Make<TrackChartRow>()));
			hitRate.UpdateTrackField(wins);
			Frames(90);
			TrackChartRow[] Rows() => Get<Transform>(hitRate, "chartTransformParent").GetComponentsInChildren<TrackChartRow>();
			string Shown(TrackChartRow r) => r.BettingResults.VenueName + " " + Get<BritetoTextMeshProAddOn>(r, "trackWinNumberText").RawText + " " + Get<RectTransform>(r, "winPercentageTransform").anchorMax.x;
			// Each row shows wins over bets for its track; in the first mode the single-win
			// track's bar reaches 0.25 and the three-win track's bar is full.
			Assert.Equal(new[] { "Belmont Park 1/1 0.25", "Randwick 3/3 1" }, Rows().Select(Shown));

			hitRate.ToggleModes();
			// After the mode switch, every track shows a full bar because each listed bet won, and
			// the sort change puts the three-win track first.
			hitRate.ButtonEvent_ChangeSortOrder(2);
			hitRate.ButtonEvent_ToggleSortOrder();
			Frames(90);
			Assert.Equal(new[] { "Randwick 3/3 1", "Belmont Park 1/1 1" }, Rows().Select(Shown));

			hitRate.ClearData();
			// A date range of only today excludes yesterday's bets, so no rows are left after
			// ClearData.
			hitRate.UpdateTrackField(wins, DateTime.Today, DateTime.Today);
			Frames(1);
			Assert.Empty(Rows());
		}

		[Fact]
		public void PlacingsPieGraphTakesTheSlicesItIsGiven()
		{
			// The pie prefab is given as PieGraphPrefab directly, and Wake activates the manager.
			var graphs = Wake(Make<GraphManager>(null, "PieGraphPrefab", Asset("PF_PieGraph")));
			var panel = new GameObject("Placings", typeof(RectTransform)).transform;
			var pie = graphs.CreatePieGraph(panel, new[] { 3f, 2f, 5f }, new[] { "1st", "2nd", "Other" }, new[] { Color.yellow, Color.grey, Color.red }, true, 0.2f);
			Assert.Same(panel, pie.transform.parent);
			Assert.Equal(new[] { 3f, 2f, 5f }, pie.sliceValues);
			Assert.Equal(new[] { "1st", "2nd", "Other" }, pie.sliceLabels);
			Assert.Equal((true, 0.2f), (pie.legend.hideLegend, pie.animationDuration));
			// Updating replaces the labels and colours with the new single-slice arrays.
			graphs.UpdatePieGraph(pie, new[] { 1f }, new[] { "All" }, new[] { Color.blue });
			Assert.Equal(new[] { "All" }, pie.sliceLabels);
			Assert.Equal(new[] { Color.blue }, pie.sliceColors);
		}

		[Fact]
		public void AffiliatesOfTheRegionLoadAndTheFantasyBookieAccountShowsResetsAndLogsOut()
		{
			// The JSON sets one North America region entry that uses the fantasy bookie prefab.
			StartServerAndManagers("{\"AusRegionAffiliatesPrefabs\":[{\"name\":\"US\",\"regionId\":\"NorthAmerica\",\"affiliatePrefab\":\"AffiliateFantasyBooki\"}]}");
			var manager = AffiliateManager.Instance;
			Assert.Equal((1, 1, "Fantasy\u00A0Booki"), (manager.GetAffiliateDescriptorCount(), manager.GetAffiliateCount(), Booki.Name));
			Assert.Same(Booki, manager.PrimaryAffiliate);
			var primaries = new List<Affiliate>();
			// Records each primary affiliate change; the login below rebuilds the affiliates and
			// reports the new bookie exactly once.
			manager.SubscribeToPrimaryAffiliateChanged(primaries.Add);
			var display = Wake(Make<PrimaryAffiliateDisplay>());
			var screens = ScreenManagerTormeTia.Instance;
			var overlay = Prefab("PF_ScreenOverlay");
			LogIn();
			Assert.Equal(new Affiliate[] { Booki }, primaries);
			// The account screen as the gameplay scene loads it, opened from the overlay's More menu.
			var screen = screens.LoadScreen(manager.GetAffiliateDescriptor(0).ScreenPrefab);
			// This button under the overlay's More menu opens the account screen.
			overlay.transform.Find("moreDropDown/Content/Fantasy BookiScreenButton").GetComponent<Button>().onClick.Invoke();
			Assert.True(screen.Enabled);
			string Shown(string text) => Arg(Get<BritetoTextMeshProAddOn>(screen, text));
			Assert.Equal(("Demo User", "1,000.00"), (Shown("accountNameText"), Shown("accountBalanceText")));
			Place(Bet(Download(Meeting(1, "AUS_NSW_ROS")).Races[0], BetType.Win, 50, 1, 1));
			// The primary display shows 1000 − 50 with a currency sign, while the account screen's
			// balance has none.
			Assert.Equal(("Demo User", "$950.00"), (Get<BritetoTextMeshProAddOn>(display, "accountUserNameText").RawText, Get<BritetoTextMeshProAddOn>(display, "accountBalanceText").RawText));

			var reset = screen.transform.Find("ResetBalanceButton").GetComponent<Button>();
			var message = screen.transform.Find("ResetBalanceErrorText").GetComponent<BritetoTextMeshProAddOn>();
			// The first reset restores 1000 and sets the reset date to now; a second reset
			// straight afterwards fails and leaves the balance unchanged.
			reset.onClick.Invoke();
			StepUntil(() => message.RawText == "ui_fb_resetBalance_success");
			Assert.Equal((1000f, "1,000.00"), (Booki.AccountBalance, Shown("accountBalanceText")));
			Assert.InRange(Booki.BalanceResetDateUTC, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
			reset.onClick.Invoke();
			StepUntil(() => message.RawText == "ui_fb_resetBalance_fail");
			Assert.Equal(1000f, Booki.AccountBalance);

			// Logging out clears the user name and bets and closes the account screen.
			SessionManager.EndSession("ui_logout");
			Assert.Equal((null, 0, false), (Booki.AccountUserName, Booki.GetBetCount(), screen.Enabled));
			screens.Screens[GameConstants.ScreenGuestDisallowedNameHash] = Prefab("PF_ScreenGuestDisallowed").GetComponent<BritetoScreen>();
			LogIn(guest: true);
			// The slip error's Manage Funds button opens the account screen for a guest too, but a
			// guest reset shows the guest message and switches to the refusal screen.
			Prefab("PF_ScreenBetSlipError").transform.Find("ManageFundsButton").GetComponent<Button>().onClick.Invoke();
			Assert.True(screen.Enabled);
			reset.onClick.Invoke();
			Assert.Equal("ui_guest_disallowed", message.RawText);
			Assert.True(Enabled(GameConstants.ScreenGuestDisallowedNameHash) && !screen.Enabled);
		}

		[Fact]
		public void OddsMergeIntoTheHeldOddsCountWinTrendsAndKeepTheBestExoticPayout()
		{
			// held is the entry whose identity is checked: merges must update it in place.
			var held = new EntryOdds(5f, 2f, 1.5f);
			var odds = new EventOdds("R1") { BookmakerOdds = { [1] = new BookmakerRaceOdds("Tote", 1, true, OddPools.Top1 | OddPools.Top3, new List<EntryOdds> { held, new EntryOdds() }) } };
			// Each update is for one event and vendor, has only the Top1 pool, scratches its own
			// id and prices two runners.
			void Merge(string id, int vendor, float win, float show, bool open) => odds.MergeOdds(new EventOdds(id) { Scratchings = { id },
				BookmakerOdds = { [vendor] = new BookmakerRaceOdds("Tote", vendor, open, OddPools.Top1, new List<EntryOdds> { new EntryOdds(win, 2f, show), new EntryOdds(3f, 2f, 1f) }) } });

			Merge("R1", 1, 6f, 1.6f, true);
			// 5 → 6 → 7 are two rises, so the trend is 2; the second runner going from empty to 3
			// has a trend of 0; the closed flag closes the Top1 pool.
			Merge("R1", 1, 7f, 1.7f, false);
			Assert.Same(held, odds.BookmakerOdds[1].HorseOdds[0]);
			Assert.Equal((7f, 1.7f, 2f, 0f), (held.Top1, held.Top3, held.OddTrends, odds.BookmakerOdds[1].HorseOdds[1].OddTrends));
			Assert.True(held.DidWinOddsIncrease() && held.DidPlaceOddsIncrease() && !odds.BookmakerOdds[1].IsBettingPoolOpen(OddPools.Top1));
			// 7 → 4 drops the trend to -1, an unchanged 4 keeps -1, and the rise to 5 starts again
			// at 1.
			Merge("R1", 1, 4f, 1.2f, true);
			Merge("R1", 1, 4f, 1.2f, true);
			Assert.Equal(-1f, held.OddTrends);
			Merge("R1", 1, 5f, 1.2f, true);
			Assert.Equal(1f, held.OddTrends);
			Assert.True(odds.BookmakerOdds[1].IsBettingPoolOpen(OddPools.Top1) && !odds.BookmakerOdds[1].IsBettingPoolOpen(OddPools.Top3));
			// R2 is another event and is ignored; R1 from vendor 3 adds a vendor without touching
			// vendor 1's odds, and the "R1" scratching is kept once.
			Merge("R2", 2, 9f, 9f, true);
			Merge("R1", 3, 9f, 9f, true);
			Assert.Equal((5f, "R1"), (held.Top1, odds.Scratchings.Single()));
			Assert.Equal(new[] { 1, 3 }, odds.BookmakerOdds.Keys.OrderBy(k => k));
			// The Top2 pool carries 2.6, which is where Place odds are read from.
			odds.BookmakerOdds[1].MergeOdds(new BookmakerRaceOdds("Tote", 1, true, OddPools.Top2, new List<EntryOdds> { new EntryOdds(5f, 2.6f, 1.2f), new EntryOdds(3f, 2f, 1f) }));
			Assert.Equal(2.6f, held.GetOddsForPool(BetType.Place.ToOddPool()));

			// Win gets no payout (null); with onlyUpdateIfBest, 50 is kept over 40 and 90 replaces
			// 80.
			var payouts = new ExoticPayouts();
			payouts.SetPayout(BetType.Win, 5f);
			payouts.SetPayout(BetType.Trifecta, 50f);
			payouts.SetPayout(BetType.Trifecta, 40f, onlyUpdateIfBest: true);
			payouts.SetPayout(BetType.FirstFour, 80f, onlyUpdateIfBest: true);
			payouts.SetPayout(BetType.FirstFour, 90f, onlyUpdateIfBest: true);
			Assert.Equal(new float?[] { null, null, 50f, 90f, null }, new[] { BetType.Win, BetType.Quinella, BetType.Trifecta, BetType.FirstFour, BetType.Exacta }.Select(payouts.GetPayout));
		}

		[Fact]
		public void OddVendorLogosComeFromTheServerAndAreKept()
		{
			StartServerAndManagers();
			LogIn();
			var vendor = OddsManager.Instance.GetOddVendor(2);
			Sprite logo = null, again = null, unknown = null;
			vendor.LoadVendorImage((sprite, v) => logo = sprite);
			StepUntil(() => logo != null);
			// The second load hands back the same sprite object, so the logo is cached after the
			// first download.
			vendor.LoadVendorImage((sprite, v) => again = sprite);
			Assert.Same(logo, again);
			bool answered = false;
			// An unknown vendor id still gets an answer, with a null sprite.
			new OddVendor("Nobody", 9, true, 9, true, 0).LoadVendorImage((sprite, v) => { answered = true; unknown = sprite; });
			StepUntil(() => answered);
			Assert.Null(unknown);
		}

		[Fact]
		public void OfflineHistoryJobReadsTheFirstZipEntryOnItsThreadAndReportsCorruptFiles()
		{
			string zip = Path.Combine(PersistentPath, "history.zip"), corrupt = Path.Combine(PersistentPath, "corrupt.zip");
			// Writes a two-entry archive; only the first entry's text should be extracted.
			using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
				foreach (var (name, text) in new[] { ("bets.json", "{\"bets\":[1,2]}"), ("other.json", "{}") })
					using (var writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(text);
			File.WriteAllText(corrupt, "not a zip");

			// One job per file: the valid archive, the non-zip file and a path that doesn't exist.
			var jobs = new[] { zip, corrupt, Path.Combine(PersistentPath, "missing.zip") }.Select(p => new ThreadedJobExtractJsonString(p)).ToArray();
			// A component on a new GameObject is passed to each job as its host.
			var host = Add<Image>();
			foreach (var job in jobs) job.StartAndWait(host);
			StepUntil(() => jobs.All(j => j.IsDone));

			Assert.Equal("{\"bets\":[1,2]}", jobs[0].ExtractedJsonString);
			Assert.Equal(new[] { ThreadedJobExtractJsonString.ZipExtractionResult.Success, ThreadedJobExtractJsonString.ZipExtractionResult.FileCorrupt, ThreadedJobExtractJsonString.ZipExtractionResult.FileCorrupt },
				jobs.Select(j => j.ExtractionResult));
			Assert.Null(jobs[1].ExtractedJsonString);
		}
	}
}
