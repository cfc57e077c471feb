/*
 * Gives a UTC clock that returns the live system time unless SetDateTime has pinned a fixed value,
 * which ResetDateTime clears.
 */
using System;

namespace UnityGardeFen
{
    class SFDateTime
    {
        private static DateTime _now = DateTime.MinValue;
        public static DateTime UtcNow
        {
            get 
            {
                // MinValue marks "not set", so pinning the clock to MinValue itself acts like a
                // reset.
                if (_now == DateTime.MinValue)
                {
                    return DateTime.UtcNow;
                }
                return _now;
            }
        }

        internal static void SetDateTime(DateTime newUtcNow)
        {
            _now = newUtcNow;
        }

        internal static void ResetDateTime()
        {
            _now = DateTime.MinValue;
        }
    }
}
