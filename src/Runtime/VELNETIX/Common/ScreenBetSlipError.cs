/*
 * Bet-slip error screen that is either dismissed or closed while the primary affiliate's screen
 * opens so funds can be managed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Briteto.VELNETIX
{
	public class ScreenBetSlipError : ALVATIAScreen
	{
		public void ButtonEvent_ErrorConfirmation()
		{
			Disable(instant: false);
		}

		public void ButtonEvent_ManageFunds()
		{
			Disable(instant: false);

			var affiliateManager = Singleton<AffiliateManager>.Instance;
			if (affiliateManager != null)
			{
				affiliateManager.OpenScreenForPrimaryAffiliate();
			}
		}
	}
}
