/*
 * Formats a UTC from-to date range for display, given the current date and a culture.
 */
using System;
using System.Globalization;

namespace WorkfloPlus.Core.ViewUtilities
{
	public interface IDateTimeRangeFormatter
	{
		string FormatDateRange(
			DateTime utcFromDate,
			DateTime utcToDate,
			DateTimeOffset currentDate,
			CultureInfo cultureInfo);
	}
}
