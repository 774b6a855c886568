/*
 * Sorts voices by group: built-in voices first, then favourites, then all others. Within a group,
 * voices are ordered by name using the string comparison of the culture given to the constructor.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using Shared.Interfaces;

namespace Util
{
    public class VoiceComparer : IComparer<IVoice>
    {
        private readonly CompareInfo _compareInfo;
        public VoiceComparer(string locale)
        {
            // GetCultureInfo returns a cached read-only culture and throws
            // CultureNotFoundException for a name it does not know.
            _compareInfo = CultureInfo.GetCultureInfo(locale).CompareInfo;
        }

        private int GetVoiceTypeRank(VoiceType type)
        {
            switch(type)
            {
                case VoiceType.FAVORITE:
                    return 1;
                case VoiceType.BUILTIN:
                    return 0;
                default:
                    return 2;
            }
        }

        public int Compare(IVoice x, IVoice y)
        {
            // If either voice is null, the default comparer decides, which puts null before
            // non-null and treats two nulls as equal.
            if(x == null || y == null)
                return Comparer<IVoice>.Default.Compare(x, y);

            var xRank = GetVoiceTypeRank(x.VoiceType);
            var yRank = GetVoiceTypeRank(y.VoiceType);

            var rankComparison = xRank.CompareTo(yRank);
            if (rankComparison != 0)
                return rankComparison;

            // With StringSort, hyphens and apostrophes count as symbols ranked before letters,
            // instead of being nearly ignored as in the default word sort.
            return _compareInfo.Compare(x.Name, y.Name, CompareOptions.StringSort);
        }
    }

}
