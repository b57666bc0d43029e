namespace Briteto.VELNETIX
{
    /// <summary>
    /// Enumeration describing the bet type
    /// </summary>
    public enum BetType
    {
        /// <summary>
        /// Invalid
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// Only bet this if your horse finishes first, the bet will win
        /// </summary>
        Win,

        /// <summary>
        /// Bet this if your horse finishes first or second, the bet will win
        /// </summary>
        Place,

        /// <summary>
        /// Bet this if your horse finishes first, second or third, the bet will win
        /// </summary>
        Show,

        /// <summary>
        /// Bet this if your horse finishes first or second, the bet will win
        /// </summary>
        WinPlace,

        /// <summary>
        /// Bet this if your horse finishes first or second, the bet will win
        /// </summary>
        WinShow,

        /// <summary>
        /// Bet this if your horse finishes first, second or third, the bet will win
        /// </summary>
        WinPlaceShow,

        /// <summary>
        /// Bet this if your horses fins first or second, in any order, the bet will win
        /// </summary>
        Quinella,

        /// <summary>
        /// Bet this id your horses finish first or second, in order, the bet will win
        /// </summary>
        Exacta,

        /// <summary>
        /// Bet this id your horses finish first, second or third, in order, the bet will win
        /// </summary>
        Trifecta,

        /// <summary>
        /// Bet this id your horses finish first, second, third or forth, in order, the bet will win
        /// </summary>
        FirstFour,

		/// <summary>
		/// Number of content
		/// </summary>
		Count,

		Unknown = Invalid
    }
}
