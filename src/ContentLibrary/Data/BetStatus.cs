/*
 * Lists bet states as integer codes and adds extension helpers that classify a status as pending,
 * complete, paid out or refunded, and build a localisation key from it.
 */
namespace Briteto.VELNETIX
{
    /// <summary>
    /// These are the types for bets that are returned by the server
    /// This list must match what the server and MunUtilities expects, they may be incompatiable changes
    /// </summary>
    public enum BetStatus
    {
        None = -1,
        InvalidType = 0,
        Open = 1,
        Win = 2,
        Loss = 3,
        Cancelled = 4,
        RefundedToUser = 10,
        Open_RetryBetPlacement = 11,
        Creating = 12,
        Cancelling = 13,
        AccountBalanceError = 15
    }

    public static class BetStatusExtensions
    {
        public static bool IsPendingServerValidation(this BetStatus status)
        {
            return status == BetStatus.Creating || status == BetStatus.Cancelling;
        }

        public static bool IsComplete(this BetStatus betResult)
        {
            // Completion relies on numeric order: anything above Open counts, except the retry and
            // pending states, so Win (2) and AccountBalanceError (15) are complete while None (-1)
            // is not.
            return (int)betResult > (int)BetStatus.Open && betResult != BetStatus.Open_RetryBetPlacement && !betResult.IsPendingServerValidation();
        }

        public static bool IsPaidOut(this BetStatus betResult)
        {
            return (betResult == BetStatus.Win || betResult == BetStatus.Loss);
        }

        public static bool IsRefunded(this BetStatus betResult)
        {
            return betResult == BetStatus.Cancelled || betResult == BetStatus.RefundedToUser;
        }

        public static string GetLocalisedCode(this BetStatus status)
        {
            // Cancelled and RefundedToUser share one key; other statuses use the enum name, e.g.
            // Win gives "betStatus_Win".
            if (status.IsRefunded())
            {
                return "betStatus_refunded";
            }

            return "betStatus_" + status.ToString();
        }
    }
}
