using UnityEngine;

namespace Briteto.ContentLibrary.Compliance
{
	public class SteamManager : Singleton<SteamManager>
	{
		private const int InvalidAppId = 0;
		/// <summary>
		/// The Stacker's Steam App ID
		/// </summary>
		[SerializeField]
		private uint SteamAppId = 0;

		/// <summary>
		/// The Sub Game App ID
		/// </summary>
		public uint AppId
		{
			get => SteamAppId;
		}
	}
}
