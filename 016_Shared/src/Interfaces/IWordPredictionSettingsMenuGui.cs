/*
 * Word prediction settings menu contract. Its events pass changes outward, some as whole
 * WordPredictionSettings objects. The handler methods match EventHandler<T>, or plain EventHandler
 * in the case of SelectedTermsChanged, so they can be subscribed directly to matching events.
 */
using Shared.EventClasses;
using System;

namespace Shared.Interfaces
{
	public interface IWordPredictionSettingsMenuGui
	{
		event EventHandler<HotkeysState> HotkeysStateUpdated;
		event EventHandler<bool> ReadSuggestionsUpdated;
		event EventHandler<bool> TermsStateUpdated;
		event EventHandler<bool> TranslationStateUpdated;
		event EventHandler<WordPredictionSettings> CompactStateUpdated;
		event EventHandler<WordPredictionSettings> WordPredictionSettingsUpdated;

		void HotkeysStateChanged(object sender, HotkeysState hotkeysState);
		void ReadSuggestionsChanged(object sender, bool state);
		void TermsStateChanged(object sender, bool state);
		void SelectedTermsChanged(object sender, EventArgs e);
		void WordPredictionSettingsChanged(object sender, WordPredictionSettings settings);
	}
}
