using System.Collections.Generic;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class BetMinimums
    {
        /// <summary>
        /// gets the minimum bet for a bet type, if -1 is returned there is no minimum or its error
        /// </summary>
        /// <param name="betType"></param>
        /// <returns></returns>
        public int GetBetMinimum(BetType betType)
        {
            if (minimumBet.ContainsKey(betType))
                return minimumBet[betType];

            return -1;
        }

        Dictionary<BetType, int> minimumBet = new Dictionary<BetType, int>();
    }
}
