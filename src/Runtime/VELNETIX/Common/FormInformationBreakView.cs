/*
 * Picks one of three localisation keys for a rest period by comparing the day count with the long
 * and medium rest thresholds, and passes the count as the text argument.
 */
using UnityEngine;
using TMPro;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
	public class FormInformationBreakView : RacingView
	{
		[Header("Break View Scene Objects")]
		[SerializeField] private BritetoTextMeshProAddOn breakText = null;

		#region populate-data
		public void SetData(int breakDays)
		{
			// The long threshold is checked first, so a count that meets both thresholds gets the
			// long-rest key.
			if (breakDays >= GameConstants.DaysForRestLong)
			{
				breakText.SetText("ui_spell", new string[] { breakDays.ToString() });
			}
			else if (breakDays >= GameConstants.DaysForRestMedium)
			{
				breakText.SetText("ui_letup", new string[] { breakDays.ToString() });
			}
			else
			{
				breakText.SetText("ui_break", new string[] { breakDays.ToString() });
			}
		}
		#endregion
	}
}
