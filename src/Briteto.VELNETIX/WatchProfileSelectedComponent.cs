/*
 * Base for components that react to the current profile: on Start it registers with the profile
 * manager for an immediate first call, and it unregisters on destroy.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
	public abstract class WatchProfileSelectedComponent : BritetoBehaviour
	{
		private void Start()
		{
			Singleton<ProfileManager>.Instance.RegisterSetProfileCallback(Callback, callImmediately: true);
		}

		protected abstract void ProfileSetCallback(Profile profile);

		/// <summary>
		/// The same delegate is registered and unregistered, so the removal matches.
		/// </summary>
		private void Callback(Profile newProfile)
		{
			ProfileSetCallback(newProfile);
		}

		protected override void OnDestroy()
		{
			ProfileManager instance = Singleton<ProfileManager>.Instance;
			if (null != instance)
			{
				instance.UnregisterSetProfileCallback(Callback);
			}
			base.OnDestroy();
		}
	}
}
