/*
 * Joins and splits backslash-separated paths as plain text, without touching the file system;
 * trimming backslashes at each join means separators are never doubled.
 */
using System;
using System.Linq;

namespace Evvinor.Plugin.DevicePodcast
{
    public static class PathStringHelper
    {
        public static string AppendPath(string szParent, params string[] szSubPaths)
        {
            string szReturn = szParent.TrimEnd('\\');
            foreach (string szSubPath in szSubPaths)
                szReturn += "\\" + szSubPath.TrimStart('\\');

            return szReturn.TrimEnd('\\');
        }

        public static string GetParent(string szPath)
        {
            szPath = szPath.TrimEnd('\\');
            if (!szPath.Contains('\\'))
                return "";

            // GetParent("C:\\a\\b\\") drops the trailing backslash and returns "C:\\a"; a path
            // without any backslash has no parent and yields "".
            return szPath.Substring(0, szPath.LastIndexOf('\\'));
        }

        public static string GetPathName(string szPath)
        {
            szPath = szPath.TrimEnd('\\');
            string szParent = GetParent(szPath);
            // A path with no parent is its own name, so "b" returns "b"; "C:\\a\\b" returns "b".
            if (szParent.Length == 0) return szPath;

            szPath = szPath.Substring(szParent.Length);
            szPath = szPath.TrimStart('\\');

            return szPath;
        }

        public static string ChangeParent(string oldParent, string newParent, string path)
        {
            string newPath = path;

            // The prefix test is ordinal and case-sensitive; if it fails, the whole path is
            // appended under newParent. For example, ("C:\\a", "D:\\x", "C:\\a\\b") leaves "\\b",
            // and AppendPath turns that into "D:\\x\\b".
            if (newPath.StartsWith(oldParent, StringComparison.Ordinal))
                newPath = newPath.Substring(oldParent.Length);

            newPath = AppendPath(newParent, newPath);
            return newPath;
        }
    }
}
