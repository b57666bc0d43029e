using System;
using System.Globalization;

namespace Briteto
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// The date and time, e.g. 5 March 2024 14:30.
		/// </summary>
		public static string ToStringReadable(this DateTime dateTime)
		{
			return dateTime.ToString("d MMMM yyyy HH:mm", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The date, e.g. 5 March 2024.
		/// </summary>
		public static string ToStringReadableDate(this DateTime dateTime)
		{
			return dateTime.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
		}
	}
}
