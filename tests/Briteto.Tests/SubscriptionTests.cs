/*
 * Drives the account screens of the booted program through pointer clicks against a local racing
 * server. It also holds direct checks of ad items, subscription status rules and client version
 * comparison. Each test gets its own server, a data path found from this source file's folder,
 * captured standard output and the Australia login region, and Dispose restores output and region.
 * Boot logs in and hands back the gameplay scene. Tests that change region pass that scene to
 * Reloaded, which waits for a different instance with upcoming races filled. Every click waits
 * until the button is interactable and then for half a second of real time. URLs the app opens are
 * checked by searching the captured output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Briteto.VELNETIX;
using RacingServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Briteto.Tests
{
	// The account screens in the booted program: subscriptions (billing never paid), premium, what's new, about and update,
	// region selector, legal and the ad stream. The player log (standard output) shows the URLs the app opens.
	public class SubscriptionTests : EngineTest
	{
		readonly RacingServerHost server = RacingServerHost.Start();
		/// <summary>
		/// Receives everything written to Console while the test runs; the OpenURL lines asserted
		/// below are read from it.
		/// </summary>
		readonly StringWriter log = new StringWriter();
		/// <summary>
		/// The original writer, kept so Dispose can put it back.
		/// </summary>
		readonly TextWriter console = Console.Out;

		public SubscriptionTests()
		{
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url);
			// Resolved from this file's folder, so it holds wherever the repository is checked
			// out.
			Environment.SetEnvironmentVariable("BRITETO_DATA_PATH", Path.GetFullPath(Path.Combine(SourceDir(), "../../src/Assets")));
			Console.SetOut(log);
			DatabaseManager.LoginRegion = DistributionRegion.Australia;
		}

		public override void Dispose()
		{
			base.Dispose();
			Console.SetOut(console);
			// Reset because one test switches to North America and the region selector changes the
			// login region.
			DatabaseManager.LoginRegion = DistributionRegion.Australia;
			server.Dispose();
		}

		/// <summary>
		/// CallerFilePath is filled in at build time with the path of the calling source file, so
		/// the result is this test folder.
		/// </summary>
		static string SourceDir([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

		/// <summary>
		/// Runs frames for a span of wall-clock time rather than a frame count, sleeping 1 ms
		/// between frames so the loop does not spin.
		/// </summary>
		static void Wait(double seconds) { var end = DateTime.UtcNow.AddSeconds(seconds); while (DateTime.UtcNow < end) { Frames(1); System.Threading.Thread.Sleep(1); } }

		/// <summary>
		/// Throws with the path instead of returning null, so a failure names the object that was
		/// not found.
		/// </summary>
		static GameObject Find(string path) => GameObject.Find(path) ?? throw new ArgumentException(path);

		/// <summary>
		/// StepUntil takes the IsInteractable method group as its condition. A pointer click goes
		/// through the button's own checks, unlike invoking onClick, and needs a current event
		/// system. The half-second wait after it lets the result settle.
		/// </summary>
		static void Click(GameObject target)
		{
			var button = target.GetComponent<Button>();
			StepUntil(button.IsInteractable);
			button.OnPointerClick(new PointerEventData(EventSystem.current));
			Wait(0.5);
		}

		static void Click(string path) => Click(Find(path));

		// The overlay's "More" drop down, then one of its buttons.
		static void More(string button)
		{
			Click("PF_ScreenOverlay/LowerButtons/MoreButton");
			Click("PF_ScreenOverlay/moreDropDown/Content/" + button);
		}

		static string Text(string path) => Find(path).GetComponent<TMPro.TMP_Text>().text;

		const string Subs = "PF_ScreenSubscriptionManagement/Subscription/";

		/// <summary>
		/// Judged by alpha rather than active state, so a screen that stays active while faded out
		/// counts as hidden.
		/// </summary>
		static bool Shown(string screen) => Find(screen).GetComponent<CanvasGroup>().alpha > 0f;

		// Logs in as the demo user through the login screen and waits for the racing screen's meetings.
		static SceneGameplay Boot()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			SceneManager.LoadScene(0);
			StepUntil(() => GameObject.Find("EmailInput") != null, 20);
			Wait(1);
			Find("EmailInput").GetComponent<TMPro.TMP_InputField>().text = "demo@example.com";
			Find("PasswordInput").GetComponent<TMPro.TMP_InputField>().text = "Password1";
			Click("LoginButton");
			// Null as the previous scene lets any loaded gameplay scene count.
			return Reloaded(null);
		}

		/// <summary>
		/// Compares against the scene passed in, so after a reload only the new instance satisfies
		/// the wait. At least one upcoming-race summary must have its data.
		/// </summary>
		static SceneGameplay Reloaded(SceneGameplay before)
		{
			StepUntil(() => SceneGameplay.Instance != null && SceneGameplay.Instance != before && SceneGameplay.Instance.IsLoaded
				&& UnityEngine.Object.FindObjectsOfType<UIUpcomingSummaryUpdated>().Any(u => u.EventData != null), 30);
			Wait(1);
			return SceneGameplay.Instance;
		}

		/// <summary>
		/// Event ids carry a country marker, which the region tests check for.
		/// </summary>
		static string[] UpcomingRaces() => UnityEngine.Object.FindObjectsOfType<UIUpcomingSummaryUpdated>().Select(u => u.EventData.Id.EventId).ToArray();

		// The race buttons of the meetings list whose meeting is premium (from today on at the track).
		static UIMeetingSummaryRaceButtonUpdated[] PremiumRaces() => UnityEngine.Object.FindObjectsOfType<UIMeetingSummaryRaceButtonUpdated>()
			.Where(b => b.GetComponentInParent<UIMeetingSummaryUpdated>()?.MeetingData?.IsPremiumMeeting() == true).ToArray();

		[Fact]
		public void SubscriptionScreenShowsEachRegionAPurchaseEndsUnpaidAndARegionChangeReloadsGameplay()
		{
			var gameplay = Boot();
			More("SubscriptionButton");
			// Waits until both region panels have been built.
			StepUntil(() => Find("PF_ScreenSubscriptionManagement/RegionContent/RegionPanels").transform.childCount == 2);
			Wait(0.5);
			var panels = Find("PF_ScreenSubscriptionManagement/RegionContent/RegionPanels").GetComponentsInChildren<RegionSubscriptionPanel>();
			Assert.Equal(new[] { RegionId.AsiaPacific, RegionId.NorthAmerica }, panels.Select(p => p.RegionId));
			// The Australia login region shows as Asia Pacific.
			Assert.Equal("Asia Pacific", Text("PF_ScreenSubscriptionManagement/RegionContent/CurrentRegionText"));
			Assert.All(panels, p => Assert.Equal("Not subscribed", p.transform.Find("StatusText").GetComponent<TMPro.TMP_Text>().text));

			// Chargebee (this build's store): the server declines the purchase, the status stays inactive.
			Click(panels[0].transform.Find("ManageButton").gameObject);
			Assert.Equal("Subscribe", Text(Subs + "MainContent/PurchaseButton/Text"));
			Click(Subs + "MainContent/PurchaseButton");
			StepUntil(() => Shown(Subs + "PurchasedContent"));
			// The purchase ends in the failed state, with no subscription recorded for the region.
			Assert.Equal("The purchase failed.\nAn unknown error occurred.", Text(Subs + "PurchasedContent/PurchasedText"));
			Assert.False(ProfileManager.Active.UserAccountDetails.IsPremiumSubscriptionActive);
			Assert.Null(ProfileManager.Active.UserAccountDetails.GetSubscription(RegionId.AsiaPacific));
			Click(Subs + "PurchasedContent/AcknowledgeButton");
			Assert.True(Shown(Subs + "MainContent"));

			// The app store path has no store in this build: it fails unpaid too, with the store's reason.
			Singleton<SubsciptionPurchaser>.Instance.BuySubscription(RegionId.AsiaPacific);
			Wait(0.5);
			// The same failure screen reports the store's own reason.
			Assert.Equal("The purchase failed.\nPurchasing is not available on this device.", Text(Subs + "PurchasedContent/PurchasedText"));
			Click(Subs + "PurchasedContent/AcknowledgeButton");
			Click(Subs + "MainContent/BackButton");

			// The region toggle gets the pointer click directly, since Click expects a Button.
			panels[1].RegionToggle.OnPointerClick(new PointerEventData(EventSystem.current));
			Wait(0.5);
			Assert.Equal("Change Region", Text("PF_ScreenSubscriptionManagement/RegionContent/ChangeRegionButton/Text"));
			Click("PF_ScreenSubscriptionManagement/RegionContent/ChangeRegionButton");
			// Passing the old scene makes Reloaded wait for its replacement.
			Reloaded(gameplay);
			Assert.Equal(RegionId.NorthAmerica, DatabaseManager.LoginRegionId);
			Assert.All(UpcomingRaces(), id => Assert.Contains("_USA_", id));
		}

		[Fact]
		public void PremiumStaysLockedForAnUnpaidUserWhileAHeldSubscriptionIsManagedInItsStore()
		{
			// The server holds the subscription on hold, dated a day back.
			server.SetSubscription("demo@example.com", "AsiaPacific", "Hold", DateTime.UtcNow.AddDays(-1));
			Boot();
			var race = PremiumRaces().First();
			Click(race.gameObject);
			var eventView = SceneGameplay.Instance.ScreenHorseRacing.EventView;
			// The label is a private field, so it is read by reflection.
			var remaining = (Component)typeof(EventView).GetField("PremiumUnlocksRemainText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(eventView);
			// Opening a premium race spends nothing: all three previews remain.
			StepUntil(() => remaining.GetComponent<TMPro.TMP_Text>().text == "3 free previews remaining");
			Wait(1);
			// The race stays locked, without entry data.
			Assert.False(race.RaceData.HasEntryData());
			Assert.False(Shown("PF_ScreenHorseRacing/EventView/Tabs/OddsTab") || Shown("PF_ScreenHorseRacing/EventView/Tabs/PredictorTab")); // hidden with the other data tabs of the locked preview
			Assert.False(ProfileManager.Active.UserAccountDetails.IsPremiumSubscriptionActive);

			More("SubscriptionButton");
			StepUntil(() => Find("PF_ScreenSubscriptionManagement/RegionContent/RegionPanels").transform.childCount == 2);
			Wait(0.5);
			var asiaPacific = Find("PF_ScreenSubscriptionManagement/RegionContent/RegionPanels").GetComponentsInChildren<RegionSubscriptionPanel>()[0];
			Assert.Equal("On hold", asiaPacific.transform.Find("StatusText").GetComponent<TMPro.TMP_Text>().text);
			Click(asiaPacific.transform.Find("ManageButton").gameObject);
			Assert.Equal("Manage Subscription", Text(Subs + "MainContent/PurchaseButton/Text"));
			Click(Subs + "MainContent/PurchaseButton");
			// The held subscription's manage button sends the user to the store's subscription
			// page instead of buying.
			Assert.Contains("OpenURL: https://apps.apple.com/account/subscriptions", log.ToString());
			Assert.True(Shown("PF_ScreenSubscriptionManagement/RegionContent"));

			// One frame lets the popup start before Open is called.
			var popup = UnityEngine.Object.Instantiate(Prefab("PF_ScreenPremiumSubscriptionPopup")).GetComponent<ScreenPremiumSubscriptionPopup>();
			Frames(1);
			popup.Open();
			Click(popup.transform.Find("Content/SubscribeButton").gameObject);
			// The signup URL carries the account's FcgId as its reference and the email with its
			// at sign escaped.
			Assert.Contains("OpenURL: https://billing.example/subscribe/SIGNUP_PAGE_ID/?reference=" + ProfileManager.Active.UserAccountDetails.FcgId + "&email=demo%40example.com", log.ToString());
			Assert.False(popup.IsOpen);
		}

		[Fact]
		public void EachPreviewUnlockSpendsOneOfTheThreeFreePreviewsAndWithNoneLeftUnlockLeadsToSubscribing()
		{
			DatabaseManager.LoginRegion = DistributionRegion.NorthAmerica; // its meetings of today and tomorrow are premium at any hour
			Boot();
			// Four races: three to spend the free previews and one with none left.
			var races = PremiumRaces().Take(4).ToArray();
			var remaining = (Component)typeof(EventView).GetField("PremiumUnlocksRemainText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SceneGameplay.Instance.ScreenHorseRacing.EventView);
			// The loop counts previews left from 3 to 0 and opens race 3 - left, so left 3 opens
			// race 0 and left 0 opens race 3. The lambdas capture the one loop variable, which
			// holds because StepUntil finishes before it changes. With left 0, the unlock brings
			// no data and opens subscribing instead.
			for (int left = 3; left >= 0; left--)
			{
				if (left < 3)
					Click("PF_ScreenHorseRacing/BackToMeetingsButton");
				Click(races[3 - left].gameObject);
				StepUntil(() => remaining.GetComponent<TMPro.TMP_Text>().text == left + " free previews remaining");
				Assert.False(races[3 - left].RaceData.HasEntryData());
				Click("PF_ScreenHorseRacing/EventView/Premium/PremiumUnlockButton");
				if (left > 0)
					StepUntil(() => races[3 - left].RaceData.HasEntryData());
			}
			// The last unlock, with no previews left, leads to the subscription screen.
			StepUntil(() => Shown(Subs + "MainContent"));
			Assert.Equal("Subscribe", Text(Subs + "MainContent/PurchaseButton/Text"));
			Assert.False(races[3].RaceData.HasEntryData());
		}

		// A prefab of src/Assets/Data by name, as a serialized reference names it.
		[Serializable] public class Ref { public GameObject prefab; }
		/// <summary>
		/// The name goes into the JSON unescaped, so it must not contain quotes or backslashes.
		/// </summary>
		static GameObject Prefab(string name) => JsonUtility.FromJson<Ref>("{\"prefab\": \"" + name + "\"}").prefab;

		[Fact]
		public void WhatsNewPagesThisPlatformsFeaturesFromTheCurrentVersionAfterAnOlderOneAndStoresTheVersion()
		{
			PlayerPrefs.SetString("LastLoggedInVersion", "1.0.0");
			Boot();
			Assert.True(Shown("PF_ScreenWhatsNew"));
			// Login stores the running version as the last one logged in.
			Assert.Equal("1.1.3", PlayerPrefs.GetString("LastLoggedInVersion"));
			Button Nav(string name) => Find("PF_ScreenWhatsNew/" + name).GetComponent<Button>();
			// Waits until either navigation button is interactable before reading, then joins the
			// page number and both feature titles.
			string Page()
			{
				StepUntil(() => Nav("PreviousButton").interactable || Nav("NextButton").interactable);
				return Text("PF_ScreenWhatsNew/PageText") + " " + Text("PF_ScreenWhatsNew/Panels/FeaturePanel1/Slide/TitleText") + " " + Text("PF_ScreenWhatsNew/Panels/FeaturePanel2/Slide/TitleText");
			}
			// Opens on the running version's page, page 2 of 3.
			Assert.Equal("2/3 Premium Regions Filter Presets", Page());
			Assert.Equal("What's New in 1.1.3", Text("PF_ScreenWhatsNew/TitleText"));

			// The Android-only feature is left out; the last page's second panel has nothing and stays slid out.
			Click("PF_ScreenWhatsNew/NextButton");
			Assert.StartsWith("3/3 Spreadsheet View", Page());
			// An anchorMin.x of 1 leaves the empty second panel slid off to the right.
			Assert.Equal(1f, Find("PF_ScreenWhatsNew/Panels/FeaturePanel2/Slide").GetComponent<RectTransform>().anchorMin.x);
			Assert.False(Nav("NextButton").interactable);
			Click("PF_ScreenWhatsNew/PreviousButton");
			Page();
			Click("PF_ScreenWhatsNew/PreviousButton");
			Assert.StartsWith("1/3 Bet Calculator", Page());
			// The title follows the version of the page shown, here the first.
			Assert.Equal("What's New in 1.1.0", Text("PF_ScreenWhatsNew/TitleText"));
			Assert.False(Nav("PreviousButton").interactable);
			Click("PF_ScreenWhatsNew/CloseButton");
			Assert.False(Shown("PF_ScreenWhatsNew"));
		}

		[Fact]
		public void AboutShowsTheVersionAndTheUpdateWhichAlsoShowsItselfAndOpensTermsAndReleaseNotes()
		{
			// A latest version newer than the running 1.1.3 makes an update available.
			server.SetLatestClientVersion("1.2.0");
			Boot();
			Assert.False(Shown("PF_ScreenWhatsNew"));
			Assert.True(Shown("PF_ScreenUpdateAvailable"));
			// The More button shows an update badge too.
			Assert.True(Shown("PF_ScreenOverlay/LowerButtons/MoreButton/UpdateAlert"));
			Click("PF_ScreenUpdateAvailable/GetUpdateButton");
			Assert.Contains("OpenURL: https://www.product.example/", log.ToString());
			Click("PF_ScreenUpdateAvailable/CloseButton");
			Assert.False(Shown("PF_ScreenUpdateAvailable"));

			More("AboutButton");
			Wait(0.5);
			Assert.Equal("Version 1.1.3", Text("PF_ScreenAbout/CurrentVersionText"));
			Assert.True(Shown("PF_ScreenAbout/Buttons/UpdateAvailable"));
			Assert.False(Shown("PF_ScreenAbout/Buttons/UpToDate"));
			Click("PF_ScreenAbout/Buttons/UpdateAvailable/GetUpdateButton");
			// About's update button opens a different address from the update screen's.
			Assert.Contains("OpenURL: https://www.racing-form.example/", log.ToString());
			Click("PF_ScreenAbout/Buttons/TermsButton");
			Assert.True(Shown("PF_ScreenLegal"));
			Click("PF_ScreenLegal/CloseButton");
			Assert.False(Shown("PF_ScreenLegal"));
			Click("PF_ScreenAbout/Buttons/ReleaseNotesButton");
			Wait(0.5);
			Assert.True(Shown("PF_ScreenWhatsNew"));
			// Release notes open on the running version's page, 2 of 3.
			Assert.Equal("2/3", Text("PF_ScreenWhatsNew/PageText"));
		}

		[Fact]
		public void RegionSelectorSwitchesTheUsersRegionOnTheServerAndReloadsGameplay()
		{
			var gameplay = Boot();
			// Before the change, every upcoming race is Australian.
			Assert.All(UpcomingRaces(), id => Assert.Contains("_AUS_", id));
			More("RegionButton");
			Wait(0.5);
			Assert.Equal("Asia Pacific", Text("PF_ScreenInGameRegionSelector/CurrentRegionText"));
			Click("PF_ScreenInGameRegionSelector/RegionButtons/NorthAmericaButton");
			Click("PF_ScreenInGameRegionSelector/ApplyButton");
			Reloaded(gameplay);
			Assert.Equal(RegionId.NorthAmerica, DatabaseManager.LoginRegionId);
			Assert.All(UpcomingRaces(), id => Assert.Contains("_USA_", id));
		}

		[Fact]
		public void AdStreamHidesItsBackgroundAndAnAdShowsOnlyWithinItsTimesAndLinksOnlyWithAUrl()
		{
			var stream = new GameObject("AdStream", typeof(RectTransform)).AddComponent<AdStream>();
			stream.background = new GameObject("Background");
			stream.background.transform.SetParent(stream.transform);
			Frames(1);
			// The stream hides its background after its first frame.
			Assert.False(stream.background.activeSelf);

			var parent = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
			// A parent 300 wide and a 200 by 100 sprite: an item's height follows the parent width
			// at the sprite's aspect, 300 × 100 / 200 = 150.
			parent.sizeDelta = new Vector2(300f, 0f);
			var sprite = Sprite.Create(new Texture2D(200, 100), new Rect(0f, 0f, 200f, 100f), Vector2.one * 0.5f);
			AdStreamItem Ad(AdStream.AdData data)
			{
				var go = new GameObject("Ad", typeof(RectTransform), typeof(Button), typeof(Image), typeof(LayoutElement));
				go.transform.SetParent(parent, false);
				var item = go.AddComponent<AdStreamItem>();
				// The item's button, image and layout element are private fields, assigned by
				// reflection before Initialise.
				foreach (var (field, value) in new (string, object)[] { ("button", go.GetComponent<Button>()), ("image", go.GetComponent<Image>()), ("layoutElement", go.GetComponent<LayoutElement>()) })
					typeof(AdStreamItem).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(item, value);
				item.Initialise(data, sprite);
				return item;
			}
			var now = Ad(new AdStream.AdData { AdID = 1, HasStartTime = true, StartTime = DateTime.UtcNow.AddHours(-1), HasEndTime = true, EndTime = DateTime.UtcNow.AddHours(1), url = "https://ads.example/1" });
			var later = Ad(new AdStream.AdData { AdID = 2, HasStartTime = true, StartTime = DateTime.UtcNow.AddHours(1) });
			var ended = Ad(new AdStream.AdData { AdID = 3, HasEndTime = true, EndTime = DateTime.UtcNow.AddMinutes(-1) });
			// Only the ad whose window spans the present is active. The second starts in an hour
			// and the third ended a minute ago.
			Assert.Equal(new[] { true, false, false }, new[] { now, later, ended }.Select(a => a.gameObject.activeSelf));
			Assert.True(now.GetComponent<Button>().enabled);
			// The second ad has no URL, so its button is disabled.
			Assert.False(later.GetComponent<Button>().enabled);
			Assert.Equal(150f, now.GetComponent<LayoutElement>().preferredHeight);
			now.BtnEvent_LinkClicked();
			later.BtnEvent_LinkClicked();
			// Both link handlers are called, but only the ad with a URL writes an OpenURL line.
			Assert.Single(log.ToString().Split('\n'), l => l.StartsWith("OpenURL: "));
		}

		[Fact]
		public void SubscriptionStatusesSortIntoActiveExpiredErrorAndRetryAndOldClientsGetTheOlderStatuses()
		{
			var all = (SubscriptionStatus[])Enum.GetValues(typeof(SubscriptionStatus));
			// GracePeriod counts as both active and expired.
			Assert.Equal(new[] { SubscriptionStatus.ValidSubscription, SubscriptionStatus.GracePeriod, SubscriptionStatus.Cancelled }, all.Where(s => s.IsActive()));
			Assert.Equal(new[] { SubscriptionStatus.GracePeriod, SubscriptionStatus.Expired, SubscriptionStatus.Paused, SubscriptionStatus.Hold }, all.Where(s => s.IsExpired()));
			Assert.Equal(new[] { SubscriptionStatus.NoSubscription, SubscriptionStatus.ValidSubscription, SubscriptionStatus.GracePeriod,
				SubscriptionStatus.Expired, SubscriptionStatus.Cancelled, SubscriptionStatus.Paused, SubscriptionStatus.Hold }, all.Where(s => !s.IsError()));
			Assert.True(SubscriptionStatus.Inactive.IsError() && SubscriptionStatus.Forbidden.IsError() && SubscriptionStatus.RecieptAlreadyValidated.IsError());
			Assert.Equal(new[] { SubscriptionStatus.ServerError }, all.Where(s => s.ShouldRetryRequest()));

			// For a client of version 1.1.0 or no version, newer statuses map to older ones:
			// Cancelled and GracePeriod become ValidSubscription and Hold becomes Expired.
			// Inactive is unchanged, and 1.1.1 already receives Paused as it is.
			var old = new Briteto.VELNETIX.Version(1, 1, 0);
			Assert.Equal(SubscriptionStatus.ValidSubscription, SubscriptionStatus.Cancelled.BackwardsCompatibile(old));
			Assert.Equal(SubscriptionStatus.ValidSubscription, SubscriptionStatus.GracePeriod.BackwardsCompatibile(null));
			Assert.Equal(SubscriptionStatus.Expired, SubscriptionStatus.Hold.BackwardsCompatibile(old));
			Assert.Equal(SubscriptionStatus.Inactive, SubscriptionStatus.Inactive.BackwardsCompatibile(old));
			Assert.Equal(SubscriptionStatus.Paused, SubscriptionStatus.Paused.BackwardsCompatibile(new Briteto.VELNETIX.Version(1, 1, 1)));
		}

		[Fact]
		public void AClientUpdateExistsOnlyForANewerLatestVersionComparedPartByPart()
		{
			// The latest version is compared with the running 1.1.3 part by part. So 1.1.10 is
			// newer, because 10 > 3, where a text compare would put it before 1.1.3. A latest
			// equal to or older than the running version gives no update, and "2.0" wins on its
			// first part.
			bool Update(string latest) => new ServerInfo("1.0.0", latest, "127.0.0.1", "").DoesClientUpdateExist();
			Assert.False(Update("1.1.3"));
			Assert.False(Update("1.1.2"));
			Assert.True(Update("1.1.10"));
			Assert.True(Update("2.0"));
		}
	}
}
