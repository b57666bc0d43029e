/*
 * Sets up one affiliate's screen button from a descriptor: name, icon and an optional extra
 * callback. It keeps the screen prefab's name as a lookup key. OpenScreen fetches the screen by
 * that key from the screen manager, enables it, then runs the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class AffiliateScreenButton : BritetoBehaviour
	{
		[SerializeField] Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn nameText = null;
		[SerializeField] Image icon = null;

		private string screenName = null;
		private Action onClickEvent = null;

		public void Initialise(AffiliateManager.AffiliateDescriptor affiliateDescriptor, Action extraOnClickEvent)
		{
			name = string.Format("{0}ScreenButton", affiliateDescriptor.Name);

			nameText.SetText(affiliateDescriptor.Name);

			icon.sprite = affiliateDescriptor.Icon;

			// The screen manager must know the screen by its prefab's name, or OpenScreen finds
			// nothing.
			screenName = affiliateDescriptor.ScreenPrefab.name;

			onClickEvent = extraOnClickEvent;
		}

		public void OpenScreen()
		{
			var screen = BritetoScreenManager.Instance.GetScreen(screenName);
			if(screen != null)
			{
				screen.Enable(false);
			}

			// A null callback, as the dropdown passes, is skipped.
			if (onClickEvent != null)
			{
				onClickEvent();
			}
		}
	}
}
