using System;
using System.Globalization;

namespace Briteto
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// A race time as minutes, seconds and hundredths, e.g. 1:23.45, or 58.20 under a minute.
        /// </summary>
        public static string ToStringReadable(this TimeSpan timeSpan)
        {
            int minutes = (int)timeSpan.TotalMinutes;
            double seconds = timeSpan.Seconds + timeSpan.Milliseconds / 1000.0;
            return minutes > 0
                ? minutes + ":" + seconds.ToString("00.00", CultureInfo.InvariantCulture)
                : seconds.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
