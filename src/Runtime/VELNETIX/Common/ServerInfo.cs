/*
 * Holds server details and reports whether the server's latest client version is newer than the
 * running build.
 */
using System;

using UnityEngine;


namespace Briteto.VELNETIX
{
	public class ServerInfo 
	{										
		public bool DoesClientUpdateExist()
		{
			// new Version throws on a null or malformed string; "2.1.0" against a running 2.0.5
			// compares positive and returns true.
			System.Version latestClientVersion = new Version( LatestClientVersion );
			return ( latestClientVersion.CompareTo( GameConstants.Version ) > 0 );										
		}
        public string ServerVersion { get; private set; }

        public string LatestClientVersion { get; private set; }

		public string ClientIp { get; private set; }

		// Client created Lat, Lon at login
		public string ClientGeoLocation { get; private set; }

		public ServerInfo( string serverVersion, string latestClientVersion, string clientIp, string clientGeoLocation ) 
		{
			ServerVersion = serverVersion;
			LatestClientVersion = latestClientVersion;
			ClientIp = clientIp;
			ClientGeoLocation = clientGeoLocation;
		}
	}
}
