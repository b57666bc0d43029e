/*
 * Tallies finishing placings for one stat category: counts of firsts, seconds and thirds plus a
 * running total, with the category read from JSON through a string enum converter.
 */
namespace Briteto.VELNETIX
{
    public class Stats
    {
        public int Firsts;
        public int Seconds;
        public int Thirds;
        public int Total;

        [Newtonsoft.Json.JsonProperty]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverterWithDefault))]
        public StatType Type;

        public enum StatType
        {
            Unknown,
            all,
            last_10,
            twelveMonths,
            first_up,
            second_up
        }

        public void AddPlace(int placing)
        {
            // Placings of zero or below are ignored entirely, while every positive placing counts
            // toward Total, so a placing of 5 raises only Total.
            if (placing > 0)
            {
                if (placing == 1)
                {
                    ++Firsts;
                }
                else if (placing == 2)
                {
                    ++Seconds;
                }
                else if (placing == 3)
                {
                    ++Thirds;
                }
                ++Total;
            }
        }
    }
}
