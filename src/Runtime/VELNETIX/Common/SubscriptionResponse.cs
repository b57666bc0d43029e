/*
 * Subscription state for one region as received in JSON, with region and status read through
 * StringEnumConverterWithDefault.
 */
using Newtonsoft.Json;
using System;


namespace Briteto.VELNETIX {
    public class SubscriptionResponse {
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        public RegionId Region_id;
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        public SubscriptionStatus Status = SubscriptionStatus.Undefined;
        public DateTime? ExpirationTimeUtc;
        public string Provider;

        /// <summary>
        /// Replaces all three fields together, so a null expiry or provider clears the previous
        /// value.
        /// </summary>
        public void UpdateSubscription(SubscriptionStatus status, DateTime? expirationTimeUtc, string provider) {
            Status = status;
            ExpirationTimeUtc = expirationTimeUtc;
            Provider = provider;
        }
    }
}
