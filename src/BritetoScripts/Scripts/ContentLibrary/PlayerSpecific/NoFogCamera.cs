/*
 * Turns global fog off for the render of the camera on this GameObject, saving the setting first
 * and restoring it afterwards so other cameras still draw fog.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
	public class NoFogCamera : MonoBehaviour
	{
		bool	cachedFogState;

		void OnPreRender()
		{
			cachedFogState	= RenderSettings.fog;

			RenderSettings.fog	= false;
		}

		void OnPostRender()
		{
			RenderSettings.fog	= cachedFogState;
		}
	}
}
