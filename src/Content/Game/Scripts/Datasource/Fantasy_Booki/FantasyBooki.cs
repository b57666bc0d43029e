/*
 * Wraps an integer bet id for the FantasyBooki affiliate so that Json.NET can serialize it and it
 * can be compared with other affiliate bet ids.
 */
using Newtonsoft.Json;
using System;
using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto.VELNETIX.FantasyBooki
{
    public class AffiliateFantasyBookiBetId : AffiliateBetId
    {
        [JsonProperty]
        public int BetId { get; private set; }

        public AffiliateFantasyBookiBetId(int betId) : base(null)
        {
            BetId = betId;
        }

        protected override bool AreIdsEqual(AffiliateBetId otherId)
        {
            AffiliateFantasyBookiBetId otherBetId = otherId as AffiliateFantasyBookiBetId;

            // A null id or an id of another type is never equal, even when the number matches.
            return otherBetId != null && BetId == otherBetId.BetId;
        }

        protected override Type AffiliateType => typeof(AffiliateFantasyBooki);
    }
}
