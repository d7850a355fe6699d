/*
 * Converts between DateTime and whole Unix seconds, the form the tests give sale dates, and makes
 * random non-negative 64-bit numbers.
 */
using System;

namespace PrileRel.Utils
{
    public static class Extensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ConvertToUnixTimestamp(this DateTime date)
        {
            // Local times go to UTC first and fractions are floored, e.g. 1.9 seconds past the
            // epoch gives 1.
            return (long)Math.Floor((date.ToUniversalTime() - Epoch).TotalSeconds);
        }

        public static DateTime ConvertFromUnixTimestamp(int timestamp)
        {
            return Epoch.AddSeconds(timestamp);
        }

        // a fresh random positive number: the code number of a sold line
        public static long UUID()
        {
            // Clearing the sign bit leaves a value from 0 up to long.MaxValue.
            return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue;
        }
    }
}
