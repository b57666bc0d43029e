/*
 * Maps a small fixed set of countries between an ISO 3166 numeric enum value, a localisation key
 * and two- and three-letter codes. A private static list built when the type loads holds one entry
 * per enum value, including an Unknown entry whose codes are null. The private constructor logs an
 * error when a code has the wrong length but still keeps the entry. GetCountryByCode picks the
 * alpha-2 or alpha-3 lookup by the input's length and falls back to the Unknown entry instead of
 * returning null.
 */
using System.Collections.Generic;

namespace Briteto.VELNETIX
{
    // According to ISO 3166
    // See List of ISO 3166 country codes at https://en.wikipedia.org/wiki/ISO_3166-1#Codes
    public class CountryInfo
    {
        public enum CountryEnum
        {
            Unknown = 0,
            Australia = 36,			// ISO 3166 uses 36
			Canada = 124,			// ISO 3166 uses 124
			HongKong = 344,			// ISO 3166 uses 344
			Japan = 392,			// ISO 3166 uses 392
			NewZealand = 554,		// ISO 3166 uses 554
			PuertoRico = 630,		// ISO 3166 uses 630
			Singapore = 702,		// ISO 3166 uses 702
			UnitedStatesOfAmerica = 840,	// ISO 3166 uses 840
        }

		/// <summary>
		/// Find returns the first match in this order, so the Unknown entry answers a lookup by a
		/// null code because its codes are null.
		/// </summary>
		private static List<CountryInfo> CountryInfoList = new List<CountryInfo>() {
			new CountryInfo( CountryEnum.Unknown,					"c_Unknown",		null,	null),
			new CountryInfo( CountryEnum.Australia,					"c_australia",		"AU",	"AUS" ),
			new CountryInfo( CountryEnum.Canada,					"c_canada",			"CA",	"CAN" ),
			new CountryInfo( CountryEnum.HongKong,					"c_hongkong",		"HK",	"HKG" ),
			new CountryInfo( CountryEnum.Japan,						"c_japan",			"JP",	"JPN" ),
			new CountryInfo( CountryEnum.NewZealand,				"c_newzealand",		"NZ",	"NZL" ),
			new CountryInfo( CountryEnum.PuertoRico,				"c_puertorico",		"PR",	"PUR" ),
			new CountryInfo( CountryEnum.Singapore,					"c_singapore",		"SG",	"SGP" ),
			new CountryInfo( CountryEnum.UnitedStatesOfAmerica,		"c_usa",			"US",	"USA" ),
		};

		public CountryEnum Country;
		public string CountryNameLocalisedCode;

		// ISO 3166 has a number of ways to code countries
		// This is not really used just at the moment so implemenation is partial.
		public string Alpha2Code { get; private set; }
		public string Alpha3Code { get; private set; }

		
		private CountryInfo( CountryEnum country, string countryNameLocalisationCode, string alpha2Code, string alpha3Code )
		{
			Country = country;
			CountryNameLocalisedCode = countryNameLocalisationCode;
			Alpha2Code = alpha2Code;
			Alpha3Code = alpha3Code;

			// A bad length is only logged; the country is still added and still searchable by that
			// code.
			if( Alpha2Code != null && Alpha2Code.Length != 2 ) FF7Debug.LogErrorFormat( "Country: {0} has an invalid Alpha-2 code value: {1}", country, Alpha2Code );
			if( Alpha3Code != null && Alpha3Code.Length != 3 ) FF7Debug.LogErrorFormat( "Country: {0} has an invalid Alpha-3 code value: {1}", country, Alpha3Code );
		}

		public static CountryInfo GetCountryByAlpha2( string alpha2Code )
		{
			// The comparison is case-sensitive, so "au" finds nothing and null is returned.
			return CountryInfoList.Find( country => country.Alpha2Code == alpha2Code );
		}

		public static CountryInfo GetCountryByAlpha3( string alpha3Code )
		{
			return CountryInfoList.Find( country => country.Alpha3Code == alpha3Code );
		}

		private static CountryInfo GetUnknownCountry()
		{
			return CountryInfoList.Find( country => country.Country == CountryEnum.Unknown );
		}

		public static CountryInfo GetCountryByCode( string code )
		{
			CountryInfo foundCountry = null;
			
			if( !string.IsNullOrEmpty( code ) )
			{
				// "JP" goes to the alpha-2 lookup and gives Japan, while "JPN" goes to alpha-3;
				// "JAPN" logs the length error and then also the missing-country error.
				if( 2 == code.Length ) foundCountry = GetCountryByAlpha2( code );
				else if( 3 == code.Length ) foundCountry = GetCountryByAlpha3( code );
				else FF7Debug.LogErrorFormat( "Country code is not a valid alpha-2 or alpha 3 =\"{0}\"", code );

				if( foundCountry == null ) FF7Debug.LogError( "Missing country for code: " + code );
			}

			return ( (foundCountry == null) ? GetUnknownCountry() : foundCountry );
		}
    }
}
