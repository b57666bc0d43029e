/*
 * Stores a region's premium subscription: the store, the UTC end date and the status.
 */
using System;


namespace Briteto.VELNETIX {
    [Serializable]
    public class PremiumSubscription {
        public RegionId RegionId;
        public string StoreName;
        public DateTime? SubscriptionEndDateUTC;
        public SubscriptionStatus SubscriptionStatus;

        /// <summary>
        /// Premium counts as held whenever an end date exists, whatever the status and even if that
        /// date has passed.
        /// </summary>
        public bool HasPremiumSubscription {
            get { return SubscriptionEndDateUTC != null; }
        }

        public PremiumSubscription(RegionId regionId, string store, DateTime? subscriptionEndDateUTC, SubscriptionStatus subscriptionStatus) {
            RegionId = regionId;
            StoreName = store;
            SubscriptionEndDateUTC = subscriptionEndDateUTC;
            SubscriptionStatus = subscriptionStatus;
        }
    }
}
