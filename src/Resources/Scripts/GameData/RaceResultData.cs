/*
 * Holds the finishing positions of one race, keyed by runner identifier, and settles single-race
 * bets against them. It also holds lookups from track condition, location and surface to
 * localisation codes, a trainer display name, and an event identifier parsed from a fixed id
 * pattern. A RaceResultData is built in one of two ways: from a runner-to-position dictionary,
 * which also fills a comma-separated finishing-order string, or by JSON from a race id. Both
 * constructors split that id through RaceData.DestructEventId into a meeting id and an event
 * number. The bet checks read the same position dictionary, where 0 stands for a runner with no
 * place, and the show check also uses the scratchings given to SetScratches. Static helpers turn
 * comma-separated runner and result lists into the dictionary the public constructor takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TMPro;
using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// RaceResultData holds all information regarding the result of a race, eg. the position each runner/grey hound etc finished in.  The positions are stored in a Dictionary, the key being the name of the runner, 
    /// and the value being the position the runner finished in.  For example: 
    /// "haveIinterest" 1
    /// "TrifectaToTheRescue" 2
    /// "HaveSleepWillTravel" 3
    /// "IHateHandicaps" 4
    /// "AndNoPlacePayings" 5
    /// "NorForTheFurtiveBet" 6
    /// In this example, runners are identified by string references.  These strings are the references used in the array of entries, so when displaying the finishing order of runners, we look into the runners entry array, and
    /// if the name of the runner is in the result dictionary, we use that value to determine the finishing position.
    /// </summary>
    public class RaceResultData
    {
        /// <summary>
        /// A mapping of runners and their finishing position
        /// </summary>
        [JsonProperty]
        private Dictionary<string, int> horsePositions;

        /// <summary>
        /// The runner identifiers in finishing order as a CSV string.
        /// Kept to save possible issues with VELNETIX's serialization system
        /// </summary>
        [Obsolete("Last used in v0.59.1")]
        [JsonProperty]
        public string Positions { get; private set; }

        /// <summary>
        /// if the serialization contained the positions as a string and not a the more severable dictionary, this is set to more closely match the horsePositions dictionary
        /// </summary>
        [Obsolete("Last used in v0.58.6")]
        private string[] positionsArray;

        /// <summary>
        /// The track meeting id of this result, ie, date_country_trackId
        /// </summary>
        [JsonIgnore]
        public string MeetingId { get; private set; }

        /// <summary>
        /// The race number of this result as an integer
        /// </summary>
        [JsonIgnore]
        public int EventNumber { get; private set; }

        /// <summary>
        /// The race id of this result, ie, date_country_trackId_RaceNumber
        /// </summary>
        [JsonProperty]
        public string RaceId { get; private set; }

        /// <summary>
        /// The event status, eg, paying, in progress etc.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        public EventStatus EventStatus { get; private set; }

        /// <summary>
        /// read only value of the positionsArray
        /// </summary>
        [Obsolete("Last used in v0.58.6")]
        [JsonIgnore]
        public string[] PositionsArray
        {
            // Splits Positions into an array the first time it is read and caches it. The public
            // constructor fills the cache itself, so this split runs only while the cache is still
            // null, as it is after JSON deserialization.
            get
            {
                if (positionsArray == null)
                {
                    // Index 0 holds the winner, because that is the order the public constructor
                    // writes: "7,3,1" becomes ["7","3","1"].
                    positionsArray = Positions.Split(',');
                }
                return positionsArray;
            }
        }

        /// <summary>
        /// This is the constructor the JSON deserialization will attempt to use (it needs it to be at least private) and will not call the
        /// other constructor
        ///
        /// We currently only serialize the raceId and deseriallize from it, which means only ResultsSO contain a deserialized iteration of this class an no other class
        /// gets this constructor called
        /// </summary>
        [JsonConstructor]
        private RaceResultData(string raceId)
        {
            // Newtonsoft.Json passes the serialized raceId to this parameter and then sets the
            // other members that carry JsonProperty.
            RaceId = raceId;
            // DestructEventId splits the race id into the meeting part and the race number. When
            // it returns false, MeetingId stays null and EventNumber stays 0.
            if (RaceData.DestructEventId(RaceId, out string track, out int eventId))
            {
                MeetingId = track;
                EventNumber = eventId;
            }

            CheckForDeadheat();
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="horsePositionDictionary"></param>
        /// <param name="raceId"></param>
        /// <param name="eventStatus"></param>
        public RaceResultData(Dictionary<string, int> horsePositionDictionary, string raceId, EventStatus eventStatus)
        {
            RaceId = raceId;
            EventStatus = eventStatus;
            if (RaceData.DestructEventId(RaceId, out string track, out int eventId))
            {
                MeetingId = track;
                EventNumber = eventId;
            }

            // A null or empty dictionary leaves horsePositions, Positions and positionsArray null.
            // Lookups then give position 0 and every bet check returns false.
            if (horsePositionDictionary != null && horsePositionDictionary.Count > 0)
            {
                // The caller's dictionary is stored by reference, not copied, so later changes to
                // it change this result too.
                horsePositions = horsePositionDictionary;
                // There is one slot per runner in the dictionary. Position p goes to index p - 1,
                // and positions below 1, such as 0 for an unplaced runner, are skipped.
                string[] OrderedIDs = new string[horsePositions.Count];
                int runnerCount = 0;

                foreach (KeyValuePair<string, int> kvp in horsePositions)
                {
                    int position = kvp.Value;
                    if (position >= 1)
                    {
                        int index = position - 1;
                        // IsInRange keeps a position larger than the slot array out of it. If two
                        // runners share a position, the one enumerated last takes the slot.
                        if (index.IsInRange(0, OrderedIDs.Length))
                        {
                            OrderedIDs[index] = kvp.Key;

                            // runnerCount tracks the highest position stored, so the join below
                            // stops after the last filled place. Example: {A:1, B:2, C:0, D:0}
                            // gives [A, B, null, null], a runnerCount of 2 and Positions "A,B".
                            if (position > runnerCount)
                            {
                                runnerCount = position;
                            }
                        }
                    }
                }

                // A gap in the positions joins as an empty item: {A:1, B:3, C:0} gives "A,,B". If
                // every position is 0, Positions is "" and the cached array holds one empty
                // string.
                Positions = String.Join(",", OrderedIDs, 0, runnerCount);
                positionsArray = Positions.Split(',');
            }

            CheckForDeadheat();
        }

        /// <summary>
        /// Counts the runners recorded at position 1, but only when the status reports results and
        /// a position map is held. With more than one, the dead-heat flag is set: {A:1, B:1, C:3}
        /// gives a count of 2 and a dead heat. Otherwise the flag keeps its current value.
        /// </summary>
        private void CheckForDeadheat()
        {
            if (EventStatus.HasResults() && horsePositions != null)
            {
                int firstPlaceCount = 0;
                foreach (int placing in horsePositions.Values)
                {
                    if (placing == 1)
                    {
                        firstPlaceCount++;
                    }
                }

                deadHeatIndicator = firstPlaceCount > 1;
            }
        }

        /// <summary>
        /// get the placing a horse finished with
        /// </summary>
        public int GetHorsePosition(string displayedHorseNumber)
        {
            // Returns 0 both for a runner missing from the result and when no result is held. 0
            // never equals the places 1 to 4 that the bet checks test for.
            if (horsePositions != null && horsePositions.ContainsKey(displayedHorseNumber))
            {
                return horsePositions[displayedHorseNumber];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Each check takes entriesBetOn as a list of slots, each slot an array of runner
        /// identifiers. The combined types win when any of their parts wins. For example, a
        /// WinPlace bet on the runner that finished second is true through DidHorsePlace. Unknown
        /// and unlisted types give false.
        /// </summary>
        public bool DidSingleRaceBetWin(List<string[]> entriesBetOn, BetType betType)
        {
            switch (betType)
            {
                case BetType.Unknown:
                    break;
                case BetType.Win:
                    return DidHorseWin(entriesBetOn);
                case BetType.Place:
                    return DidHorsePlace(entriesBetOn);
                case BetType.Show:
                    return DidHorseShow(entriesBetOn);
                case BetType.WinPlace:
                    return (DidHorseWin(entriesBetOn) || DidHorsePlace(entriesBetOn));
                case BetType.WinShow:
                    return (DidHorseWin(entriesBetOn) || DidHorseShow(entriesBetOn));
                case BetType.WinPlaceShow:
                    return (DidHorseWin(entriesBetOn) || DidHorsePlace(entriesBetOn) || DidHorseShow(entriesBetOn));
                case BetType.Quinella:
                    return DidQuinellaWin(entriesBetOn);
                case BetType.Exacta:
                    return DidExactaWin(entriesBetOn);
                case BetType.Trifecta:
                    return DidTrifectaWin(entriesBetOn);
                case BetType.FirstFour:
                    return DidFirstFourWin(entriesBetOn);
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// did horse win race
        /// </summary>
        /// <param name="entriesBetOn"></param>
        /// <returns></returns>
        public bool DidHorseWin(List<string[]> entriesBetOn)
        {
            //there's only one runner selected
            if (entriesBetOn.Count == 1 && entriesBetOn[0].Length == 1)
            {
                // Only a selection of one slot holding one runner is judged; any other shape gives
                // false. Every runner recorded at position 1 counts as a winner, so in a tie each
                // tied runner wins.
                string selectedHorse = entriesBetOn[0][0];
                //dead heat
                if (horsePositions != null && horsePositions.ContainsKey(selectedHorse) && horsePositions[selectedHorse] == 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// did horse win place
        /// </summary>
        /// <param name="entriesBetOn"></param>
        /// <returns></returns>
        public bool DidHorsePlace(List<string[]> entriesBetOn)
        {
            //there's only one horse selected
            if (entriesBetOn.Count == 1 && entriesBetOn[0].Length == 1)
            {
                // Place covers positions 1 and 2, so a winner also places, while a runner in third
                // does not.
                int minPlacePosition = 1;
                int maxPlacePosition = 2;

                string selectedHorse = entriesBetOn[0][0];
                //dead heat
                if (horsePositions != null && horsePositions.ContainsKey(selectedHorse) && horsePositions[selectedHorse] >= minPlacePosition && horsePositions[selectedHorse] <= maxPlacePosition)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// did horse win show
        /// </summary>
        /// <param name="entriesBetOn"></param>
        /// <returns></returns>
        public bool DidHorseShow(List<string[]> entriesBetOn)
        {
            //there's only one horse selected
            if (entriesBetOn.Count == 1 && entriesBetOn[0].Length == 1)
            {
                // Show normally covers positions 1 to 3. It narrows to 1 and 2 when fewer than 8
                // runners are still running, which GetRunningEntryCount works out as result
                // entries minus scratchings. Example: 9 entries with 2 scratchings leave 7
                // running, so a third-place runner does not show.
                int minShowPosition = 1;
                int maxShowPosition = 3;
                if (GetRunningEntryCount() < 8)
                {
                    maxShowPosition = 2;
                }

                string selectedHorse = entriesBetOn[0][0];
                //dead heat
                if (horsePositions != null && horsePositions.ContainsKey(selectedHorse) && horsePositions[selectedHorse] >= minShowPosition && horsePositions[selectedHorse] <= maxShowPosition)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// did a quinella bet win.
        /// Rules: There is a single unit that has 2 selections in a single description - Return TRUE if both are 1st and 2nd.
        /// </summary>
        /// <param name="entriesBetOn"></param>
        /// <returns></returns>
        public bool DidQuinellaWin(List<string[]> entriesBetOn)
        {
            // Needs exactly one slot with at least two runners. It wins when some runner in the
            // slot finished first and some runner finished second, in either order. Extra runners
            // do no harm: [A, B, C] with C first and A second wins.
            if (entriesBetOn.Count == 1 && entriesBetOn[0].Length >= 2)
            {
                bool firstPlaceBet = false;
                bool secondPlaceBet = false;

                for (int i = 0; i < entriesBetOn[0].Length; i++)
                {
                    int position = GetHorsePosition(entriesBetOn[0][i]);
                    if (position == 1)
                    {
                        firstPlaceBet = true;
                    }
                    if (position == 2)
                    {
                        secondPlaceBet = true;
                    }
                }
                return firstPlaceBet && secondPlaceBet;
            }
            return false;
        }

        /// <summary>
        /// complex version.  2 units (slots), each with a single horse, that when combined are 1st and 2nd.
        /// simple version.  A single slot with 2 horses that are 1st and 2nd.
        /// </summary>
        /// <param name="entriesBetOn"></param>
        /// <returns></returns>
        public bool DidExactaWin(List<string[]> entriesBetOn)
        {
            // The single-slot form is checked the same way as a quinella: the slot must hold the
            // first and second finishers, with no order between them.
            if (entriesBetOn.Count == 1 && entriesBetOn[0].Length >= 2)
            {
                bool firstPlaceBet = false;
                bool secondPlaceBet = false;

                for (int i = 0; i < entriesBetOn[0].Length; i++)
                {
                    int position = GetHorsePosition(entriesBetOn[0][i]);
                    if (position == 1)
                    {
                        firstPlaceBet = true;
                    }
                    if (position == 2)
                    {
                        secondPlaceBet = true;
                    }
                }
                return firstPlaceBet && secondPlaceBet;
            }
            else if (entriesBetOn.Count == 2 && entriesBetOn[0].Length >= 1 && entriesBetOn[1].Length >= 1)
            {
                bool firstPlaceBet = false;
                bool secondPlaceBet = false;

                //check for 1st place, if the horse is in, then we have our match
                for (int i = 0; i < entriesBetOn[0].Length; i++)
                {
                    if (GetHorsePosition(entriesBetOn[0][i]) == 1)
                    {
                        firstPlaceBet = true;
                        break;
                    }
                }
                //and 2nd place
                for (int i = 0; i < entriesBetOn[1].Length; i++)
                {
                    if (GetHorsePosition(entriesBetOn[1][i]) == 2)
                    {
                        secondPlaceBet = true;
                        break;
                    }
                }
                return firstPlaceBet && secondPlaceBet;
            }
            return false;
        }

        /// <summary>
        /// complex version.  3 units (slots), each with a single horse, that when combined are 1st, 2nd and 3rd.
        /// simple version.  A single slot with 3 horses that are 1st, 2nd and 3rd in any order
        /// </summary>
        /// <param name="entriesBetOn"></param>
        /// <returns></returns>
        public bool DidTrifectaWin(List<string[]> entriesBetOn)
        {
            // The single slot must contain the runners at positions 1, 2 and 3, in any order.
            // Extra selections in the slot are allowed.
            if (entriesBetOn.Count == 1 && entriesBetOn[0].Length >= 3) //simple version
            {
                bool firstPlaceBet = false;
                bool secondPlaceBet = false;
                bool thirdPlaceBet = false;

                for (int i = 0; i < entriesBetOn[0].Length; i++)
                {
                    int position = GetHorsePosition(entriesBetOn[0][i]);
                    if (position == 1)
                    {
                        firstPlaceBet = true;
                    }
                    if (position == 2)
                    {
                        secondPlaceBet = true;
                    }
                    if (position == 3)
                    {
                        thirdPlaceBet = true;
                    }
                }
                return firstPlaceBet && secondPlaceBet && thirdPlaceBet;
            }
            else if (entriesBetOn.Count == 3 && entriesBetOn[0].Length >= 1 && entriesBetOn[1].Length >= 1 && entriesBetOn[2].Length >= 1) //complex version
            {
                bool firstPlaceBet = false;
                bool secondPlaceBet = false;
                bool thirdPlaceBet = false;

                //check for 1st place, if the horse is in, then we have our match
                for (int i = 0; i < entriesBetOn[0].Length; i++)
                {
                    if (GetHorsePosition(entriesBetOn[0][i]) == 1)
                    {
                        firstPlaceBet = true;
                        break;
                    }
                }
                //and 2nd place
                for (int i = 0; i < entriesBetOn[1].Length; i++)
                {
                    if (GetHorsePosition(entriesBetOn[1][i]) == 2)
                    {
                        secondPlaceBet = true;
                        break;
                    }
                }
                //and 3rd place
                for (int i = 0; i < entriesBetOn[2].Length; i++)
                {
                    if (GetHorsePosition(entriesBetOn[2][i]) == 3)
                    {
                        thirdPlaceBet = true;
                        break;
                    }
                }
                return firstPlaceBet && secondPlaceBet && thirdPlaceBet;
            }
            return false;
        }

        /// <summary>
        /// complex version.  4 units (slots), each with a single horse, that when combined are 1st, 2nd, 3rd and 4th.
        /// ie the first 4 horses as they appeared down the track
        /// simple version... shouldn't exist, but were going to code it anyway
        /// </summary>
        /// <param name="entriesBetOn"></param>
        /// <returns></returns>
        public bool DidFirstFourWin(List<string[]> entriesBetOn)
        {
            //simple version that doesn't exist
            if (entriesBetOn.Count == 1 && entriesBetOn[0].Length >= 4) //simple version
            {
                bool firstPlaceBet = false;
                bool secondPlaceBet = false;
                bool thirdPlaceBet = false;
                bool fourthPlaceBet = false;

                for (int i = 0; i < entriesBetOn[0].Length; i++)
                {
                    int position = GetHorsePosition(entriesBetOn[0][i]);
                    if (position == 1)
                    {
                        firstPlaceBet = true;
                    }
                    if (position == 2)
                    {
                        secondPlaceBet = true;
                    }
                    if (position == 3)
                    {
                        thirdPlaceBet = true;
                    }
                    if (position == 4)
                    {
                        fourthPlaceBet = true;
                    }
                }
                return firstPlaceBet && secondPlaceBet && thirdPlaceBet && fourthPlaceBet;
            }
            else if (entriesBetOn.Count == 4 && entriesBetOn[0].Length >= 1 && entriesBetOn[1].Length >= 1 && entriesBetOn[2].Length >= 1 && entriesBetOn[3].Length >= 1) //complex version
            {
                bool firstPlaceBet = false;
                bool secondPlaceBet = false;
                bool thirdPlaceBet = false;
                bool fourthPlaceBet = false;

                //check for 1st place, if the horse is in, then we have our match
                for (int i = 0; i < entriesBetOn[0].Length; i++)
                {
                    if (GetHorsePosition(entriesBetOn[0][i]) == 1)
                    {
                        firstPlaceBet = true;
                        break;
                    }
                }
                //and 2ndplace
                for (int i = 0; i < entriesBetOn[1].Length; i++)
                {
                    if (GetHorsePosition(entriesBetOn[1][i]) == 2)
                    {
                        secondPlaceBet = true;
                        break;
                    }
                }
                //and 3rd place
                for (int i = 0; i < entriesBetOn[2].Length; i++)
                {
                    if (GetHorsePosition(entriesBetOn[2][i]) == 3)
                    {
                        thirdPlaceBet = true;
                        break;
                    }
                }
                //and 4th place
                for (int i = 0; i < entriesBetOn[3].Length; i++)
                {
                    if (GetHorsePosition(entriesBetOn[3][i]) == 4)
                    {
                        fourthPlaceBet = true;
                        break;
                    }
                }
                return firstPlaceBet && secondPlaceBet && thirdPlaceBet && fourthPlaceBet;
            }
            return false;
        }

        /// <summary>
        /// Counts scratched runners as keys of horsePositions, then takes them away: 10 entries and
        /// 2 scratchings give 8. With no result held the count starts at 0 before scratchings are
        /// subtracted.
        /// </summary>
        public int GetRunningEntryCount()
        {
            int runnerCount = horsePositions != null ? horsePositions.Count : 0;
            if (scratchings != null)
            {
                runnerCount -= scratchings.Count;
            }
            return runnerCount;
        }

        /// <summary>
        /// Stores the list by reference. In this class only its Count is read, through
        /// GetRunningEntryCount, which decides how many places a show bet pays.
        /// </summary>
        public void SetScratches(List<string> scratchingsList)
        {
            this.scratchings = scratchingsList;
        }

        /// <summary>
        /// Shows the first maxPositionsToShow places with the default separator and no colour, and
        /// discards the localising flag.
        /// </summary>
        public string GetResultsString(int maxPositionsToShow)
        {
            return GetResultsString(maxPositionsToShow, out var _);
        }

        public string GetResultsString(ResultType resultType, out bool needsLocalising, string separator = " ", bool colorPositions = false, bool shortString = false)
        {
            // Shows as many places as there are entries in the result, or none when no result is
            // held.
            return GetResultsString(horsePositions != null ? horsePositions.Count : 0, out needsLocalising, separator, colorPositions, shortString);
        }

        /// <summary>
        /// Get the results of the race in a string.  Most common format is "1st, 2nd, 3rd, 4th" and each placing is separated by a space
        /// </summary>
        /// <param name="maxPositionsToShow"></param>
        /// <returns></returns>
        public string GetResultsString(int maxPositionsToShow, out bool needsLocalising, string separator = " ", bool colorPositions = false, bool shortString = false)
        {
            needsLocalising = false;

            // Only these finished statuses produce runner identifiers. Any other status returns
            // the status's localisation code and sets needsLocalising, so the caller knows to
            // translate it.
            if (EventStatus is EventStatus.RaceFinal or EventStatus.PaymentsAvailable or EventStatus.ProvisionalPayments)
            {
                string resultString = string.Empty;

                if (horsePositions != null)
                {
                    // positions[i] collects every runner at place i + 1, so tied runners share one
                    // entry, joined by separator. Example: {A:1, B:1, C:2} with a maximum of 2
                    // gives ["A B", "C"].
                    string[] positions = new string[maxPositionsToShow];
                    for (int placing = 1; placing <= maxPositionsToShow; placing++)
                    {
                        int currentPositionCount = 0;
                        foreach (KeyValuePair<string, int> runnerPosition in horsePositions)
                        {
                            if (runnerPosition.Value == placing)
                            {
                                int arrayIndex = placing - 1;
                                if (currentPositionCount != 0)
                                {
                                    positions[arrayIndex] += separator;
                                }

                                if (colorPositions)
                                {
                                    // Each runner is wrapped in a rich-text colour tag taken from
                                    // the finish-position colour scheme, with white as the
                                    // default. ToHtmlStringRGB gives six hex digits with no alpha.
                                    var color = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, runnerPosition.Value, Color.white);
                                    positions[arrayIndex] +=
                                        $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{runnerPosition.Key}";

                                    // In the short form, each runner in second place (array index
                                    // 1) is followed by a line break.
                                    if (shortString && arrayIndex == 1)
                                    {
                                        positions[arrayIndex] += "\n";
                                    }
                                }
                                else
                                {
                                    positions[arrayIndex] += runnerPosition.Key;
                                }

                                currentPositionCount++;
                            }
                        }
                        resultString += positions[placing - 1];
                    }

                    // Only non-empty places are kept and they are joined by a space, whatever the
                    // separator is. After a tie for first, for example, nobody holds second, and
                    // {A:1, B:1, C:3} with a maximum of 3 gives "A B C" with no gap.
                    resultString = UtilityString.JoinConditional(" ", positions, x => !string.IsNullOrEmpty(x));
                }

                return resultString;
            }
            else
            {
                needsLocalising = true;
                return EventStatus.GetLocalisedCode(shortString);
            }
        }

        /// <summary>
        /// Builds a mapping of horse numbers to their finishing positions
        /// </summary>
        /// <param name="horseNumbersList">A "," separated list of horse numbers</param>
        /// <param name="horseResultsList">A "," separated list of horse positions, including scratches </param>
        /// <returns></returns>
        public static Dictionary<string, int> CreateResultList(string horseNumbersList, string horseResultsList)
        {
            // An empty runner list gives null. A runner list with no results string gives every
            // runner position 0.
            if (!string.IsNullOrEmpty(horseNumbersList))
            {
                if (string.IsNullOrEmpty(horseResultsList))
                {
                    return CreateEmptyResultList(horseNumbersList);
                }
                else
                {
                    string[] horseNumbers = horseNumbersList.Split(',');
                    string[] horseResultsListStrings = horseResultsList.Split(',');
                    int[] horseResults = new int[horseResultsListStrings.Length];
                    for (int i = 0; i < horseResults.Length; i++)
                    {
                        // A blank or non-numeric result becomes 0 through TryParse, which is the
                        // unplaced value. Example: "3,5,7" with "2,x,1" gives {3:2, 5:0, 7:1}.
                        int.TryParse(horseResultsListStrings[i], out horseResults[i]);
                    }
                    return CreateResultList(horseNumbers, horseResults);
                }
            }
            else
            {
                return null;
            }
        }

        public const string INVALID_RACE_ID = null;

        public static Dictionary<string, int> CreateResultList(string[] horses, int[] results)
        {
            // The two arrays pair up by index, and lists of different lengths give null. A
            // repeated runner identifier makes Dictionary.Add throw ArgumentException.
            if (horses != null && results != null && horses.Length == results.Length)
            {
                Dictionary<string, int> resultList = new Dictionary<string, int>();
                for (int i = 0; i < horses.Length; i++)
                {
                    resultList.Add(horses[i], results[i]);
                }
                return resultList;
            }
            return null;
        }
        public static Dictionary<string, int> CreateEmptyResultList(string horseNumbersList)
        {
            // Any exception while building the map, such as one from a repeated runner identifier,
            // is logged and turns into a null result.
            try
            {
                if (!string.IsNullOrEmpty(horseNumbersList))
                {
                    return CreateEmptyResultList(horseNumbersList.Split(','));
                }
            }
            catch (Exception e)
            {
                FF7Debug.LogException(e);
            }
            return null;
        }
        public static Dictionary<string, int> CreateEmptyResultList(string[] horses)
        {
            // Every runner starts at position 0. GetHorsePosition and the bet checks treat 0 as no
            // place, so a map built here settles no bet.
            if (horses != null && horses.Length > 0)
            {
                Dictionary<string, int> resultList = new Dictionary<string, int>();
                for (int i = 0; i < horses.Length; i++)
                {
                    resultList.Add(horses[i], 0);
                }
                return resultList;
            }
            return null;
        }

        [JsonIgnore]
        private bool deadHeatIndicator;

        /// <summary>
        /// Scratchings are not serialized and are set only through SetScratches. Until then,
        /// GetRunningEntryCount counts every result entry as running.
        /// </summary>
        [JsonIgnore]
        private List<string> scratchings;
    }

    /// <summary>
    /// Track rating, either of track surface, or track weather
    /// </summary>
    public static class TrackConditionExtensions
    {
        /// <summary>
        /// Indexed by (int)TrackCondition, so the entries must stay in the enum's order, one per
        /// member up to Count. Index 0 is the generic code that out-of-range values fall back to.
        /// </summary>
        private static readonly string[] localiseCodes =
        {
            "datatype_other",
            "trackcondition_" + TrackCondition.AusFast1.ToString(),
            "trackcondition_" + TrackCondition.AusFast2.ToString(),
            "trackcondition_" + TrackCondition.AusGood3.ToString(),
            "trackcondition_" + TrackCondition.AusGood4.ToString(),
            "trackcondition_" + TrackCondition.AusSoft5.ToString(),
            "trackcondition_" + TrackCondition.AusSoft6.ToString(),
            "trackcondition_" + TrackCondition.AusSoft7.ToString(),
            "trackcondition_" + TrackCondition.AusHeavy8.ToString(),
            "trackcondition_" + TrackCondition.AusHeavy9.ToString(),
            "trackcondition_" + TrackCondition.AusHeavy10.ToString(),
            "trackcondition_" + TrackCondition.AusSynthetic.ToString(),
            "trackcondition_" + TrackCondition.JpnGood.ToString(),
            "trackcondition_" + TrackCondition.JpnSlightWeight.ToString(),
            "trackcondition_" + TrackCondition.JpnHeavy.ToString(),
            "trackcondition_" + TrackCondition.JpnBad.ToString(),
            "trackcondition_" + TrackCondition.UsaDFast.ToString(),
            "trackcondition_" + TrackCondition.UsaDWetFast.ToString(),
            "trackcondition_" + TrackCondition.UsaDGood.ToString(),
            "trackcondition_" + TrackCondition.UsaDSlow.ToString(),
            "trackcondition_" + TrackCondition.UsaDSloppy.ToString(),
            "trackcondition_" + TrackCondition.UsaDMuddy.ToString(),
            "trackcondition_" + TrackCondition.UsaDHeavy.ToString(),
            "trackcondition_" + TrackCondition.UsaDFrozen.ToString(),
            "trackcondition_" + TrackCondition.UsaTFirm.ToString(),
            "trackcondition_" + TrackCondition.UsaTGood.ToString(),
            "trackcondition_" + TrackCondition.UsaTHard.ToString(),
            "trackcondition_" + TrackCondition.UsaTYielding.ToString(),
            "trackcondition_" + TrackCondition.UsaTSoft.ToString(),
            "trackcondition_" + TrackCondition.UsaGoodToSoft.ToString(),
            "trackcondition_" + TrackCondition.UsaGoodToFirm.ToString(),
            "trackcondition_" + TrackCondition.UsaWet.ToString(),
            "trackcondition_" + TrackCondition.UsaHeavy.ToString(),
            "trackcondition_" + TrackCondition.UsaDead.ToString(),
            "trackcondition_" + TrackCondition.UsaEasy.ToString(),
            "trackcondition_" + TrackCondition.UsaStandard.ToString(),
        };

        /// <summary>
        /// Has the same order as localiseCodes. Only the generic entry and the Australian entries
        /// add the _short suffix; the rest use the same keys as the long array.
        /// </summary>
        private static readonly string[] localiseCodesShort =
        {
            "datatype_other_short",
            "trackcondition_" + TrackCondition.AusFast1.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusFast2.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusGood3.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusGood4.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusSoft5.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusSoft6.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusSoft7.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusHeavy8.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusHeavy9.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusHeavy10.ToString() + "_short",
            "trackcondition_" + TrackCondition.AusSynthetic.ToString() + "_short",
            "trackcondition_" + TrackCondition.JpnGood.ToString(),
            "trackcondition_" + TrackCondition.JpnSlightWeight.ToString(),
            "trackcondition_" + TrackCondition.JpnHeavy.ToString(),
            "trackcondition_" + TrackCondition.JpnBad.ToString(),
            "trackcondition_" + TrackCondition.UsaDFast.ToString(),
            "trackcondition_" + TrackCondition.UsaDWetFast.ToString(),
            "trackcondition_" + TrackCondition.UsaDGood.ToString(),
            "trackcondition_" + TrackCondition.UsaDSlow.ToString(),
            "trackcondition_" + TrackCondition.UsaDSloppy.ToString(),
            "trackcondition_" + TrackCondition.UsaDMuddy.ToString(),
            "trackcondition_" + TrackCondition.UsaDHeavy.ToString(),
            "trackcondition_" + TrackCondition.UsaDFrozen.ToString(),
            "trackcondition_" + TrackCondition.UsaTFirm.ToString(),
            "trackcondition_" + TrackCondition.UsaTGood.ToString(),
            "trackcondition_" + TrackCondition.UsaTHard.ToString(),
            "trackcondition_" + TrackCondition.UsaTYielding.ToString(),
            "trackcondition_" + TrackCondition.UsaTSoft.ToString(),
            "trackcondition_" + TrackCondition.UsaGoodToSoft.ToString(),
            "trackcondition_" + TrackCondition.UsaGoodToFirm.ToString(),
            "trackcondition_" + TrackCondition.UsaWet.ToString(),
            "trackcondition_" + TrackCondition.UsaHeavy.ToString(),
            "trackcondition_" + TrackCondition.UsaDead.ToString(),
            "trackcondition_" + TrackCondition.UsaEasy.ToString(),
            "trackcondition_" + TrackCondition.UsaStandard.ToString(),
        };

        public const TrackCondition AUSConditionsStart = TrackCondition.AusFast1;

        /// <summary>
        /// Values outside 0 up to Count, including Count itself and negatives, return the generic
        /// index-0 code of the requested length.
        /// </summary>
        public static string GetLocalisedCode(this TrackCondition trackCondition, bool shortString = false)
        {
            int index = (int)trackCondition;
            if (index >= 0 && index < (int)TrackCondition.Count)
            {
                if (shortString)
                {
                    return localiseCodesShort[index];
                }
                else
                {
                    return localiseCodes[index];
                }
            }
            else if (shortString)
            {
                return localiseCodesShort[0];
            }
            else
            {
                return localiseCodes[0];
            }
        }

        public const TrackCondition JPNConditionStart = TrackCondition.JpnGood;

        public const TrackCondition USAConditionStart = TrackCondition.UsaDFast;

        /// <summary>
        /// Hands the call to the scale extension with the arguments swapped, so it can be called on
        /// the condition.
        /// </summary>
        public static bool IsUknownCondition(this TrackCondition trackCondition, TrackConditionScale conditionScale)
        {
            return conditionScale.IsUknownCondition(trackCondition);
        }
    }

    /// <summary>
    /// Track rating, either of track surface, or track weather,
    /// Rating Scale adds context to the rating, for example, AusFirm isn't valid, so contains a rating scale would
    /// look like
    ///
    /// trackRatingScales = new TrackCondition[]{ TrackCondition.AusFast1, TrackCondition.AusFast2, TrackCondition.AusGood3, TrackCondition.AusGood4 }
    ///
    /// this class provides a handy container with the enum of the scale for value equality and the array of TrackCondition values used in the rating system.
    ///
    /// </summary>
    public static class TrackConditionScaleExtensions
    {
        /// <summary>
        /// Filled once by the static constructor and only read after that. Maps each rating scale
        /// to the conditions it accepts.
        /// </summary>
        private static readonly Dictionary<TrackConditionScale, TrackCondition[]> trackRatingScaleValues;

        /// <summary>
        /// Returns the stored array itself, so a caller that changes it changes it for every later
        /// lookup. A scale with no entry gives null.
        /// </summary>
        public static TrackCondition[] GetValidTrackCondition(this TrackConditionScale TrackConditionScale)
        {
            if (trackRatingScaleValues.ContainsKey(TrackConditionScale))
            {
                return trackRatingScaleValues[TrackConditionScale];
            }
            else
            {
                return null;
            }
        }

        public static bool IsUknownCondition(this TrackConditionScale conditionScale, TrackCondition trackCondition)
        {
            // Unknown and Count are always unknown. Any other condition is unknown when the scale
            // has no list or its list does not contain it. Example: UsaTFirm under AusTrackRatings
            // is unknown, while AusGood3 is not.
            if (trackCondition == TrackCondition.Unknown || trackCondition == TrackCondition.Count)
            {
                return true;
            }
            else
            {
                if (trackRatingScaleValues.ContainsKey(conditionScale))
                {
                    var conditionsList = trackRatingScaleValues[conditionScale];
                    return !Array.Exists(conditionsList, x => x == trackCondition);
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Each scale lists Unknown followed by its own region's conditions. The map is built in a
        /// local and only then assigned to the static field.
        /// </summary>
        static TrackConditionScaleExtensions()
        {
            Dictionary<TrackConditionScale, TrackCondition[]> tempValues = new Dictionary<TrackConditionScale, TrackCondition[]>();
            tempValues.Add(TrackConditionScale.AusTrackRatings, new TrackCondition[] { TrackCondition.Unknown, TrackCondition.AusFast1, TrackCondition.AusFast2, TrackCondition.AusGood3, TrackCondition.AusGood4, TrackCondition.AusSoft5, TrackCondition.AusSoft6, TrackCondition.AusSoft7, TrackCondition.AusHeavy8, TrackCondition.AusHeavy9, TrackCondition.AusHeavy10, TrackCondition.AusSynthetic });
            tempValues.Add(TrackConditionScale.JpnTrackCondition, new TrackCondition[] { TrackCondition.Unknown, TrackCondition.JpnGood, TrackCondition.JpnSlightWeight, TrackCondition.JpnHeavy, TrackCondition.JpnBad });
            tempValues.Add(TrackConditionScale.UsaTrackConditions, new TrackCondition[] { TrackCondition.Unknown, TrackCondition.UsaDFast, TrackCondition.UsaDWetFast, TrackCondition.UsaDGood, TrackCondition.UsaDSlow, TrackCondition.UsaDSloppy, TrackCondition.UsaDMuddy, TrackCondition.UsaDHeavy, TrackCondition.UsaDFrozen, TrackCondition.UsaTFirm, TrackCondition.UsaTGood, TrackCondition.UsaTHard, TrackCondition.UsaTYielding, TrackCondition.UsaTSoft });
            trackRatingScaleValues = tempValues;
        }
    }

    public static class TrackLocationExtensions
    {
        /// <summary>
        /// Indexed by (int)TrackLocation, so the order must match the enum up to Count. Index 0 is
        /// the generic fallback code.
        /// </summary>
        private static readonly string[] localiseCodes =
        {
            "datatype_other",
            "tracklocation_metropolitan",
            "tracklocation_provincial",
            "tracklocation_country",
        };

        private static readonly string[] localiseCodesShort =
        {
            "datatype_other_short",
            "tracklocation_metropolitan_short",
            "tracklocation_provincial_short",
            "tracklocation_country_short",
        };

        public static string GetLocalisationCode(this TrackLocation trackLocation, bool shortString = false)
        {
            // Values outside 0 up to Count return the generic index-0 code.
            int index = (int)trackLocation;
            if (index >= 0 && index < (int)TrackLocation.Count)
            {
                if (shortString)
                {
                    return localiseCodesShort[index];
                }
                else
                {
                    return localiseCodes[index];
                }
            }
            else
            {
                return localiseCodes[0];
            }
        }
    }

    public static class TrackSurfaceExtensions
    {
        /// <summary>
        /// Gets the localized text code.
        ///
        /// All we do here is get the string name of the track surface, eg, turf, dirt etc... and append it to the string format we use.
        /// </summary>
        public static string GetLocalisedTextCode(this TrackSurface trackSurface)
        {
            // Uses the enum member's name as written: a member named X gives "tracksurface_X".
            return ("tracksurface_" + trackSurface);
        }
    }

    /// <summary>
    /// Trainer.
    /// </summary>
    public class Trainer
    {
        public string Name;
        public string FirstName;
        public string Surname;
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        public Affilation Affiliation;
        public List<Stats> Statistics;
        /// <summary>
        /// Falls back to Name unless both first name and surname are present. With initialFirstName
        /// the first name shrinks to its first letter: "First" and "Last" give "F Last", or "First
        /// Last" when it is false.
        /// </summary>
        public string GetDisplayName(bool initialFirstName = true)
        {
            if (string.IsNullOrEmpty(FirstName) || string.IsNullOrEmpty(Surname))
            {
                return Name;
            }
            else
            {
                return string.Format("{0} {1}", (initialFirstName ? FirstName.Substring(0, 1) : FirstName), Surname);
            }
        }
    }
    /// <summary>
    /// ID for an event across all fragments:
    /// ID is June 10, 2019, Randwick Race 4
    /// ID = 20190610_AUS_NSW_RAN_04
    ///
    /// </summary>
    public class EventIdentifier : MeetingIdentifier
    {
        /// <summary>
        /// Matches eight digits, a two- or three-letter country, an optional two- or three-letter
        /// state, a two- or three-character track code and a two-digit event number, joined by
        /// underscores. The MeetingId group is everything before the event number. The pattern is
        /// not anchored, so EventId keeps only the part that matched.
        /// </summary>
        [JsonIgnore]
        protected const string EVENTID_REGEX_EXPRESSION = @"(?<MeetingId>(?<Date>[0-9]{8})_(?<Country>[A-Z]{2,3})(?<OptionalState>_(?<State>[A-Z]{2,3}))?_(?<Track>[A-Z0-9]{2,3}))_(?<EventNumber>[0-9]{2})";

        /// <summary>
        /// The regex is built once and shared by every instance. IgnoreCase also lets lowercase
        /// letters match.
        /// </summary>
        [JsonIgnore]
        private static Regex eventIdRegex = new Regex(EVENTID_REGEX_EXPRESSION, RegexOptions.IgnoreCase);

        /// <summary>
        /// Gets the event identifier.
        /// For example, June 10, 2019, Randwick Race 5
        /// ID = 20190610_AUS_NSW_RAN_05
        /// </summary>

        [JsonProperty]
        public string EventId { get; private set; }

        [JsonIgnore]
        public int EventNumber { get; private set; }

        [JsonConstructor]
        public EventIdentifier(string eventId)
        {
            // A malformed id is logged rather than thrown, and leaves EventId null and EventNumber
            // 0.
            if (!SetEventId(eventId))
            {
                FF7Debug.LogError("Unable to build Event ID from string: " + eventId);
            }
        }

        public EventIdentifier(string meetingId, int eventNumber)
        {
            // The number is padded to two digits so it fits the pattern's two-digit group: 4
            // becomes "04".
            string eventId = meetingId + "_" + eventNumber.ToString("00");
            if (!SetEventId(eventId))
            {
                FF7Debug.LogError("Unable to build Event ID from string: " + eventId);
            }
        }

        public override string ToString()
        {
            // This is null when the id did not parse.
            return EventId;
        }

        public bool IsOfMeeting(MeetingData meetingData)
        {
            return IsOfMeeting(meetingData.Id);
        }

        public bool IsOfMeeting(MeetingIdentifier meetingId)
        {
            // Meeting ids are compared without regard to letter case.
            return string.Equals(MeetingId, meetingId.MeetingId, StringComparison.OrdinalIgnoreCase);
        }

        protected bool SetEventId(string eventId)
        {
            Match matchedExpression = eventIdRegex.Match(eventId);
            // The race number is parsed first. The meeting id is stored through the base class
            // only when both the match and the parse succeed. On failure EventId and EventNumber
            // are reset, but any meeting id already set is left as it was.
            if (matchedExpression.Success && SetRaceNumberFromRegexMatch(matchedExpression))
            {
                Group meetingIdGroup = matchedExpression.Groups["MeetingId"];
                SetMeetingId(meetingIdGroup.Value);
                EventId = matchedExpression.Value;
                return true;
            }
            else
            {
                EventId = null;
                EventNumber = 0;
                return false;
            }
        }

        protected bool SetRaceNumberFromRegexMatch(Match regexMatch)
        {
            Group raceNumberGroup = regexMatch.Groups["EventNumber"];
            // The two-digit group parses to 0 to 99: "04" gives 4.
            if (raceNumberGroup != null && int.TryParse(raceNumberGroup.Value, out int raceNumber))
            {
                EventNumber = raceNumber;
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool operator ==(EventIdentifier id1, EventIdentifier id2)
        {
            // Two nulls are equal, and a null left side is never equal to a non-null right side.
            // Otherwise Equals decides.
            if (ReferenceEquals(id1, id2)) { return true; }
            if (ReferenceEquals(id1, null)) { return false; }
            return id1.Equals(id2);
        }

        public static bool operator !=(EventIdentifier id1, EventIdentifier id2)
        {
            if (ReferenceEquals(id1, id2)) { return false; }
            if (ReferenceEquals(id1, null)) { return true; }
            return !id1.Equals(id2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            EventIdentifier otherRaceId = obj as EventIdentifier;
            if (otherRaceId != null)
            {
                // Two identifiers are equal only when their EventId strings match exactly, with
                // case counted. Ids that differ only in letter case are therefore not equal, even
                // though the regex accepts both.
                return string.Equals(EventId, otherRaceId.EventId, StringComparison.Ordinal);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
