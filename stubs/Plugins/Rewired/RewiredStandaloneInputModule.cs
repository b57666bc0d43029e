// Stand-in for Rewired's UI input module: keeps whether UI input is read from Rewired's system player.
using UnityEngine;

namespace Rewired.Integration.UnityUI
{
	public class RewiredStandaloneInputModule : MonoBehaviour
	{
		[SerializeField]
		private bool useRewiredSystemPlayer;

		public bool UseRewiredSystemPlayer
		{
			get => useRewiredSystemPlayer;
			set => useRewiredSystemPlayer = value;
		}
	}
}
