using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Briteto.VELNETIX;
using RacingServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Briteto.Tests
{
	public class SubscriptionTests : EngineTest
	{
		readonly RacingServerHost server = RacingServerHost.Start();
		readonly ITestOutputHelper output;
		public SubscriptionTests(ITestOutputHelper output)
		{
			this.output = output;
			Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url);
			Environment.SetEnvironmentVariable("BRITETO_DATA_PATH", Path.GetFullPath(Path.Combine(SourceDir(), "../../src/Assets")));
		}
		static string SourceDir([CallerFilePath] string file = "") => Path.GetDirectoryName(file);
		public override void Dispose() { base.Dispose(); server.Dispose(); }

		static void Wait(double seconds) { var d = DateTime.UtcNow.AddSeconds(seconds); while (DateTime.UtcNow < d) { Frames(1); System.Threading.Thread.Sleep(1); } }

		void Boot()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			SceneManager.LoadScene(0);
			StepUntil(() => GameObject.Find("EmailInput") != null, 20);
			GameObject.Find("EmailInput").GetComponent<TMPro.TMP_InputField>().text = "demo@example.com";
			GameObject.Find("PasswordInput").GetComponent<TMPro.TMP_InputField>().text = "Password1";
			GameObject.Find("LoginButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			StepUntil(() => SceneGameplay.Instance != null && ScreenOverlay.Instance != null, 30);
			Wait(1);
		}

		static string Dump(Transform t, int d = 0)
		{
			var s = new string(' ', d * 2) + t.name + (t.GetComponent<UnityEngine.UI.Button>() != null ? " [button]" : "") + (t.GetComponent<TMPro.TMP_Text>() is TMPro.TMP_Text x && !string.IsNullOrEmpty(x.text) ? ": \"" + x.text + "\"" : "") + "\n";
			foreach (Transform c in t) if (c.gameObject.activeSelf && (c.GetComponent<CanvasGroup>() == null || c.GetComponent<CanvasGroup>().alpha > 0)) s += Dump(c, d + 1);
			return s;
		}
		static void Show(string name, StringWriter w) { var g = GameObject.Find(name); w.WriteLine(g == null ? "none " + name : (g.GetComponent<CanvasGroup>()?.alpha + " " + Dump(g.transform))); }

		static void Click(GameObject g) { g.GetComponent<UnityEngine.UI.Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)); Frames(1); }

		static T F<T>(object o, string n) => (T)o.GetType().GetField(n, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);
		static string Txt(Component c) => c.GetComponent<TMPro.TMP_Text>().text;

		[Fact]
		public void Scratch2()
		{
			var w = new StringWriter(); var old = Console.Out; Console.SetOut(w);
			try
			{
				server.SetSubscription("demo@example.com", "AsiaPacific", "Hold", DateTime.UtcNow.AddDays(-1));
				Boot(); Wait(3);
				var buttons = UnityEngine.Object.FindObjectsOfType<UIMeetingSummaryRaceButtonUpdated>();
				var tomorrow = DateTime.UtcNow.AddDays(1).ToString("yyyyMMdd");
				buttons = buttons.Where(b => b.GetComponentInParent<UIMeetingSummaryUpdated>() != null && b.RaceData.Id.EventId.StartsWith(tomorrow)).ToArray();
				var today = buttons[0];
				w.WriteLine("=== open " + today.RaceData.Id.EventId); Click(today.gameObject); Wait(3);
				var ev = SceneGameplay.Instance.ScreenHorseRacing.EventView;
				w.WriteLine("remain " + Txt(F<Component>(ev, "PremiumUnlocksRemainText")) + " unlock " + F<UnityEngine.UI.Button>(ev, "PremiumUnlockButton").interactable + " entry " + today.RaceData.HasEntryData() + " price " + Txt(F<Component>(ev, "PremiumPriceText")));
				try { ev.ButtonEvent_PremiumPreviewUnlock(); } catch (Exception e) { w.WriteLine(e.Message); } Wait(3);
				w.WriteLine("entry " + today.RaceData.HasEntryData());
				var next = buttons[1]; Click(next.gameObject); Wait(3);
				w.WriteLine("remain " + Txt(F<Component>(ev, "PremiumUnlocksRemainText")));
				w.WriteLine("=== subs"); ScreenOverlay.Instance.ButtonEvent_OpenSubscriptionManager(); Wait(2); Show("PF_ScreenSubscriptionManagement", w);
				var panels = GameObject.Find("RegionPanels").GetComponentsInChildren<RegionSubscriptionPanel>();
				Click(panels[0].transform.Find("ManageButton").gameObject); Wait(1); Show("PF_ScreenSubscriptionManagement", w);
				Click(GameObject.Find("PurchaseButton")); Wait(1); Show("PF_ScreenSubscriptionManagement", w);
				w.WriteLine("premium " + ProfileManager.Active.UserAccountDetails.IsPremiumSubscriptionActive);
			}
			finally { Console.SetOut(old); output.WriteLine(w.ToString()); }
		}

		[Fact]
		public void Scratch3()
		{
			var w = new StringWriter(); var old = Console.Out; Console.SetOut(w);
			try
			{
				server.SetLatestClientVersion("1.2.0");
				PlayerPrefs.SetString("LastLoggedInVersion", "1.0.0");
				Boot(); Wait(2);
				w.WriteLine("=== boot"); Show("PF_ScreenWhatsNew", w); Show("PF_ScreenUpdateAvailable", w); w.WriteLine("last " + PlayerPrefs.GetString("LastLoggedInVersion"));
				Click(GameObject.Find("NextButton")); Wait(1); Show("PF_ScreenWhatsNew", w);
				Click(GameObject.Find("PF_ScreenWhatsNew/PreviousButton")); Wait(1); Click(GameObject.Find("PF_ScreenWhatsNew/PreviousButton")); Wait(1); Show("PF_ScreenWhatsNew", w);
				Click(GameObject.Find("PF_ScreenWhatsNew/CloseButton")); Wait(1); Show("PF_ScreenWhatsNew", w);
				Click(GameObject.Find("PF_ScreenUpdateAvailable/GetUpdateButton")); Click(GameObject.Find("PF_ScreenUpdateAvailable/CloseButton")); Wait(1);
				w.WriteLine("=== about"); ScreenOverlay.Instance.ButtonEvent_OpenAbout(); Wait(1); Show("PF_ScreenAbout", w);
				Click(GameObject.Find("GetUpdateButton")); Click(GameObject.Find("ContactButton")); Click(GameObject.Find("TermsButton")); Wait(1); Show("PF_ScreenLegal", w);
				Click(GameObject.Find("PF_ScreenLegal/CloseButton")); Click(GameObject.Find("ReleaseNotesButton")); Wait(1); Show("PF_ScreenWhatsNew", w);
				w.WriteLine("=== popup");
				var popup = UnityEngine.Object.Instantiate(JsonUtility.FromJson<Ref>("{\"p\":\"PF_ScreenPremiumSubscriptionPopup\"}").p).GetComponent<ScreenPremiumSubscriptionPopup>();
				Frames(1); popup.Open(); Wait(0.5); w.WriteLine("open " + popup.IsOpen); Click(popup.transform.Find("Content/SubscribeButton").gameObject); Wait(0.5); w.WriteLine("open " + popup.IsOpen);
				w.WriteLine("=== region"); var scene = SceneGameplay.Instance; ScreenOverlay.Instance.ButtonEvent_OpenInGameRegionSelector(); Wait(1);
				Click(GameObject.Find("NorthAmericaButton")); Click(GameObject.Find("ApplyButton")); Wait(6); w.WriteLine("reloaded " + (scene != SceneGameplay.Instance) + " " + DatabaseManager.LoginRegionId);
				Show("PF_ScreenHorseRacing", w);
			}
			finally { Console.SetOut(old); output.WriteLine(w.ToString()); }
		}
		[Serializable] public class Ref { public GameObject p; }

		[Fact]
		public void Scratch()
		{
			var w = new StringWriter(); var old = Console.Out; Console.SetOut(w);
			try
			{
				Boot();
				ScreenOverlay.Instance.ButtonEvent_OpenSubscriptionManager(); Wait(2);
				var panels = GameObject.Find("RegionPanels").GetComponentsInChildren<RegionSubscriptionPanel>();
				Click(panels[0].transform.Find("ManageButton").gameObject); Wait(1); Show("PF_ScreenSubscriptionManagement", w);
				w.WriteLine("=== buy"); Click(GameObject.Find("PurchaseButton")); Wait(2); Show("PF_ScreenSubscriptionManagement", w);
				w.WriteLine("=== ack"); Click(GameObject.Find("AcknowledgeButton")); Wait(1); Show("PF_ScreenSubscriptionManagement", w);
				w.WriteLine("=== appstore"); Singleton<SubsciptionPurchaser>.Instance.BuySubscription(RegionId.AsiaPacific); Wait(1); Show("PF_ScreenSubscriptionManagement", w);
				Click(GameObject.Find("AcknowledgeButton")); Click(GameObject.Find("BackButton")); Wait(1);
				w.WriteLine("=== region"); var scene = SceneGameplay.Instance;
				panels[1].RegionToggle.isOn = true; Wait(0.5); Show("PF_ScreenSubscriptionManagement", w);
				Click(GameObject.Find("ChangeRegionButton")); Wait(6); w.WriteLine("reloaded " + (scene != SceneGameplay.Instance) + " " + DatabaseManager.LoginRegionId);
			}
			finally { Console.SetOut(old); output.WriteLine(w.ToString()); }
		}
	}
}
