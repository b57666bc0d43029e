/*
 * Keeps one live Affiliate component per configured descriptor and tracks which logged-in
 * affiliate is primary. Initialise merges the default descriptor and the regional descriptor array
 * into mergedDescriptors, filtered by login region, then instantiates each descriptor's prefab
 * under prefabParent into affiliateManagers. The two lists share indices, so a descriptor whose
 * affiliate fails to start is removed too. Each affiliate's authentication changes are routed back
 * here, so the primary falls back to AffiliateFantasyBooki when it logs out, and subscribers hear
 * of every primary change. Descriptor lookups by affiliate type drive opening and closing each
 * affiliate's screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
	public class AffiliateManager : Singleton<AffiliateManager>
	{

		[Header("Scene Objects")]
		[SerializeField] private Transform prefabParent;

		[Header("Affiliate Descriptors")]
		[SerializeField] private AffiliateDescriptor fantasyBookiAffiliateDescriptor;
		/// <summary>
		/// Only entries whose RegionId matches the login region, or is RegionId.Other, survive the
		/// merge.
		/// </summary>
		[SerializeField] private AffiliateDescriptor[] AusRegionAffiliatesPrefabs;

		/// <summary>
		/// Index-aligned with affiliateManagers once Initialise finishes; RefreshAffiliates relies
		/// on this when destroying objects by index.
		/// </summary>
		private List<AffiliateDescriptor> mergedDescriptors;
		private List<Affiliate> affiliateManagers;

		public Affiliate PrimaryAffiliate { get; private set; }

		/// <summary>
		/// Multicast delegate invoked only from SetPrimaryAffiliate, after PrimaryAffiliate has
		/// actually changed.
		/// </summary>
		private Action<Affiliate> PrimaryAffiliateChangedCallbacks;

		/// <summary>
		/// The static accessors return null instead of throwing when no singleton instance exists.
		/// </summary>
		public static T GetAffiliate<T>() where T : Affiliate
		{
			if (Instance != null)
			{
				return Instance.GetAffiliateByType<T>();
			}
			return null;
		}

		public static Affiliate GetAffiliate(Type affiliateType)
		{
			if (Instance != null)
			{
				return Instance.GetAffiliateByType(affiliateType);
			}
			return null;
		}

		public static Affiliate GetPrimaryAffiliate()
		{
			if (Instance != null)
			{
				return Instance.PrimaryAffiliate;
			}
			return null;
		}

		/// <summary>
		/// Each half runs only while its list is null, so repeated calls do nothing until
		/// RefreshAffiliates clears both lists.
		/// </summary>
		public void Initialise()
		{
			if (mergedDescriptors == null)
			{
				mergedDescriptors = new List<AffiliateDescriptor>();

				// Default Affiliate
				AddToMergedDescriptors(fantasyBookiAffiliateDescriptor);

				// Aussie Affliates
				AddToMergedDescriptors(AusRegionAffiliatesPrefabs);
			}

			if (affiliateManagers == null)
			{
				affiliateManagers = new List<Affiliate>();

				int mergedDescriptorsCount = GetAffiliateDescriptorCount(false);
				for (int i = 0; i < mergedDescriptorsCount; i++)
				{
					AffiliateDescriptor descriptor = GetAffiliateDescriptor(i);
					Affiliate affiliateManager = InstantiateAffilitePrefabs(descriptor);
					if (affiliateManager != null)
					{
						affiliateManager.SubscribeToAuthenticationStatusChanged(AffiliateAuthenticationStatusChanged);

						affiliateManagers.Add(affiliateManager);
					}
					else
					{
						// Removing the descriptor and stepping i and the count back keeps the next
						// descriptor at the same index. For example, with three descriptors where
						// the second fails, the loop retries index 1 with the former third, ending
						// with two descriptors and two affiliates.
						mergedDescriptors.RemoveAt(i);
						i--;
						mergedDescriptorsCount--;
					}
				}

				// Have to call this after the Affiliates are initialised.
				SetDefaultPrimaryAffiliate();
			}
		}

		/// <summary>
		/// Destroys every live affiliate, rebuilds both lists through Initialise, then pushes the
		/// active profile's full name and FantasyBooki data into the default affiliate before
		/// trying to make it primary.
		/// </summary>
		public void RefreshAffiliates()
		{
			int count = mergedDescriptors.Count;
			for (int i = 0; i < count; i++)
			{
				if (mergedDescriptors[i] == null)
				{
					continue;
				}
				Destroy(affiliateManagers[i].gameObject);
			}

			// Nulling both lists is what lets Initialise rebuild instead of returning early.
			affiliateManagers = null;
			mergedDescriptors = null;

			Initialise();

			AffiliateFantasyBooki affiliateFantasyBooki = GetAffiliate<AffiliateFantasyBooki>();
			if (affiliateFantasyBooki != null)
			{
				Profile activeProfile = ProfileManager.Active;
				affiliateFantasyBooki.SetUserData(activeProfile.UserAccountDetails.FirstName + " " + activeProfile.UserAccountDetails.LastName, activeProfile.FantasyBooki);
			}

			Instance.SetPrimaryAffiliate(affiliateFantasyBooki);
		}

		public void SubscribeToPrimaryAffiliateChanged(Action<Affiliate> primaryAffiliateChanged)
		{
			PrimaryAffiliateChangedCallbacks += primaryAffiliateChanged;
		}

		public void UnsubscribeToPrimaryAffiliateChanged(Action<Affiliate> primaryAffiliateChanged)
		{
			PrimaryAffiliateChangedCallbacks -= primaryAffiliateChanged;
		}

		public void SetDefaultPrimaryAffiliate()
		{
			SetPrimaryAffiliate(null);
		}

		/// <summary>
		/// A null argument means the default AffiliateFantasyBooki. The primary changes only if the
		/// candidate exists, is logged in and differs from the current one, so a logged-out
		/// candidate leaves PrimaryAffiliate unchanged.
		/// </summary>
		public void SetPrimaryAffiliate(Affiliate affiliate)
		{
			if (affiliate == null)
			{
				affiliate = GetAffiliate<AffiliateFantasyBooki>();
			}

			if (affiliate != null && affiliate.IsLoggedIn && PrimaryAffiliate != affiliate)
			{
				PrimaryAffiliate = affiliate;

				if (PrimaryAffiliateChangedCallbacks != null)
				{
					PrimaryAffiliateChangedCallbacks(PrimaryAffiliate);
				}
			}
		}

		/// <summary>
		/// Uses 'is T', so the first affiliate of T or any subclass of T matches.
		/// </summary>
		public T GetAffiliateByType<T>() where T : Affiliate
		{
			var affiliate = affiliateManagers.Find(x => x is T);
			return (T)affiliate;
		}

		public Affiliate GetAffiliateByType(Type affiliateType)
		{
			// Needs an exact runtime type match, and passing typeof(Affiliate) itself returns null
			// because IsSubclassOf excludes the type itself.
			if (affiliateType.IsSubclassOf(typeof(Affiliate)))
			{
				var affiliate = affiliateManagers.Find(x => x.GetType() == affiliateType);
				return affiliate as Affiliate;
			}
			return null;
		}

		public Affiliate GetAffiliateByIndex(int index)
		{
			if (affiliateManagers != null && index.IsInRange(0, affiliateManagers.Count))
			{
				return affiliateManagers[index];
			}
			return null;
		}

		public int GetAffiliateCount()
		{
			if (affiliateManagers != null)
			{
				return affiliateManagers.Count;
			}
			return 0;
		}

		/// <summary>
		/// With onlyWithScreens true, only descriptors that reference a screen prefab are counted;
		/// it returns 0 before Initialise.
		/// </summary>
		public int GetAffiliateDescriptorCount(bool onlyWithScreens = false)
		{
			int count = 0;

			if (mergedDescriptors != null)
			{
				if (onlyWithScreens)
				{
					count += mergedDescriptors.FindAll(x => x.ScreenPrefab != null).Count;
				}
				else
				{
					count += mergedDescriptors.Count;
				}
			}

			return count;
		}

		public AffiliateDescriptor GetAffiliateDescriptor(int index)
		{
			if (mergedDescriptors != null && index.IsInRange(0, mergedDescriptors.Count))
			{
				return mergedDescriptors[index];
			}
			return null;
		}

		public bool DoesAffiliateScreenExist(Type affiliateType)
		{
			// Matches on the prefab component's runtime type, so a base type will not find a
			// descriptor registered with a subclass.
			var descriptor = mergedDescriptors.Find(x => affiliateType == x.AffiliatePrefab.GetType());

			if (descriptor != null && descriptor.ScreenPrefab != null)
			{
				return true;
			}
			return false;
		}

		public void OpenScreenForPrimaryAffiliate()
		{
			// Throws if no primary has been set, because PrimaryAffiliate is dereferenced without
			// a check.
			OpenScreenForAffiliate(PrimaryAffiliate.GetType());
		}

		public void OpenScreenForAffiliate(Type affiliateType)
		{
			var descriptor = mergedDescriptors.Find(x => affiliateType == x.AffiliatePrefab.GetType());

			if (descriptor != null && descriptor.ScreenPrefab != null)
			{
				// Screens are looked up by the prefab's name, so the live screen registered with
				// BritetoScreenManager must share that name.
				string screenName = descriptor.ScreenPrefab.name;

				BritetoScreen screenFound = BritetoScreenManager.Instance.GetScreen(screenName);

				if (screenFound != null)
				{
					screenFound.Enable(false);
				}
			}
		}

		public void CloseAllAffiliateScreens()
		{
			BritetoScreenManager screenManager = BritetoScreenManager.Instance;

			if (screenManager != null)
			{
				// Descriptors without a screen prefab are skipped, and screens the manager cannot
				// find are ignored.
				for (int i = 0; i < mergedDescriptors.Count; i++)
				{
					if (mergedDescriptors[i].ScreenPrefab == null)
					{
						continue;
					}

					string screenName = mergedDescriptors[i].ScreenPrefab.name;

					BritetoScreen screenFound = screenManager.GetScreen(screenName);

					if (screenFound != null)
					{
						screenFound.Disable(false);
					}
				}
			}
		}

		public void LogoutAllAffiliates()
		{
			if (affiliateManagers != null)
			{
				for (int i = 0; i < affiliateManagers.Count; i++)
				{
					affiliateManagers[i].Logout();
				}
			}
		}

		private void AffiliateAuthenticationStatusChanged(Affiliate affiliate)
		{
			// If the default affiliate itself logs out, SetDefaultPrimaryAffiliate will not select
			// it again, so PrimaryAffiliate keeps pointing at it.
			if (affiliate == PrimaryAffiliate && affiliate.IsLoggedIn == false)
			{
				SetDefaultPrimaryAffiliate();
			}
		}

		private Affiliate InstantiateAffilitePrefabs(AffiliateDescriptor affiliateDescriptor)
		{
			if (affiliateDescriptor != null && affiliateDescriptor.AffiliatePrefab != null)
			{
				// The result is returned only when the instance's own Initialise reports success;
				// otherwise the caller receives null.
				Affiliate affiliate = UtilityGameObject.InstantiatePrefab<Affiliate>(affiliateDescriptor.AffiliatePrefab, prefabParent);
				if (affiliate.Initialise())
				{
					return affiliate;
				}
				else
				{
					return null;
				}
			}

			// ToString prints the descriptor's name here, or nothing useful when the descriptor is
			// null.
			Debug.LogError("Unable to initialise affiliate: " + affiliateDescriptor);
			return null;
		}

		/// <summary>
		/// The params form accepts both a single descriptor and a whole array. Nulls and duplicates
		/// are skipped, and nothing happens while mergedDescriptors is null.
		/// </summary>
		private void AddToMergedDescriptors(params AffiliateDescriptor[] descriptors)
		{
			if (mergedDescriptors != null)
			{
				for (int i = 0; i < descriptors.Length; i++)
				{
					AffiliateDescriptor descriptor = descriptors[i];
					if (descriptor != null && !mergedDescriptors.Contains(descriptor))
					{
						if (descriptor.RegionId == DatabaseManager.LoginRegionId || descriptor.RegionId == RegionId.Other)
						{
							mergedDescriptors.Add(descriptors[i]);
						}
					}
				}
			}
		}


		/// <summary>
		/// Serialized inspector data describing one affiliate: its region, mobile visibility, icon,
		/// the Affiliate prefab to spawn and an optional screen.
		/// </summary>
		[Serializable]
		public class AffiliateDescriptor
		{
			public string Name { get { return name; } }
			[SerializeField] private string name;

			public RegionId RegionId { get { return regionId; } }
			[SerializeField] private RegionId regionId;

			public bool ShowOnMobile { get { return showOnMobile; } }
			[SerializeField] private bool showOnMobile = true;

			public Sprite Icon { get { return icon; } }
			[SerializeField] private Sprite icon;

			public Affiliate AffiliatePrefab { get { return affiliatePrefab; } }
			[SerializeField] private Affiliate affiliatePrefab;

			/// <summary>
			/// Returns null when the assigned component is not a BritetoScreen, which callers treat
			/// as having no screen.
			/// </summary>
			public BritetoScreen ScreenPrefab { get { return iScreenPrefab as BritetoScreen; } }
			[SerializeField, InterfaceProperty(typeof(BritetoScreen))]
			private Component iScreenPrefab;

			public override string ToString()
			{
				return name;
			}
		}
	}
}
