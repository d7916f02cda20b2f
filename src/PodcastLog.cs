/*
 * Writes podcast debug messages, tagged with a prefix, to the Win32 debugger output, but only when
 * a per-user registry value turns this on. The setting is read once and cached in a static field.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvinor.Plugin.DevicePodcast
{
    public static class PodcastLog
    {
        private static readonly string Prefix = "[Dev_Podcast]";

        /// <summary>
        /// An empty value means the setting has not been read yet; afterwards it holds the registry
        /// text or "false", so the registry is read again only if the stored value is itself empty.
        /// </summary>
        private static string _podcastLogMode = "";

#region [ Native Interface ]
        [DllImport("kernel32", EntryPoint = "OutputDebugStringA")]
        public static extern int OutputDebugString(string lpOutputString);
#endregion

        public static void Log(String strLog)
        {
            if (IsPodcastLogMode())
                OutputDebugString(Prefix + " " + strLog);
        }

        public static void Log(String strLog, params object[] args)
        {
            // The message is a String.Format pattern, so braces in it must match the supplied
            // arguments.
            Log(String.Format(strLog, args));
        }

        private static bool IsPodcastLogMode()
        {
            if (_podcastLogMode == "")
            {
                String strRegKey = @"Software\Quavilor\Evvinor2.0";
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strRegKey);

                // A missing key is cached as "false", so later calls do not retry the registry.
                if (regKey == null) { _podcastLogMode = @"false"; return false; }

                object objPodcastLogMode = regKey.GetValue("PodcastLog");
                if (objPodcastLogMode != null)
                    _podcastLogMode = objPodcastLogMode.ToString();
                else
                    _podcastLogMode = @"false";

                regKey.Close();
            }

            // The comparison is case-sensitive, so only the exact text "true" enables logging;
            // "True" or "1" leaves it off.
            if (_podcastLogMode.Equals(@"true")) return true;
            return false;
        }
    }
}
