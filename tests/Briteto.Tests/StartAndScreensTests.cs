/*
 * Drives the program through its real start inside an engine test: each test loads scenes or
 * builds objects by hand, runs frames with StepUntil and Frames, then checks managers,
 * localisation, screens and back navigation. Each test instance starts a local racing server and
 * passes its URL to the program through an environment variable, and Dispose clears both. Private
 * serialized fields are filled through the reflection helper Set. Prefabs and screen groups are
 * obtained by deserialising a small JSON that names them into Ref. The gameplay tests call Boot,
 * LogIn and WaitForGameplay in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.ScreensModule;
using Briteto.VELNETIX;
using RacingServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

#pragma warning disable 612 // IScreen and the older ScreenManager are obsolete in the program too

namespace Briteto.Tests
{
	// The program's start, the screens, and the scene change after a login.
	public class StartAndScreensTests : EngineTest
	{
		/// <summary>
		/// xUnit builds a new class instance per test, so this field initialiser gives every test
		/// its own server before the constructor runs.
		/// </summary>
		readonly RacingServerHost server = RacingServerHost.Start();

		public StartAndScreensTests()
		{
			DatabaseManager.LoginRegion = DistributionRegion.Australia; // static: a fresh start's region
			// Set before any test loads a scene, so the login, which asks the server, reaches this
			// instance's server.
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url);
		}

		public override void Dispose()
		{
			// Base teardown runs before the server stops and the variable is cleared, so the next
			// test starts with neither.
			base.Dispose();
			server.Dispose();
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", null);
		}


		/// <summary>
		/// JsonUtility.FromJson target: the tests name a prefab or screen group in the JSON and
		/// read the object back from prefab or group.
		/// </summary>
		[Serializable] public class Ref { public GameObject prefab; public ScreenGroupData group; }

		static void Set(object o, string field, object value)
		{
			// Walks from the runtime type up through each base type with DeclaredOnly, because
			// GetField does not return private fields declared on a base class. The first match is
			// set and the search stops. A field found on no type throws with its name, so a
			// renamed field fails the test at once.
			for (var t = o.GetType(); t != null; t = t.BaseType)
				if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) { f.SetValue(o, value); return; }
			throw new ArgumentException(field);
		}

		static ScreenManagerTormeTia Screens => ScreenManagerTormeTia.Instance;
		/// <summary>
		/// Returns null while the manager or its dictionary is missing, or when no screen has this
		/// hash, so StepUntil can poll it during start.
		/// </summary>
		static BritetoScreen Screen(int hash) => Screens?.Screens?.GetValueOrDefault(hash);
		/// <summary>
		/// Unlike Screen, this dereferences the result, so an unregistered hash throws.
		/// </summary>
		static bool Enabled(int hash) => Screen(hash).Enabled;
		/// <summary>
		/// GameObject.Find sees only active objects. Invoking onClick directly skips pointer input
		/// and the button's interactable state.
		/// </summary>
		static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();

		// Loads scene 0 as the player does and runs frames until the login screen shows.
		static void Boot()
		{
			SceneManager.LoadScene(0);
			StepUntil(() => Screen(GameConstants.ScreenLoginNameHash)?.Enabled == true, 20);
		}

		// Logs in through the login screen (its PanelLogin asks the server).
		static void LogIn()
		{
			// The credentials are written straight into the fields rather than typed, then the
			// login button sends them.
			GameObject.Find("EmailInput").GetComponent<TMPro.TMP_InputField>().text = "demo@example.com";
			GameObject.Find("PasswordInput").GetComponent<TMPro.TMP_InputField>().text = "Password1";
			Click("LoginButton");
		}

		// The gameplay scene is up: loading screen hidden, faded up.
		static void WaitForGameplay() => StepUntil(() => SceneGameplay.Instance != null && !Screens.LoadingScreen.IsShowing && !Screens.IsFading(), 30);

		[Theory]
		[InlineData("fr", LocalisationLanguage.French)]
		[InlineData("xx", LocalisationLanguage.English_Australia)] // unknown: the region settings' language
		public void StartCreatesTheManagersInOrderThenShowsTheLoginScreen(string savedLanguage, LocalisationLanguage expected)
		{
			// Written before scene 0 loads so the start reads it. 'xx' is no known code and
			// exercises the fallback.
			PlayerPrefs.SetString("LanguageUsed1", savedLanguage);
			SceneManager.LoadScene(0);
			// Waits only until the manager exists, so the text table can be replaced before it
			// initialises.
			StepUntil(() => LocalisationManager.Instance != null);
			// Before its Initialise: a two-language table, so that the language chosen shows (the shipped table has en-AU only).
			Set(LocalisationManager.Instance, "localisedTextFile", new TextAsset("ID,fr,en-AU\nui_login_successful,Connecté,Logged in\n"));
			StepUntil(() => Screen(GameConstants.ScreenLoginNameHash)?.Enabled == true, 20);

			var managers = GameManager.Instance.transform.Find("Managers");
			// The first five children under Managers must be exactly these, in this order.
			Assert.Equal(new[] { "BritetoBehaviourManager", "BritetoAssetManager", "StaticReferences", "BritetoSceneManager", "ScreenManagerTormeTia" },
				Enumerable.Range(0, 5).Select(i => managers.GetChild(i).name));
			Assert.Equal(expected, LocalisationManager.Instance.CurrentLanguage);
			// The language in use is saved back as its code, so in the 'xx' case the stored value
			// becomes English_Australia's code.
			Assert.Equal(expected.ToCode(), PlayerPrefs.GetString("LanguageUsed1"));
			Assert.Equal(1, AffiliateManager.Instance.GetAffiliateCount());
			Assert.Equal("SCN_Login", SceneManager.GetActiveScene().name);
			Assert.IsType<SceneStructure>(BritetoSceneManager.Instance.GetCurrentScene());
			Assert.Equal(GameConstants.ScreenLoginNameHash, Screens.CurrentScreenHash);
			Assert.True(Screens.GetScreenCanvas().enabled);
		}

		[Fact]
		public void LoginLoadsTheGameplaySceneBehindTheLoadingScreenAndOpensItsFirstScreens()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			PlayerPrefs.SetString("LastLoggedInVersion", "1.0.9");
			Boot();
			var login = Screen(GameConstants.ScreenLoginNameHash);
			// Set after boot and before login. The test later expects the flag to be reset to
			// false once it has been used.
			GameManager.Instance.goStraightToSubscribeScreen = true;
			LogIn();
			// Checks the in-between state: the loading screen shows while the screen canvas is
			// hidden.
			StepUntil(() => Screens.LoadingScreen.IsShowing && !Screens.GetScreenCanvas().enabled, 20);
			WaitForGameplay();

			Assert.Equal("SCN_Gameplay", SceneManager.GetActiveScene().name);
			// Uses == rather than Assert.Null because a destroyed Unity object equals null only
			// through Unity's overloaded operator. The login screen went with the login scene.
			Assert.True(login == null);
			Assert.True(Screens.GetScreenCanvas().enabled);
			// Every screen listed in the SG_Gameplay group must exist under its prefab's name.
			var group = JsonUtility.FromJson<Ref>("{\"group\": \"SG_Gameplay\"}").group;
			Assert.All(group.Screens, s => Assert.NotNull(Screens.GetScreen(s.ScreenPrefab.name)));

			// What's New for a version newer than the last one logged in, opening on this version's page.
			var whatsNew = Screen(GameConstants.ScreenWhatsNewNameHash);
			Assert.True(whatsNew.Enabled);
			Assert.Equal("1.1.3", PlayerPrefs.GetString("LastLoggedInVersion"));
			// Polls until some text in the screen reads the heading for the running version.
			StepUntil(() => whatsNew.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == "What's New in 1.1.3"));

			Assert.True(Enabled(GameConstants.ScreenHorseRacingNameHash));
			Assert.Equal(ScreenManagerTormeTia.NavigationStackThread.HorseRacing, Screens.CurrentStackThread);

			// A guest who chose to subscribe lands on the subscription screen, told to go straight to managing it.
			var subscriptions = Screen(GameConstants.ScreenSubscriptionManagementNameHash);
			Assert.True(subscriptions.Enabled);
			Assert.Equal(GameConstants.ScreenSubscriptionManagementNameHash, Screens.CurrentScreenHash);
			Assert.False(GameManager.Instance.goStraightToSubscribeScreen);
			StepUntil(() => subscriptions.transform.Find("Subscription/MainContent").GetComponent<CanvasGroup>().alpha == 1f);
		}

		[Fact]
		public void OverlaySideTabsAndTheBackKeyFollowTheOpenRace()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			Boot();
			LogIn();
			WaitForGameplay();
			Assert.False(Enabled(GameConstants.ScreenWhatsNewNameHash)); // no older version logged in

			var racing = (ScreenHorseRacing)Screen(GameConstants.ScreenHorseRacingNameHash);
			// Waits up to 20 steps for the meetings list to fill, then presses the race button of
			// its first meeting summary.
			StepUntil(() => racing.MeetingsView.GetComponentInChildren<UIMeetingSummaryUpdated>() != null, 20);
			racing.MeetingsView.GetComponentInChildren<UIMeetingSummaryUpdated>().GetComponentInChildren<UIMeetingSummaryRaceButtonUpdated>().GetComponent<Button>().onClick.Invoke();
			Frames(60);
			Assert.NotNull(racing.ActiveRaceData);

			// One side tab open at a time; in portrait the racing button first closes the side tabs, keeping the race.
			var tabs = ScreenSideTabs.Instance;
			// Side-tab screens are looked up by the hash of their prefab name.
			var info = (TormeTiaSideTabScreen)Screen("PF_ScreenSideMeetingInformation".ToHash());
			var calculator = (TormeTiaSideTabScreen)Screen("PF_ScreenSideBetCalculator".ToHash());
			info.ButtonEvent_ToggleScreenVisibility();
			Assert.True(tabs.Enabled && info.Enabled);
			calculator.ButtonEvent_ToggleScreenVisibility();
			Assert.True(tabs.Enabled && calculator.Enabled && !info.Enabled);
			Click("RacingButton");
			Assert.False(tabs.Enabled || calculator.Enabled);
			Assert.NotNull(racing.ActiveRaceData);
			Frames(30); // the closed panel's tabs that are not offered hide, not just stop taking clicks
			var calculatorTab = calculator.transform.Find("Tab").GetComponent<CanvasGroup>();
			// Comparing a tuple checks that the tab is both invisible and no longer catching
			// raycasts.
			Assert.Equal((0f, false), (calculatorTab.alpha, calculatorTab.blocksRaycasts));

			// The race's back item belongs to the horse-racing thread: on bet history the back key passes.
			Click("BetHistoryButton");
			Assert.True(Enabled(GameConstants.ScreenBetHistoryNameHash) && !racing.Enabled);
			// False means the back key is not handled: the only back item is on the horse-racing
			// thread, and bet history is current.
			Assert.False(Screens.NavigateBack());
			Click("RacingButton");
			Assert.True(racing.Enabled && !Enabled(GameConstants.ScreenBetHistoryNameHash));
			Assert.NotNull(racing.ActiveRaceData);

			// Back leaves the race, and the tab the meetings list does not offer closes with it.
			info.ButtonEvent_ToggleScreenVisibility();
			Assert.True(Screens.NavigateBack());
			Assert.False(tabs.Enabled || info.Enabled);
			Frames(60);
			Assert.Null(racing.ActiveRaceData);
			// With the race left, this thread has nothing more to go back to.
			Assert.False(Screens.NavigateBack());
		}

		/// <summary>
		/// Builds a bare screen with stack navigation on and its order and thread in private
		/// fields. The object name carries both, so failures are readable.
		/// </summary>
		static ALVATIAScreen StackScreen(ScreenManagerTormeTia.NavigationStackOrder order, ScreenManagerTormeTia.NavigationStackThread thread)
		{
			var screen = new GameObject(order + " " + thread).AddComponent<ALVATIAScreen>();
			Set(screen, "useStackNavigation", true);
			Set(screen, "stackNavigationOrder", order);
			Set(screen, "stackThread", thread);
			return screen;
		}

		[Fact]
		public void BackPopsTheHighestOrderFirstAndSkipsScreensOfAnotherThread()
		{
			// Only the screen manager prefab is created, with no boot, so the stack holds just the
			// three screens made here.
			UnityEngine.Object.Instantiate(JsonUtility.FromJson<Ref>("{\"prefab\": \"ScreenManagerTormeTia\"}").prefab);
			var above = StackScreen(ScreenManagerTormeTia.NavigationStackOrder.AboveSideTabs, ScreenManagerTormeTia.NavigationStackThread.HorseRacing);
			var history = StackScreen(ScreenManagerTormeTia.NavigationStackOrder.BelowSideTabs, ScreenManagerTormeTia.NavigationStackThread.BetHistory);
			var side = StackScreen(ScreenManagerTormeTia.NavigationStackOrder.SideTabs, ScreenManagerTormeTia.NavigationStackThread.None);
			Screens.CurrentStackThread = ScreenManagerTormeTia.NavigationStackThread.HorseRacing;
			above.Enable();
			history.Enable();
			side.Enable();
			// Enabled twice to check that a repeated Enable leaves a single stack entry.
			side.Enable();

			// Trace: AboveSideTabs closes first although it was enabled before the side tab, then
			// the side tab closes. History is on BetHistory, not the current HorseRacing thread,
			// so the third back returns false and leaves it open.
			Assert.True(Screens.NavigateBack());
			Assert.False(above.Enabled);
			Assert.True(Screens.NavigateBack());
			Assert.False(side.Enabled);
			Assert.False(Screens.NavigateBack());
			Assert.True(history.Enabled);

			Screens.CurrentStackThread = ScreenManagerTormeTia.NavigationStackThread.BetHistory;
			// Enabling then disabling the side tab leaves it off the stack, so the next back
			// reaches history now that its thread is current.
			side.Enable();
			side.Disable();
			Assert.True(Screens.NavigateBack());
			Assert.False(history.Enabled);
			Assert.False(Screens.NavigateBack());
		}

		[Fact]
		public void PopupHoldsTheSelectionOnItsDefaultButtonAndGivesItBack()
		{
			// Built by hand without booting. The EventSystem is needed for Select and highlighting
			// to work.
			new GameObject("Managers").AddComponent<BritetoBehaviourManager>();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			var menu = new GameObject("Menu").AddComponent<BritetoScreen>();
			var menuButton = new GameObject("MenuButton").AddComponent<Button>();
			menuButton.transform.SetParent(menu.transform);
			var popup = new GameObject("Popup").AddComponent<ScreenPopup>();
			var okButton = new GameObject("OkButton").AddComponent<Button>();
			okButton.transform.SetParent(popup.transform);
			Set(popup, "defaultButton", okButton);
			var subAnimator = new GameObject("SubAnimator").AddComponent<Animator>();
			subAnimator.transform.SetParent(popup.transform);
			Set(popup, "disableAnimatorOnDisable", true);
			Set(popup, "subAnimatorsToDisable", new List<Animator> { subAnimator });

			// The menu button holds the selection first, so the popup has something to hand back
			// on Disable.
			menuButton.Select();
			popup.Enable(true);
			Assert.True(okButton.IsHighlighted());
			// Moving the selection away while the popup is open is undone within one frame.
			menuButton.Select();
			Frames(1);
			Assert.True(okButton.IsHighlighted());
			popup.Disable(true);
			Assert.True(menuButton.IsHighlighted());
			Assert.False(subAnimator.enabled);
			popup.Enable(true); // a screen without its own animator still wakes its sub-animators
			Assert.True(subAnimator.enabled);
		}

		/// <summary>
		/// Minimal IScreen for the older ScreenManager. OtherSheet derives from Sheet, so lookups
		/// by type must tell the two apart.
		/// </summary>
		public class Sheet : UISlideBlock, IScreen { public MonoBehaviour MonoBehaviour => this; }
		public class OtherSheet : Sheet { }

		static T MakeSheet<T>() where T : UISlideBlock
		{
			var go = new GameObject(typeof(T).Name);
			// Kept inactive while components and fields are added, so Awake on activation already
			// finds content and canvasGroup set. Adding RectTransform replaces the plain
			// Transform.
			go.SetActive(false);
			var sheet = go.AddComponent<T>();
			Set(sheet, "content", go.AddComponent<RectTransform>());
			Set(sheet, "canvasGroup", go.AddComponent<CanvasGroup>());
			go.SetActive(true);
			return sheet;
		}

		[Fact]
		public void OlderScreenManagerOpensScreensByTypeAndClosesThemAsAStack()
		{
			Boot();
			var sheet = MakeSheet<Sheet>();
			var other = MakeSheet<OtherSheet>();
			// The older manager's prefab is created only after both sheets exist.
			UnityEngine.Object.Instantiate(JsonUtility.FromJson<Ref>("{\"prefab\": \"ScreenManager\"}").prefab);

			// Asking for OtherSheet must return the derived sheet, not the Sheet it extends.
			Assert.Same(other, ScreenManager.GetScreen<OtherSheet>());
			ScreenManager.OpenScreen<Sheet>();
			ScreenManager.OpenScreen<OtherSheet>();
			Assert.True(ScreenManager.IsScreenOpen<Sheet>() && ScreenManager.IsScreenOpen<OtherSheet>());
			// Closing Sheet also closes OtherSheet, which was opened after it, as a stack would.
			ScreenManager.CloseScreen<Sheet>();
			Assert.False(sheet.IsOpen || other.IsOpen);

			// Refreshing reopens OtherSheet, and CloseCurrentScreen then closes it as the top
			// screen.
			ScreenManager.RefreshScreen<OtherSheet>();
			Assert.True(other.IsOpen);
			ScreenManager.CloseCurrentScreen();
			Assert.False(other.IsOpen);
		}
	}
}
