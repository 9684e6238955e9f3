/*
 * Helpers that format durations and weekdays, compute the school year's bounds from
 * DateTime.Today, reduce a DateTime to its time of day, and pick the minimum or maximum of plain
 * or nullable dates; the short weekday name builds on the Monday-first day number.
 */
using System;

namespace CydaRio
{
	public static class DateTimeHelper
	{

		public static string OurTimeSpanToString(this TimeSpan ts)
		{
			// Truncates to whole minutes, so 125.9 minutes gives "2h 05min".
			int minutes = (int)ts.TotalMinutes;
			if (minutes <= 59)
				return $"{minutes}min";
			return $"{(minutes / 60)}h {(minutes % 60).ToString("00")}min";
		}

		public static DateTime StartOfSchoolYear()
		{
			DateTime today = DateTime.Today;
			// August onward counts as the new year: 15 Aug 2024 gives 1 Sep 2024, 10 Mar 2024
			// gives 1 Sep 2023.
			if (today.Month >= 8)
				return new DateTime(today.Year, 9, 1);
			return new DateTime(today.Year - 1, 9, 1);
		}
		public static DateTime EndOfSchoolYear()
		{
			DateTime today = DateTime.Today;
			// Uses the same August threshold as StartOfSchoolYear, so the two bound one range.
			if (today.Month >= 8)
				return new DateTime(today.Year + 1, 6, 30);
			return new DateTime(today.Year, 6, 30);
		}
		public static DateTime OnlyTime(DateTime d)
		{
			// Drops milliseconds and fixes the date at 1 Jan of year 1.
			return new DateTime(1, 1, 1, d.Hour, d.Minute, d.Second);
		}

		public static int OurDayOfWeek(this DateTime d)
		{
			// DayOfWeek numbers Sunday 0; this maps Monday 1 through Sunday 7.
			int w = (int)d.DayOfWeek;
			if (w == 0)
				w = 7;
			return w;
		}

		public static string OurDayOfWeek_ShortName(this DateTime d)
		{
			switch (OurDayOfWeek(d))
			{
				case 1: return "Pn";
				case 2: return "Wt";
				case 3: return "Śr";
				case 4: return "Czw";
				case 5: return "Pt";
				case 6: return "So";
				case 7: return "N";
			}
			return "??";
		}

		public static DateTime Min(DateTime d1, DateTime d2, params DateTime[] list)
		{
			DateTime res = d1;
			if (d2 < res)
				res = d2;
			foreach (var d in list)
			{
				if (d < res)
					res = d;
			}
			return res;
		}
		public static DateTime Max(DateTime d1, DateTime d2, params DateTime[] list)
		{
			DateTime res = d1;
			if (d2 > res)
				res = d2;
			foreach (var d in list)
			{
				if (d > res)
					res = d;
			}
			return res;
		}

		public static DateTime? Min(DateTime? d1, DateTime? d2, params DateTime?[] list)
		{
			// Nulls are skipped, giving the earliest non-null value, or null when all are null.
			DateTime? res = null;
			if (res == null && d1 != null || res != null && d1 != null && d1.Value < res.Value)
				res = d1;
			if (res == null && d2 != null || res != null && d2 != null && d2.Value < res.Value)
				res = d2;
			foreach (var d in list)
			{
				if (res == null && d != null || res != null && d != null && d.Value < res.Value)
					res = d;
			}
			return res;
		}
		public static DateTime? Max(DateTime? d1, DateTime? d2, params DateTime?[] list)
		{
			// Any null input makes res null, and it then stays null; otherwise the latest value
			// wins.
			DateTime? res = DateTime.MinValue;
			if (res != null && d1 == null || res != null && d1 != null && d1.Value > res.Value)
				res = d1;
			if (res != null && d2 == null || res != null && d2 != null && d2.Value > res.Value)
				res = d2;
			foreach (var d in list)
			{
				if (res != null && d == null || res != null && d != null && d.Value > res.Value)
					res = d;
			}
			return res;
		}
	}
}
