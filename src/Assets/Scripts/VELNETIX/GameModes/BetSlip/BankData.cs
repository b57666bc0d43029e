/*
 * Holds one betting bank's balance and counters and keeps a per-day record of how the balance
 * changed. Json.NET persists the members marked JsonProperty; the daily record has no such mark
 * and starts empty on each construction. AdjustBalance is the only method that changes the balance
 * after construction.
 */
namespace Briteto.VELNETIX
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    [Obsolete( "Replace with FantasyBooki Account - this offers to much functionalty that is not being made use of" )]
    public class BankData
    {
        #region Const Fields

        /// <summary>
        /// Sentinel id meaning no bank.
        /// </summary>
        public const int INVALID_BANK_ID = -1;

        #endregion

        #region Constructors

        public BankData(int uniqueId, string bankName, float balance, float openingBalance, DateTime openingDate, int betsMade,
                        float totalBetAmount)
        {
            BankId = uniqueId;
            BankName = bankName;

            // Starts empty, so the starting balance passed in gets no history entry.
            this.balanceHistory = new Dictionary<int, float>();

            Balance = balance;
            this.OpeningBalance = openingBalance;
            this.openingDate = openingDate;
            this.BetsMade = betsMade;
            this.TotalBetAmount = totalBetAmount;
        }

        #endregion

        #region Fields

        [JsonProperty]
        private DateTime openingDate;

        private Dictionary<int, float> balanceHistory;

        public float TopupBankAt;
        public float RestartAt;
        public float ProfileTakeoutAt;
        public float CriticalLow;
        public float BackupBank;
        public float BackupPay;
        public float StakePercent;
        public float LodgedAtTAB;

        #endregion

        #region Properties

        [JsonProperty]
        public int BankId { get; private set; }

        [JsonProperty]
        public string BankName { get; private set; }

        [JsonProperty]
        public float Balance { get; private set; }

        [JsonProperty]
        public float OpeningBalance { get; private set; }

        [JsonProperty]
        public int BetsMade { get; private set; }

        [JsonProperty]
        public float TotalBetAmount { get; private set; }

        #endregion

        #region Methods

        public void AdjustBalance(float amount)
        {
            // Every adjustment made on the same day offset lands in the same entry.
            int dateKey = this.GetDateKey();

            if (this.balanceHistory.ContainsKey(dateKey))
            {
                this.balanceHistory[dateKey] += amount;
            }
            else
            {
                // The first change on a day stores the resulting balance: a balance of 100 with an
                // amount of -20 stores 80. Later changes that day add to that entry, so it keeps
                // the latest balance for the day.
                this.balanceHistory.Add(dateKey, this.Balance + amount);
            }

            this.Balance += amount;
        }

        private int GetDateKey()
        {
            // Whole days of openingDate minus now, truncated toward zero. A bank opened 3.5 days
            // ago gives -3, so past days map to zero or negative keys.
            return (this.openingDate - DateTime.Now).Days;
        }

        #endregion
    }
}
