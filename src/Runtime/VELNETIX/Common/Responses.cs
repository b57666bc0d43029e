/*
 * Defines the envelope the server client reads and writes, plus plain payload types.
 * WWWDataResponse carries its payload as a JSON string in data. The envelope is parsed first with
 * FromJsonString, then the payload with GetJsonData; SetJsonData fills it the other way. Both use
 * DistributionAPI.SerializerSettings. Parse failures are logged and turned into an
 * UnreadableResponse error or a default value rather than thrown.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace Briteto.VELNETIX
{
	[Serializable]
	public class WWWDataResponse
	{
		/// <summary>
		/// Empty by default, so GetJsonData returns default(T) when a response has no payload.
		/// </summary>
		public string data = string.Empty;

        /// <summary>
        /// These two are left out of the written JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorText;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LocalisedErrorToken;

        public WWWError Error;
        public int result;
        public bool SyncError;

        /// <summary>
        /// A response built without arguments reports no error.
        /// </summary>
        public WWWDataResponse() : this( WWWError.None ) { }

		public WWWDataResponse( WWWError error )
		{
			Error = error;
		}

		public string ToJsonString()
		{
			return JsonConvert.SerializeObject( this );
		}

		public static WWWDataResponse FromJsonString( string jsonString, string uri )
		{
			try
			{
				return JsonConvert.DeserializeObject<WWWDataResponse>( jsonString, DistributionAPI.SerializerSettings );
			}
			catch( Exception exception )
			{
				FF7Debug.LogError( string.Format( "Request failed to read the result: uri = {0}. \nException: {1} \nData: {2}", uri, exception, jsonString ) );
				// Any exception, malformed JSON included, yields a response with
				// UnreadableResponse and empty data.
				return new WWWDataResponse( WWWError.UnreadableResponse );
			}
		}

		public T GetJsonData<T>()
		{
			if( string.IsNullOrEmpty( data ) )
				return default(T);

			try
			{
				// On failure the exception is logged and default(T) is returned, so for an int the
				// caller sees 0 and cannot tell it from a real zero.
				return JsonConvert.DeserializeObject<T>( data, DistributionAPI.SerializerSettings );
			}
			catch( Exception e )
			{
				FF7Debug.LogException( e );
				return default(T);
			}
		}

		public void SetJsonData( object data )
		{
			this.data = JsonConvert.SerializeObject( data, DistributionAPI.SerializerSettings );
		}
		
	}

	[Serializable]
	public class ChargebeeHostedPageResponse
	{
		public ChargebeeHostedPageResponse( string id, string url )
		{
			Id = id;
			Url = url;
		}

		public string Id;
		public string Url;
	}

	public class MeetingResponse
	{
		public MeetingResponse() { }
		public string MeetingId;
		public DateTime LastUpdateTimeUtc;
	}

	public class MeetingListResponse
	{
		public MeetingListResponse() { }		

		///@obsolete use avaliable meetings, this doesn't have the meeting ID associated
		[Obsolete( "Use Avaliable meetings!!" )]
		public List<string> Meetings = new List<string>();
		public List<MeetingResponse> AvaliableMeetings = new List<MeetingResponse>();
		public DateTime requestCompleteTimeUTC;
	}

    public class RemainingUnlocksResponse
    {

        public RemainingUnlocksResponse() { }

		[JsonConverter( typeof( StringEnumConverterWithDefault ) )]
		public RegionId Region_id;
        public int UnlocksRemaining;
        /// <summary>
        /// Nullable, so a missing expiry stays null.
        /// </summary>
        public DateTime? ExpirationTimeUtc;
        public string localizedPrice;
        public string subscriptionPeriod;
        public string subscriptionNumberOfUnits;
    }
}
