namespace Briteto.VELNETIX
{
	/// <summary>
	/// Enumeration that defines the current status of an event
	/// </summary>
	public enum EventStatus
	{
		Unknown = -1,

		Pending = 0,

		UnconfirmedClosed,

		BetsClosed,

		Jumped,

		/// <summary>
		/// Results for this event have been entered, but not confimed
		/// </summary>
		QuickResults,

		/// <summary>
		/// Horse positions have been confirmed, but not dividends
		/// </summary>
		BriefResults,

		/// <summary>
		/// Results have been entered and confirmed
		/// </summary>
		Completed,

		/// <summary>
		/// Event has been abandoned
		/// </summary>
		Abandoned,

		/// <summary>
		/// Results analysis could not be definitive
		/// </summary>
		NoResults,

		/// <summary>
		/// Event marked for deletion
		/// </summary>
		EventDeleted,

		Count,

		ProgramTime = Pending,
		TraderIn = UnconfirmedClosed,
		Quick = QuickResults,
		Resulted = QuickResults,
		ProvisionalPayments = QuickResults,
		Brief = BriefResults,
		RaceFinal = BriefResults,
		Full = Completed,
		PaymentsAvailable = Completed,
		NO_PLACINGS_ABANDONED = Abandoned
	}
}
