/*
 * On each language change, switches its GameObject off and back on over two frames so its
 * components rerun their disable and enable steps; the coroutine runs on LocalisationManager
 * because coroutines stop on a deactivated object.
 */
using System.Collections;
using Briteto.ContentLibrary.LocalisationModule;
using UnityEngine;

namespace Briteto.ContentLibrary.Compliance
{
	public class StackerLocalisationRefresher : MonoBehaviour
	{
		private void Awake()
		{
			Singleton<LocalisationManager>.Instance.OnLanguageChange.AddEvent(OnLanguageChange);
		}

		private void OnLanguageChange()
		{
			Singleton<LocalisationManager>.Instance.StartCoroutine(RefreshRoutine());
		}

		private IEnumerator RefreshRoutine()
		{
			yield return null;
			gameObject.SetActive(false);
			yield return null;
			gameObject.SetActive(true);
		}
	}
}
