/*
 * Converts Unix-epoch millisecond counts into UTC DateTime values; negative counts give dates
 * before 1970.
 */
using System;

namespace App
{
	internal static class UnixTime
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime ToDateTime(long milliseconds)
		{
			return Epoch.AddMilliseconds(milliseconds);
		}
	}
}
