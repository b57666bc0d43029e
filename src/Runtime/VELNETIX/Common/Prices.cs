namespace Briteto.VELNETIX
{
    /// <summary>
    /// All three prices are text, so arithmetic needs parsing first.
    /// </summary>
    public struct Prices
    {
        // Since we're supporting both fractional and decimal, we will need these members
        public string mid;
        public string opening;
        public string starting;
    }
}
