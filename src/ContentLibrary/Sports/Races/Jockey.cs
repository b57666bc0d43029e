using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
	public class Jockey
	{
		/// <summary>
		/// Full name field used when the FirstName and Surname fields are missing.
		/// </summary>
		public string Name;

		public string FirstName;
		public string Surname;

		public float AllowanceWeight;

		public string ApprenticeIndicator;

		[JsonConverter(typeof(StringEnumConverterWithDefault))]
		public Affilation Affiliation;

		public List<Stats> Statistics;

		public string GetDisplayName(bool initialFirstName = true) {
			// returns the full name field if the FirstName or Surname fields are missing.
			if (String.IsNullOrEmpty(FirstName) || String.IsNullOrEmpty(Surname)) {
				return Name;
			}

			// else to return a weirdly formatted cropped name. 
			return string.Format("{0} {1}", initialFirstName ? FirstName.Substring(0, 1) : FirstName, Surname);
		}
	}
}
