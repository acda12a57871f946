using System;

namespace UsefulBase
{
	public static class TimeBase
	{
		/// <summary>
		/// The current UTC date and time, e.g. "2016-03-07 14:05:09" for ('-', ':').
		/// </summary>
		public static string GetUtcNowString(char dateSeparator, char timeSeparator)
		{
			DateTime now = DateTime.UtcNow;
			return string.Format("{0:D4}{6}{1:D2}{6}{2:D2} {3:D2}{7}{4:D2}{7}{5:D2}",
				now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, dateSeparator, timeSeparator);
		}
	}
}
