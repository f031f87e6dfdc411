/*
 * Orders two strings as text, dates or decimals for IListViewComparer; the date and number ones
 * replace text that fails to parse with a fallback value.
 */
using System;

namespace Rennonor.Forms
{
	public class TextComparer : IListViewComparer
	{
		public virtual int OnCompare(string x, string y)
		{
			return String.Compare(x, y);
		}
	}

	public class DateComparer : IListViewComparer
	{
		public virtual int OnCompare(string x, string y)
		{
			// Empty or unparseable text keeps MinValue, so it sorts before every real date.
			DateTime d0 = DateTime.MinValue;
			DateTime d1 = DateTime.MinValue;

			if (x.Length > 0)
			{
				try
				{
					d0 = DateTime.Parse(x);
				}
				catch {}
			}
			if (y.Length > 0)
			{
				try
				{
					d1 = DateTime.Parse(y);
				}
				catch {}
			}
			
			return DateTime.Compare(d0, d1);
		}
	}

	public class NumberComparer : IListViewComparer
	{
		public virtual int OnCompare(string x, string y)
		{
			// Unparseable text counts as zero, so "abc" ties with "0".
			decimal d0 = 0;
			decimal d1 = 0;

			try
			{
				d0 = decimal.Parse(x);
			}
			catch {}
			try
			{
				d1 = decimal.Parse(y);
			}
			catch {}

			return decimal.Compare(d0, d1);
		}
	}
}
