using System;
using System.Globalization;

namespace Converters
{
	/// <summary>
	/// Numbers and dates of the dump's columns. A date is kept as the integer yyyyMMdd, so dates
	/// compare and sort as numbers; 0 means no date.
	/// </summary>
	internal static class DateConverter
	{
		/// <summary>The column's number, or 0 when it holds none (an empty or NULL value).</summary>
		internal static int ParseInt(string value) => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : 0;

		/// <summary>"2020-01-31" gives 20200131; a text that is not such a date gives 0.</summary>
		internal static int ToInt32(string date) =>
			DateTime.TryParseExact(date?.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time)
				? time.Year * 10000 + time.Month * 100 + time.Day
				: 0;

		/// <summary>20200131 gives "2020-01-31"; 0 gives "".</summary>
		internal static string IntToDate(int date) => date == 0 ? "" : $"{date / 10000:0000}-{date / 100 % 100:00}-{date % 100:00}";
	}
}
