using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Sends the DistributionAPI requests to the racing data server and answers each caller with the server's
    /// WWWDataResponse on the main thread.
    /// </summary>
    public class DatabaseManager : Singleton<DatabaseManager>
    {
        private const string ServerUrlEnvironmentVariable = "BRITETO_SERVER_URL";
        private const string SessionEndedReason = "ui_session_ended";

        [Header("Server")]
        [SerializeField]
        [Tooltip("The racing data server's address; the BRITETO_SERVER_URL environment variable overrides it")]
        private string serverUrl;

        private readonly Dictionary<string, MeetingData> downloadedMeetings = new Dictionary<string, MeetingData>();

        public static DistributionRegion LoginRegion { get; set; } = DistributionRegion.Australia;

        public static RegionId LoginRegionId
        {
            get
            {
                switch (LoginRegion)
                {
                    case DistributionRegion.Invalid:
                        return RegionId.Invalid;
                    case DistributionRegion.NorthAmerica:
                        return RegionId.NorthAmerica;
                    default:
                        return RegionId.AsiaPacific;
                }
            }
        }

        public ServerInfo ServerInfo { get; private set; }

        private string ServerUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable(ServerUrlEnvironmentVariable);
                return string.IsNullOrEmpty(url) ? serverUrl : url;
            }
        }

        public static DistributionRegion GetRegion(RegionId regionId)
        {
            switch (regionId)
            {
                case RegionId.AsiaPacific:
                    return DistributionRegion.Australia;
                case RegionId.NorthAmerica:
                    return DistributionRegion.NorthAmerica;
                default:
                    return DistributionRegion.Invalid;
            }
        }

        private void Start()
        {
            Send(DistributionAPI.CreateAPIRequest(DistributionAPI.RequestType.ServerInfo), response =>
            {
                if (HasData(response))
                {
                    ServerInfo = response.GetJsonData<ServerInfo>();
                }
            });
        }

        #region Accounts

        public static void RegisterNewUser(string email, string password, string firstName, string lastName, string country, string state, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.RegisterNewUser, "email", email, "password", password, "firstName", firstName, "lastName", lastName, "country", country, "state", state), callback);
        }

        public static void UserLogin(string email, string password, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.Login, "email", email, "password", password, "regionId", LoginRegionId.ToString()), callback);
        }

        public static void GuestLogin(Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.LoginGuest, "regionId", LoginRegionId.ToString()), callback);
        }

        public static void ForgotPassword(string email, Action<WWWDataResponse> callback = null)
        {
            Send(Request(DistributionAPI.RequestType.ForgotPassword, "email", email), callback);
        }

        public static void ResetPassword(string email, string code, string password, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.ResetPassword, "email", email, "code", code, "password", password), callback);
        }

        public static void ChangePassword(string oldPassword, string newPassword, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.ChangePassword, "oldPassword", oldPassword, "newPassword", newPassword), callback);
        }

        public static void UpdateAccountDetails(string country, string state, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.UpdateAccountDetails, "country", country, "state", state), callback);
        }

        public static void RequestSetRegionId(RegionId regionId, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.SetRegionId, "regionId", regionId.ToString()), callback);
        }

        #endregion

        #region Subscriptions

        public static void RenewCurrentSubscription(Action<WWWDataResponse> callback, bool force = false)
        {
            Send(Request(DistributionAPI.RequestType.CheckAutoRenewedSubscription, "force", force ? "true" : "false"), callback);
        }

        public static void GetRegionSubscriptionProducts(Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetRegionSubscriptionProducts), callback);
        }

        public static void ValidatePurchase(RegionId regionId, string productId, string store, string payload, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.ValidateSubscriptionPurchase, "regionId", regionId.ToString(), "productId", productId, "store", store, "payload", payload), callback);
        }

        public static void PurchaseChargebeeSubscription(string productId, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.ChargebeePurchaseSubscription, "productId", productId), callback);
        }

        public static void VerifyChargebeePurchase(string hostedPageId, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.ChargebeeVerifyPurchase, "hostedPageId", hostedPageId), callback);
        }

        public static void GetChargebeePortalURI(Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.ChargebeeGetPortalURI), callback);
        }

        public static void GetRemainingUnlocks(Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetRemainingUnlocks), callback);
        }

        #endregion

        #region Fantasy Booki

        public static void CreateNewBet(PlayerBets bet, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.CreateBet, "bet", JsonConvert.SerializeObject(bet, DistributionAPI.SerializerSettings)), callback);
        }

        public static void CancelBet(PlayerBets bet, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.CancelBet, "bet", JsonConvert.SerializeObject(bet, DistributionAPI.SerializerSettings)), callback);
        }

        public static void GetBetsResultsForEvent(string eventId, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetEventBetResults, "eventId", eventId), callback);
        }

        public static void ResetFantasyBookiAccount(Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.ResetBalance), callback);
        }

        #endregion

        #region Events

        public static void RequestMeetingsListForDate(DateTime date, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetListMeetingsForDate, "date", DateString(date)), callback);
        }

        public static void RequestMeetingsListForDateRange(DateTime startDate, DateTime endDate, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetListMeetingsForDateRange, "startDate", DateString(startDate), "endDate", DateString(endDate)), callback);
        }

        public void RequestMeetingNewNew(string meetingId, Action<MeetingData> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetMeetingData, "meetingId", meetingId), response =>
            {
                MeetingData meetingData = HasData(response) ? response.GetJsonData<MeetingData>() : null;
                if (meetingData != null)
                {
                    // Races come without their track (RaceData.TrackData is not sent): they take their meeting's
                    foreach (RaceData race in meetingData.Races ?? new RaceData[0])
                    {
                        race.TrackData = meetingData.Track;
                    }
                    downloadedMeetings[meetingId] = meetingData;
                }
                callback?.Invoke(meetingData);
            });
        }

        public MeetingData GetMeetingData(string meetingId)
        {
            return downloadedMeetings.TryGetValue(meetingId, out MeetingData meetingData) ? meetingData : null;
        }

        public void RequestRaceFormData(string eventId, bool unlockPremiumPreview, Action<string, EventEntryData> callback, Action<float> onProgressUpdateCallback = null)
        {
            Send(Request(DistributionAPI.RequestType.GetRaceData, "eventId", eventId, "unlockPremiumPreview", unlockPremiumPreview ? "true" : "false"), response =>
            {
                onProgressUpdateCallback?.Invoke(1f);
                callback?.Invoke(eventId, HasData(response) ? response.GetJsonData<EventEntryData>() : null);
            });
        }

        public static void GetRaceStartTimeUTC(string raceIds, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetRaceStartingTimeUTC, "raceIds", raceIds), callback);
        }

        public static void GetRaceResults(string raceIds, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetRaceResults, "raceIds", raceIds), callback);
        }

        #endregion

        #region Odds

        public static void GetAllOddVendors(Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetAllOddVendors), callback);
        }

        public static void GetEventOdds(string eventId, string vendorIds, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetEventOdds, "eventId", eventId, "vendorIds", vendorIds), callback);
        }

        public static void GetEventWeather(string eventId, Action<WWWDataResponse> callback)
        {
            Send(Request(DistributionAPI.RequestType.GetEventWeather, "eventId", eventId), callback);
        }

        #endregion

        #region Images

        public void RequestTrackImage(string trackId, Action<string, Sprite> callback)
        {
            StartCoroutine(DownloadImage(UnityWebRequest.Post(ServerUrl, Request(DistributionAPI.RequestType.GetTrackImage, "trackId", trackId)),
                sprite => callback?.Invoke(trackId, sprite)));
        }

        public void RequestBookmakersLogoImage(string bookmakerName, Action<string, Sprite> callback)
        {
            StartCoroutine(DownloadImage(UnityWebRequest.Post(ServerUrl, Request(DistributionAPI.RequestType.GetBookmakerLogoImage, "bookmakerName", bookmakerName)),
                sprite => callback?.Invoke(bookmakerName, sprite)));
        }

        public void RequestHorseSilk(RaceHorse horse, Action<RaceHorse> callback)
        {
            StartCoroutine(DownloadImage(UnityWebRequest.Get(horse.SilkImageUrl), sprite =>
            {
                horse.SilkSprite = sprite;
                callback?.Invoke(horse);
            }));
        }

        #endregion

        #region Requests

        private static bool HasData(WWWDataResponse response)
        {
            return response.Error == WWWError.None && response.result == (int)WebResults.Basic.HasData;
        }

        private static string DateString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The request's form: its message, then each field name followed by its value.
        /// </summary>
        private static WWWForm Request(DistributionAPI.RequestType requestType, params string[] fields)
        {
            WWWForm form = DistributionAPI.CreateAPIRequest(requestType);
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                form.AddField(fields[i], fields[i + 1] ?? string.Empty);
            }
            return form;
        }

        private static void Send(WWWForm form, Action<WWWDataResponse> callback)
        {
            DatabaseManager instance = Instance;
            instance.StartCoroutine(instance.Post(form, callback));
        }

        private IEnumerator Post(WWWForm form, Action<WWWDataResponse> callback)
        {
            using (UnityWebRequest request = UnityWebRequest.Post(ServerUrl, form))
            {
                request.SendWebRequest();
                while (!request.isDone)
                {
                    yield return null;
                }

                WWWDataResponse response;
                string text = request.downloadHandler.text;
                if (request.result == UnityWebRequest.Result.ConnectionError || string.IsNullOrEmpty(text))
                {
                    FF7Debug.LogWarning("No response from " + request.url + ": " + request.error);
                    response = new WWWDataResponse(WWWError.NoResponse);
                }
                else
                {
                    response = WWWDataResponse.FromJsonString(text, request.url);
                }

                // The server no longer knows the session: end it (while one exists) with a reason for the logged-out screen
                if (response.Error == WWWError.NotAuthenticated || response.Error == WWWError.SessionExpired)
                {
                    SessionManager.EndSession(SessionEndedReason);
                }

                callback?.Invoke(response);
            }
        }

        private IEnumerator DownloadImage(UnityWebRequest request, Action<Sprite> callback)
        {
            using (request)
            {
                request.SendWebRequest();
                while (!request.isDone)
                {
                    yield return null;
                }

                Texture2D texture = new Texture2D(2, 2);
                bool loaded = request.result == UnityWebRequest.Result.Success && texture.LoadImage(request.downloadHandler.data);
                callback(loaded ? Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : null);
            }
        }

        #endregion
    }
}
