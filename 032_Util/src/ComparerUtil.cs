/*
 * Builds a culture-aware string comparer for the given locale name, optionally ignoring case,
 * through StringComparer.Create.
 */
using System;
using System.Globalization;

namespace Util
{
    public static class ComparerUtil
    {
        public static StringComparer GetLocalisedComparer(string locale, bool ignoreCase = false)
        {
            return StringComparer.Create(new CultureInfo(locale), ignoreCase);
        }
    }
}
