using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Stores the users account information.
    /// </summary>
    public class ZallafenUserAccount
    {        
        /// <summary>
        /// Duration of time between valid calls to API for subscription status data
        /// </summary>
        static readonly TimeSpan SubscriptionRenewalPeriod = new TimeSpan(0, 20, 0);

        #region public accessors

        /// <summary>
        /// Next time for check on subscription status
        /// </summary>
        [JsonIgnore]
        public DateTime SubscriptionRenewCheckTimeUTC { get; private set; }

        /// <summary>
        /// Checks and potentially renews all user data on information that requires a full
        /// session access to the server for it to be valid
        /// </summary>
        /// <param name="force">Forces checking and query for renewal</param>
        public void RenewCurrentSubscription(bool force = false)
        {
            PremiumSubscription currentSubscription = GetCurrentSubscription();
            if (currentSubscription != null)
            {
                var premiumActive = currentSubscription.HasPremiumSubscription;
                var subscriptionEnd = currentSubscription.SubscriptionEndDateUTC;
                var subscriptionStatus = currentSubscription.SubscriptionStatus;

                if (subscriptionStatus.IsActive() || force)
                {
                    DateTime currentDateTimeUTC = DateTime.UtcNow;
                    if (SubscriptionRenewCheckTimeUTC < currentDateTimeUTC || force)
                    {
                        if ((subscriptionStatus == SubscriptionStatus.ValidSubscription && subscriptionEnd < DateTime.UtcNow) ||
                            (subscriptionStatus == SubscriptionStatus.Cancelled && subscriptionEnd < DateTime.UtcNow) ||
                            subscriptionStatus == SubscriptionStatus.GracePeriod ||
                            force)
                        {
                            DatabaseManager.RenewCurrentSubscription(
                                ProcessSubscriptionRenewalResponse, force);
                            SubscriptionRenewCheckTimeUTC = currentDateTimeUTC + SubscriptionRenewalPeriod;
                        }
                        else if ((subscriptionStatus == SubscriptionStatus.ValidSubscription && subscriptionEnd >= DateTime.UtcNow) ||
                            (subscriptionStatus == SubscriptionStatus.Cancelled && subscriptionEnd >= DateTime.UtcNow))
                        {
                            SubscriptionRenewCheckTimeUTC = subscriptionEnd.Value;
                        }
                        else
                        {
                            SubscriptionRenewCheckTimeUTC = currentDateTimeUTC + SubscriptionRenewalPeriod;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Process returned result on subscription data
        /// </summary>
        void ProcessSubscriptionRenewalResponse(WWWDataResponse response)
        {
            if (response.Error == WWWError.None && response.result == 3)
            {
                SubscriptionResponse subscriptionResponse = response.GetJsonData<SubscriptionResponse>();

                switch (subscriptionResponse.Status)
                {
                    case SubscriptionStatus.ValidSubscription:
                    case SubscriptionStatus.Cancelled:
                    case SubscriptionStatus.Expired:
                    case SubscriptionStatus.GracePeriod:
                    case SubscriptionStatus.RefundedSubscription:
                    case SubscriptionStatus.Forbidden:
                        bool hadActiveSubscriptionBeforeUpdate = false;
                        PremiumSubscription currentSubscription = GetCurrentSubscription();
                        if (currentSubscription != null)
                        {
                            hadActiveSubscriptionBeforeUpdate = currentSubscription.SubscriptionStatus.IsActive();
                        }

                        UpdateSubscription(subscriptionResponse.Region_id, subscriptionResponse.Status,
                            subscriptionResponse.Provider, subscriptionResponse.ExpirationTimeUtc.Value);

                        currentSubscription = GetCurrentSubscription();
                        if ((currentSubscription != null) && (currentSubscription.SubscriptionStatus.IsActive() != hadActiveSubscriptionBeforeUpdate))
                        {
                            EventDataManager eventDataManager = Singleton<EventDataManager>.Instance;
                            if (eventDataManager != null)
                            {
                                eventDataManager.RequestCurrentMeetings();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Get the current subscription
        /// </summary>
        public PremiumSubscription GetCurrentSubscription()
        {
            if (!this.PremiumSubscriptions.ContainsKey(DatabaseManager.LoginRegionId))
            {
                return null;
            }
            return this.PremiumSubscriptions[DatabaseManager.LoginRegionId];
        }
      
        /// <summary>
        /// Get the premium subscription for a certain region
        /// </summary>
        public PremiumSubscription GetSubscription(RegionId regionId)
        {
            if (this.PremiumSubscriptions == null || !this.PremiumSubscriptions.ContainsKey(regionId))
            {
                return null;
            }
            return this.PremiumSubscriptions[regionId];
        }

        /// <summary>
        /// Update the current subscription state with what is stored server side.
        /// </summary>
        /// <param name="subscriptionStatus">Subscription status</param>
        /// <param name="subscriptionProvider">Subscription store</param>
        /// <param name="subscriptionExpiryDate">Subscription expiry date in UTC</param>
        public void UpdateSubscription(RegionId regionId, SubscriptionStatus status, string subscriptionProvider, DateTime? subscriptionExpiryDate)
        {
            if (this.PremiumSubscriptions.ContainsKey(regionId) && this.PremiumSubscriptions[regionId] != null)
            {
                PremiumSubscription currentSubscription = this.PremiumSubscriptions[regionId];

                if (subscriptionExpiryDate != null)
                {
                    if (!currentSubscription.HasPremiumSubscription ||
                        (currentSubscription.SubscriptionEndDateUTC.Value < subscriptionExpiryDate.Value))
                    {
                        currentSubscription.SubscriptionEndDateUTC = subscriptionExpiryDate;
                    }
                }

                currentSubscription.SubscriptionStatus = status;
                currentSubscription.StoreName = subscriptionProvider;
            }
            else
            {
                this.PremiumSubscriptions.Add(regionId, new PremiumSubscription(regionId, subscriptionProvider, subscriptionExpiryDate, status));
            }
        }

        /// <summary>
        /// Check if the user has unexpired premium subscription by comparing expiry date with current UTC time
        /// </summary>
        public bool IsPremiumSubscriptionActive
        {
            get
            {
                PremiumSubscription premiumSubscription = GetCurrentSubscription();
                return premiumSubscription != null && premiumSubscription.HasPremiumSubscription &&
                    premiumSubscription.SubscriptionEndDateUTC != null &&
                    premiumSubscription.SubscriptionEndDateUTC.Value >= DateTime.UtcNow;
            }
        }

        #endregion

        /// <summary>
        /// Constructor for file based load. This function is required by Newtonsoft to derserialize a JSON string into a C# class.
        /// </summary>
        /// <param name="email">Temporary email</param>
        /// <param name="fcgId">FCG random user ID</param>
        /// <param name="userId">ZALLAFEN User Id</param>
        /// <param name="guest">User type Guest boolean</param>
        /// <param name="firstName">User first name</param>
        /// <param name="lastName">User last name</param>
        [JsonConstructor]
        public ZallafenUserAccount(long fcgId, int userId, bool guest, string firstName, string lastName, string email, 
            string country, string state, DateTime? lastSignInDateUTC, Dictionary<RegionId, PremiumSubscription> premiumSubscriptions)
        {
            this.FcgId = fcgId;
            this.FirstName = firstName;
            this.LastName = lastName;
            this.UserId = userId;
            this.Guest = guest;
            this.Email = email;
            this.Country = country;
            this.State = state;
            this.LastSignInDateUTC = lastSignInDateUTC;
            this.PremiumSubscriptions = premiumSubscriptions;

            this.HasPremiumSubscription = false;
            this.SubscriptionExpiryDate = null;
            this.SubscriptionStatus = SubscriptionStatus.NoSubscription;
            this.SubscriptionProvider = null;
        }

        /// <summary>
        /// The random FCG ID of the account.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public long FcgId { get; protected set; }

        /// <summary>
        /// The user email address.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Email { get; protected set; }

        /// <summary>
        /// The ZALLAFEN user ID. This ID is also set for a guest account.
        /// </summary>
        [JsonProperty]
        public int UserId { get; protected set; }

        /// <summary>
        /// Flag to distinguish2 between Temporary Users and guest.
        /// </summary>
        [JsonProperty]
        public bool Guest { get; protected set; }

        /// <summary>
        /// The user first name. This can be empty if the user didn't supply any information.
        /// </summary>
        [JsonProperty]
        public string FirstName { get; protected set; }

        /// <summary>
        /// The last name. This can be empty if the user didn't supply any information.
        /// </summary>
        [JsonProperty]
        public string LastName { get; protected set; }

        /// <summary>
        /// Info of user on country
        /// </summary>
        [JsonProperty]
        public string Country { get; protected set; }

        /// <summary>
        /// Info of users state, if in US
        /// </summary>
        [JsonProperty]
        public string State { get; protected set; }
        
        /// <summary>
        /// Data of last time user signs in
        /// </summary>
        [JsonProperty]
        public DateTime? LastSignInDateUTC { get; protected set; }

        /// <summary>
        /// Whether or not user has valid premium subscription
        /// </summary>
        [JsonProperty]
        public bool HasPremiumSubscription { get; protected set; }

        /// <summary>
        /// The platform on which this premium subscription is purchased.
        /// </summary>
        [JsonProperty]
        public string SubscriptionProvider { get; protected set; }

        /// <summary>
        /// End of time on premium subscription based on expiry date returned from API.
        /// </summary>
        [JsonProperty]
        public DateTime? SubscriptionExpiryDate { get; protected set; }

        /// <summary>
        /// Current status of users subscription
        /// </summary>
        [JsonProperty]
        public SubscriptionStatus SubscriptionStatus { get; protected set; }

        /// <summary>
        /// Store list of premium subscription objects, one per region/vertical presence
        /// </summary>
        [JsonProperty]
        public Dictionary <RegionId, PremiumSubscription> PremiumSubscriptions;
    }
}
