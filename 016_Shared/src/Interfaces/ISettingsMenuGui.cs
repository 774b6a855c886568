/*
 * Settings menu contract. The GUI raises Updated events for changes made inside it. Its Changed
 * methods have (object, T) signatures that match EventHandler<T>, so they can be subscribed
 * directly to other components' events.
 */
using System;
using Newtonsoft.Json;
using Shared.Interfaces;

namespace Shared.Interfaces
{
	public interface ISettingsMenuGui
	{
		event EventHandler<HotkeysState> HotkeysStateUpdated;
		event EventHandler<bool> ReadToolTipsUpdated;
		event EventHandler<bool> ReadSuggestionsUpdated;
		event EventHandler<bool> SttPunctuationStateUpdated;
		event EventHandler<bool> ImageSearchStateUpdated;
		event EventHandler<ToolbarOrientation> ToolbarOrientationStateUpdated;

		void ProfileChanged(object sender, ProfileInformation profile);
		void HotkeysStateChanged(object sender, HotkeysState hotkeysState);
		void ReadSuggestionsChanged(object sender, bool state);
		void SetValues(IGrammar grammar, bool isDictionaryLanguageSupported, bool isWordPredictionLanguageSupported);
	}
}
