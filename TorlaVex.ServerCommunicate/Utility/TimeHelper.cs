/*
 * Converts between DateTime and Unix timestamps and measures the gap between two times.
 * dtUnix2DateTime reads seconds or milliseconds by digit count; the timestamp overloads of
 * dtTimeSpan pass through it before taking an absolute difference in a chosen unit.
 * GenerateOrderNo combines the local clock with a random suffix.
 */
using System;

namespace TorlaVex.ServerCommunicate.Utility
{
    public class TimeHelper
    {
        public static DateTime dtUnix2DateTime(long dtUnix)
        {
            // A stamp with neither 10 nor 13 digits returns DateTime.MinValue. For example,
            // 1700000000 is read as seconds and 1700000000000 as milliseconds.
            DateTime dateTime = DateTime.MinValue;
            string sLen = dtUnix.ToString();
            if (sLen.Length == 10)
            {
                // DateTimeOffset.DateTime has Unspecified kind, which ToLocalTime treats as UTC,
                // so the result is local time.
                dateTime = DateTimeOffset.FromUnixTimeSeconds(dtUnix).DateTime.ToLocalTime();
            }
            else if (sLen.Length == 13)
            {
                dateTime = DateTimeOffset.FromUnixTimeMilliseconds(dtUnix).DateTime.ToLocalTime();
            }
            return dateTime;
        }

        public static long DtDateTime2Unix(DateTime time, int len = 10)
        {
            long timeStamp = 0;
            // A Utc-kind time gets offset zero; Local or Unspecified kinds use the machine's local
            // offset. Any len other than 10 yields milliseconds.
            var ticks = new DateTimeOffset(time);
            if (len == 10)
            {
                timeStamp = (int)ticks.ToUnixTimeSeconds();
            }
            else
            {
                timeStamp = ticks.ToUnixTimeMilliseconds();
            }
            return timeStamp;
        }

        public static long DtDateTime2Unix(int len = 10)
        {
            long timeStamp = 0;
            if (len == 10)
            {
                timeStamp = (int)DateTimeOffset.Now.ToUnixTimeSeconds();
            }
            else
            {

                timeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            }
            return timeStamp;
        }

        public static long dtTimeSpan(long firUnix, long secUnix, string f = "M")
        {
            DateTime firTime = dtUnix2DateTime(firUnix);
            DateTime secTime = dtUnix2DateTime(secUnix);
            return dtTimeSpan(firTime, secTime, f);
        }

        public static long dtTimeSpan(long dtUnix, DateTime secTime, string f = "M")
        {
            return dtTimeSpan(dtUnix2DateTime(dtUnix), secTime, f);
        }

        public static long dtTimeSpan(DateTime firTime, DateTime secTime, string f = "M")
        {
            TimeSpan firTimeSpan = new TimeSpan(firTime.Ticks);
            TimeSpan secTimeSpan = new TimeSpan(secTime.Ticks);

            // Duration makes the span absolute, so the argument order does not matter.
            TimeSpan subtract_dt = firTimeSpan.Subtract(secTimeSpan).Duration();
            var tt = 0.0;
            // The unit letter is case-insensitive; unknown letters fall back to minutes.
            switch (f.ToUpper())
            {
                case "D":
                    tt = subtract_dt.TotalDays;
                    break;
                case "M":
                    tt = subtract_dt.TotalMinutes;
                    break;
                case "H":
                    tt = subtract_dt.TotalHours;
                    break;
                case "S":
                    tt = subtract_dt.TotalSeconds;
                    break;
                default:
                    tt = subtract_dt.TotalMinutes;
                    break;
            }
            // Convert.ToInt64 rounds halves to even. For example, 90 seconds under M is 1.5
            // minutes and returns 2.
            return Convert.ToInt64(tt);
        }

        /// <summary>
        /// 生成唯一订单号
        /// </summary>
        /// <returns></returns>
        public static string GenerateOrderNo()
        {
            Random random = new Random();
            // The suffix runs from 0 to 998 without padding, so the result is 15 to 17 characters
            // long.
            return string.Format("{0}{1}", DateTime.Now.ToString("yyyyMMddHHmmss"), random.Next(999));
        }

    }
}
