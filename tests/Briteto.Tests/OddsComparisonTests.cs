using System;
using System.Linq;
using Briteto.Spreadsheet;
using Briteto.VELNETIX;
using RacingServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Briteto.Tests
{
	// The race view's odds comparison tab, one column per odds vendor, its favourite buttons setting the profile's vendor.
	public class OddsComparisonTests : EngineTest
	{
		/// <summary>
		/// xUnit builds a new instance per test, so every test gets its own server.
		/// </summary>
		readonly RacingServerHost server = RacingServerHost.Start();
		/// <summary>
		/// Set in the constructor so the game finds this test's server before the scene loads in
		/// the test body.
		/// </summary>
		public OddsComparisonTests() { Environment.SetEnvironmentVariable("BRITETO_SERVER_URL", server.Url); }
		public override void Dispose() { base.Dispose(); server.Dispose(); }

		/// <summary>
		/// Reads a private instance field by name; a misspelt name leaves GetField returning null
		/// and GetValue throwing.
		/// </summary>
		static T F<T>(object owner, string field) => (T)owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);

		[Fact]
		public void OddsTabShowsAColumnPerVendorMarksTheHighestAndItsFavouriteButtonSetsTheProfilesVendor()
		{
			PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
			SceneManager.LoadScene(0);
			StepUntil(() => GameObject.Find("EmailInput") != null, 20);
			GameObject.Find("EmailInput").GetComponent<TMPro.TMP_InputField>().text = "demo@example.com";
			GameObject.Find("PasswordInput").GetComponent<TMPro.TMP_InputField>().text = "Password1";
			GameObject.Find("LoginButton").GetComponent<Button>().onClick.Invoke();
			StepUntil(() => SceneGameplay.Instance?.ScreenHorseRacing != null && SceneGameplay.Instance.ScreenHorseRacing.MeetingsView.GetComponentsInChildren<UIMeetingSummaryUpdated>(true).Length == 4, 30);
			var racing = SceneGameplay.Instance.ScreenHorseRacing;
			var card = racing.MeetingsView.GetComponentsInChildren<UIMeetingSummaryUpdated>(true).Single(m => m.MeetingData.Id.MeetingId == DateTime.UtcNow.Date.AddDays(-1).ToString("yyyyMMdd") + "_AUS_NSW_RAN");
			// Button 2 opens Races[1], as the wait below expects.
			card.GetRaceButton(2).GetComponent<Button>().onClick.Invoke();
			StepUntil(() => racing.ActiveRaceData == card.MeetingData.Races[1] && racing.ActiveRaceData.Horses != null, 10);
			Frames(10);

			racing.EventView.transform.Find("Tabs/OddsTab").GetComponent<Button>().onClick.Invoke();
			var sheet = F<Spreadsheet.Spreadsheet>(racing.EventView, "oddsSpreadsheet");
			var vendors = Singleton<OddsManager>.Instance.GetVisibleOddVendors();
			Assert.True(vendors.Count > 1);
			// Waits until every row holds odds from every visible vendor, so the column checks do
			// not race the download.
			StepUntil(() => sheet.Initialised && sheet.DataSource.All(i => ((HorseOddsSpreadsheetData)i.Data).horseOdds.Count == vendors.Count), 10);
			Frames(3);

			// One header column per vendor, after the tab number and name columns.
			var headers = sheet.GetComponentsInChildren<SpreadsheetComponentElementOddsComparison>(true).Where(e => e.ItemData.CustomParameterData != null).ToArray();
			// Only vendor columns carry CustomParameterData, and they follow GetVisibleOddVendors
			// order.
			Assert.Equal(vendors.Select(v => v.Name), headers.Select(h => h.ItemData.FullName));
			// A vendor's favourite button in the header makes it the profile's first vendor.
			var other = headers.First(h => ((HorseOddsSpreadsheetData.CustomOddsParameter)h.ItemData.CustomParameterData).OddsVendorId != ProfileManager.Active.OddsVendorIdSlot1);
			int id = ((HorseOddsSpreadsheetData.CustomOddsParameter)other.ItemData.CustomParameterData).OddsVendorId;
			F<Button>(other, "favouriteButton").onClick.Invoke();
			Assert.Equal(id, ProfileManager.Active.OddsVendorIdSlot1);
			Assert.Equal(id, Singleton<OddsManager>.Instance.GetPreferedOddVendorId(PreferedOddVendor.PreferedOddVendor1));
			Assert.False(F<Button>(other, "favouriteButton").interactable);
			// So does a vendor picked from the vendor dropdown.
			var logo = sheet.transform.Find("VendorDropdown").GetComponentsInChildren<OddsVendorLogo>(true).First(l => F<OddVendor>(l, "oddVendor").Id != id);
			logo.GetComponent<Button>().onClick.Invoke();
			Assert.Equal(F<OddVendor>(logo, "oddVendor").Id, ProfileManager.Active.OddsVendorIdSlot1);
			Frames(3);

			// Odds are shown again when the vendors change (the mark follows the text shown before): in each runner's row the vendor cell with the highest win odds is marked white, the others black.
			var row = sheet.GetComponentsInChildren<SpreadsheetComponent>(true).First(c => c.ContentData is HorseOddsSpreadsheetData d && !d.scratched);
			var cells = row.ComponentElements.Where(e => e.ItemData.HiddenName == "OddsVendor").ToArray();
			var data = (HorseOddsSpreadsheetData)row.ContentData;
			float highest = data.horseOdds.Values.Max(o => o.Top1);
			Assert.Equal(vendors.Count, cells.Length);
			// Matched by the text shown, "0.00", so 4.5 counts as "4.50" and vendors equal at two
			// decimals are all white.
			Assert.All(cells, c => Assert.Equal(c.Text.TextComponent.text == highest.ToString("0.00") ? Color.white : Color.black, c.Text.TextComponent.color));
			// Without this, a row where no text matched the highest would pass with every cell
			// black.
			Assert.Contains(cells, c => c.Text.TextComponent.color == Color.white);
		}
	}
}
