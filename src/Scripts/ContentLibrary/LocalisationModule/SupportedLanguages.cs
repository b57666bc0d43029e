using UnityEngine;

namespace Briteto.ContentLibrary.LocalisationModule
{
	public class SupportedLanguages : MonoBehaviour
	{
		public LocalisationLanguage[] Languages = new LocalisationLanguage[] { LocalisationLanguage.English_UnitedStates };
	}
}
