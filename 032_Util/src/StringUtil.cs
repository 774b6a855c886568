using System;
using System.Collections.Generic;
using System.Linq;

namespace Util
{
    public static partial class StringUtil
    {
        private static readonly char[] WordSeparators = new[] { ' ', '\t', '\r', '\n', '\u00A0' };

        // The first (fromStart) or last maxWords words of the text, joined by single spaces.
        public static string GetStringWithMaxWords(string text, int maxWords, bool fromStart = false)
        {
            if (string.IsNullOrEmpty(text) || maxWords <= 0)
            {
                return string.Empty;
            }

            string[] words = text.Split(WordSeparators, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<string> kept = fromStart ? words.Take(maxWords) : words.Skip(Math.Max(0, words.Length - maxWords));
            return string.Join(" ", kept);
        }

        // Compares dotted versions ("10.6.0") part by part as numbers; a missing part counts as 0.
        public static int CompareVersions(string version1, string version2)
        {
            string[] parts1 = (version1 ?? string.Empty).Split('.');
            string[] parts2 = (version2 ?? string.Empty).Split('.');
            int count = Math.Max(parts1.Length, parts2.Length);
            for (int i = 0; i < count; i++)
            {
                int result = CompareDigitStrings(i < parts1.Length ? parts1[i] : "0", i < parts2.Length ? parts2[i] : "0");
                if (result != 0)
                {
                    return result;
                }
            }

            return 0;
        }

        // Compares two strings of digits by their numeric value, whatever their length; empty counts as 0.
        public static int CompareDigitStrings(string digits1, string digits2)
        {
            string a = (digits1 ?? string.Empty).Trim().TrimStart('0');
            string b = (digits2 ?? string.Empty).Trim().TrimStart('0');
            if (a.Length != b.Length)
            {
                return a.Length < b.Length ? -1 : 1;
            }

            return Math.Sign(string.CompareOrdinal(a, b));
        }

        // A full version string is "major.minor.patch.build": the version code is its first three parts.
        public static string GetVersionCodeFromFullVersionString(string fullVersion)
        {
            if (string.IsNullOrWhiteSpace(fullVersion))
            {
                return string.Empty;
            }

            return string.Join(".", fullVersion.Trim().Split('.').Take(3));
        }

        // The build number is the fourth part of a full version string, or the whole string when it has no dots.
        public static string GetBuildNumberFromFullVersionString(string fullVersion)
        {
            if (string.IsNullOrWhiteSpace(fullVersion))
            {
                return string.Empty;
            }

            string[] parts = fullVersion.Trim().Split('.');
            if (parts.Length == 1)
            {
                return parts[0];
            }

            return parts.Length > 3 ? parts[3] : string.Empty;
        }

        // "10.6.0", or "10.6.0 (1234)" with the build number (given, or taken from the full version string).
        public static string FormatAppVersionString(string version, string buildNumber = null, bool showBuildNumber = false)
        {
            string versionCode = GetVersionCodeFromFullVersionString(version);
            if (!showBuildNumber)
            {
                return versionCode;
            }

            string build = buildNumber ?? GetBuildNumberFromFullVersionString(version);
            return string.IsNullOrEmpty(build) ? versionCode : versionCode + " (" + build + ")";
        }
    }
}
