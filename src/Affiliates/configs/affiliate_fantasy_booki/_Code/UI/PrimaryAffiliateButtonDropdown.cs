/*
 * Fills its content area with one PrimaryAffiliateButton for each affiliate from the manager,
 * passing itself so each row can close the dropdown. With no manager or zero affiliates it hides
 * the arrow and disables the dropdown button, so it can't open.
 */
using UnityEngine;
using UnityEngine.UI;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
	public class PrimaryAffiliateButtonDropdown : DropDownUpdated
	{
		[Header("Prefabs")]
		[SerializeField] PrimaryAffiliateButton primaryAffiliateButtonPrefab = null;

		[Header("Scene Objects")]
		[SerializeField] GameObject dropDownArrow = null;
		[SerializeField] Button dropDownButton = null;

		protected override void Awake()
		{
			base.Awake();

			var affiliateCount = 0;

			var affiliateManager = AffiliateManager.Instance;
			if (affiliateManager != null)
			{
				affiliateCount = affiliateManager.GetAffiliateCount();
			}

			if (affiliateCount == 0)
			{
				dropDownArrow.SetActive(false);
				dropDownButton.enabled = false;
			}
			else
			{
				for (int i = 0; i < affiliateCount; i++)
				{
					var affiliate = affiliateManager.GetAffiliateByIndex(i);
					// Null entries are skipped, so there may be fewer rows than affiliateCount.
					if (affiliate != null)
					{
						var button = UtilityGameObject.InstantiatePrefab<PrimaryAffiliateButton>(primaryAffiliateButtonPrefab, ContentRectTranform);
						button.Initialise(affiliate, this);
					}
				}
			}
		}
	}
}
