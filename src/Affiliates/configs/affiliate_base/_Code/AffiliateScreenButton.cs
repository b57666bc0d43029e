using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class AffiliateScreenButton : BritetoBehaviour
	{
		[SerializeField] Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn nameText = null;
		[SerializeField] Image icon = null;

		private Type screenType = null;
		private Action onClickEvent = null;

		public void Initialise(AffiliateManager.AffiliateDescriptor affiliateDescriptor, Action extraOnClickEvent)
		{
			name = string.Format("{0}ScreenButton", affiliateDescriptor.Name);

			nameText.SetText(affiliateDescriptor.Name);

			icon.sprite = affiliateDescriptor.Icon;

			screenType = affiliateDescriptor.ScreenPrefab.GetType();

			onClickEvent = extraOnClickEvent;
		}

		public void OpenScreen()
		{
			var screen = ScreenManager.GetScreen(screenType);
			if(screen != null)
			{
				screen.Open(null);
			}

			if (onClickEvent != null)
			{
				onClickEvent();
			}
		}
	}
}
