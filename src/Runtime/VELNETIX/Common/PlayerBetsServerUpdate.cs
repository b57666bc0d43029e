/*
 * A bet status update exchanged with the server as JSON through Json.NET, with setters kept
 * private so values come only from the constructors or the deserializer. The parameterless
 * constructor exists for deserialization.
 */
using Newtonsoft.Json;


namespace Briteto.VELNETIX {
    public class PlayerBetsServerUpdate {

        /// <summary>
        /// Auto type-name handling writes $type metadata when the runtime type differs from
        /// AffiliateBetId, so a derived id can be read back.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public AffiliateBetId AffiliateId { get; internal set; }

        [JsonProperty]
        public float? FixedOdds { get; private set; }

        [JsonProperty]
        public BetStatus Status { get; private set; }

        [JsonProperty]
        public float Dividends { get; private set; }

        [JsonProperty]
        public float Refunds { get; private set; }

        [JsonConstructor]
        PlayerBetsServerUpdate() {
        }

        public PlayerBetsServerUpdate(AffiliateBetId affiliateId, float? fixedOdds = null, BetStatus status = BetStatus.Active) {
            AffiliateId = affiliateId;
            FixedOdds = fixedOdds;
            Status = status;
        }

        public PlayerBetsServerUpdate(AffiliateBetId affiliateId, float? fixedOdds, BetStatus status, float dividends, float refunds) {
            AffiliateId = affiliateId;
            Status = status;
            FixedOdds = fixedOdds;
            // Dividends and refunds are kept only for a complete status; otherwise they stay 0.
            if(status.IsComplete()) {
                Dividends = dividends;
                Refunds = refunds;
            }
        }


    }
}
