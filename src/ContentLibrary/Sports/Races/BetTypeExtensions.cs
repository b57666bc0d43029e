/*
 * Describes each BetType through a table of descriptors indexed by the enum's integer value. Code
 * lookups, classification queries, odds-pool mapping and stake costing are all answered from that
 * table. Text codes work both ways: GetBetTypeCode reads a row's Code and SetFromCode searches the
 * rows for one. Stake costing first calls IsCompleteAndValidSelection on the groups of chosen
 * entries. It then counts the distinct finishing orders those groups cover and multiplies that
 * count by the unit stake. A selection is either one boxed group, in any order among its entries,
 * or one group per position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
	public static class BetTypeExtensions
	{
		#region Private Structs

		/// <summary>
		/// One table row holds the text code, how many entry groups a structured selection of the
		/// bet uses, and three classification flags read by the query methods below.
		/// </summary>
		private struct BetDescriptor
		{
			public BetType BetType { get; private set; }
			public string Code { get; private set; }
			public int RequiredHorseGroups { get; private set; }
			public bool IsStraight { get; private set; }
			public bool IsExotic { get; private set; }
			public bool IsBoxable { get; private set; }

			public BetDescriptor(BetType betType, string code, int horseGroups, bool isStraight, bool isExotic, bool isBoxable)
			{
				BetType = betType;
				Code = code;
				RequiredHorseGroups = horseGroups;
				IsStraight = isStraight;
				IsExotic = isExotic;
				// A bet counts as boxable only when it is also exotic, so passing isBoxable true
				// with isExotic false yields false.
				IsBoxable = isBoxable && isExotic;
			}
		}

		#endregion

		#region Private Variables

		/// <summary>
		/// Row order is the lookup key: the methods here index this array by (int)betType, and
		/// SetFromCode casts a found index back to BetType. So the row at index i must describe the
		/// BetType whose value is i, and a new enum value needs its row at the matching position.
		/// </summary>
		private static BetDescriptor[] BetDescriptors = new BetDescriptor[]
		{
			//Bet Desc																					Straight	Exotic		Boxable

			new BetDescriptor(BetType.Invalid,		null,	0,	true,	false,	false),
			new BetDescriptor(BetType.Win,			"WIN",	1,	true,	false,	false),
			new BetDescriptor(BetType.Place,		"PLC",	1,	true,	false,	false),
			new BetDescriptor(BetType.Show,			"SHW",	1,	true,	false,	false),

			new BetDescriptor(BetType.WinPlace,		"WP",	1,	false,	false,	false),
			new BetDescriptor(BetType.WinShow,		"WS",	1,	false,	false,	false),
			new BetDescriptor(BetType.WinPlaceShow,	"WPS",	1,	false,	false,	false),

			new BetDescriptor(BetType.Quinella,		"QUI",	1,	false,	true,	false),
			new BetDescriptor(BetType.Exacta,		"EXA",	2,	false,	true,	true),
			new BetDescriptor(BetType.Trifecta,		"TRI",	3,	false,	true,	true),
			new BetDescriptor(BetType.FirstFour,	"FFR",	4,	false,	true,	true),
		};

		#endregion

		#region Content Code Methods

		public static string GetBetTypeCode(this BetType betType)
		{
			// A value outside the table's index range throws IndexOutOfRangeException, and the
			// other descriptor lookups below behave the same way.
			BetDescriptor desc = BetDescriptors[(int)betType];

			// Only the Invalid row has no code; it is logged and null is still returned to the
			// caller.
			if (string.IsNullOrEmpty(desc.Code))
			{
				FF7Debug.LogError("BetType code not supported for type: " + betType);
			}

			return desc.Code;
		}

		/// <summary>
		/// Matching is ordinal and case-sensitive, so "EXA" gives Exacta while "exa" finds nothing.
		/// </summary>
		public static BetType SetFromCode(string value)
		{
			// Try and find a matching code.
			int result = Array.FindIndex(BetDescriptors, x => string.Equals(value, x.Code, StringComparison.Ordinal));

			// FindIndex gives -1 when nothing matches, and index 0 is also rejected, so a null
			// value, which equals the Invalid row's null code, still ends as Invalid.
			if (result > 0)
			{
				return (BetType)(result);
			}
			else
			{
				return BetType.Invalid;
			}
		}

		#endregion

		#region Data Query Methods

		public static bool UsesWinOdds(this BetType betType)
		{
			return betType == BetType.Win;
		}

		public static bool UsesShowOdds(this BetType betType)
		{
			return betType == BetType.Show;
		}

		public static bool IsStraightBet(this BetType betType)
		{
			BetDescriptor desc = BetDescriptors[(int)betType];
			return desc.IsStraight;
		}

		public static bool IsExotic(this BetType betType)
		{
			BetDescriptor desc = BetDescriptors[(int)betType];
			return desc.IsExotic;
		}

		public static bool IsBoxable(this BetType betType)
		{
			BetDescriptor desc = BetDescriptors[(int)betType];
			return desc.IsBoxable;
		}

		public static int GetEntryGroupCount(this BetType betType)
		{
			BetDescriptor desc = BetDescriptors[(int)betType];
			return desc.RequiredHorseGroups;
		}

		#endregion

		#region Odds and Payouts Methods

		/// <summary>
		/// The combined WinPlace, WinShow and WinPlaceShow bets, and any other value without a case
		/// here, map to None.
		/// </summary>
		public static OddPools ToOddPool(this BetType betType)
		{
			switch (betType)
			{
				case BetType.Win:
					return OddPools.Top1;

				case BetType.Place:
					return OddPools.Top2;

				case BetType.Show:
					return OddPools.Top3;

				case BetType.Quinella:
					return OddPools.Quinella;

				case BetType.Exacta:
					return OddPools.Exacta;

				case BetType.Trifecta:
					return OddPools.Trifecta;

				case BetType.FirstFour:
					return OddPools.SuperFecta;
			}

			return OddPools.None;
		}


		#endregion

		#region Mulitrace bet helpers


		/// <summary>
		/// Any value not listed, including Invalid, counts as multi-race for IsMultiRaceBet.
		/// </summary>
		public static bool IsSingleRaceBet(this BetType betType)
		{
			var result = false;
			switch (betType)
			{
				case BetType.Win:
				case BetType.Place:
				case BetType.Show:
				case BetType.WinPlace:
				case BetType.WinShow:
				case BetType.WinPlaceShow:
				case BetType.Quinella:
				case BetType.Exacta:
				case BetType.Trifecta:
				case BetType.FirstFour:
					result = true;
					break;
				default:
					result = false;
					break;
			}
			return result;
		}

		public static bool IsMultiRaceBet(this BetType betType) => !betType.IsSingleRaceBet();

		/// <summary>
		/// Uses the enum name, so Exacta gives "bettype_Exacta".
		/// </summary>
		public static string GetLocalisedCode(this BetType betType) => "bettype_" + betType;


		#endregion

		#region Boxing calculations

		/// <summary>
		/// Runs the same costing as the overload below, with the combination count discarded.
		/// </summary>
		public static int CalculateStakeTotal(this BetType betType, int stake, params List<int>[] entriesBetOnGroups) {
			var ignoredCombinations = 0;
			return CalculateStakeTotal(betType, stake, out ignoredCombinations, entriesBetOnGroups);
		}

		/// <summary>
		/// Each argument is one group of entry numbers: group 0 for first place, group 1 for
		/// second, and so on. A bet type not listed here yields false.
		/// </summary>
		public static bool IsCompleteAndValidSelection(this BetType betType, params IEnumerable<int>[] entriesBetOnGroups) {
			var isValidSelection = false;

			switch (betType) {
				case BetType.Win:
				case BetType.Place:
				case BetType.Show:
				case BetType.WinPlace:
				case BetType.WinShow:
				case BetType.WinPlaceShow:
					isValidSelection = (entriesBetOnGroups.Length > 0) && entriesBetOnGroups[0].Count() > 0;
					break;
				case BetType.Quinella:
					isValidSelection = (entriesBetOnGroups.Length > 0) && entriesBetOnGroups[0].Count() >= 2;
					break;
				case BetType.Exacta:
					if (entriesBetOnGroups.Length >= 2) {
						// If both first and second groups contain a single horse then they cannot be the same horse.
						if ((entriesBetOnGroups[0].Count() == 1) && (entriesBetOnGroups[1].Count() == 1)) {
							// With one entry in each group the selection is valid only when the
							// two entries differ; for example, {5} and {5} intersect in one entry,
							// which is not less than 1.
							isValidSelection = entriesBetOnGroups[0].Intersect(entriesBetOnGroups[1]).Count() < entriesBetOnGroups[0].Count();
						}
						else if ((entriesBetOnGroups[0].Count() > 0) && (entriesBetOnGroups[1].Count() > 0)) {
							isValidSelection = true;
						}
					}

					// When the structured form fails, a first group holding enough entries is
					// accepted as a boxed selection; trifecta and first four apply the same
					// fallback with 3 and 4 entries.
					if ((entriesBetOnGroups.Length >= 1) && !isValidSelection) {
						isValidSelection = entriesBetOnGroups[0].Count() >= 2;
					}
					break;
				case BetType.Trifecta:
					if ((entriesBetOnGroups.Length >= 3) && 
						(entriesBetOnGroups[0].Count() > 0) && (entriesBetOnGroups[1].Count() > 0) && (entriesBetOnGroups[2].Count() > 0)) {
						isValidSelection = true;
					}

					if ((entriesBetOnGroups.Length >= 1) && !isValidSelection) {
						isValidSelection = entriesBetOnGroups[0].Count() >= 3;
					}
					break;
				case BetType.FirstFour:
					if ((entriesBetOnGroups.Length >= 4) &&
						(entriesBetOnGroups[0].Count() > 0) && (entriesBetOnGroups[1].Count() > 0) &&
						(entriesBetOnGroups[2].Count() > 0) && (entriesBetOnGroups[3].Count() > 0)) {
						isValidSelection = true;
					}

					if ((entriesBetOnGroups.Length >= 1) && !isValidSelection) {
						isValidSelection = entriesBetOnGroups[0].Count() >= 4;
					}
					break;
			}
			return isValidSelection;
		}

		/// <summary>
		/// Returns 0 with combinations left at 0 for an incomplete selection. Otherwise
		/// combinations holds the number of distinct lines covered, and the result is that number
		/// times stake.
		/// </summary>
		public static int CalculateStakeTotal(this BetType betType, int stake, out int combinations, params List<int>[] entriesBetOnGroups) {

			combinations = 0;

			// RULE: At least 1 horse must be selected in the 1st group. Some structured bets must have a subsequent group.
			if (!betType.IsCompleteAndValidSelection(entriesBetOnGroups)) {
				return 0;
			}

			switch (betType) {
				case BetType.Win:
				case BetType.Place:
				case BetType.Show:
					combinations = 1;
					break;

				case BetType.WinPlace:
				case BetType.WinShow:
					combinations = 2;
					break;

				case BetType.WinPlaceShow:
					combinations = 3;
					break;

				case BetType.Quinella:
					// Number of ways to arrange two horses with order not mattering.
					combinations = MathCL.Combinations(entriesBetOnGroups[0].Count, 2);
					break;

				case BetType.Exacta:
					// Number of ways to arrange two horses with order mattering. Possible that the same horse is selected for both positions.
					if ((entriesBetOnGroups.Length == 1) || ((entriesBetOnGroups.Length >= 2) && (entriesBetOnGroups[1].Count == 0))) {
						combinations = MathCL.Permutations(entriesBetOnGroups[0].Count, 2);
					}
					else {
						// Pairs every first-group entry with every second-group entry, less the
						// pairs that use one entry twice. Example: {1,2} over {2,3} gives 2 × 2 =
						// 4 pairs minus the one shared entry 2, so 3 lines: 1-2, 1-3 and 2-3.
						var totalDigits = entriesBetOnGroups[0].Count * entriesBetOnGroups[1].Count;
						var subtractedCombinationsForNonZeroDigits =
							entriesBetOnGroups[0].Intersect(entriesBetOnGroups[1]).Count();

						combinations = totalDigits - subtractedCombinationsForNonZeroDigits;
					}
					break;

				case BetType.Trifecta:
					// Number of arrangements of three horses with order mattering. Top 3 in a specific order.

					// RULE: No horse may fill more than one position.
					if (entriesBetOnGroups.Length < 3 || (entriesBetOnGroups[1].Count == 0 && entriesBetOnGroups[2].Count == 0)) {
						// Groups 1 and 2 both being empty means the selection is treated as a box
						// of group 0.
						combinations = MathCL.Permutations(entriesBetOnGroups[0].Count, 3);
					}
					else {
						// Prefer correctness over conciseness.
						var d1 = entriesBetOnGroups[0].Count;
						var d2 = entriesBetOnGroups[1].Count;
						var d3 = entriesBetOnGroups[2].Count;

						#region Non zero digit broken down
						var d21 = entriesBetOnGroups[0].Intersect(entriesBetOnGroups[1]);
						var bothNonZeroCount = d21.Count();
						var d31 = entriesBetOnGroups[0].Intersect(entriesBetOnGroups[2]).Count();
						var d32 = entriesBetOnGroups[1].Intersect(entriesBetOnGroups[2]).Count();
						var d321 = d21.Intersect(entriesBetOnGroups[2]).Count();
						#endregion

						// Inclusion-exclusion over the product of group sizes removes lines where
						// one entry fills two positions, then adds back twice the entries shared
						// by all three groups. Example: {1,2}, {1,2}, {3} gives 2 × 2 × 1 = 4,
						// minus 2 × 1 for the shared 1 and 2, leaving 2 lines: 1-2-3 and 2-1-3.
						combinations = d1 * d2 * d3 - bothNonZeroCount * d3 - d31 * d2 - d32 * d1 + 2 * d321;
					}
					break;

				case BetType.FirstFour:
					// Number of arrangments of 4 horses with order mattering. At least 1 selection in group 1 and a selection in all the following groups if any groups at all.
					if ((entriesBetOnGroups.Length < 4) 
						|| (entriesBetOnGroups[1].Count == 0 && entriesBetOnGroups[2].Count == 0 && entriesBetOnGroups[3].Count == 0)) {
						combinations = MathCL.Permutations(entriesBetOnGroups[0].Count, 4);
					}
					else {
						// RULE: No horse may fill more than one position, but a selection may be made across multiple groups.
						for (int i1 = 0; i1 < entriesBetOnGroups[0].Count; ++i1) {
							for (int i2 = 0; i2 < entriesBetOnGroups[1].Count; ++i2) {
								for (int i3 = 0; i3 < entriesBetOnGroups[2].Count; ++i3) {
									for (int i4 = 0; i4 < entriesBetOnGroups[3].Count; ++i4) {
										// Tries every pick from the four groups and counts those
										// with four different entries, so the work grows with the
										// product of the group sizes.
										if (!AreAnyEqual(
											entriesBetOnGroups[0][i1],
											entriesBetOnGroups[1][i2],
											entriesBetOnGroups[2][i3],
											entriesBetOnGroups[3][i4])) {
											combinations++;
										}
									}
								}
							}
						}
					}
					break;

				default:
					FF7Debug.LogError("Unhandled boxed stake for BetType " + betType);
					return 0;
			}

			// Keeps the stake total from going below zero.
			combinations = Math.Max(0, combinations); // Min 0.

			// For example, 3 exacta lines at a stake of 2 give a total of 6.
			return combinations * stake;
		}

		/// <summary>
		/// Compares every pair of values, so any repeated entry among the four positions rejects
		/// the line.
		/// </summary>
		static bool AreAnyEqual(params int[] values) {
			for (int i = 0; i < values.Length; ++i) {
				for (int j = i + 1; j < values.Length; ++j) {
					if (values[i] == values[j]) {
						return true;
					}
				}
			}

			return false;
		}

		#endregion
	}
}
