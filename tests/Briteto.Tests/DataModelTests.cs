/*
 * Checks the racing data model against small JSON fixtures: race results decide which bet types
 * win, form filters (built-in presets and hand-built ones) pass or reject past runs, races and
 * meetings track their status and next event, form runs derive speed and time, and identifiers,
 * meeting sorting and region lists parse. Small helpers build the data. RaceJson writes one race,
 * Race deserialises it, Run merges per-test changes into a default past run, Result turns horse
 * and place pairs into a result, and Bet splits comma groups into selections. Every test builds
 * its own objects, so no test depends on data from another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteto.VELNETIX;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Briteto.Tests
{
	// The rules the racing data rests on: race results and bet types, form filters, and the racing data model.
	public class DataModelTests : EngineTest
	{
		/// <summary>
		/// Lets Manager ask JsonUtility for a prefab by name: the type's name goes in as the prefab
		/// value, and the GameObject that comes back is instantiated.
		/// </summary>
		[Serializable] public class PrefabRef { public GameObject prefab; }

		// A manager prefab of src/Assets/Data by name, instantiated as GameManager does.
		internal static T Manager<T>() where T : Component =>
			UnityEngine.Object.Instantiate(JsonUtility.FromJson<PrefabRef>("{\"prefab\":\"" + typeof(T).Name + "\"}").prefab).GetComponent<T>();

		// Its prefab names the built-in presets file; Awake reads it.
		internal static FilterManager CreateFilterManager() => Manager<FilterManager>();

		/// <summary>
		/// The event number is zero-padded to two digits, so 1 gives "_01". The date and start time
		/// come from the given UTC time in the invariant culture with a zero offset, so the race
		/// starts at exactly that instant. Distance is fixed at 1200 metres.
		/// </summary>
		static string RaceJson(int number, DateTime utc) =>
			"{\"Id\":{\"EventId\":\"20240110_AUS_NSW_RAN_" + number.ToString("00") + "\"},\"TimeOffset\":0,\"HasTimeOffset\":true,\"Date\":\"" +
			utc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\",\"StartTime\":\"" + utc.ToString("HH:mm:ss", CultureInfo.InvariantCulture) +
			"\",\"TrackConditionFlag\":\"AusTrackRatings\",\"Distance\":{\"unit\":\"Metres\",\"amount\":1200}}";

		/// <summary>
		/// Always event 1; the meeting test calls RaceJson directly to get other numbers.
		/// </summary>
		static RaceData Race(DateTime utc) => JsonConvert.DeserializeObject<RaceData>(RaceJson(1, utc));

		/// <summary>
		/// Default past run: barrier 4, 1200 m at track RAN (matching the race set up in the
		/// presets test), Good 4, second with margin 1.5, 57 kg and a duration of 72.4 seconds.
		/// </summary>
		static HorseForm Run(string changes = "")
		{
			var run = JObject.Parse("{\"BarrierNumber\":4,\"MeetingDate\":\"2024-01-01\",\"DaysSinceLastRun\":9,\"Distance\":{\"unit\":\"Metres\",\"amount\":1200}," +
				"\"Track\":{\"Abbrev\":\"RAN\",\"Location\":\"Metropolitan\"},\"Course\":{\"Condition\":\"AusGood4\"},\"Positions\":{\"FinishPos\":2},\"Margin\":1.5," +
				"\"Weight\":{\"unit\":\"Kilograms\",\"Amount\":57},\"EventDuration\":\"1:12.40\"}");
			// With MergeNullValueHandling.Merge, a null in changes replaces the default, so
			// "Margin":null really leaves the run without a margin. Nested objects merge property
			// by property, so "Track":{"Abbrev":"FLE"} keeps the Metropolitan location.
			run.Merge(JObject.Parse("{" + changes + "}"), new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Merge });
			return run.ToObject<HorseForm>();
		}

		/// <summary>
		/// Places map horse-number strings to finishing positions, and a horse given twice makes
		/// ToDictionary throw. Every result belongs to event 01 of the same meeting.
		/// </summary>
		static RaceResultData Result(EventStatus status, params (string horse, int place)[] places) =>
			new RaceResultData(places.ToDictionary(p => p.horse, p => p.place), "20240110_AUS_NSW_RAN_01", status);

		/// <summary>
		/// Each argument becomes one group of horses: Bet("2,9", "1") gives [["2","9"], ["1"]].
		/// </summary>
		static List<string[]> Bet(params string[] groups) => groups.Select(g => g.Split(',')).ToList();

		[Fact]
		public void BetTypesWinByTheirPlaces()
		{
			// Horse 2 wins, 1 is second, 3 third and 4 fourth, in a field of eight.
			var result = Result(EventStatus.Completed, ("1", 2), ("2", 1), ("3", 3), ("4", 4), ("5", 5), ("6", 6), ("7", 7), ("8", 8));
			bool Won(BetType type, params string[] groups) => result.DidSingleRaceBetWin(Bet(groups), type);

			Assert.True(Won(BetType.Win, "2"));
			Assert.False(Won(BetType.Win, "1"));
			// A single Win group holding two horses loses even though it includes the winner.
			Assert.False(Won(BetType.Win, "2,1"));
			Assert.True(Won(BetType.Place, "1"));
			// Third does not pay Place here, though it pays Show below.
			Assert.False(Won(BetType.Place, "3"));
			Assert.True(Won(BetType.WinPlace, "1"));
			Assert.True(Won(BetType.Quinella, "1,2"));
			Assert.False(Won(BetType.Quinella, "2,3"));
			// For Exacta the groups are ordered: the first group must hold the winner and the
			// second the runner-up.
			Assert.True(Won(BetType.Exacta, "2", "1"));
			Assert.False(Won(BetType.Exacta, "1", "2"));
			Assert.False(Won(BetType.Exacta, "2", "3"));
			// A single group holding both of the first two horses wins in either order; the extra
			// horse 5 does no harm.
			Assert.True(Won(BetType.Exacta, "5,1,2"));
			// Horse 9 is not in the field, yet a group that also holds the placed horse still
			// counts.
			Assert.True(Won(BetType.Trifecta, "2,9", "1", "3"));
			Assert.False(Won(BetType.Trifecta, "2", "3", "1"));
			Assert.True(Won(BetType.Trifecta, "3,1,2"));
			Assert.True(Won(BetType.FirstFour, "2", "1", "3", "4"));
			Assert.False(Won(BetType.FirstFour, "2", "1", "4", "3"));
			Assert.False(Won(BetType.Unknown, "2"));

			// Show pays on three places from eight runners, on two below that.
			Assert.True(Won(BetType.Show, "3"));
			Assert.True(Won(BetType.WinShow, "3"));
			// Scratching horse 8 leaves seven runners, so third no longer pays Show.
			result.SetScratches(new List<string> { "8" });
			Assert.False(Won(BetType.Show, "3"));
			Assert.True(Won(BetType.WinPlaceShow, "1"));
		}

		[Fact]
		public void ResultStringsListPlacesOnlyOnceResulted()
		{
			// Only the first three places are listed, as horse numbers in finishing order joined
			// by spaces.
			Assert.Equal("2 1 3", Result(EventStatus.Completed, ("1", 2), ("2", 1), ("3", 3), ("4", 4)).GetResultsString(3));
			// Horses 3 and 5 dead-heat for first, so horse 7's place is 3. BriefResults already
			// counts as resulted.
			var deadHeat = Result(EventStatus.BriefResults, ("3", 1), ("5", 1), ("7", 3));
			// Dead-heated horses are joined by the given separator, and the string is plain text,
			// so localise is false.
			Assert.Equal("3/5 7", deadHeat.GetResultsString(3, out bool localise, "/"));
			Assert.False(localise);
			// Either dead-heater counts as the winner.
			Assert.True(deadHeat.DidHorseWin(Bet("5")));
			// Before results exist, the string is the status's localisation key and localise comes
			// back true.
			Assert.Equal("EventStatus_Pending", Result(EventStatus.Pending, ("1", 1)).GetResultsString(3, out localise));
			Assert.True(localise);
		}

		[Fact]
		public void BuiltInPresetsFilterByDistanceStartsAndTrack()
		{
			// Presets are keyed by name, and two presets with the same name would make
			// ToDictionary throw.
			var presets = CreateFilterManager().builtInPresets.ToDictionary(p => p.Name, p => p.Filter);
			var race = Race(new DateTime(2024, 1, 10, 12, 0, 0));
			// Matches the default run's track, so "This Track" passes unless a run changes its
			// abbreviation.
			race.TrackData = new TrackData { Abbrev = "RAN" };
			var horse = JsonConvert.DeserializeObject<RaceHorse>("{\"Name\":\"Quick Silver\",\"Weight\":{\"Total\":57,\"unit\":\"Kilograms\"}}");
			// starts is the run's zero-based place in the form, so 4 is the fifth start and passes
			// "Last 5 Starts", while 5 is the sixth and fails.
			bool Passes(string filter, HorseForm run, int starts = 0) => presets[filter].ApplyFilter(race, horse, run, default, starts);

			// Similar Distance accepts 1000 to 1400 m around the race's 1200 m, inclusive at both
			// ends; 1401 fails.
			var similar = Run("\"Distance\":{\"unit\":\"Metres\",\"amount\":1400}");
			Assert.True(Passes("Similar Distance", similar));
			// ApplyFilter also leaves its verdict on the run in passesFilter, for a pass and a
			// failure alike.
			Assert.True(similar.passesFilter);
			Assert.True(Passes("Similar Distance", Run("\"Distance\":{\"unit\":\"Metres\",\"amount\":1000}")));
			var longer = Run("\"Distance\":{\"unit\":\"Metres\",\"amount\":1401}");
			Assert.False(Passes("Similar Distance", longer));
			Assert.False(longer.passesFilter);
			// A barrier trial fails even at the race's own distance.
			Assert.False(Passes("Similar Distance", Run("\"IsBarrierTrial\":true")));
			Assert.True(Passes("Last 5 Starts", Run(), 4));
			Assert.False(Passes("Last 5 Starts", Run(), 5));
			Assert.True(Passes("This Track", Run()));
			Assert.False(Passes("This Track", Run("\"Track\":{\"Abbrev\":\"FLE\"}")));
			// A runner without a foaling date loads without one.
			Assert.Null(JsonConvert.DeserializeObject<RaceHorse>("{\"Name\":\"Quick Silver\",\"FoalingDate\":null}").FoalingDate);
		}

		[Fact]
		public void FilterRulesForMarginPlacesRatingsLocationsWeightAndDates()
		{
			var race = Race(new DateTime(2024, 1, 10, 12, 0, 0));
			var horse = JsonConvert.DeserializeObject<RaceHorse>("{\"Name\":\"Quick Silver\",\"Weight\":{\"Total\":57,\"unit\":\"Kilograms\"}}");
			// Turns off the distance, weight and speed-figure rules first, so each case is decided
			// only by the rule its set action adds.
			FilterFormData Filter(Action<FilterFormData> set)
			{
				var filter = new FilterFormData();
				foreach (var type in new[] { FilterFormData.FilterDataTypes.Distance, FilterFormData.FilterDataTypes.Weight, FilterFormData.FilterDataTypes.SpeedFigure })
					filter.SetFilterDataTypeActive(type, false);
				set(filter);
				return filter;
			}
			bool Passes(FilterFormData filter, string run) => filter.ApplyFilter(race, horse, Run(run), default, 0);

			// Margin rule 2: a winner with no margin passes and the default 1.5 passes, but -2.5
			// fails and a placed loser with no margin fails.
			var margin = Filter(f => f.SetMarginData(2f));
			Assert.True(Passes(margin, "\"Positions\":{\"FinishPos\":1},\"Margin\":null"));
			Assert.True(Passes(margin, ""));
			Assert.False(Passes(margin, "\"Margin\":-2.5"));
			Assert.False(Passes(margin, "\"Margin\":null"));

			// Only first and second pass, and a run with no finishing position fails.
			var places = Filter(f => f.SetFinishPositionData(new[] { 1, 2 }, 13));
			Assert.True(Passes(places, ""));
			Assert.False(Passes(places, "\"Positions\":{\"FinishPos\":3}"));
			Assert.False(Passes(places, "\"Positions\":{\"FinishPos\":null}"));
			// With FinishPositionOtherStart in the list, position 14 passes but 5 does not.
			var others = Filter(f => f.SetFinishPositionData(new[] { 1, FilterFormData.FinishPositionOtherStart }, 13));
			Assert.True(Passes(others, "\"Positions\":{\"FinishPos\":14}"));
			Assert.False(Passes(others, "\"Positions\":{\"FinishPos\":5}"));

			var good = Filter(f => f.SetTrackConditionsData(new[] { TrackCondition.AusGood4 }, 12));
			Assert.True(Passes(good, ""));
			Assert.False(Passes(good, "\"Course\":{\"Condition\":\"AusSoft5\"}"));
			// Choosing Unknown accepts a JpnGood run.
			var unknown = Filter(f => f.SetTrackConditionsData(new[] { TrackCondition.Unknown }, 12));
			Assert.True(Passes(unknown, "\"Course\":{\"Condition\":\"JpnGood\"}"));

			var metro = Filter(f => f.SetTrackLocationData(new[] { TrackLocation.Metropolitan }, false));
			Assert.True(Passes(metro, ""));
			Assert.False(Passes(metro, "\"Track\":{\"Location\":\"Country\"}"));

			// Weight within -1 to +1 with the relative flag, around the horse's 57 kg: 57.5 passes
			// and 59 fails.
			var weight = Filter(f => { f.SetFilterDataTypeActive(FilterFormData.FilterDataTypes.Weight, true); f.SetWeightData(-1f, 1f, true, WeightUnits.Kilograms); });
			Assert.True(Passes(weight, "\"Weight\":{\"unit\":\"Kilograms\",\"Amount\":57.5}"));
			Assert.False(Passes(weight, "\"Weight\":{\"unit\":\"Kilograms\",\"Amount\":59}"));

			// Start samples combined with an absolute 1000 to 1300 m distance. A run 10 days
			// before the race passes even as a barrier trial, a run 14 days before fails, and a
			// 1400 m run fails on distance.
			var recent = Filter(f =>
			{
				f.SetStartSamplesData(0, 2, false, true);
				f.SetFilterDataTypeActive(FilterFormData.FilterDataTypes.Distance, true);
				f.SetDistanceData(1000, 1300, false, DistanceUnits.Metres);
			});
			Assert.True(Passes(recent, "\"MeetingDate\":\"2023-12-31\",\"IsBarrierTrial\":true"));
			Assert.False(Passes(recent, "\"MeetingDate\":\"2023-12-27\""));
			Assert.False(Passes(recent, "\"MeetingDate\":\"2023-12-31\",\"Distance\":{\"unit\":\"Metres\",\"amount\":1400}"));

			// Consecutive starts only: runs behind a spell of 28 days or more are left out.
			var firstUp = Filter(f => f.SetStartSamplesData(0, 0, true, false));
			// Form[1] returned from a 40-day spell, and Form[2] ran before that spell.
			horse.Form = new[] { Run("\"MeetingDate\":\"2024-01-01\""), Run("\"DaysSinceLastRun\":40"), Run() };
			// The run that ends the spell still counts, while the one behind it is left out.
			Assert.True(firstUp.ApplyFilter(race, horse, horse.Form[1], default, 1));
			Assert.False(firstUp.ApplyFilter(race, horse, horse.Form[2], default, 2));
		}

		[Fact]
		public void FilterDetailsTextNamesEachActiveRule()
		{
			// Clone keeps the shared preset unchanged, and the clone has a null Name.
			var filter = CreateFilterManager().builtInPresets[2].Filter.Clone();
			filter.SetMarginData(2f);
			// An empty location list shows as LocationsNone.
			filter.SetTrackLocationData(new TrackLocation[0], false);
			var holder = new GameObject("Details");
			var text = holder.AddComponent<Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn>();
			filter.UpdateDetailsTextElement(text, holder.AddComponent<Briteto.ContentLibrary.UIModule.BritetoTextLocalisedArgument>(), false);
			Assert.Null(filter.Name);
			// RawText holds localisation keys, one for each rule: the first is followed by a space
			// and the rest are joined by commas.
			Assert.Equal("ui_filter_details_ExcludeAll ui_filter_details_DistanceRelRange, ui_filter_details_margin, ui_filter_details_LocationsNone, " +
				"ui_filter_details_StartsAll, ui_filter_details_StartsDatesAll, UI_FilterDetails_FinishPosAll, ui_filter_details_TrackRatingAll", text.RawText);
		}

		[Fact]
		public void RaceStatusOnlyMovesForwardAndResultsNeedResultData()
		{
			// Starting an hour from now, the race is still Pending.
			var race = Race(DateTime.UtcNow.AddHours(1));
			Assert.Equal(EventStatus.Pending, race.Status);
			Assert.True(race.SetEventStatus(EventStatus.BetsClosed, null));
			// Status only moves forward, so UnconfirmedClosed is refused after BetsClosed, and
			// Unknown is refused even with the third argument set.
			Assert.False(race.SetEventStatus(EventStatus.UnconfirmedClosed, null));
			Assert.False(race.SetEventStatus(EventStatus.Unknown, null, true));
			// A results status with no result data is refused.
			Assert.False(race.SetEventStatus(EventStatus.QuickResults, null));
			var results = Result(EventStatus.Completed, ("1", 1));
			Assert.True(race.SetEventStatus(EventStatus.Completed, results));
			// PreviousStatus keeps the status that was replaced.
			Assert.Equal((EventStatus.BetsClosed, true), (race.PreviousStatus, race.HasEventGotResults()));
			Assert.Same(results, race.CurrentResults);
			// The third argument lets Jumped follow Completed, and that move drops the results.
			Assert.True(race.SetEventStatus(EventStatus.Jumped, null, true));
			Assert.Null(race.CurrentResults);

			// Two minutes past the start the race has jumped; thirty seconds before it has not.
			Assert.True(Race(DateTime.UtcNow.AddMinutes(-2)).HasEventJumped());
			Assert.False(Race(DateTime.UtcNow.AddSeconds(30)).HasEventJumped());

			// Exotic selections are cached per bet type and bookmaker; only straight bets join the straight list.
			var trifecta = race.GetExoticBetEntrySelectionData(BetType.Trifecta, 2);
			Assert.Same(trifecta, race.GetExoticBetEntrySelectionData(BetType.Trifecta, 2));
			// Bookmaker 3 gets its own entry, separate from bookmaker 2.
			Assert.NotSame(trifecta, race.GetExoticBetEntrySelectionData(BetType.Trifecta, 3));
			// A Trifecta entry is not a straight bet, so adding it leaves the straight list empty.
			race.AddStraightBet(trifecta);
			Assert.Empty(race.GetStraightBetEntrySelectionDataList());
		}

		[Fact]
		public void MeetingsNextEventSkipsAbandonedRacesAndAllowsLateOnes()
		{
			var now = DateTime.UtcNow;
			// Races start 2 h ago, 10 min ago, in 1 h and in 2 h.
			var meeting = JsonConvert.DeserializeObject<MeetingData>("{\"Id\":{\"MeetingId\":\"20240110_AUS_NSW_RAN\"},\"Date\":\"2024-01-10\",\"Races\":[" +
				string.Join(",", RaceJson(1, now.AddHours(-2)), RaceJson(2, now.AddMinutes(-10)), RaceJson(3, now.AddHours(1)), RaceJson(4, now.AddHours(2))) + "]}");
			meeting.Races[2].SetEventStatus(EventStatus.Abandoned, null);

			// Races that have started are passed over, and race 3 is abandoned, so race 4 is next.
			Assert.Equal(4, meeting.GetNextEvent().Id.EventNumber);
			// With an allowance of 15, race 2, ten minutes past its start, counts as the next
			// event.
			Assert.Equal(2, meeting.GetNextEvent(15).Id.EventNumber);
			Assert.Same(meeting.Races[1], meeting.GetEvent(new EventIdentifier("20240110_AUS_NSW_RAN", 2)));
			// The meeting date is read from the meeting id's leading digits.
			Assert.Equal(new DateTime(2024, 1, 10), meeting.Id.MeetingDate);
		}

		[Fact]
		public void FormComputesRunSpeedAndTimeFromPlacesMarginsAndBarriers()
		{
			var winner = Run("\"Positions\":{\"FinishPos\":1},\"Margin\":null");
			// Barrier 4 makes this 1200 m run count as 1204 m; the winner covers all of it in the
			// full 72.4 s.
			Assert.Equal(1204f / 72.4f, winner.CalculatedRunSpeed, 3);
			Assert.Equal(72.4f, winner.CalculatedRunTimeInSeconds, 3);

			var third = Run("\"Positions\":{\"FinishPos\":3},\"Margin\":2");
			// Third with margin 2 is credited 1199 m in 72.4 s, and its time is scaled up to the
			// full 1204 m: 1204 × 72.4 / 1199.
			Assert.Equal(1199f / 72.4f, third.CalculatedRunSpeed, 3);
			Assert.Equal(1204f * 72.4f / 1199f, third.CalculatedRunTimeInSeconds, 3);

			// A given RunTime replaces the event duration, and no margin is taken off: 1204 m in
			// 73 s.
			var timed = Run("\"RunTime\":\"1:13.00\"");
			Assert.Equal(1204f / 73f, timed.CalculatedRunSpeed, 3);
			Assert.Equal(73f, timed.CalculatedRunTimeInSeconds, 3);
			// A finishing position of 0 gives zero speed.
			var unplaced = Run("\"Positions\":{\"FinishPos\":0}");
			Assert.Equal(0f, unplaced.CalculatedRunSpeed);
			Assert.Equal(TimeSpan.Zero, unplaced.CalculatedRunTime); // no time rather than a division by zero
			// A placed run with no margin given is timed over the full distance.
			Assert.Equal(1204f / 72.4f, Run("\"Margin\":null").CalculatedRunSpeed, 3);
		}

		[Fact]
		public void EventIdentifiersParseMeetingTrackAndNumber()
		{
			var id = new EventIdentifier("20240110_AUS_NSW_RAN_04");
			Assert.Equal(("20240110_AUS_NSW_RAN", 4, new DateTime(2024, 1, 10)), (id.MeetingId, id.EventNumber, id.MeetingDate));
			// Folder and extension are stripped, and an id with one fewer part still splits into
			// meeting and number.
			var stateless = new EventIdentifier("silks/20240110_USA_SA_02.png");
			Assert.Equal(("20240110_USA_SA_02", "20240110_USA_SA", 2), (stateless.EventId, stateless.MeetingId, stateless.EventNumber));
			// Equality compares the parsed id, so a meeting id plus a number equals the full id.
			Assert.True(id == new EventIdentifier("20240110_AUS_NSW_RAN", 4));
			Assert.True(id != new EventIdentifier("20240110_AUS_NSW_RAN_05"));
			Assert.Equal(id, JsonConvert.DeserializeObject<EventIdentifier>("{\"EventId\":\"20240110_AUS_NSW_RAN_04\"}"));
			// Meeting ids compare without regard to case.
			Assert.True(id.IsOfMeeting(new MeetingIdentifier("20240110_aus_nsw_ran")));
			// Text that doesn't parse leaves EventId null and the number 0.
			var junk = new EventIdentifier("not an event");
			Assert.Equal((null, 0), (junk.EventId, junk.EventNumber));
		}

		[Fact]
		public void MeetingsSortByDayThenHeaderThenTrackThenId()
		{
			var day = new DateTime(2024, 1, 10);
			var infos = new[]
			{
				new MeetingDataSortingInfo(false, day.AddDays(1), "Alpha", "m1"),
				new MeetingDataSortingInfo(false, day, "Zeta", "m2"),
				new MeetingDataSortingInfo(false, day.AddHours(15), "Alpha", "m4"),
				new MeetingDataSortingInfo(true, day.AddHours(20), "Header", "h"),
				new MeetingDataSortingInfo(false, day, "Alpha", "m3"),
			};
			// Header h comes first within its day, even at 20:00. m3 and m4 share the day and
			// track Alpha and fall back to id. Zeta follows them, and the next day's m1 comes
			// last.
			Assert.Equal(new[] { "h", "m3", "m4", "m2", "m1" }, infos.OrderBy(x => x, new MeetingDataSortingComparer()).Select(x => x.MeetingId));
		}

		[Fact]
		public void RegionListsKeepOnlyKnownRegions()
		{
			// Entries that don't parse or don't name a known region are dropped.
			Assert.Equal(new[] { DistributionRegion.Australia, DistributionRegion.NorthAmerica }, DistributionRegionUtils.ConvertStringToRegionArray("4,7,x,8,42"));
			// Null input gives an empty array rather than throwing.
			Assert.Empty(DistributionRegionUtils.ConvertStringToRegionArray(null));
		}
	}
}
