using System;
using System.Globalization;

namespace Assets.Scripts.Utils
{
    public static class WebUtils
    {
        /// <summary>
        /// Server time (ISO-8601 or a number) as Unix milliseconds; a number is taken as
        /// milliseconds already. Empty or unreadable text gives 0.
        /// </summary>
        public static long StringToTimestamp(string value)
        {
            long timestamp;
            DateTimeOffset date;

            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out timestamp))
            {
                return timestamp;
            }
            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
            {
                return date.ToUnixTimeMilliseconds();
            }
            return 0;
        }
    }
}
