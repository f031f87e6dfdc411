/*
 * Turns a span or a past timestamp into a short English phrase: Format names one rounded-up unit,
 * FormatPast picks wording from elapsed minutes, then hours, then calendar days.
 */
using System;

namespace Rennonor.Timers
{
	public sealed class TimeFormatter
	{
		#region Static utility members
		public static string Format(TimeSpan input)
		{
			if (input == TimeSpan.MaxValue) return "infinite time";
			else
			{
				string[] names = new string[] {"week", "day", "hour", "minute", "second"} ;
				double[] amounts = new double[] {input.TotalDays / 7, input.TotalDays, input.TotalHours, input.TotalMinutes, input.TotalSeconds} ;
				string result = "";
				// Takes the largest unit above one, else seconds: 90 minutes gives weeks 0.009,
				// days 0.06, hours 1.5, so Ceiling yields "2 hours"; exactly one day yields "24
				// hours".
				for (int i = 0; i < amounts.Length; i ++ ) if (amounts[i] > 1 || i == amounts.Length - 1)
				{
					int roundedAmount = Convert.ToInt32(Math.Ceiling(amounts[i]));
					result = roundedAmount.ToString("#,##0") + " " + names[i];
					if(roundedAmount != 1) result += "s";
					break;
				}
				return result;
			}
		}

		public static string FormatPast(DateTime dt)
		{
			DateTime now = DateTime.Now;
			TimeSpan interval = now - dt;
			// Counts midnights crossed rather than elapsed 24-hour periods.
			TimeSpan dateSpan = now.Date - dt.Date;
			string time = dt.ToShortTimeString();
			string fullDateTime = dt.Date.ToString("d-MMM-yy ") + time;
			string dayName = dt.ToString("dddd");
			int minutes = Convert.ToInt32(interval.TotalMinutes);
			int hours = Convert.ToInt32(interval.TotalHours);
			int days = Convert.ToInt32(dateSpan.TotalDays);
			// Future times give negative minutes and also land here.
			if (minutes < 10) return "a few minutes ago";
			else if (minutes < 60) return Plural(minutes, " minute") + " ago";
			else if (hours < 4) return Plural(hours, " hour") + " ago";
			else if (days == 0) return "today at " + time;
			else if (days == 1) return "yesterday at " + time;
			else if (days < 7) return days + " days ago (" + dayName + " " + fullDateTime + ")";
			else return fullDateTime;
		}
		private static string Plural(int n, string text)
		{
			return n + (n == 1 ? text : text + "s");
		}
		private TimeFormatter()
		{
		}

		#endregion
	}
}
