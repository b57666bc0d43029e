using System;
using System.Linq;
using Briteto.VELNETIX;
using RacingServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Briteto.Tests
{
	public class RacingScreensTests : EngineTest
	{
		readonly RacingServerHost server = RacingServerHost.Start();
		readonly ITestOutputHelper output;
		public RacingScreensTests(ITestOutputHelper output) { this.output = output; Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url); }
		public override void Dispose() { base.Dispose(); server.Dispose(); }

		static string Dump(Transform t, string indent = "")
		{
			string s = indent + t.name + (t.gameObject.activeSelf ? "" : " (off)") + " [" + string.Join(",", t.GetComponents<Component>().Select(c => c.GetType().Name)) + "]\n";
			foreach (Transform c in t) s += Dump(c, indent + "  ");
			return s;
		}

		static void Wait(double seconds) { var d = DateTime.UtcNow.AddSeconds(seconds); while (DateTime.UtcNow < d) { Frames(1); System.Threading.Thread.Sleep(1); } }

		[Fact]
		public void Boot()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			SceneManager.LoadScene(0);
			StepUntil(() => GameObject.Find("EmailInput") != null, 20);
			GameObject.Find("EmailInput").GetComponent<TMPro.TMP_InputField>().text = "demo@example.com";
			GameObject.Find("PasswordInput").GetComponent<TMPro.TMP_InputField>().text = "Password1";
			GameObject.Find("LoginButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			StepUntil(() => SceneGameplay.Instance != null && SceneGameplay.Instance.ScreenHorseRacing != null, 20);
			Wait(3);
			var racing = SceneGameplay.Instance.ScreenHorseRacing;
			var yesterday = DateTime.UtcNow.Date.AddDays(-1).ToString("yyyyMMdd") + "_AUS_NSW_RAN";
			var meeting = EventDataManager.Instance.GetMeetingData(yesterday);
			output.WriteLine("meeting " + meeting);
			racing.ActivateRace(meeting.Races[0].Id);
			Wait(3);
			var ev = racing.EventView;
			foreach (var name in new[]{"ButtonEvent_SetFormGridMode","ButtonEvent_SetExoticBetMode","ButtonEvent_SetAnalyseMode","ButtonEvent_SetPredictorMode"}) { output.WriteLine("== " + name); typeof(EventView).GetMethod(name).Invoke(ev, null); Wait(1); }
			output.WriteLine(Dump(racing.EventView.transform));
		}
	}
}
