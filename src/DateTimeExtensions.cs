using System;

namespace ObbeNia
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 把指定的DateTime有转化成UnixEpoch时间，精确到秒
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static long EpochTime(this DateTime dateTime)
        {
            // Both DateTimeKind.Local and Unspecified values are subtracted as if they were UTC,
            // because subtraction ignores Kind. Fractions of a second are truncated; for example
            // 1970-01-01 00:00:01.9 UTC gives 1.
            return (long)(dateTime - _epoch).TotalSeconds;

        }

        /// <summary>
        ///  把指定的DateTime有转化成JS UnixEpoch时间，精确到毫秒
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static long JsEpochTime(this DateTime dateTime)
        {
            // Truncates toward zero, so times before 1970 round up.
            return (long)((dateTime - _epoch).TotalMilliseconds);
        }


        /// <summary>
        /// 把指定的javascript time 时间转换成C#的时间
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static DateTime FromJsEpochTime(this long e)
        {
            // The result has DateTimeKind.Utc; for example 1500 gives 1970-01-01 00:00:01.5 UTC.
            return _epoch.AddMilliseconds(e);
        }


    }
}
