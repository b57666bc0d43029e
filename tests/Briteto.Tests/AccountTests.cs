/*
 * Drives the program's account screens end to end against a local RacingServerHost that each test
 * instance starts, putting its address in BRITETO_SERVER_URL before scene 0 is loaded. Helpers
 * find objects by screen name and child path, type by setting a TMP_InputField's text and then
 * raising onEndEdit, and click by calling OnPointerClick on a Button or Toggle once it is
 * interactable. Panels count as shown when their CanvasGroup alpha is above zero. Server answers
 * come over later frames, so most checks wait in StepUntil. Tests also act on the server directly,
 * setting subscriptions, reading reset codes or restarting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Briteto.ContentLibrary.UIModule;
using Briteto.VELNETIX;
using Newtonsoft.Json.Linq;
using RacingServer;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Briteto.Tests
{
	// The account jobs, used from the program's start as a person uses the login screen and the screens after it.
	public class AccountTests : EngineTest
	{
		/// <summary>
		/// xUnit makes a new instance for every test, so each test gets its own server; the field
		/// initializer runs before the constructor body, so Url already exists there.
		/// </summary>
		RacingServerHost server = RacingServerHost.Start();

		public AccountTests()
		{
			// Every test boots after this runs, so the variable holds this test's server address
			// when the first scene loads.
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url);
		}

		/// <summary>
		/// Disposes whichever server the field holds at the end, including one restarted by a test.
		/// </summary>
		public override void Dispose() { base.Dispose(); server.Dispose(); }


		/// <summary>
		/// Wraps one GameObject field so JsonUtility can fill it from the JSON used at the
		/// welcome-screen step.
		/// </summary>
		[Serializable] public class Ref { public GameObject prefab; }

		/// <summary>
		/// A missing child path makes this throw, since gameObject is read from what transform.Find
		/// returns.
		/// </summary>
		static GameObject At(string screen, string path) => EngineLoop.Find(screen).transform.Find(path).gameObject;
		static GameObject L(string path) => At("PF_ScreenLogin", path);
		/// <summary>
		/// Visibility is judged by the CanvasGroup alpha, not by whether the object is active; an
		/// object without a CanvasGroup throws here.
		/// </summary>
		static bool Shown(GameObject go) => go.GetComponent<CanvasGroup>().alpha > 0f;
		/// <summary>
		/// Checks for the login screen first, so StepUntil can poll this while that screen does not
		/// exist yet.
		/// </summary>
		static bool Shown(string loginPanel) => EngineLoop.Find("PF_ScreenLogin") != null && Shown(L(loginPanel));
		static string Text(GameObject go) => go.GetComponent<TMP_Text>().text;
		/// <summary>
		/// Reads the add-on's RawText instead of the shown text, so checks compare the ui_ keys
		/// themselves.
		/// </summary>
		static string Key(GameObject go) => go.GetComponent<BritetoTextMeshProAddOn>().RawText;
		static string Input(GameObject go) => go.GetComponent<TMP_InputField>().text;
		/// <summary>
		/// The null-conditional chain gives false, not an exception, while the manager or its
		/// Screens is still missing.
		/// </summary>
		static bool InGame => SceneGameplay.Instance != null && Screen(GameConstants.ScreenOverlayNameHash)?.IsLoaded == true; // its screens loaded
		/// <summary>
		/// Gives null for a hash not registered; callers that read Enabled straight away throw in
		/// that case.
		/// </summary>
		static BritetoScreen Screen(int hash) => ScreenManagerTormeTia.Instance?.Screens?.GetValueOrDefault(hash);

		/// <summary>
		/// In the input field the text setter returns early when the value is unchanged, but
		/// onEndEdit is raised every time, as when a person finishes editing.
		/// </summary>
		static void Type(GameObject go, string text)
		{
			var field = go.GetComponent<TMP_InputField>();
			field.text = text;
			field.onEndEdit.Invoke(text);
		}

		/// <summary>
		/// Waits for the control to become interactable, because Button only invokes onClick while
		/// active and interactable and would otherwise drop the click without notice. Any
		/// Selectable other than a Toggle or Button fails the cast.
		/// </summary>
		static void Click(GameObject go)
		{
			var click = new PointerEventData(EventSystem.current);
			var selectable = go.GetComponent<Selectable>();
			StepUntil(() => selectable.IsInteractable(), 5);
			if (selectable is Toggle toggle) toggle.OnPointerClick(click); else ((Button)selectable).OnPointerClick(click);
			Frames(1);
		}

		static void Boot()
		{
			SceneManager.LoadScene(0);
			StepUntil(() => Shown("LoginPanel"), 20);
		}

		static void LogIn(string email, string password)
		{
			Type(L("LoginPanel/EmailInput"), email);
			Type(L("LoginPanel/PasswordInput"), password);
			Click(L("LoginPanel/LoginButton"));
		}

		static GameObject OpenSettings()
		{
			ScreenOverlay.Instance.ButtonEvent_OpenScreenSettings(); // the overlay's Settings button
			StepUntil(() => Screen(GameConstants.ScreenSettingsNameHash).Enabled);
			Frames(2); // texts show on the next frame
			return EngineLoop.Find("PF_ScreenSettings");
		}

		[Fact]
		public void LoginRefusesEachWrongAccountThenShowsTheDisclaimerAndLoadsTheRacingScreen()
		{
			Boot();
			Click(L("LoginPanel/LoginButton"));
			Assert.True(Shown("LoginPanel")); // empty fields: nothing is sent
			Assert.False(Shown("ConnectingPanel"));
			// Each refused account must show its own message; the wait needs both the panel and
			// the text, since the refusal arrives from the server over later frames.
			foreach (var (email, password, message) in new[] {
				("demo@example.com", "Password2", "Incorrect email or password."),
				("unconfirmed@example.com", "Password1", "Please confirm your email address first."),
				("disabled@example.com", "Password1", "This account has been disabled.") })
			{
				LogIn(email, password);
				StepUntil(() => Shown("LoginPanel") && Text(L("LoginPanel/ErrorText")) == message);
			}
			// No profile is kept after the three refusals.
			Assert.Null(ProfileManager.Active);

			LogIn("demo@example.com", "Password1");
			StepUntil(() => Shown("DisclaimerPanel"));
			Assert.Equal("Demo", ProfileManager.Active.UserAccountDetails.FirstName);
			Assert.True(SessionManager.IsLoggedIn());
			Click(L("DisclaimerPanel/AcceptButton"));
			// Accepting the disclaimer stores this flag; the other tests set it before booting so
			// their runs do not stop at the disclaimer panel.
			Assert.Equal(1, PlayerPrefs.GetInt("v3DisclaimerSeen"));
			StepUntil(() => InGame, 20);
		}

		[Fact]
		public void RememberMeLogsInByItselfAtTheNextStartWithoutTheDisclaimerAgain()
		{
			Boot();
			Assert.True(L("LoginPanel/RememberMe").GetComponent<Toggle>().isOn); // on until switched off
			LogIn("demo@example.com", "Password1");
			StepUntil(() => Shown("DisclaimerPanel"));
			Click(L("DisclaimerPanel/AcceptButton"));
			StepUntil(() => InGame, 20);

			// The program starts again (a new process: its first login panel may log in by itself).
			EngineLoop.Reset();
			// Static fields outlive EngineLoop.Reset in this process, so FirstLogin is set back to
			// true as a fresh start would have it; if the field is renamed, GetField returns null
			// and SetValue throws.
			typeof(PanelLogin).GetField("FirstLogin", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			SceneManager.LoadScene(0);
			// Nothing is typed: the login runs by itself on the remembered account, whose name
			// appears in the connecting text.
			StepUntil(() => Shown("ConnectingPanel") && Text(L("ConnectingPanel/ConnectingText")) == "Logging in as Demo User...", 20);
			StepUntil(() => InGame, 20);
			Assert.Equal("demo@example.com", ProfileManager.Active.UserAccountDetails.Email);
		}

		[Fact]
		public void GuestIsSentToGuestDisallowedWhoseButtonEndsTheSessionAndOpensRegistration()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			Boot();
			Click(L("LoginPanel/GuestButton"));
			StepUntil(() => InGame, 20);
			Assert.True(ProfileManager.Active.UserAccountDetails.Guest);

			// For a guest, the change-password button leads to the guest-disallowed screen instead
			// of a password panel.
			Click(OpenSettings().transform.Find("ChangePasswordButton").gameObject);
			StepUntil(() => Screen(GameConstants.ScreenGuestDisallowedNameHash).Enabled);
			// Taken before the click, so the check below shows the logged-out screen stayed
			// disabled.
			var loggedOut = Screen(GameConstants.ScreenLoggedoutNameHash);
			Click(At("PF_ScreenGuestDisallowed", "ReturnToLoginButton"));
			Assert.False(SessionManager.IsLoggedIn());
			Assert.False(loggedOut.Enabled); // no end reason, no logged-out screen
			StepUntil(() => Shown("RegisterPanel"), 20);
		}

		[Fact]
		public void RegisterRefusesAShortPasswordAndAnEmailInUseThenMissingDetailsSendsCountryAndState()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			Boot();
			Click(L("LoginPanel/RegisterButton"));
			Click(L("PreRegisterPanel/ContinueButton"));
			Type(L("RegisterPanel/RegisterEmailInput"), "new@example.com");
			// Seven characters: refused at once without a wait, so the refusal comes before any
			// request.
			Type(L("RegisterPanel/RegisterPasswordInput"), "Passwd1");
			Click(L("RegisterPanel/CreateAccountButton"));
			Assert.True(Shown("RegisterPanel"));
			Assert.Equal("The password is too short.", Text(L("RegisterPanel/RegisterErrorText")));

			Type(L("RegisterPanel/RegisterEmailInput"), "demo@example.com");
			// Eight characters pass the length check, so this time the refusal is the server's
			// email-in-use key.
			Type(L("RegisterPanel/RegisterPasswordInput"), "Passwd12");
			Click(L("RegisterPanel/CreateAccountButton"));
			StepUntil(() => Shown("RegisterPanel") && Key(L("RegisterPanel/RegisterErrorText")) == "ui_RegisterError_EmailInUse");

			// Only the email is retyped; the password field keeps Passwd12.
			Type(L("RegisterPanel/RegisterEmailInput"), "new@example.com");
			Click(L("RegisterPanel/CreateAccountButton"));
			StepUntil(() => Shown("LoginPanel"));
			Assert.Equal("new@example.com", Input(L("LoginPanel/EmailInput")));
			Click(L("LoginPanel/LoginButton"));

			// The new account has no country yet: the login asks for it before going on.
			StepUntil(() => Shown("MissingDetailsPanel"));
			var country = L("MissingDetailsPanel/CountryDropdown").GetComponent<TMP_Dropdown>();
			var state = L("MissingDetailsPanel/StateDropdown").GetComponent<TMP_Dropdown>();
			Assert.Equal(new[] { "Australia", "New Zealand", "USA" }, country.options.Select(o => o.text));
			// Index 2 is USA, which fills the state list; state index 3 then picks NY.
			country.value = 2;
			Assert.Equal(new[] { "CA", "FL", "KY", "NY" }, state.options.Select(o => o.text));
			state.value = 3;
			Click(L("MissingDetailsPanel/UpdateButton"));
			StepUntil(() => InGame, 20);

			WWWDataResponse answer = null;
			// Logs in straight through DatabaseManager to read the stored account apart from the
			// UI; Country comes back as the code US, not the shown USA.
			DatabaseManager.UserLogin("new@example.com", "Passwd12", r => answer = r);
			StepUntil(() => answer != null);
			var details = JObject.Parse(answer.data)["UserAccountDetails"];
			Assert.Equal("US", (string)details["Country"]);
			Assert.Equal("NY", (string)details["State"]);
		}

		[Fact]
		public void ForgotPasswordSendsTheCodeAndResetPasswordNeedsItToSetTheNewPassword()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			Boot();
			Type(L("LoginPanel/EmailInput"), "demo@example.com");
			Click(L("LoginPanel/ForgotPasswordButton"));
			Assert.Equal("demo@example.com", Input(L("ForgotPasswordPanel/ForgotEmailInput")));
			Click(L("ForgotPasswordPanel/SendCodeButton"));
			// The panel switches without waiting for the server, while the code arrives later.
			Assert.True(Shown("ResetPasswordPanel"));
			Assert.Equal("demo@example.com", Input(L("ResetPasswordPanel/ResetEmailInput")));
			Assert.Equal("ui_ResetPassword_EmailSent", Key(L("ResetPasswordPanel/ResetErrorText")));
			StepUntil(() => server.ResetCode("demo@example.com") != null);

			// A code the test expects to be refused.
			Type(L("ResetPasswordPanel/ResetCodeInput"), "000000");
			Type(L("ResetPasswordPanel/ResetPasswordInput"), "NewPassword1");
			Click(L("ResetPasswordPanel/ResetButton"));
			StepUntil(() => Shown("ResetPasswordPanel") && Key(L("ResetPasswordPanel/ResetErrorText")) == "ui_ResetPasswordError_IncorrectDetails");

			Type(L("ResetPasswordPanel/ResetCodeInput"), server.ResetCode("demo@example.com"));
			Click(L("ResetPasswordPanel/ResetButton"));
			StepUntil(() => Shown("LoginPanel"));
			LogIn("demo@example.com", "NewPassword1");
			StepUntil(() => InGame, 20);
		}

		[Fact]
		public void SettingsSaveUnitsAndStakeAndChangeThePasswordAndWelcomeSkipsEveryTutorial()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			Boot();
			LogIn("demo@example.com", "Password1");
			StepUntil(() => InGame, 20);
			var settings = OpenSettings().transform;
			GameObject S(string path) => settings.Find(path).gameObject;
			// Joins the four dial digits: starting at 0002, Dial2 Up makes 0102 and Dial3 Down
			// wraps 0 to 9 without borrowing, giving 0192, saved as 192.
			string Stake() => string.Concat(Enumerable.Range(1, 4).Select(i => Text(S("DefaultStake/Dial" + i + "/Text"))));

			Assert.Equal("m", Text(S("DistanceSpinner/Text")));
			Assert.Equal("0002", Stake());
			Click(S("LanguageSpinner/Plus"));
			// One step up shows this language; the next Minus puts the first one back.
			Assert.Equal("English (United States)", Text(S("LanguageSpinner/Text")));
			Click(S("LanguageSpinner/Minus"));
			Click(S("DistanceSpinner/Plus"));
			Click(S("WeightSpinner/Plus"));
			Click(S("DefaultStake/Dial2/Up"));
			Click(S("DefaultStake/Dial3/Down"));
			Assert.Equal("ft", Text(S("DistanceSpinner/Text")));
			Assert.Equal("0192", Stake());
			Click(S("ApplyButton"));
			var profile = ProfileManager.Active;
			Assert.Equal((DistanceUnits.Feet, WeightUnits.Pounds, 192), (profile.DistanceUnits, profile.WeightUnits, profile.DefaultStake));
			Frames(2);
			// After two frames the racing screen's race description shows the new distance unit.
			Assert.Matches(@"^\d+ft, ", Text(SceneGameplay.Instance.ScreenHorseRacing.MeetingsView.GetComponentInChildren<UIUpcomingSummaryUpdated>().transform.Find("raceButton/raceDescription").gameObject));

			// The returned object is not used: S keeps the transform found the first time, so the
			// same screen object must be opened again.
			OpenSettings();
			Click(S("ChangePasswordButton"));
			Type(S("ChangePasswordPanel/OldPasswordInput"), "Password1");
			// Seven characters again give the same local refusal as at registration; the next try
			// uses nine.
			Type(S("ChangePasswordPanel/NewPasswordInput"), "Passwd2");
			Type(S("ChangePasswordPanel/ConfirmPasswordInput"), "Passwd2");
			Click(S("ChangePasswordPanel/ConfirmButton"));
			Assert.Equal("The password is too short.", Text(S("ChangePasswordPanel/ErrorText")));
			Type(S("ChangePasswordPanel/NewPasswordInput"), "Password2");
			Type(S("ChangePasswordPanel/ConfirmPasswordInput"), "Password2");
			Click(S("ChangePasswordPanel/ConfirmButton"));
			StepUntil(() => !Shown(S("ChangingPasswordPanel")) && !Shown(S("ChangePasswordPanel"))); // shown until the answer
			WWWDataResponse answer = null;
			// A direct login with the new password shows the change reached the server, not only
			// the panel.
			DatabaseManager.UserLogin("demo@example.com", "Password2", r => answer = r);
			StepUntil(() => answer != null);
			Assert.Equal(0, answer.result);

			var welcome = UnityEngine.Object.Instantiate(JsonUtility.FromJson<Ref>("{\"prefab\":\"PF_ScreenWelcome\"}").prefab);
			Click(welcome.transform.Find("SkipTutorialButton").gameObject);
			Assert.False(welcome.activeSelf);
			// Skipping sets all eight tutorial flags on the profile taken before the password
			// change.
			Assert.True(profile.HasDoneBetCalcTutorial && profile.HasDoneFieldModeTutorial && profile.HasDoneFormFilterTutorial && profile.HasDoneGridModeTutorial
				&& profile.HasDoneHorseFormTutorial && profile.HasDoneMeetingTutorial && profile.HasDoneOddsComparisonTutorial && profile.HasDoneRaceAnalysisTutorial);
		}

		[Fact]
		public void ServerForgettingTheSessionEndsItAndLoggedOutShowsWhyWhoseButtonReturnsToLogin()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			Boot();
			LogIn("demo@example.com", "Password1");
			StepUntil(() => InGame, 20);
			server.Dispose();
			// Restarted on the same port, so the address in the variable still works but the
			// server has no session.
			server = RacingServerHost.Start(new Uri(server.Url).Port); // restarted: it knows no session
			Click(At("PF_ScreenOverlay", "LowerButtons/MoreButton"));
			Click(At("PF_ScreenOverlay", "moreDropDown/Content/Fantasy BookiScreenButton"));
			// Resetting the balance sends a request to a server that no longer knows the session.
			Click(At("PF_ScreenAffiliateFantasyBooki", "ResetBalanceButton"));
			StepUntil(() => Screen(GameConstants.ScreenLoggedoutNameHash).Enabled);
			Frames(1);
			Assert.Equal("Your session has ended. Please log in again.", Text(At("PF_ScreenLoggedOut", "MessageText")));
			Click(At("PF_ScreenLoggedOut", "ContinueButton"));
			StepUntil(() => Shown("LoginPanel"), 20);
			// Returning to login also clears the active profile.
			Assert.Null(ProfileManager.Active);
		}

		[Fact]
		public void RenewalAsksTheServerForAGraceSubscriptionAtMostEveryTwentyMinutesUnlessForced()
		{
			// A grace-period subscription that ended a day ago.
			server.SetSubscription("demo@example.com", "AsiaPacific", "GracePeriod", DateTime.UtcNow.AddDays(-1));
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			Boot();
			LogIn("demo@example.com", "Password1");
			StepUntil(() => ProfileManager.Active != null);
			var account = ProfileManager.Active.UserAccountDetails;
			Assert.Equal(SubscriptionStatus.GracePeriod, account.GetCurrentSubscription().SubscriptionStatus);
			// Once asked, the next check time moves about twenty minutes ahead, which is why more
			// than 19 minutes is the sign.
			StepUntil(() => account.SubscriptionRenewCheckTimeUTC > DateTime.UtcNow.AddMinutes(19)); // asked at once
			StepUntil(() => InGame, 20);

			// The server now says Expired, but the app should not ask again until the check time
			// comes.
			server.SetSubscription("demo@example.com", "AsiaPacific", "Expired", DateTime.UtcNow.AddDays(-1));
			var until = DateTime.UtcNow.AddSeconds(1);
			StepUntil(() => DateTime.UtcNow > until);
			Assert.Equal(SubscriptionStatus.GracePeriod, account.GetCurrentSubscription().SubscriptionStatus); // not asked again yet

			// Forcing skips the wait, so the Expired status arrives and premium access ends.
			account.RenewCurrentSubscription(true); // as the subscription screen does
			StepUntil(() => account.GetCurrentSubscription().SubscriptionStatus == SubscriptionStatus.Expired);
			Assert.False(account.IsPremiumSubscriptionActive);
		}
	}
}
