/*
 * Sorts SubscriptionStatus values into active, expired, error and retry groups. It also maps newer
 * statuses onto older ones for clients below version 1.1.1.
 */
using System;
namespace Briteto.VELNETIX
{
	public static class SubscriptionStatusExtensions
	{
		static readonly Version MinVersionForCancelledPausedHold = new Version( 1, 1, 1 );
		public static bool IsActive( this SubscriptionStatus status )
		{
			// GracePeriod is also listed in IsExpired, so both checks are true for it.
			return status == SubscriptionStatus.ValidSubscription ||
				   status == SubscriptionStatus.GracePeriod ||
				   status == SubscriptionStatus.Cancelled;
		}

		public static bool IsExpired( this SubscriptionStatus status )
		{
			return status == SubscriptionStatus.GracePeriod ||
				   status == SubscriptionStatus.Expired ||
				   status == SubscriptionStatus.Hold ||
				   status == SubscriptionStatus.Paused;
		}

		public static bool IsError( this SubscriptionStatus status )
		{
			// This relies on enum order: UndefinedError and every value declared after it count as
			// errors.
			return status >= SubscriptionStatus.UndefinedError || status == SubscriptionStatus.Undefined;
		}

		public static bool ShouldRetryRequest( this SubscriptionStatus status )
		{
			// ServerError and every later value are treated as worth retrying.
			return status >= SubscriptionStatus.ServerError;
		}

		/// <summary>
		/// A null clientVersion is handled as an old client. For example, Paused becomes Expired
		/// for client 1.0.9 but stays Paused for client 1.1.1.
		/// </summary>
		public static SubscriptionStatus BackwardsCompatibile( this SubscriptionStatus status, Version clientVersion )
		{
			// Newer platforms are fine with this new statuses
			if( clientVersion != null && clientVersion.CompareTo( MinVersionForCancelledPausedHold ) >= 0 )
				return status;

			switch( status ) {
				case SubscriptionStatus.GracePeriod :
				case SubscriptionStatus.Cancelled :
					return SubscriptionStatus.ValidSubscription;

				case SubscriptionStatus.Paused :
				case SubscriptionStatus.Hold :
					return SubscriptionStatus.Expired;

				default :
					return status;
			}
		}
	}
}
