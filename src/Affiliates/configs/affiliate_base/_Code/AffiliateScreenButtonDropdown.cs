/*
 * Builds one AffiliateScreenButton for each descriptor that has a screen prefab. The count from
 * GetAffiliateDescriptorCount(true) chooses the layout, while the loop walks the count from false.
 * It keeps the dropdown only when more than one such button exists.
 */
using UnityEngine;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
	public class AffiliateScreenButtonDropdown : DropdownMenu
	{
		[Header("Prefabs")]
		[SerializeField] AffiliateScreenButton buttonPrefab = null;

		protected override void Awake()
		{
			base.Awake();

			var numberOfAffiliates = 0;
			var numberOfScreenAffiliates = 0;

			var affiliateManager = AffiliateManager.Instance;
			if (affiliateManager != null)
			{
				numberOfAffiliates = affiliateManager.GetAffiliateDescriptorCount(false);
				numberOfScreenAffiliates = affiliateManager.GetAffiliateDescriptorCount(true);

				// With, say, 3, buttons go into the dropdown container; with 1, the button is
				// placed beside the dropdown in its parent.
				var parentTransform = numberOfScreenAffiliates > 1 
					? DropDownContainerTransform
					: transform.parent;

				for (int i = 0; i < numberOfAffiliates; i++)
				{
					var affiliateDescriptor = affiliateManager.GetAffiliateDescriptor(i);
					if(affiliateDescriptor.ScreenPrefab != null)
					{
						var screenButton = UtilityGameObject.InstantiatePrefab<AffiliateScreenButton>(buttonPrefab, parentTransform);
						screenButton.Initialise(affiliateDescriptor, null);

						if (numberOfScreenAffiliates == 1)
						{
							// The single button takes the dropdown's sibling index, so it sits in
							// the dropdown's place once the dropdown is destroyed below.
							screenButton.transform.SetSiblingIndex(transform.GetSiblingIndex());
						}
					}
				}
			}

			// Covers 0 or 1, including when no manager exists.
			if (numberOfScreenAffiliates <= 1)
			{
				Destroy(gameObject);
			}
		}
	}
}
