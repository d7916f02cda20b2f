/*
 * Turns second counts and byte counts into short display text.
 */
using System;

namespace Evvinor.Plugin.DevicePodcast.Popup
{
    internal static class PopupFormat
    {
        public static string Duration(long seconds)
        {
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            // Hours come from TotalHours, so they do not wrap at a day: 90061 seconds gives
            // "25:01:01".
            return string.Format("{0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }

        public static string Size(long bytes)
        {
            string[] units = { "bytes", "KB", "MB", "GB" };
            double size = bytes;
            int unit = 0;
            // Divides by 1024 until the value is below 1024 or the unit is GB: 1536 gives "1.5
            // KB", while 1000 stays "1000 bytes".
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            if (unit == 0)
            {
                return string.Format("{0} {1}", bytes, units[0]);
            }
            return string.Format("{0:0.0} {1}", size, units[unit]);
        }
    }
}
