/*
 * Lists localisation languages and declares a callback that receives the new language as a string
 * code rather than as the enum.
 */
using TMPro;
using Briteto.ContentLibrary.Compliance;
using Rewired;
using UnityEngine;
using Briteto.ContentLibrary;
using UnityEngine.Events;



namespace Briteto.ContentLibrary.LocalisationModule
{
	/// <summary>More readable.</summary>
	public enum LocalisationLanguage
	{
		Arabic,
		Chinese,



		Chinese_China,
		Chinese_Traditional,
		Chinese_Simplified,



		Danish,
		Dutch,
		English,

		
		English_Australia,
		English_UnitedKingdom,
		English_UnitedStates,



		Finnish,
		French,
		/// <summary>
		/// Aliases French (12), so French_Canada continues at 13, and converting 12 to a name may
		/// yield either French or French_France.
		/// </summary>
		French_France = French,
		French_Canada,



		German,
		Greek,
		Hebrew,
		Italian,
		Japanese,
		Korean,
		Norwegian,
		Polish,
		Portuguese,
		Portuguese_Portugal = Portuguese,
		Portuguese_Brazil,
		Russian,



		Spanish,
		Spanish_Spain = Spanish,
		Spanish_Mexico,



		Swedish,
		Turkish,
		/// <summary>
		/// Unknown (29) and System (30) follow the languages, so inserting a language before them
		/// shifts both values.
		/// </summary>
		Unknown,
		System,
	};



	public interface ILocalisationLanguageChanged
	{
		void OnLanguageChanged(string newLanguageCode);
	}
}
