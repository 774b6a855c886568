using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Util
{
    public static class StringUtils
    {
        // Throws FormatException when the text names no member of T (callers fall back on that), as the GUI's own copy does.
        public static T ConvertStringToEnum<T>(string value) where T : struct
        {
            if (!typeof(T).IsEnum || string.IsNullOrEmpty(value))
            {
                throw new ArgumentException();
            }

            if (!Enum.TryParse(value, out T result))
            {
                throw new FormatException();
            }

            return result;
        }

        // "Adult,Eux" -> { Adult, Eux }; empty entries are skipped.
        public static T[] ConvertCommaSeparatedListToEnum<T>(string value) where T : struct
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return new T[0];
            }

            return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .Select(ConvertStringToEnum<T>)
                .ToArray();
        }

        // Makes a name usable as a file name: accents are dropped (é -> e) and characters a file name cannot hold are removed.
        public static string NormalizeString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            char[] invalid = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(value.Length);
            foreach (char c in value.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && Array.IndexOf(invalid, c) < 0)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
