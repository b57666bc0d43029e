namespace Briteto.VELNETIX
{
    /// <summary>
    /// Possible bet status values
    /// </summary>
    public enum BetStatus
    {
        /// <summary>
        /// Unknown status value
        /// </summary>
        Unknown = -10,

        /// <summary>
        /// Bet is marked for deletion
        /// </summary>
        Delete = -5,

        /// <summary>
        /// Bet is being created
        /// </summary>
        Creating = -1,

        /// <summary>
        /// Failed to create bet
        /// </summary>
        FailedToCreate = -2,

        /// <summary>
        /// Cancelling bet
        /// </summary>
        Cancelling = -3,

        /// <summary>
        /// Failed to cancel bet
        /// </summary>
        FailedToCancel = -4,

        /// <summary>
        /// Bet is not resulted yet
        /// </summary>
        Active = 0,

        /// <summary>
        /// Bet has won
        /// </summary>
        Win,

        /// <summary>
        /// Bet has lost
        /// </summary>
        Loss,

        /// <summary>
        /// Bet was cancelled during betting period
        /// </summary>
        Cancelled,

        /// <summary>
        /// Bet was refunded 
        /// </summary>
        Refund,

        /// <summary>
        /// Bet was refunded but was abandoned by a task handler
        /// </summary>
        RefundAbandoned
    }

    public static class BetStatusExtensions
    {
        public static bool IsPendingServerValidation(this BetStatus status)
        {
            // Only the in-flight states count; FailedToCreate and FailedToCancel are not pending.
            return status == BetStatus.Creating || status == BetStatus.Cancelling;
        }

        public static bool IsComplete(this BetStatus betResult)
        {
            // Relies on numeric order: Win and every later value count as complete, and all
            // negative states do not.
            return betResult > BetStatus.Active;
        }

        public static bool IsPaidOut(this BetStatus betResult)
        {
            return (betResult == BetStatus.Win || betResult == BetStatus.Loss);
        }

        public static bool IsRefunded(this BetStatus betResult)
        {
            // Also relies on order: Cancelled, Refund, RefundAbandoned and any value appended
            // after them count.
            return betResult >= BetStatus.Cancelled;
        }

        public static string GetLocalisedCode(this BetStatus status)
        {
            // All refunded states share one key. Otherwise the enum name is used, e.g. Win gives
            // "betStatus_Win", so renaming a member changes its key.
            if (status.IsRefunded())
            {
                return "betStatus_refunded";
            }

            return "betStatus_" + status.ToString();
        }
    }
}
