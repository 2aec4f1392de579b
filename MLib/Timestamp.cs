/*
 * Gives each new post, schedule and comment a Timestamp of now in milliseconds, one more than the
 * last one given when the clock has not moved, since SQL finds their rows by it.
 */
using System;
using ULib;

namespace MLib
{
    internal static class Timestamp
    {
        private static readonly object Lock = new object();
        private static long Last;

        public static long Next()
        {
            lock (Lock)
            {
                Last = Math.Max(Last + 1, Utilities.GetLongTimestamp());
                return Last;
            }
        }
    }
}
