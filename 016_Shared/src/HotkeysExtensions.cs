/*
 * Checks a name-keyed hotkey dictionary against the HotKeys enum and tells prediction hotkeys
 * apart from the rest. Both dictionary helpers look up each enum value's ToString() name as a key,
 * using the dictionary's own comparer. As a result, a dictionary is complete only when it holds a
 * key for every enum name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Shared
{
    public static class HotkeysExtensions
    {
		public static bool ContainsAllHotkeys (this Dictionary<string, HotkeyModel> dictionary) => typeof(HotKeys).GetEnumValues().Cast<HotKeys>().All(hotkey => dictionary.ContainsKey(hotkey.ToString()));

		/// <summary>
		/// This is lazily evaluated: the dictionary is checked only when the result is enumerated,
		/// so changes made to it in between show up in the result.
		/// </summary>
		public static IEnumerable<string> MissingHotkeys(this Dictionary<string, HotkeyModel> dictionary) => typeof(HotKeys).GetEnumValues().Cast<HotKeys>().Select(hotkey => hotkey.ToString()).Where(key => !dictionary.ContainsKey(key));

		/// <summary>
		/// Returns true for exactly the ten values PredictionTerm1 to PredictionTerm10, and false
		/// for every other hotkey.
		/// </summary>
		public static bool IsPredictionHotkey(this HotKeys hotKey)
		{
			switch (hotKey)
			{
				case HotKeys.PredictionTerm1:
				case HotKeys.PredictionTerm2:
				case HotKeys.PredictionTerm3:
				case HotKeys.PredictionTerm4:
				case HotKeys.PredictionTerm5:
				case HotKeys.PredictionTerm6:
				case HotKeys.PredictionTerm7:
				case HotKeys.PredictionTerm8:
				case HotKeys.PredictionTerm9:
				case HotKeys.PredictionTerm10:
					return true;
				default:
					return false;
			}
		}
    }
}
