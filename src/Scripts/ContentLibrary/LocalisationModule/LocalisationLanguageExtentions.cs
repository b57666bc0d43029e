/*
 * Converts between LocalisationLanguage values, language codes and Unity's SystemLanguage through
 * one lookup table and one mapping from regional variants to base languages. ToCode returns the
 * first table entry for a language. FromCode matches any entry, ignoring case, and otherwise
 * retries with the part before the hyphen. ToLocalisationLanguage matches Unity's languages by
 * enum member name. GetOfficalLanguage folds regional variants into their base language.
 */
namespace Briteto.ContentLibrary.LocalisationModule
{
	using System;
	using UnityEngine;

	public static class LocalisationLanguageExtentions
	{
		// The first code of a language is its own; later ones are also read (French_France is French, so "fr" and "fr-FR" are one).
		private static readonly (LocalisationLanguage language, string code)[] LanguageCodes =
		{
			(LocalisationLanguage.Arabic, "ar"),
			(LocalisationLanguage.Chinese, "zh"),
			(LocalisationLanguage.Chinese_China, "zh-CN"),
			(LocalisationLanguage.Chinese_Traditional, "zh-Hant"),
			(LocalisationLanguage.Chinese_Simplified, "zh-Hans"),
			(LocalisationLanguage.Danish, "da"),
			(LocalisationLanguage.Dutch, "nl"),
			(LocalisationLanguage.English, "en"),
			(LocalisationLanguage.English_Australia, "en-AU"),
			(LocalisationLanguage.English_UnitedKingdom, "en-GB"),
			(LocalisationLanguage.English_UnitedStates, "en-US"),
			(LocalisationLanguage.Finnish, "fi"),
			(LocalisationLanguage.French, "fr-FR"),
			(LocalisationLanguage.French, "fr"),
			(LocalisationLanguage.French_Canada, "fr-CA"),
			(LocalisationLanguage.German, "de"),
			(LocalisationLanguage.Greek, "el"),
			(LocalisationLanguage.Hebrew, "he"),
			(LocalisationLanguage.Italian, "it"),
			(LocalisationLanguage.Japanese, "ja"),
			(LocalisationLanguage.Korean, "ko"),
			(LocalisationLanguage.Norwegian, "no"),
			(LocalisationLanguage.Polish, "pl"),
			(LocalisationLanguage.Portuguese, "pt-PT"),
			(LocalisationLanguage.Portuguese, "pt"),
			(LocalisationLanguage.Portuguese_Brazil, "pt-BR"),
			(LocalisationLanguage.Russian, "ru"),
			(LocalisationLanguage.Spanish, "es-ES"),
			(LocalisationLanguage.Spanish, "es"),
			(LocalisationLanguage.Spanish_Mexico, "es-MX"),
			(LocalisationLanguage.Swedish, "sv"),
			(LocalisationLanguage.Turkish, "tr"),
		};

		public static string ToCode(this LocalisationLanguage language)
		{
			// The table is scanned in order, so French gives "fr-FR" rather than "fr", and
			// Portuguese gives "pt-PT". A language missing from the table gives an empty string.
			foreach (var entry in LanguageCodes)
				if (entry.language == language)
					return entry.code;
			return string.Empty;
		}

		/// <summary>The language of a code such as "en-US"; a region the table lacks falls back to its language ("en-NZ" is English).</summary>
		public static LocalisationLanguage FromCode(this string code)
		{
			if (string.IsNullOrEmpty(code))
				return LocalisationLanguage.Unknown;

			// Only surrounding whitespace is removed; an underscore is not a separator, so "en_US"
			// matches no entry and has no hyphen to fall back on.
			code = code.Trim();
			foreach (var entry in LanguageCodes)
				if (string.Equals(entry.code, code, StringComparison.OrdinalIgnoreCase))
					return entry.language;

			int regionStart = code.IndexOf('-');
			// Retries with the prefix: "pt-AO" misses the table, so "pt" is looked up and gives
			// Portuguese. No hyphen, or a hyphen at index 0, gives Unknown. The prefix has no
			// hyphen, so the retry happens at most once.
			return regionStart > 0 ? code.Substring(0, regionStart).FromCode() : LocalisationLanguage.Unknown;
		}

		public static LocalisationLanguage ToLocalisationLanguage(this SystemLanguage systemLanguage)
		{
			switch (systemLanguage)
			{
				// Unity's Chinese members are named differently from the LocalisationLanguage
				// ones, so they are mapped by hand before the name lookup.
				case SystemLanguage.ChineseSimplified:
					return LocalisationLanguage.Chinese_Simplified;
				case SystemLanguage.ChineseTraditional:
					return LocalisationLanguage.Chinese_Traditional;
			}

			LocalisationLanguage language;
			// All other languages match only when both enums have a member with the same name,
			// e.g. German to German; any other name gives Unknown.
			return Enum.TryParse(systemLanguage.ToString(), out language) ? language : LocalisationLanguage.Unknown;
		}

		/// <summary>The language a regional language belongs to (English for English_Australia); other languages are their own.</summary>
		public static LocalisationLanguage GetOfficalLanguage(LocalisationLanguage language)
		{
			switch (language)
			{
				case LocalisationLanguage.Chinese_China:
				case LocalisationLanguage.Chinese_Traditional:
				case LocalisationLanguage.Chinese_Simplified:
					return LocalisationLanguage.Chinese;
				case LocalisationLanguage.English_Australia:
				case LocalisationLanguage.English_UnitedKingdom:
				case LocalisationLanguage.English_UnitedStates:
					return LocalisationLanguage.English;
				case LocalisationLanguage.French_Canada:
					return LocalisationLanguage.French;
				case LocalisationLanguage.Portuguese_Brazil:
					return LocalisationLanguage.Portuguese;
				case LocalisationLanguage.Spanish_Mexico:
					return LocalisationLanguage.Spanish;
			}
			// A language with no regional parent, Unknown included, maps to itself.
			return language;
		}
	}
}
