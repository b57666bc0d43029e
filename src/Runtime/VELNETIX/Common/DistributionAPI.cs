/*
 * Holds shared constants and helpers for talking to the distribution server: API version strings,
 * the JSON settings used to parse responses, and the list of request messages. CreateAPIRequest
 * turns a RequestType into a Unity WWWForm whose "message" field carries the enum member's name.
 */
using Newtonsoft.Json;

using UnityEngine;

namespace Briteto.VELNETIX
{
    public static class DistributionAPI
    {
		public const string DevelopmentVersion = "v1";
		public const string LatestVersion = "v1";
		public const int FantasyBookiResetLimitHours = 12;

		/// <summary>
		/// Members are sent by name through CreateAPIRequest, so renaming one changes the message
		/// the server receives.
		/// </summary>
		public enum RequestType
		{
            InvalidRequest = 0,

			// Basic
            HealthCheck,
            ApiVersion,
            ServerInfo,   

			// Users
			RegisterNewUser,
			ConfirmUserEmail,
			Login,
			LoginToken,
			LoginGuest,
			Logout,
			ResendConfirmationEmail,
			ForgotPassword,
			ResetPassword,
			ChangePassword,
			UpdateAccountDetails,
            
            // Subscriptions
            ValidateSubscriptionPurchase,
            CheckAutoRenewedSubscription,
			GetRegionSubscriptionProducts,

            
			// Charify
			CharifyTransactionSuccessful,

			// Chargebee
			ChargebeePurchaseSubscription,
			ChargebeeVerifyPurchase,
			ChargebeeGetPortalURI,

			// Bookmaker
			AddFunds,
			CreateBet,
			CancelBet,		
			GetEventBetResults,  
			ResetBalance,

			// Events
			GetNewMeetingsList,
			GetListMeetingsForDate,
			GetListMeetingsForDateRange,
			GetMeetingData,

			// Deprecated
			SetRegionId,
			GetEventWeather,
			GetRaceResults,
			GetRaceData,
			GetRaceStartingTimeUTC,

			// Data Gems
			GetRemainingUnlocks,
            
            // Images
			GetBookmakerLogoImage,
			GetTrackImage,

			// Odds
			GetAllOddVendors,
			GetEventOdds,
			GetEventOddsAllVendors,

			// Misc    
			GetTickerMessages,
            GetAds
		}

		/// <summary>
		/// WWWDataResponse uses these settings both for reading the envelope and for reading and
		/// writing its payload.
		/// </summary>
		public static readonly JsonSerializerSettings SerializerSettings =
			new JsonSerializerSettings() { Binder = new UseCurrentAssemblyDeserialisationBinder()  };

		public static readonly string[] SupportedVersions = { "v1", "b3", "b2", "b1" };
		public static readonly string[] UnsupportedVersions = { };

		/// <summary>
		/// Mutable and starts at LatestVersion.
		/// </summary>
		public static string SelectedVersion = LatestVersion;
		
		public static bool IsLoginRequest( RequestType request )
		{
			// Only Login and LoginGuest count; LoginToken returns false.
			if( (RequestType.Login == request) || (RequestType.LoginGuest == request) )
			{
				return true;
			}

			return false;
		}

		public static WWWForm CreateAPIRequest( RequestType requestType )
        {
            WWWForm form = new WWWForm();
            form.AddField("message", requestType.ToString());

            return form;
        }

    }
}
