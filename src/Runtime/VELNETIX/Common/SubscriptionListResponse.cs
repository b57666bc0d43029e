/*
 * Lists the subscription products available per region, each with its product ids for the Google
 * Play, Apple App Store and Chargebee stores.
 */
using System;
using System.Collections.Generic;


namespace Briteto.VELNETIX {
    public class SubscriptionListResponse {
        public Dictionary<RegionId, SubscriptionProduct> SubscriptionProducts;

        public SubscriptionListResponse() {
            // Starts empty rather than null, so callers can add or look up regions at once; each
            // region maps to at most one product.
            this.SubscriptionProducts = new Dictionary<RegionId, SubscriptionProduct>();
        }
    }

    [Serializable]
    public struct SubscriptionProduct {
        public RegionId RegionId;
        public string ProductName;
        public string ProductIdGooglePlay;
        public string ProductIdAppleStore;
        public string ProductIdChargebee;

        public SubscriptionProduct(RegionId regionId, string productName, string productIdGooglePlay, string productIdAppleStore, string productIdChargebee) {
            RegionId = regionId;
            ProductName = productName;
            ProductIdGooglePlay = productIdGooglePlay;
            ProductIdAppleStore = productIdAppleStore;
            ProductIdChargebee = productIdChargebee;
        }
    }
}
