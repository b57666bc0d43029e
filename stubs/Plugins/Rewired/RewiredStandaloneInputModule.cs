// Stand-in for Rewired's UI input module: keeps its settings (system player, mouse input).
using UnityEngine;

namespace Rewired.Integration.UnityUI
{
	public class RewiredStandaloneInputModule : MonoBehaviour
	{
		public bool UseRewiredSystemPlayer { get; set; }
		public bool allowMouseInput { get; set; } = true;
		public bool allowMouseInputIfTouchSupported { get; set; } = true;
	}
}
