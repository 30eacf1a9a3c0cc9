/*
 * Exposes two static environment readings: whether the OS major version is above 6, and the
 * current UTC time shifted by eight hours.
 */
using System;

namespace ZenveTor.Utils
{
    public class EnvironmentHelper
    {
        //是否是UWP环境
        public static bool IsUWPEnvironment
        {
            get { return Environment.OSVersion.Version.Major > 6; }
        }

        public static DateTime GetBeijingTimeNow
        {
            get { return DateTime.SpecifyKind(DateTime.UtcNow.AddHours(8), DateTimeKind.Local); }
        }


    }
}
