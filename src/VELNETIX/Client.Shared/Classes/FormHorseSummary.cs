/*
 * Holds one horse's summary line: starting barrier, country, horse and jockey names, carried
 * weight, finishing position and margin.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Briteto.VELNETIX
{
    public class FormHorseSummary
    {
        public int Barrier;
        public string Country;
        public string Horse;
        public string Jockey;
        [System.Obsolete("Last required Client v0.58.0")]
        public float Weight;
        public Weight WeightCarried;
        public int Position;
        public float Margin;
    }
}
