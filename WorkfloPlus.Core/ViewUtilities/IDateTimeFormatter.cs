/*
 * Turns dates and times into display strings. Several overloads take the current date alongside a
 * UTC date, and most of them take a CultureInfo that governs the formatting.
 */
using System;
using System.Globalization;

namespace WorkfloPlus.Core.ViewUtilities
{
	public interface IDateTimeFormatter
	{
		string FormatDate(
			DateTime utcDate,
			DateTimeOffset currentDate,
			CultureInfo cultureInfo);

		string FormatDate(
			DateTime utcDate,
			string format);

		string FormatLocalDate(
			DateTime localDate,
			CultureInfo cultureInfo);

		string FormatTime(
			DateTime time,
			CultureInfo cultureInfo);

		string PartialDateShortTime(
			DateTime utcDate,
			DateTimeOffset currentDate,
			CultureInfo cultureInfo);
	}
}
