/*
 * Represents one runner in a race as read from JSON, holding its identity, connections, pedigree,
 * form history and display helpers. When it is read, it fills in a default emergency indicator,
 * copies the barrier into BarrierOverride and builds a short name. SelectHorse keeps selection in
 * step with a RaceData instance: it passes the change to other entries with the same HorseNumber
 * and flags or unflags the number in RaceData. UpdateEventOdds marks scratchings, which deselects
 * the horse, and picks both the preferred and the best fixed bookmaker odds. Every odds lookup
 * indexes the bookmaker's list by HorseNumber - 1, so horse number 1 reads entry 0.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using System.Linq;

namespace Briteto.VELNETIX
{
    public class RaceHorse
    {
        /// <summary>
        /// Matched against the scratchings list and shown by GetDisplayNumber and ToString.
        /// </summary>
        public string ProgramNumber = "";
        [Obsolete("Replace use with program number, and don't rely on indexes")]
        public int HorseNumber;
        [Obsolete("Last required Client v0.59.2")]
        public int CoupledIndex;
        public bool IsCoupled;
        public int? BracketNumber;
        public int BarrierNumber;

        public string PrizeMoneySymbol = "$";

        public string SilkColours;
        public string SilkImageUrl;
        [Obsolete("Last required Client v0.58.0")]
        public bool Emergency;
        public string EmergencyIndicator;
        public bool DisplayEmergencyIndicatorInNumber;
        
        public Jockey Jockey;
        public Trainer Trainer;
        public string Owners;
        public int Age;
        public HorseWeight Weight;
        public string Name;
        
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        public HorseGender Sex;
        
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        public HorseColor HorseColour;
        public string Country;
        public string Breeder;

        [JsonIgnore] public DateTime? FoalingDate;
        public ParentHorse? Dam;
        public ParentHorse? Sire;
        public ParentHorse? SireOfDam;

        public HorseForm[] Form;
        public string LastTwentyStarts;
        public int PrizeMoneyWon;

        public List<Stats> Statistics;

        public string TrainingLocation;

        [JsonIgnore] public int HorseArrayIndex { get { return HorseNumber - 1; } }

        [JsonIgnore] public string ShortName { get; private set; }
        [JsonIgnore] public int AnalysedPosition = -1;
        [JsonIgnore] public int FinishPosition { get; set; }

        [JsonIgnore] public Sprite SilkSprite; //not serializable

        // processed through json deserialization
        [JsonProperty("FoalingDate")]
        string foalingDateJsonString
        {
            set
            {
                // A null string gives a null FoalingDate; any other value must match
                // year-month-day exactly or ParseExact throws.
                FoalingDate = value == null ? (DateTime?)null : DateTime.ParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        [JsonIgnore]
        public EntryOdds EntryOdds
        {
            get
            {
                if (BookmakerOdds == null)
                {
                    return null;
                }
                // UpdateEventOdds rejects any preferred odds whose list is too short for this
                // index, so odds set there always reach it.
                return BookmakerOdds.HorseOdds[HorseNumber - 1];
            }
        }

        [JsonIgnore]
        public BookmakerRaceOdds BookmakerOdds { get; private set; }

        [JsonIgnore]
        public EntryOdds BestEntryOdds
        {
            get
            {
                if (BestBookmakerOdds == null)
                {
                    return null;
                }
                // UpdateEventOdds assigns best odds only when the list is longer than HorseNumber
                // - 1.
                return BestBookmakerOdds.HorseOdds[HorseNumber - 1];
            }
        }

        [JsonIgnore]
        public BookmakerRaceOdds BestBookmakerOdds { get; private set; }
        
        [JsonIgnore] public bool IsScratched { get; private set; }
        /// <summary>
        /// This value is serialized, but OnDeserialized replaces it with BarrierNumber after every
        /// read.
        /// </summary>
        public int BarrierOverride { get; set; }
        [JsonIgnore] public bool Selected { get; private set; }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // Data that sets only the Emergency flag still gets the indicator "e", which the
            // display methods show.
            if (Emergency && string.IsNullOrEmpty(EmergencyIndicator))
            {
                EmergencyIndicator = "e";
            }

            BarrierOverride = BarrierNumber;

            CreateShortName();
        }

        private void CreateShortName()
        {
            // Splits Name into word tokens on word boundaries.
            var match = new Regex(@"\b\w+\b").Matches(Name);
            string shortName = string.Empty;

            // With several words, takes the first letter of up to four words and skips single
            // lowercase letters. For example, "Run To The Hills" gives "RTTH" and "Rock n Roll"
            // gives "RR".
            if (match.Count > 1)
            {
                for (int i = 0; i < match.Count && i < 4; ++i)
                {
                    if (match[i].Value.Length > 1 || !match[i].Value.Equals(match[i].Value.ToLower()))
                    {
                        shortName += match[i].Value[0];
                    }
                }
            }
            else
            {
                // One word, or none, uses the first three characters, or the whole name if it is
                // shorter: "Arrow" gives "Arr".
                int shortNameLength = Mathf.Min(3, Name.Length);
                shortName = Name.Substring(0, shortNameLength);
            }

            ShortName = shortName;
        }

        public void SelectHorse(bool select, RaceData raceData, bool triggerFlaggedChangedCallback = true)
        {
            if (raceData == null)
            {
                return;
            }

            RaceHorse[] horses = raceData.Horses;
            // Requests are ignored for horses that raceData does not contain.
            if (!raceData.HasHorse(this))
            {
                return;
            }

            if (IsScratched)
            {
                // A scratched horse can only be deselected; a request to select it becomes a
                // deselect.
                select = false;
            }

            // This early return ends the recursion below. Entries with the same number call back
            // into each other, and each call stops once that entry already holds the new state.
            if (select == Selected)
            {
                return;
            }

            Selected = select;
            RaceHorse[] horsesOfSameNumber = Array.FindAll(horses, x => x.HorseNumber == HorseNumber && x != this);

            // CoupledIndex defaults to 0, so propagation runs unless it has been set negative.
            if (CoupledIndex >= 0)
            {
                for (int i = 0, horsesOfSameNumberLength = horsesOfSameNumber.Length; i < horsesOfSameNumberLength; ++i)
                {
                    RaceHorse h = horsesOfSameNumber[i];
                    h.SelectHorse(select, raceData, triggerFlaggedChangedCallback);
                }
            }

            if (Selected)
            {
                // Each entry that shares the number flags or unflags it in its own call, so
                // RaceData may get the same number more than once.
                raceData.FlagEntry(HorseNumber, triggerFlaggedChangedCallback);
            }
            else
            {
                raceData.UnflagEntry(HorseNumber, triggerFlaggedChangedCallback);
            }
        }

        public void UpdateEventOdds(RaceData raceData, EventOdds raceOdds, int[] preferedOddVendorIds)
        {
            if (!raceData.HasHorse(this))
            {
                return;
            }

            if (raceOdds != null)
            {
                // The horse is scratched when its ProgramNumber is in the scratchings list; a null
                // list means no scratchings.
                bool horseIsScrapped = false;
                if (raceOdds.Scratchings != null)
                {
                    horseIsScrapped = raceOdds.Scratchings.Contains(ProgramNumber);
                }
                SetScratched(horseIsScrapped, raceData);

                // A scratched horse loses its preferred odds and returns here, leaving
                // BestBookmakerOdds as it was.
                if (horseIsScrapped)
                {
                    BookmakerOdds = null;
                    return;
                }
            }

            // Without a preferred vendor, the preferred odds are cleared.
            if (preferedOddVendorIds == null || preferedOddVendorIds.Length < 1)
            {
                BookmakerOdds = null;
            }
            else if (BookmakerOdds == null || BookmakerOdds.BookmakerId != preferedOddVendorIds[0])
            {
                if (raceOdds != null)
                {
                    BookmakerRaceOdds oddsToSet = null;

                    // If the vendor is not in the dictionary, oddsToSet stays null and the odds
                    // are cleared.
                    if (raceOdds.BookmakerOdds.ContainsKey(preferedOddVendorIds[0]))
                    {
                        oddsToSet = raceOdds.BookmakerOdds[preferedOddVendorIds[0]];
                    }

                    // Example: HorseNumber 8 needs index 7, so a list of 7 or fewer entries is
                    // rejected.
                    if (oddsToSet != null && oddsToSet.HorseOdds.Count <= HorseNumber - 1)
                    {
                        FF7Debug.LogError("Bookmaker Odds does not contain enough odds for this horse " + ToString());

                        oddsToSet = null;
                    }

                    if (BookmakerOdds != oddsToSet)
                    {
                        BookmakerOdds = oddsToSet;
                    }
                }
            }

            // Best odds are worked out again on every call and stay null when there are no race
            // odds.
            BestBookmakerOdds = null;
            if (raceOdds == null)
            {
                return;
            }

            // Compares only fixed-odds bookmakers whose list reaches this horse. The highest Top1
            // wins, ties keep the bookmaker seen first, and a Top1 of 0 or less never wins.
            // Example: Top1 values 3.5, 4.0 and 4.0 pick the second bookmaker.
            float topOddBestYet = 0;
            foreach (var pair in raceOdds.BookmakerOdds)
            {
                var bestBookMakerOdds = pair.Value;
                int horseIndex = HorseNumber - 1;
                if (bestBookMakerOdds != null && bestBookMakerOdds.IsFixedOdds() && bestBookMakerOdds.HorseOdds.Count > horseIndex)
                {
                    var entryOdds = pair.Value.HorseOdds[horseIndex];

                    if (entryOdds.Top1 > topOddBestYet)
                    {
                        topOddBestYet = entryOdds.Top1;
                        BestBookmakerOdds = bestBookMakerOdds;
                    }
                }
            }
        }

        private void SetScratched(bool scratched, RaceData raceData)
        {
            // When a selected horse becomes scratched, this deselects it so RaceData unflags its
            // number. IsScratched is set only afterwards, but the request passed is already false.
            if (scratched != IsScratched)
            {
                if (Selected)
                {
                    SelectHorse(!scratched, raceData);
                }
            }

            IsScratched = scratched;
        }

        public string GetDisplayName(bool useShortName = false)
        {
            string emergencyIndicator = EmergencyIndicator;
            // The short name leaves out the emergency indicator.
            if (useShortName)
            {
                return ShortName;
            }

            // The indicator goes with the name only when it is not shown in the number; for
            // example, "Silver Arrow (e)".
            if (!DisplayEmergencyIndicatorInNumber && !string.IsNullOrEmpty(emergencyIndicator))
            {
                return string.Format("{0} ({1})", Name, emergencyIndicator);
            }

            return Name;
        }

        public string GetDisplayNumber()
        {
            string emergencyIndicator = EmergencyIndicator;

            // Example: program number "4" with indicator "e" gives "4e".
            if (DisplayEmergencyIndicatorInNumber && !string.IsNullOrEmpty(emergencyIndicator))
            {
                return string.Format("{0}{1}", ProgramNumber, emergencyIndicator);
            }

            return ProgramNumber.ToString();
        }

        public override string ToString()
        {
            // An empty program number shows as "?"; for example, "Horse: ? - Silver Arrow (3)".
            return string.Format("Horse: {0} - {1} ({2})", string.IsNullOrEmpty(ProgramNumber) ? "?" : ProgramNumber,
                                          Name, BarrierNumber);
        }
    }
}
