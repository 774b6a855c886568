using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Shared;

namespace DesktopIntegrationMac
{
	/// <summary>
	/// Gets the selected text of the focused program through the general pasteboard: copy (Command-C), then read it.
	/// </summary>
	public class ClipboardMac : IClipBoard
	{
		// How long the focused program gets to copy its selection
		const int CopyTimeoutMilliseconds = 1000;
		const int PollMilliseconds = 20;

		readonly ILog _log;
		readonly IKeyboard _keyboard;

		public event EventHandler<string> TextReceived;

		public ClipboardMac(ILog log, IKeyboard keyboard)
		{
			_log = log;
			_keyboard = keyboard;
		}

		/// <summary>
		/// Copies the selection of the focused program and raises TextReceived with it; with keepClipboard the
		/// pasteboard gets back what it held before.
		/// </summary>
		public async void CopyToClipBoard(bool keepClipboard)
		{
			var pasteboard = NSPasteboard.GeneralPasteboard;
			var previousText = pasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString);
			var changeCount = pasteboard.ChangeCount;

			_keyboard.SendKeyCode(KeyModifier.Platform, KeyCode.C);

			var waited = 0;
			while (pasteboard.ChangeCount == changeCount && waited < CopyTimeoutMilliseconds)
			{
				await Task.Delay(PollMilliseconds);
				waited += PollMilliseconds;
			}

			var text = pasteboard.ChangeCount == changeCount ? "" : pasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString) ?? "";
			_log.LogDebug(GetType(), $"Copied {text.Length} characters");

			if (keepClipboard && previousText != null)
			{
				pasteboard.ClearContents();
				pasteboard.SetStringForType(previousText, NSPasteboard.NSPasteboardTypeString);
			}

			TextReceived?.Invoke(this, text);
		}

		public void Dispose()
		{
		}
	}
}
