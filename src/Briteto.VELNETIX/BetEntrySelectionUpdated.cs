/*
 * Holds one bet's horse selections as numbered groups of horse numbers, one sorted list per group,
 * sized by the bet type's group count in Initialise, which must run before any other member.
 * AddEntry and RemoveEntry edit a group, recompute the boxed flag and, unless told not to, push
 * the change to the attached bet slip through RefreshEntrySelectionDisplay. While no slip is
 * attached, that refresh instead hands the selection to the bet management screen.
 * ResetEntrySelection empties every group, detaches the slip and asks the race view to redraw its
 * bet markers.
 */
using System.Collections.Generic;
using System.Linq;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
	public class BetEntrySelectionUpdated
	{
		/// <summary>
		/// One list per entry group, with group 0 first; each list holds distinct horse numbers in
		/// ascending order.
		/// </summary>
		private List<int>[] entries;

		private BetSlipItemUpdated parentBetSlip;

		public RaceData EventData { get; private set; }

		public BetType BetType { get; private set; }

		public OddVendor OddsStream { get; private set; }

		public bool IsBoxed { get; private set; }

		public void Initialise(BetType betType, RaceData eventData, int oddVendorId = -1)
		{
			BetType = betType;
			EventData = eventData;
			IsBoxed = false;
			// Without an OddsManager instance, OddsStream keeps its previous value, which is null
			// on a fresh object.
			OddsManager instance = Singleton<OddsManager>.Instance;
			if (instance != null)
			{
				OddsStream = instance.GetOddVendor(oddVendorId);
			}
			int entryGroupCount = BetType.GetEntryGroupCount();
			entries = new List<int>[entryGroupCount];
			for (int i = 0; i < entryGroupCount; i++)
			{
				entries[i] = new List<int>();
			}
		}

		public void SetBetSlip(BetSlipItemUpdated betSlip)
		{
			// Only the first slip attaches; later calls are ignored until ResetEntrySelection sets
			// the field back to null.
			if (null == parentBetSlip)
			{
				parentBetSlip = betSlip;
				RefreshEntrySelectionDisplay();
			}
		}

		public void ResetEntrySelection()
		{
			ClearEntrySelection();
			EventData.RemoveStraightBet(this);
			SceneGameplay instance = SceneGameplay.Instance;
			if (instance != null)
			{
				ScreenHorseRacing screenHorseRacing = instance.ScreenHorseRacing;
				if (screenHorseRacing != null && screenHorseRacing.EventView != null)
				{
					screenHorseRacing.EventView.RefreshExoticBets(BetType);
					screenHorseRacing.EventView.RefreshStraightBets();
				}
			}
			parentBetSlip = null;
		}

		protected void RefreshEntrySelectionDisplay()
		{
			if (null != parentBetSlip)
			{
				parentBetSlip.RefreshEntrySelectionDisplay();
				parentBetSlip.RefreshTotalStake();
				parentBetSlip.RefreshPotentialReturnsDisplay();
			}
			else
			{
				ScreenManagerTormeTia.ExecuteScreenFunction<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash, delegate(ScreenBetManagement screen)
				{
					screen.AddBet(this);
				});
			}
		}

		public bool IsCompleteAndValidSelection()
		{
			// Passes a zero stake because only the bet count matters here; a selection is complete
			// once the bet type yields at least one bet from the current groups.
			BetType.CalculateStakeTotal(0, out var betCount, entries);
			return betCount > 0;
		}

		private void RecalculateIsBoxed()
		{
			IsBoxed = false;
			if (!BetType.IsBoxable())
			{
				return;
			}
			int groupCount = BetType.GetEntryGroupCount();
			// Groups after the first that are still empty are skipped, so groups {1,3,5} and {}
			// count as boxed, while {1,3,5} and {1,3} do not.
			for (int i = 1; i < groupCount; i++)
			{
				if (entries[i].Count > 0 && (entries[0].Count != entries[i].Count || entries[0].Except(entries[i]).Any()))
				{
					return;
				}
			}
			IsBoxed = true;
		}

		public void AddEntry(RaceHorse horse, int groupIndex = 0, bool UpdateDisplay = true)
		{
			AddEntry(horse.HorseNumber, groupIndex, UpdateDisplay);
		}

		public void AddEntry(int horseNumber, int groupIndex = 0, bool UpdateDisplay = true)
		{
			if (!groupIndex.IsInRange(0, entries.Length))
			{
				return;
			}
			// A duplicate number is not added again, but the boxed flag and the display still
			// refresh.
			if (!entries[groupIndex].Contains(horseNumber))
			{
				entries[groupIndex].Add(horseNumber);
				entries[groupIndex].Sort();
			}
			RecalculateIsBoxed();
			if (UpdateDisplay)
			{
				RefreshEntrySelectionDisplay();
			}
		}

		public void RemoveEntry(RaceHorse horse, int groupIndex = 0, bool UpdateDisplay = true)
		{
			if (groupIndex.IsInRange(0, entries.Length) && entries[groupIndex].Contains(horse.HorseNumber))
			{
				entries[groupIndex].Remove(horse.HorseNumber);
				RecalculateIsBoxed();
				if (UpdateDisplay)
				{
					RefreshEntrySelectionDisplay();
				}
			}
		}

		public void RemoveBetSlip()
		{
			if (null != parentBetSlip)
			{
				parentBetSlip.ButtonEvent_DeleteBetSlip();
			}
		}

		/// <summary>
		/// Returns -1 when either index is out of range, so callers can test for a missing
		/// selection.
		/// </summary>
		public int GetSelectedEntryNumber(int groupIndex = 0, int index = 0)
		{
			if (groupIndex.IsInRange(0, entries.Length) && index.IsInRange(0, entries[groupIndex].Count))
			{
				return entries[groupIndex][index];
			}
			return -1;
		}

		public virtual bool IsEntrySelected(RaceHorse entry, int groupIndex = 0)
		{
			if (groupIndex.IsInRange(0, entries.Length))
			{
				return entries[groupIndex].Contains(entry.HorseNumber);
			}
			return false;
		}

		public int[][] GetEntrySelectionForBetSlip()
		{
			List<int[]> list = new List<int[]>();
			for (int i = 0; i < entries.Length; i++)
			{
				// Stops at the first empty group, so groups {4}, {}, {6} give only [[4]].
				if (entries[i].Count <= 0)
				{
					break;
				}
				list.Add(entries[i].ToArray());
			}
			return list.ToArray();
		}

		public virtual string[] CreateEntrySelectionText()
		{
			string[] array = new string[entries.Length];
			// Groups {2,7} and {4} give ["2, 7", "4"]; an empty group gives an empty string.
			for (int i = 0; i < entries.Length; i++)
			{
				array[i] = "";
				for (int j = 0; j < entries[i].Count; j++)
				{
					if (!string.IsNullOrEmpty(array[i]))
					{
						array[i] += ", ";
					}
					array[i] += entries[i][j];
				}
			}
			return array;
		}

		public int CalculateTotalStake(int stake)
		{
			return BetType.CalculateStakeTotal(stake, entries);
		}

		protected virtual void ClearEntrySelection()
		{
			for (int i = 0; i < entries.Length; i++)
			{
				entries[i].Clear();
			}
		}
	}
}
