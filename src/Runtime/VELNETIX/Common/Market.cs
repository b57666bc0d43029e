namespace Briteto.VELNETIX
{
    public struct Market
    {
        // Since we're supporting both fractional and decimal, we will need these members
        public string price;
        /// <summary>
        /// Float form of the price, beside the text form.
        /// </summary>
        public float price_decimal;
    }
}
