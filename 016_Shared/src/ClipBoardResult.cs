/*
 * Defines five clipboard contexts and a result type that pairs a Text string with one of them.
 */
namespace Shared
{
	public enum ClipboardContext
	{
		Audio,
		SavingAudio,
		Grammar,
		Dictionary,
		None
	}
}

namespace Shared.EventClasses
{
	public class ClipboardResult
	{
		public string Text { get; set; }

		public ClipboardContext ClipboardContext { get; set; }
	}
}
