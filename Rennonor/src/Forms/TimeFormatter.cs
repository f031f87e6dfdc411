/*
 * Turns time spans and past moments into short English phrases. Format names a span in its largest
 * fitting unit, and FormatPast describes how long ago a moment was, moving from relative phrases
 * to calendar dates as it grows older.
 */
using System;

namespace Rennonor.Forms
{
	public sealed class TimeFormatter
	{
		private TimeFormatter() {}

		public static string Format(TimeSpan input)
		{
            if (input == TimeSpan.MaxValue)
                return "infinite time";

			string[] names = new string[] {"week", "day", "hour", "minute", "second"};
			double[] parts = new double[] {input.TotalDays/7, input.TotalDays, input.TotalHours, input.TotalMinutes, input.TotalSeconds};
		
			string s = "";
			for (int i = 0 ; i < parts.Length ; i++)
			{
				// Picks the first unit whose total exceeds one, rounding up: 90 minutes is 1.5
				// hours, shown as "2 hours"; exactly one day is not above 1, so it shows "24
				// hours".
				if (parts[i] > 1 || i == parts.Length-1)
				{
					int rounded = Convert.ToInt32(Math.Ceiling(parts[i]));
					s = rounded.ToString("#,##0") + " " + names[i];
					if (rounded != 1)
						s += "s";
					break;
				}
			}
			return s;
		}

		public static string FormatPast(DateTime dt)
		{
			DateTime now = DateTime.Now;
			TimeSpan pastSpan = now - dt;
			TimeSpan dateSpan = now.Date - dt.Date;

			string simpleTime = dt.ToShortTimeString();
            string fullDate = dt.Date.ToString("d-MMM-yy ") + simpleTime;
			string dayName = dt.ToString("dddd");

			// Convert.ToInt32 rounds to nearest, so 59.6 minutes becomes 60 and falls through to
			// "1 hour ago"; days compares calendar dates, so 23:00 yesterday seen at 05:00 gives
			// "yesterday at".
			int minutes = Convert.ToInt32(pastSpan.TotalMinutes);
			int hours = Convert.ToInt32(pastSpan.TotalHours);
			int days = Convert.ToInt32(dateSpan.TotalDays);

			if (minutes < 10)
				return "a few minutes ago";
			if (minutes < 60)
				return Plural(minutes, " minute") + " ago";
            if (hours < 4)
                return Plural(hours, " hour") + " ago";
			if (days == 0)
				return "today at " + simpleTime;
			if (days == 1)
				return "yesterday at " + simpleTime;
			if (days < 7)
                return days + " days ago (" + dayName + " " + fullDate + ")";
			return fullDate;
		}

		private static string Plural(int n, string text)
		{
			return n + (n == 1 ? text : text + "s");
		}
	}
}
