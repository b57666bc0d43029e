/*
 * Turns an EventStatus into localisation keys and answers lifecycle questions about it. The keys
 * come from two arrays indexed by the status's integer value. The predicates compare statuses with
 * >= and <=, so they depend on the enum listing later stages with larger values.
 */
using Briteto.ContentLibrary;


namespace Briteto.VELNETIX
{
	public static class EventStatusExtensions
	{
		#region Private Variables

		/// <summary>
		/// Position i holds the key for the status whose value is i. The short array must keep the
		/// same order and be at least as long, since only this array's length is range-checked.
		/// </summary>
		private static string[] localisedCodes = new string[]
		{
			"EventStatus_Pending",	
			"EventStatus_Jumped",
			"EventStatus_BetsClosed",
			"EventStatus_Jumped",
			"EventStatus_Quick",
			"EventStatus_Brief",
			"EventStatus_Full",
			"EventStatus_Abandoned",
			"EventStatus_NoResults",
			"EventStatus_Deleted"
		};

		/// <summary>
		/// Matches localisedCodes except for the abandoned and no-results keys, which use their
		/// short forms.
		/// </summary>
		private static string[] localisedCodesShort = new string[]
		{
			"EventStatus_Pending",	
			"EventStatus_Jumped",
			"EventStatus_BetsClosed",
			"EventStatus_Jumped",
			"EventStatus_Quick",
			"EventStatus_Brief",
			"EventStatus_Full",
			"EventStatus_Abandoned_short",
			"EventStatus_NoResults_short",
			"EventStatus_Deleted"
		};

		#endregion

		#region Data Query Methods

		public static string GetLocalisedCode(this EventStatus status, bool shortString = false)
		{
			int statusId = (int)status;
			// A status that fails the IsInRange check yields "datatype_unknown" instead of an
			// array lookup.
			if (statusId.IsInRange(0, localisedCodes.Length)) {
				return shortString ? localisedCodesShort[statusId] : localisedCodes[statusId];
			}

			return "datatype_unknown";
		}

		public static bool HasBetsPayedOut(this EventStatus status) {
			return status >= EventStatus.Brief;
		}

		public static bool IsCompleted(this EventStatus status) {
			return status >= EventStatus.Full;
		}

		public static bool IsCancelledEvent(this EventStatus status) {
			return status >= EventStatus.Abandoned;
		}

		/// <summary>
		/// With serverConfirmed false, a status at TraderIn or later already counts as jumped; with
		/// true, only Jumped or later does.
		/// </summary>
		public static bool HasJumped(this EventStatus status, bool serverConfirmed = false) {
			// If we are a client trying to display status we will trust the oddsProvider and
			// show the events status as jumped 
			return status >= EventStatus.Jumped || (!serverConfirmed && status >= EventStatus.TraderIn);
		}

		public static bool IsAwaitingResult(this EventStatus status) {
			return status >= EventStatus.TraderIn && status <= EventStatus.Full;
		}

		public static bool HasResults(this EventStatus status) {
			return status >= EventStatus.Quick && status <= EventStatus.Full;
		}

		public static bool IsClosed(this EventStatus resultStatus){
			return resultStatus >= EventStatus.BetsClosed;
		}

		#endregion
	}
}
