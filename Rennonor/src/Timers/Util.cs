/*
 * Truncates a timestamp to midnight on the first of its month.
 */
using System;

namespace Rennonor.Timers
{
	public class Util
	{
		private Util()
		{
		}

		public static DateTime BeginningOfMonth(DateTime timestamp)
		{
			return new DateTime(timestamp.Year, timestamp.Month, 1, 0, 0, 0, 0); 
		}
	}
}
