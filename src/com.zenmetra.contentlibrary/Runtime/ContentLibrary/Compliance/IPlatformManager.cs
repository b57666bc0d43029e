namespace Briteto.ContentLibrary.Compliance
{
	public delegate void UserSignInDelegate(bool wasSuccessful);



	public interface IPlatformManager<T>
	{
		/// <summary>Initialises the platform connection.</summary>
		void Initialise();



		/// <summary>Optional function to deinitialise the SDK.</summary>
		void Deinitialise();



		/// <summary>Used to update the platform system on every frame, though this may be rate limited as required.</summary>
		void UpdateScript();



		void BootToSystemMenu();



		/// <param name="onSignedIn">This must be called after the user signs in, and accepts that the call failed.</param>
		void RequestSignIn(UserSignInDelegate onSignedIn, bool isForce = false);
		


		/// <summary>Identifies whether the user is signed in.</summary>
		/// <returns>Whether the user is currently signed in.</returns>
		bool IsUserSignedIn();



		bool CanUserSignIn();

		
		void CancelSignIn();
		


		void SetUser(string userName);



		/// <summary>Used to retrieve the username of the currently logged in user.</summary>
		/// <returns>The currently logged in user's name.</returns>
		string GetUserName();
		


		string GetUserUID();



		T GetUserID();



		User GetPrimaryUser();



		System.Guid SessionID
		{
			get;
			set;
		}



		/// <summary>Specifies whether the game should generally require user sign-in.</summary>
		bool RequireUserSignIn
		{
			get;
		}



		/// <summary>On platforms which support it, such as SCE Connected Social,
		/// sets the current presence of the game.</summary>
		void SetPresence(string myPresence);



		/// <summary>Base drawing function, should be inherited and defined.</summary>
		void DrawGUI();
	}
}
