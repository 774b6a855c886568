/*
 * Orders items by a string key they expose, comparing keys with either a comparer built for a
 * locale or a supplied one. When no comparer is supplied, it falls back to ordinal comparison.
 * Null items sort before non-null ones, and a null key compares like an empty string.
 */
using System;
using System.Collections.Generic;
using Shared;
using Shared.Interfaces;

namespace Util
{
    public interface IHasSortKey
    {
        string SortKey { get; }
    }

  
    public sealed class StringKeyComparer<T> : IComparer<T> where T : IHasSortKey
    {
        private readonly StringComparer _stringComparer;

        public StringKeyComparer(string locale, bool ignoreCase = false)
        {
            _stringComparer = ComparerUtil.GetLocalisedComparer(locale, ignoreCase) ?? StringComparer.Ordinal;
        }

        public StringKeyComparer(StringComparer stringComparer)
        {
            // A null comparer argument falls back to ordinal, culture-independent comparison.
            _stringComparer = stringComparer ?? StringComparer.Ordinal;
        }

        public int Compare(T x, T y)
        {
            // Two references to the same object, including two nulls, are equal. Otherwise a null
            // x sorts first and a null y sorts last.
            if (ReferenceEquals(x, y)) return 0;
            if (ReferenceEquals(x, null)) return -1;
            if (ReferenceEquals(y, null)) return 1;

            var a = x.SortKey ?? string.Empty;
            var b = y.SortKey ?? string.Empty;
            return _stringComparer.Compare(a, b);
        }
    }
}
