namespace Briteto.VELNETIX
{
    /// <summary>
    /// How much of a race's result RaceResultData.GetResultsString shows
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// Every placing
        /// </summary>
        Full
    }
}
