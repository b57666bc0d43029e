using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class ScreenLoggedOut : ALVATIAScreen
	{
		#region Preinitialised Variables

		[SerializeField] private BritetoTextMeshProAddOn messageText = null;
		[SerializeField] private Button continueButton = null;
		#endregion

		#region Private Variables
		private AsyncOperation sceneLoad = null;
		#endregion

		#region External Calls
		public MonoBehaviour MonoBehaviour { get { return this; } }
		#endregion

		#region Internal Functions

		protected override void ScreenStart()
		{
			base.ScreenStart();
			
			// Subscribe to events
			SessionManager sessionManager = Singleton<SessionManager>.Instance;
			if (sessionManager != null)
			{
				sessionManager.SubscribeToSessionStateChange(SessionStateChanged, true);
			}
		}

		protected override void OnDestroy()
		{
			// Unsubscribe from events
			base.OnDestroy();

			SessionManager sessionManager = Singleton<SessionManager>.Instance;
			if (sessionManager != null)
			{
				sessionManager.UnsubscribeToSessionStateChange(SessionStateChanged);
			}
		}

		public override void UpdateScript()
		{
			// Check the Login scene is done loading, if one is loading at all
			if (sceneLoad == null || sceneLoad.progress >= 0.9f)
			{
				continueButton.gameObject.SetActive(true);
				BritetoBehaviourManager.RemoveUpdate(this);
			}

			base.UpdateScript();
		}

		protected override bool StackNavigationPopped(ScreenManagerTormeTia screenManager)
		{
			// Return true to allow stack navigation bar to clear itself when screen is opened
			return true;
		}

		private void SessionStateChanged(bool sessionActive, string sessionEndReason)
		{
			if (sessionActive == false)
			{
				FF7Debug.Log("Attempting to open logout screen, reason is: " + sessionEndReason);

				// Only load scene when the session end reason is present
				if (string.IsNullOrEmpty(sessionEndReason) == false)
				{
					EnableScreen(sessionEndReason);
				}
			}
		}

		#endregion

		#region Public Functions

		public void EnableScreen(string logoutMessage)
		{
			if (messageText != null)
			{
				messageText.SetText(logoutMessage);
			}
			Enable();

			BritetoBehaviourManager.AddUpdate(this, 1000);
		}

		public void ReturnToLoginPressed()
		{
			// Close this screen
			Disable();

			// Open the Login scene
			BritetoSceneManager.Instance.LoadScene("SCN_Login");
		}
		#endregion
	}
}
