using System;

namespace SqliteDAO.Utility
{
    /// <summary>
    /// Timestamps of the phone's databases to local time: Apple's count from 2001-01-01, Unix's
    /// from 1970-01-01, both in UTC.
    /// </summary>
    public static class CommonTool
    {
        private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 2001-01-01.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(double timeStamp)
        {
            return Epoch2001.AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>
        /// Seconds since 1970-01-01.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp1970(double timeStamp)
        {
            return Epoch1970.AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>
        /// Milliseconds since 1970-01-01.
        /// </summary>
        public static DateTime TempGetDateTimeFromTimeStamp1970(double timeStamp)
        {
            return Epoch1970.AddMilliseconds(timeStamp).ToLocalTime();
        }
    }
}
