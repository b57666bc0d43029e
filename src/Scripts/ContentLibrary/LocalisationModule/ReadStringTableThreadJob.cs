 /*
  * Parses a CSV string table on a worker thread into a dictionary from lowercase id to text for
  * one language column. The first line is a header whose cells from column 1 onward name
  * languages. GetLanguages picks the column to read and collects the distinct recognised
  * languages, then ThreadFunction reads each later row's first cell as the id and the chosen
  * column's cell as its text. Results and accumulated warnings are exposed through public
  * properties.
  */
 namespace Briteto.ContentLibrary.LocalisationModule
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Text;
	using System.Linq;

	public class ReadStringTableThreadJob : ThreadedJob
	{
		/// <summary>
		/// Collects newline-terminated warnings from parsing; it is never cleared, so it holds
		/// every warning from one run.
		/// </summary>
		public StringBuilder WarningMessages = new StringBuilder();

		/// <summary>
		/// Matches the -1 that IndexOf returns for not found, so the same sentinel serves column
		/// and list lookups.
		/// </summary>
		private const int InvalidLanguageColumnIndex = -1;

		private string csvText;
		private string languageCode;
		private LocalisationLanguage systemLanguage;

		public LocalisationLanguage[] DetectedLocalisationLanguages { get; private set; }
		public int CurrentLocalisationLanguageIndex { get; private set; }
		/// <summary>
		/// Created in the constructor, so it is non-null, though maybe empty, even when parsing
		/// stops early.
		/// </summary>
		public Dictionary<string, string> Dictionary { get; private set; }
		
		public ReadStringTableThreadJob(string csvText, string languageCode, LocalisationLanguage systemLanguage)
		{
			this.csvText = csvText;
			this.languageCode = languageCode;
			this.systemLanguage = systemLanguage;
			Dictionary = new Dictionary<string, string>();
		}

		// format a row in a CSV from being a comma seperated string
		// valid : " one,"two Il con""quistador, Mexican Army",four"five six ",,seven eight nine,ten "
		// result: '["", "one", ""two Il con""quistador, Mexican Army", "four"five six ", "", "seven eight nine", "ten "]' 
		private static readonly Regex CSVLineRegex = new Regex(@"(?m)^[^""\r\n]*(?:(?:""[^""]*"")+[^""\r\n]*)*", RegexOptions.Compiled);
		/// <summary>
		/// Each match is one cell: an empty cell just before a comma, a quoted cell allowing
		/// doubled quotes, or an unquoted run. Any trailing comma is consumed.
		/// </summary>
		private static readonly Regex CSVCellRegex = new Regex("(((?<x>(?=[,]+))|\"(?<x>([^\"]|\"\")+)\"|(?<x>[^,\\r\\n]+)),?)", RegexOptions.Compiled);
		private static IEnumerable<string> SplitCSVFileIntoLines(string csvText)
		{
			return CSVLineRegex.Matches(csvText).Cast<Match>().Select(match => match.Groups[0].Value);
		}
		private static IEnumerable<string> SplitCSVLine(string line)
		{
			// Collapses doubled quotes, so the quoted cell "a""b" yields a"b.
			return CSVCellRegex.Matches(line).Cast<Match>().Select(match => match.Groups["x"].Value.Replace("\"\"", "\""));
		}

		/// <summary>
		/// Returns the distinct recognised languages in header order, or null if there are none.
		/// The out index is a row column, not an index into the returned array.
		/// </summary>
		private LocalisationLanguage[] GetLanguages(ref string[] row, string defaultLangaugeCode, LocalisationLanguage systemLanguage, out int selectedLanguageColumnIndex)
		{
			List<LocalisationLanguage> detectedLangauges = new List<LocalisationLanguage>();
			int rowCellCount = row.Length;
			selectedLanguageColumnIndex = InvalidLanguageColumnIndex;

			LocalisationLanguage defaultOffialLanguage = LocalisationLanguageExtentions.GetOfficalLanguage(defaultLangaugeCode.FromCode());
			int defaultOfficalLanguageIndex = selectedLanguageColumnIndex;

			// columns 1 - n are language columns
			for (int a = 1; a < rowCellCount; a++)
			{
				// There is no break, so if several header cells equal the code, the last one wins.
				if ( defaultLangaugeCode.Equals(row[a], StringComparison.OrdinalIgnoreCase) )
					selectedLanguageColumnIndex = a;

				LocalisationLanguage language = row[a].FromCode();
				if (language != LocalisationLanguage.Unknown)
				{
					if (!detectedLangauges.Contains(language))
					{
						// Only the first column of each language is recorded, since duplicates are
						// skipped above.
						if (language == defaultOffialLanguage)
							defaultOfficalLanguageIndex = a;
						detectedLangauges.Add(language);
					}
				}
			}
			
			if (detectedLangauges.Count == 0)
			{
				WarningMessages.Append("No valid languages have be detected in Localisation file.\n");
				return null;
			}
			
			if (selectedLanguageColumnIndex == InvalidLanguageColumnIndex)
			{
				if (defaultOfficalLanguageIndex != InvalidLanguageColumnIndex)
				{
					selectedLanguageColumnIndex = defaultOfficalLanguageIndex;
					WarningMessages.AppendFormat("Language '{0}' has not been detected in Localisation file. Defaulting to official language found ({1}).\n",
						defaultLangaugeCode,
						defaultOffialLanguage.ToCode());
				}
				else
				{
					// A position in the detected list, which only maps to a row column when every
					// language header before it is recognised and distinct.
					selectedLanguageColumnIndex = detectedLangauges.IndexOf(systemLanguage);
					if (selectedLanguageColumnIndex == InvalidLanguageColumnIndex)
					{
						selectedLanguageColumnIndex = 1;
						WarningMessages.AppendFormat("Language '{0}' has not been detected in Localisation file. Defaulting to first language found ({1}).\n",
							defaultLangaugeCode,
							detectedLangauges[0].ToCode());
					}
					else
					{
						selectedLanguageColumnIndex += 1; // Cell labels occupy index 0, so we add 1 to put it into the context of the row
						WarningMessages.AppendFormat("Language {0} is not supported. Defaulting to system language ({1}) in CSV.\n",
							defaultLangaugeCode,
							systemLanguage);
					}
				}
			}

			return detectedLangauges.ToArray();
		}

		protected override void ThreadFunction()
		{
			IEnumerator<string> lineEnumerator = SplitCSVFileIntoLines(csvText).GetEnumerator();
			if (!lineEnumerator.MoveNext())
			{
				WarningMessages.AppendFormat("No lines found for localising.", languageCode);
				DetectedLocalisationLanguages = null;
				return;
			}

			string[] row = SplitCSVLine(lineEnumerator.Current).ToArray();
			int selectedLanguageColumnIndex;
			DetectedLocalisationLanguages = GetLanguages(ref row, languageCode, systemLanguage, out selectedLanguageColumnIndex);
			if (selectedLanguageColumnIndex == InvalidLanguageColumnIndex)
			{
				DetectedLocalisationLanguages = null;
				CurrentLocalisationLanguageIndex = InvalidLanguageColumnIndex;
				return;
			}

			// The index into DetectedLocalisationLanguages of the language whose column was
			// chosen.
			CurrentLocalisationLanguageIndex = Array.IndexOf(DetectedLocalisationLanguages, row[selectedLanguageColumnIndex].FromCode());
			int rowIndex = 0;
			string word;
			while (lineEnumerator.MoveNext())
			{
				row = SplitCSVLine(lineEnumerator.Current).ToArray();
				// Counts data rows from 1, excluding the header, for the warning text.
				++rowIndex;
				// Lines that yield no cells, such as blank ones, are skipped.
				if (row.Length == 0)
					continue;
				
				// Ids are lowercased here, and lookups lowercase their keys too, so matching
				// ignores case.
				word = row[0].ToLower();
				if (!LocalisationManager.RegexLocalisableWord.IsMatch(word))
				{
					WarningMessages.AppendFormat("Localisation ID '{0}' (row {1}) doesn't meet the naming criteria: minimum of {2} characters with a-z, A-Z, 0-9, _, - characters only.\n", word, rowIndex, LocalisationManager.MinimumLocalisationIdLength);
					continue;
				}
				
				// The first row with a given id wins. A row too short to reach the chosen column
				// adds nothing and gives no warning.
				if (!Dictionary.ContainsKey(word) && selectedLanguageColumnIndex < row.Length)
					Dictionary.Add(word, row[selectedLanguageColumnIndex]);
			}
		}
	}
}
