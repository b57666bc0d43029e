/*
 * Holds app-wide constants: version numbers, key strings, rest-day thresholds, odds colours, data
 * directory paths and screen-name hashes. The paths and hashes are static readonly fields that a
 * static constructor fills once. The paths all build on Unity's persistent data path. Each screen
 * hash comes from ToHash applied to a prefab name string. The constructor also fills the obsolete
 * race-position colour table from the StaticReferences singleton, but only when that singleton
 * exists.
 */
using System;
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.Events;

namespace Briteto.VELNETIX
{
	public class GameConstants : ScriptableObject
	{
		/// <summary>
		/// Values 0–6 line up with the indices of RacePositionColours: FIRST to OTHER take the five
		/// form-grid colours, and ERROR and DEFAULT take the two fixed greys.
		/// </summary>
		public enum RacePositionIndex
		{
			FIRST = 0,
			SECOND = 1,
			THIRD = 2,
			FOURTH = 3,
			OTHER = 4,
			ERROR = 5,
			DEFAULT = 6
		}

		/// <summary>
		/// Each member is a distinct power of two, so tabs combine bitwise, e.g. MeetingInformation
		/// | FormFilter = 1 | 4 = 5, and None (0) means no tab.
		/// </summary>
		[Flags]
		public enum SideTabFlag
		{
			None = 0,
			MeetingInformation = 1,
			BetCalculator = 2,
			FormFilter = 4,
			SpreadsheetConfiguration = 8,
			FormInformation = 0x10
		}

		public static readonly Version Version = new Version(1, 1, 3);

		public const int BundleVersionCode = 6372;

		public const string androidPackageId = "com.lormenia.alvatia";

		private const string PlatformString = "Windows";

		public const string StoreDownloadUrl = "https://www.store.example/";

		public const string Platform = "Windows";

		public const string AutoLoginName = "AutoLoginName";

		public const string AutoLoginNameGoogle = "AutoLoginNameGoogle";

		/// <summary>
		/// Plain string constants: any lookup matches on the text, not the field name.
		/// </summary>
		public const string DisclaimerSeenPrefsKey = "v3DisclaimerSeen";

		public const string ScreenLayoutPrefsKey = "ScreenUILayout";

		public const string LanguageUsed = "LanguageUsed1";

		public const string LastLoggedInVersion = "LastLoggedInVersion";

		/// <summary>
		/// Stays null unless StaticReferences existed when the static constructor ran.
		/// </summary>
		[Obsolete("Use Static References")]
		public static readonly Color[] RacePositionColours;

		/// <summary>
		/// Rest-day thresholds step by 14 days: 28, 42, 56.
		/// </summary>
		public const int DaysForRestShort = 28;

		public const int DaysForRestMedium = 42;

		public const int DaysForRestLong = 56;

		/// <summary>
		/// Channels are 0–1 floats, so 0.5 is half-intensity green here and half-intensity red
		/// below.
		/// </summary>
		public static readonly Color OddsIncreasedColor = new Color(0f, 0.5f, 0f);

		public static readonly Color OddsDecreasedColor = new Color(0.5f, 0f, 0f);

		public const string UnknownDataTypeLocalisedCode = "datatype_unknown";

		public static readonly string DirectoryPathRoot;

		public static readonly string DirectoryPathDataFiles;

		public static readonly string DirectoryPathMeetingFiles;

		public static readonly string DirectoryPathRaceFormFiles;

		public static readonly string DirectoryPathImages;

		public static readonly string DirectoryPathProfiles;

		public static readonly int ScreenAboutNameHash;

		public static readonly int ScreenBetHistoryNameHash;

		public static readonly int ScreenBetManagementNameHash;

		public static readonly int ScreenBetSlipErrorNameHash;

		public static readonly int ScreenGuestDisallowedNameHash;

		public static readonly int ScreenFormFilterNameHash;

		public static readonly int ScreenFormFilterPresets;

		public static readonly int ScreenFormInformationNameHash;

		public static readonly int ScreenHorseDetailsNameHash;

		public static readonly int ScreenHorseRacingNameHash;

		public static readonly int ScreenLoginNameHash;

		public static readonly int ScreenLoggedoutNameHash;

		public static readonly int ScreenOverlayNameHash;

		public static readonly int ScreenInGameRegionSelectorNameHash;

		public static readonly int ScreenSettingsNameHash;

		public static readonly int ScreenSideTabsNameHash;

		public static readonly int ScreenSpreadsheetConfiguration;

		public static readonly int ScreenSubscriptionManagementNameHash;

		public static readonly int ScreenUpdateAvailableNameHash;

		public static readonly int ScreenWhatsNewNameHash;

		public static readonly int ScreenLegalHash;

		public static readonly string SCENE_NAME_UPDATEDPORTRAIT;

		public const string SCREEN_NAME_RACING = "PF_ScreenHorseRacing";

		public const string SCREEN_NAME_SIDE_TABS = "PF_ScreenSideTabs";

		/// <summary>
		/// Runs once, when the type is first used. The path lines must stay in this order because
		/// each path builds on one set before it, e.g. DirectoryPathMeetingFiles becomes
		/// persistentDataPath + "/HorseRacingData/Meetings/".
		/// </summary>
		static GameConstants()
		{
			DirectoryPathRoot = Application.persistentDataPath + "/";
			DirectoryPathDataFiles = DirectoryPathRoot + "HorseRacingData/";
			DirectoryPathMeetingFiles = DirectoryPathDataFiles + "Meetings/";
			DirectoryPathRaceFormFiles = DirectoryPathDataFiles + "RaceForm/";
			DirectoryPathImages = DirectoryPathDataFiles + "Images/";
			DirectoryPathProfiles = DirectoryPathRoot + "Profiles/";
			// ScreenHorseRacingNameHash and ScreenSideTabsNameHash hash the same strings as
			// SCREEN_NAME_RACING and SCREEN_NAME_SIDE_TABS, so the name form and the hash form
			// refer to the same screens.
			ScreenAboutNameHash = "PF_ScreenAbout".ToHash();
			ScreenBetHistoryNameHash = "PF_ScreenBetHistory".ToHash();
			ScreenBetManagementNameHash = "PF_ScreenBetManagement".ToHash();
			ScreenBetSlipErrorNameHash = "PF_ScreenBetSlipError".ToHash();
			ScreenGuestDisallowedNameHash = "PF_ScreenGuestDisallowed".ToHash();
			ScreenFormFilterNameHash = "PF_ScreenSideFormFilter".ToHash();
			ScreenFormFilterPresets = "PF_ScreenFilterPresets".ToHash();
			ScreenFormInformationNameHash = "PF_ScreenSideFormInformation".ToHash();
			ScreenHorseDetailsNameHash = "PF_ScreenSideHorseOverview".ToHash();
			ScreenHorseRacingNameHash = "PF_ScreenHorseRacing".ToHash();
			ScreenLoginNameHash = "PF_ScreenLogin".ToHash();
			ScreenLoggedoutNameHash = "PF_ScreenLoggedOut".ToHash();
			ScreenOverlayNameHash = "PF_ScreenOverlay".ToHash();
			ScreenInGameRegionSelectorNameHash = "PF_ScreenInGameRegionSelector".ToHash();
			ScreenSettingsNameHash = "PF_ScreenSettings".ToHash();
			ScreenSideTabsNameHash = "PF_ScreenSideTabs".ToHash();
			ScreenSpreadsheetConfiguration = "PF_ScreenSideSpreadsheetConfiguration".ToHash();
			ScreenSubscriptionManagementNameHash = "PF_screensubscriptionmanagement".ToHash();
			ScreenUpdateAvailableNameHash = "PF_ScreenUpdateAvailable".ToHash();
			ScreenWhatsNewNameHash = "PF_ScreenWhatsNew".ToHash();
			ScreenLegalHash = "PF_ScreenLegal".ToHash();
			SCENE_NAME_UPDATEDPORTRAIT = "SCN_Gameplay";
			// The colour table depends on whether this singleton is available when GameConstants
			// is first touched. When it is, the first colour scheme must hold at least five
			// colours; otherwise indexing throws inside the static constructor, and the type fails
			// to initialise.
			StaticReferences instance = Singleton<StaticReferences>.Instance;
			if (instance != null)
			{
				RacePositionColours = new Color[7]
				{
					instance.FormGridColorSchemes[0].FormGridColors[0],
					instance.FormGridColorSchemes[0].FormGridColors[1],
					instance.FormGridColorSchemes[0].FormGridColors[2],
					instance.FormGridColorSchemes[0].FormGridColors[3],
					instance.FormGridColorSchemes[0].FormGridColors[4],
					new Color(0.39215687f, 0.39215687f, 0.39215687f),
					Color.gray
				};
			}
		}
	}
}
