 namespace Briteto.ContentLibrary.LocalisationModule
{
	using Application = UnityEngine.Application;
	using UnityEngine;
	using System.Text;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Globalization;
	using System.Linq;
	using UnityEngine.Events;

	public class LocalisationManager : Singleton<LocalisationManager>
	{
		/// <summary>
		/// The pattern is one capturing group, so Split keeps each matched word in its output.
		/// Joining the pieces rebuilds the text with only the words replaced.
		/// </summary>
		public static readonly Regex RegexLocalisableWord = new Regex(@"([^-\W\d({\d+}][\w-]{3,})");
		/// <summary>
		/// Also one capturing group, so Split keeps tags as their own elements and they can be
		/// appended unchanged.
		/// </summary>
		private static readonly Regex RegexRichTextTag = new Regex(@"((?><[^>""]*(?>[>""]))|(?>"">))");
		/// <summary>
		/// Get returns ids shorter than this as they are. The word pattern also needs at least four
		/// characters: one leading character plus three or more.
		/// </summary>
		public const int MinimumLocalisationIdLength = 4;

		[Header("Assets")]
		[SerializeField]
		private TextAsset localisedTextFile = null;

		private Dictionary<string, string> localisedText;
		private LocalisationLanguage[] appSupportedLanguages = null;

		private int currentLanguageIndex = 0;
		public LocalisationLanguage CurrentLanguage { get; private set; }
		public string CurrentLanguageCode { get; private set; }
		public TextAsset LocalisedTextFile
		{
			get { return localisedTextFile; }
		}

		public bool Initialised
		{
			// Becomes true once the first LoadLanguage finishes, even if the parsed table is
			// empty.
			get { return localisedText != null; }
		}
		public LocalisationLanguage[] SupportedLanguages
		{
			get { return appSupportedLanguages; }
		}
		public int CurrentSupportedLanguageIndex
		{
			get { return currentLanguageIndex; }
		}

		public bool IsLanguageSupported(string languageCode)
		{
			if (this.appSupportedLanguages == null)
				return false;

			LocalisationLanguage language = languageCode.FromCode();
			if (language == LocalisationLanguage.Unknown)
				return false;

			return this.appSupportedLanguages.Any(_ => _ == language);
		}

		/// <summary>
		/// Returns null when no instance exists. System is resolved to a concrete language before
		/// it is turned into a code.
		/// </summary>
		public static Coroutine Initialise(LocalisationLanguage defaultLanguage = LocalisationLanguage.System)
		{
			LocalisationManager _this = Instance;
			if (_this == null)
				return null;
			
			if (defaultLanguage == LocalisationLanguage.System)
				defaultLanguage = GetSystemLanguage();

			return _this.StartCoroutine(_this.LoadLanguage(defaultLanguage.ToCode()));
		}
		
		public IEnumerator LoadLanguage(string languageCode)
		{
			// Set before parsing because the job reads it. It is replaced further down when the
			// table reports a matching language.
			CurrentLanguageCode = languageCode;
			if (localisedTextFile == null)
			{
				// Loaded only once. Later language changes parse this same asset again, since
				// every language is a column of one file.
				ResourceRequest request = Resources.LoadAsync<TextAsset>("Game/Localisation/Common");
				yield return request;
				localisedTextFile = request.asset as TextAsset;
			}

			ReadStringTableThreadJob threadJob = new ReadStringTableThreadJob(localisedTextFile ? localisedTextFile.text : string.Empty, CurrentLanguageCode, GetSystemLanguage());
			threadJob.Start();
			// Parsing runs on a worker thread. The coroutine waits without blocking the main
			// thread.
			yield return StartCoroutine(threadJob.WaitFor());

			string message = threadJob.WarningMessages.ToString();
			if (!string.IsNullOrEmpty(message))
				TDebug.LogWarning(message);

			localisedText = threadJob.Dictionary;
			appSupportedLanguages = threadJob.DetectedLocalisationLanguages;
			currentLanguageIndex = threadJob.CurrentLocalisationLanguageIndex;
			// An index of -1 (no languages detected, or the chosen column's code isn't recognised)
			// falls back to the requested code.
			if (appSupportedLanguages != null && currentLanguageIndex >= 0 && currentLanguageIndex < appSupportedLanguages.Length)
			{
				CurrentLanguage = appSupportedLanguages[currentLanguageIndex];
				CurrentLanguageCode = CurrentLanguage.ToCode();
			}
			else
				CurrentLanguage = CurrentLanguageCode.FromCode();

			// Listeners are notified even when the load fell back to another language.
			TriggerOnLanguageChangedCallbacks();
			yield break;
		}
		
		public static LocalisationLanguage GetSystemLanguage()
		{
			// The culture name is tried first. Unity's systemLanguage is used only when that name
			// isn't recognised.
			LocalisationLanguage language = CultureInfo.CurrentCulture.Name.FromCode();
			if (language != LocalisationLanguage.Unknown)
				return language;
			 
			return Application.systemLanguage.ToLocalisationLanguage();
		}

#region MonoBehaviour functions
		protected override void Awake()
		{
			base.Awake();
			DontDestroy();
		}
		protected override void OnDestroy()
		{
			// The listener list is static. Only the live instance clears it, so a destroyed
			// duplicate leaves registrations intact.
			if (Instance == this)
				onLanguageChangedListeners.Clear();
			base.OnDestroy();
		}
		/// <summary>
		/// Empty overrides keep the base singleton's enable and disable behaviour from running.
		/// </summary>
		protected override void OnEnable()
		{}
		protected override void OnDisable()
		{}
#endregion

		private static string GetPlatformSpecificPrefix()
		{
			return "";
		}
		/// <summary>
		/// Keys are stored lowercase, so lookups are case-insensitive. Null, empty, short or
		/// unknown ids come back unchanged, e.g. "Go" as "Go" and "Play" looked up as "play".
		/// </summary>
		public static string Get(string id, bool usePlatformSpecific = false)
		{
			LocalisationManager _this = Instance;
			if (_this == null || !_this.Initialised || string.IsNullOrEmpty(id) || id.Length < MinimumLocalisationIdLength)
				return id;

			string modifiedID = id;
			if (usePlatformSpecific)
				modifiedID += GetPlatformSpecificPrefix();
			
			string localisation;
			if (!_this.localisedText.TryGetValue(modifiedID.ToLower(), out localisation))
			{
				if (usePlatformSpecific)
				{
					modifiedID = id;
					if (!_this.localisedText.TryGetValue(modifiedID.ToLower(), out localisation))
						return modifiedID;
				}
				else
					return modifiedID;
			}

			return localisation;
		}

		/// <summary>
		/// Gets an array of the requested strings from the LocalisationManager.
		/// </summary>
		/// <returns>Array of strings from the LocalisationManager.</returns>
		/// <param name="ids">Array of string Ids for the desired strings.</param>
		/// <param name="usePlatformSpecific">If set to <c>true</c> platform specific string id used.</param>
		public static string[] Get(string[] ids, bool usePlatformSpecific = false)
		{
			// Returns null for null ids. Otherwise it returns one entry per id, in the same order.
			if (Instance == null || ids == null)
				return null;

			int idCount = ids.Length;

			string[] strings = new string[idCount];
			for (int a = 0; a < idCount; ++a)
				strings[a] = Get(ids[a], usePlatformSpecific);

			return strings;
		}

		/// <summary>
		/// Parse the specified textblock; can be used to break up sentences and localise it.
		/// </summary>
		/// <returns>The localized textblock.</returns>
		/// <param name="textBlock">Textblock.</param>
		/// <param name="usePlatformSpecific">If set to <c>true</c> use platform specific keys when/if available.</param>
		public static string Parse(string textBlock, bool usePlatformSpecific = false)
		{
			if (Instance == null || string.IsNullOrEmpty(textBlock))
				return textBlock;

			StringBuilder stringBuilder = new StringBuilder();
			// Separators go through Get too. Any piece not in the table comes back as it was, so
			// the text survives.
			foreach (string word in RegexLocalisableWord.Split(textBlock))
				stringBuilder.Append(Get(word, usePlatformSpecific));
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Parses the localised text block that can (should) contain rich text tags. The rich text tags themselves will not be localised.
		/// </summary>
		/// <returns>The localised text block that contains rich text tags.</returns>
		/// <param name="textBlock">Localised text block that contains rich text tags.</param>
		/// <param name="usePlatformSpecific">If set to <c>true</c> use platform specific keys when/if available.</param>
		public static string ParseWithRichTextTags(string textBlock, bool usePlatformSpecific = false)
		{
			if (Instance == null || string.IsNullOrEmpty(textBlock))
				return textBlock;

			StringBuilder stringBuilder = new StringBuilder();
			foreach (string element in RegexRichTextTag.Split(textBlock))
			{
				if (!string.IsNullOrEmpty(element))
				{
					// Split output mixes tags and text, and IsMatch tells them apart.
					if (RegexRichTextTag.IsMatch(element))
						stringBuilder.Append(element);
					else
					{
						foreach (string word in RegexLocalisableWord.Split(element))
							stringBuilder.Append(Get(word, usePlatformSpecific));
					}
				}
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Format using string filters retrieved from Localisation Manager. To format does not categorise each word in textBlock as a localised word.
		/// </summary>
		/// <param name="textBlock">String to format.</param>
		/// <param name="usePlatformSpecific">If set to <c>true</c> platform specific string ids used when posible.</param>
		/// <param name="formatArgs">Format arguments.</param>
		public static string Parse(string textBlock, bool usePlatformSpecific, params string[] formatArgs)
		{
			if (Instance == null || string.IsNullOrEmpty(textBlock))
				return textBlock;

			// The format arguments are ids themselves and are localised before use. An empty
			// params array means plain appending.
			string[] args = Get(formatArgs, usePlatformSpecific);
			bool hasFormatArgs = args != null && args.Length > 0;

			StringBuilder stringBuilder = new StringBuilder();
			foreach (string word in RegexLocalisableWord.Split(textBlock))
				if (!string.IsNullOrEmpty(word))
				{
					if (hasFormatArgs)
						stringBuilder.AppendFormat(Get(word, usePlatformSpecific), args);
					else
						stringBuilder.Append(Get(word, usePlatformSpecific));
				}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Same as Parse but the textblock can contain rich text tags. The text is broken up into two categories:
		/// <p></p>
		/// Category 1: The rich text tags themselves will not be localised.
		/// <p></p>
		/// Category 2: The rest of the text will be localised.
		/// </summary>
		/// <param name="textBlock">Text block that contains rich text tags .</param>
		/// <param name="usePlatformSpecific">If set to <c>true</c> platform specific string ids used when posible.</param>
		/// <param name="formatArgs">Format arguments.</param>
		public static string ParseWithRichTextTags(string textBlock, bool usePlatformSpecific, params string[] formatArgs)
		{
			if (Instance == null || string.IsNullOrEmpty(textBlock))
				return textBlock;

			string[] args = Get(formatArgs, usePlatformSpecific);
			bool hasFormatArgs = args != null && args.Length > 0;

			StringBuilder stringBuilder = new StringBuilder();
			foreach (string element in RegexRichTextTag.Split(textBlock))
			{
				if (!string.IsNullOrEmpty(element))
				{
					if (RegexRichTextTag.IsMatch(element))
					{
						// Tags are formatted too, so placeholders inside a tag also receive the
						// arguments.
						if (hasFormatArgs)
							stringBuilder.AppendFormat(element, args);
						else
							stringBuilder.Append(element);
					}
					else
					{
						foreach (string word in RegexLocalisableWord.Split(element))
							if (!string.IsNullOrEmpty(word))
							{
								if (hasFormatArgs)
									stringBuilder.AppendFormat(Get(word, usePlatformSpecific), args);
								else
									stringBuilder.Append(Get(word, usePlatformSpecific));
							}
					}
				}
			}

			return stringBuilder.ToString();
		}

		public static bool DoesKeyExists(string id)
		{
			// Lowercased to match the stored keys. The instance must exist.
			id = id.ToLower();
			Dictionary<string, string> localisedText = Instance.localisedText;
			return localisedText != null && localisedText.ContainsKey(id);
		}

		/// <summary>
		/// Returns a list with all the string ids in the string table that are not contained in the stringIdList.
		/// </summary>
		/// <param name="stringIdList">String identifier list.</param>
		public static List<string> FindUnusedStringIds(List<string> stringIdList)
		{
			List<string> unusedStrings = new List<string>();
			// Keys are lowercase and compared exactly, so stringIdList should hold lowercase ids.
			foreach (var item in Instance.localisedText)
			{
				if (!stringIdList.Contains(item.Key))
					unusedStrings.Add(item.Key);
			}
			return unusedStrings;
		}

		/// <summary>
		/// Validates that string table contains all the string ids passed in via the stringIdList.
		/// Returns a list with all the missing string ids from the string table.
		/// </summary>
		/// <param name="stringIdList">String identifier list.</param>
		public static List<string> FindMissingStringIds(List<string> stringIdList)
		{
			List<string> missingStrings = new List<string>();
			foreach (string stringID in stringIdList)
			{
				// Ids are checked exactly as given. A mixed-case id is reported missing even
				// though Get would find it.
				if (!Instance.localisedText.ContainsKey(stringID))
					missingStrings.Add(stringID);
			}
			return missingStrings;
		}

		public static void AddLanguageChangedListener(ILocalisationLanguageChanged listener)
		{
			// A duplicate registration is ignored. The listener is still called right away when a
			// language is already loaded.
			if (!onLanguageChangedListeners.Contains(listener))
				onLanguageChangedListeners.Add(listener);

			if (LocalisationManager.Instance != null && LocalisationManager.Instance.Initialised)
				listener.OnLanguageChanged(LocalisationManager.Instance.CurrentLanguageCode);
		}

		public static void RemoveLanguageChangedListener(ILocalisationLanguageChanged listener)
		{
			onLanguageChangedListeners.Remove(listener);
		}

		public void TriggerOnLanguageChangedCallbacks()
		{
			// Count is read once after dropping null entries. Listeners added during the callbacks
			// are not called in this pass.
			onLanguageChangedListeners.RemoveAll((ILocalisationLanguageChanged listener) => listener == null);
			int listenerCount = onLanguageChangedListeners.Count;
			for (int a = 0; a < listenerCount; ++a)
				onLanguageChangedListeners[a].OnLanguageChanged(CurrentLanguageCode);

			if (OnLanguageChange != null)
				OnLanguageChange.Invoke();
		}
		/// <summary>
		/// Static so registrations made before the singleton exists are kept.
		/// </summary>
		private static List<ILocalisationLanguageChanged> onLanguageChangedListeners = new List<ILocalisationLanguageChanged>();

		public UnityEvent OnLanguageChange = new UnityEvent();

		public Coroutine ChangeLanguage(LocalisationLanguage language)
		{
			return this.ChangeLanguage(language.ToCode());
		}
		/// <summary>
		/// Every change re-parses the whole table on a worker thread.
		/// </summary>
		public Coroutine ChangeLanguage(string languageCode)
		{
			return StartCoroutine(this.LoadLanguage(languageCode));
		}
	}
}
