using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// class that holds the odds for all the betting pool for a particular bookmakerId, this class should store all available information regarding those odds even
    /// if its not the current selected odds type (win, place etc..).
    /// </summary>
    public class BookmakerRaceOdds
    {
        public BookmakerRaceOdds(string bookmakerName, int bookmakerId, bool bettingOpen, OddPools avaliableOddPools, List<EntryOdds> horseOdds)
        {
            BookmakerName = bookmakerName;
            BookmakerId = bookmakerId;
            BettingOpen = bettingOpen;
            AvaliableOddPools = avaliableOddPools;
            HorseOdds = horseOdds;
        }

        /// <summary>
        /// name assosiated with this set of odds
        /// </summary>
        [JsonProperty]
        public string BookmakerName { get; private set; }
        /// <summary>
        /// bookmaker id assosiated with this set of odds
        /// </summary>
        [JsonProperty]
        public int BookmakerId { get; private set; }
        /// <summary>
        /// is betting open?
        /// </summary>
        [JsonProperty]
        public bool BettingOpen { get; private set; }
        /// <summary>
        /// which pools are avaliable to bet on?
        /// </summary>
        [JsonProperty]
        public OddPools AvaliableOddPools { get; private set; }

        /// <summary>
        /// odds for each horse entry in the bookmaker
        /// </summary>
        [JsonProperty]
        public List<EntryOdds> HorseOdds;
        
        /// <summary>
        /// merges the data from the other odds into this one.
        /// </summary>
        /// <param name="otherOdds"></param>
        public void MergeOdds(BookmakerRaceOdds otherOdds)
        {
            BettingOpen = otherOdds.BettingOpen;
            AvaliableOddPools = otherOdds.AvaliableOddPools;

            // Entries are paired by index. otherOdds must list at least as many entries, in the
            // same order, and any extra entries in otherOdds are ignored. Name and id are never
            // changed.
            for (int i = 0; i < HorseOdds.Count; i++)
            {
                HorseOdds[i].SetNewOdds(otherOdds.HorseOdds[i]);
            }
        }

        /// <summary>
        /// Is this a fixed odds provider
        /// </summary>
        /// <returns></returns>
        public bool IsFixedOdds()
        {
            // If the manager or vendor is missing, this logs and treats the bookmaker as fixed
            // odds.
            OddsManager oddsManager = Singleton<OddsManager>.Instance;
            if(oddsManager != null)
            {
                OddVendor vendor = oddsManager.GetOddVendor(BookmakerId);
                if (vendor != null)
                    return vendor.IsFixedOdds;
            }
            FF7Debug.LogError("Can't Get odd vendor from Odds Manager");
            return true;
        }

        public bool IsBettingPoolOpen(OddPools oddPool)
        {
            // Every requested pool flag must be available and betting must be open. With no flags
            // set, this is just BettingOpen.
            return (AvaliableOddPools & oddPool) == oddPool && BettingOpen;
        }
    }

    /// <summary>
    /// Odds assosiated with a particular entry (horse).
    /// </summary>
    [Serializable]
    public class EntryOdds
    {
        /// <summary>
        /// Marks a missing price. The Did*Odds checks report no change while the previous value is
        /// NoOdds.
        /// </summary>
        public const float NoOdds = -1.0f;

        /// <summary>
        /// Previous values start as NoOdds, so the first SetNewOdds never counts as a rise or fall.
        /// </summary>
        private float previousWinOdds = NoOdds;
        private float previousShowOdds = NoOdds;
        /// <summary>
        /// Signed run length of consecutive win-odds moves, +n after n rises and -n after n falls.
        /// Win odds 3→4→5 give 2, then →4.5 gives -1. An unchanged price keeps the count.
        /// </summary>
        private float oddTrends;


        [JsonProperty]
        public float Top1 { get; private set; }
        [JsonProperty]
        public float Top2 { get; private set; }
        [JsonProperty]
        public float Top3 { get; private set; }

        public EntryOdds()
        {
            Top1 = NoOdds;
            Top2 = NoOdds;
            Top3 = NoOdds;
        }

        public EntryOdds(float top1, float top2, float top3)
        {
            Top1 = top1;
            Top2 = top2;
            Top3 = top3;
        }

        public float GetOddsForPool(OddPools oddPool)
        {
            switch (oddPool)
            {
                case OddPools.Top1:
                    return Top1;
                case OddPools.Top2:
                    return Top2;
                case OddPools.Top3:
                    return Top3;
                default:
                    return NoOdds;
            }
        }

        public float OddTrends
        {
            get
            {
                return oddTrends;
            }
        }

        public void SetNewOdds(EntryOdds newOdds)
        {
            // The old value must be captured before it is overwritten. Top2 keeps no previous
            // value, so it has no trend.
            previousWinOdds = Top1;
            Top1 = newOdds.Top1;

            Top2 = newOdds.Top2;

            previousShowOdds = Top3;
            Top3 = newOdds.Top3;

            // Only win odds (Top1) drive the trend. Place moves are exposed only through
            // DidPlaceOdds*.
            if (DidWinOddsIncrease())
            {
                if (oddTrends >= 0f)
                {
                    oddTrends += 1;
                }
                else
                {
                    oddTrends = 1;
                }
            }
            else if (DidWinOddsDecrease())
            {
                if (oddTrends <= 0f)
                {
                    oddTrends -= 1;
                }
                else
                {
                    oddTrends = -1;
                }
            }
        }

        public bool DidWinOddsIncrease()
        {
            if (previousWinOdds == NoOdds)
                return false;
            return previousWinOdds < Top1;
        }

        public bool DidWinOddsDecrease()
        {
            if (previousWinOdds == NoOdds)
                return false;
            return previousWinOdds > Top1;
        }

        public bool DidPlaceOddsIncrease()
        {
            if (previousShowOdds == NoOdds)
                return false;
            return previousShowOdds < Top3;
        }

        public bool DidPlaceOddsDecrease()
        {
            if (previousShowOdds == NoOdds)
                return false;
            return previousShowOdds > Top3;
        }
    }

    /// <summary>
    /// container class for storing the odds of an event.
    /// </summary>
    public class EventOdds
    {
        [JsonProperty]
        public string EventId { get; private set; }

        // there is no list of all entries in the race, only those that are changing, be aware could also be stored in order...
        public List<string> Scratchings = new List<string>();

        [Obsolete("use BookmakerOdds instead, Last used api=b2, app=0.63.?")]
        public Dictionary<int, EntryOdds[]> Odds = new Dictionary<int, EntryOdds[]>();
        public Dictionary<int, BookmakerRaceOdds> BookmakerOdds = new Dictionary<int, BookmakerRaceOdds>();

        [JsonConstructor]
        public EventOdds(string eventId)
        {
            EventId = eventId;
        }

        public void MergeOdds(EventOdds newEventOdds)
        {
            // Odds for a different event are ignored without any message.
            if (EventId == newEventOdds.EventId)
            {
                // Bookmakers not seen before are added by reference, so this object and
                // newEventOdds then share those instances.
                for (int i = 0; i < newEventOdds.BookmakerOdds.ToList().Count; i++)
                {
                    var currentEntry = newEventOdds.BookmakerOdds.ToList()[i];
                    if (BookmakerOdds.ContainsKey(currentEntry.Key))
                    {

                        BookmakerOdds[currentEntry.Key].MergeOdds(currentEntry.Value);
                    }
                    else
                    {
                        BookmakerOdds.Add(currentEntry.Key, currentEntry.Value);
                    }
                }

                for (int i = 0; i < newEventOdds.Odds.ToList().Count; i++)
                {
                    var currentEntry = newEventOdds.Odds.ToList()[i];

                    if (Odds.ContainsKey(currentEntry.Key))
                    {
                        // Pairs entries by index. The incoming array for a key must be at least as
                        // long as the stored one.
                        for (int j = 0; j < Odds[currentEntry.Key].Length; j++)
                        {
                            Odds[currentEntry.Key][j].SetNewOdds(currentEntry.Value[j]);
                        }
                    }
                    else
                    {
                        Odds.Add(currentEntry.Key, currentEntry.Value);
                    }
                }

                // Replaced, not combined, because an update only lists changing entries; the list
                // instance is shared with newEventOdds.
                Scratchings = newEventOdds.Scratchings;
            }
        }

    }
}
