// Stand-in (macOS frameworks): AppKit.NSAlert and NSPasteboard. Nobody can answer an alert: running it returns at once
// with its first button (the default one, as pressing Return would), or with the one a test set in Answer; its texts go
// to standard error. The pasteboard holds what this process puts on it
// (no other program copies anything).
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public enum NSAlertStyle : ulong
    {
        Warning = 0,
        Informational = 1,
        Critical = 2
    }

    public enum NSAlertButtonReturn : long
    {
        First = 1000,
        Second = 1001
    }

    public class NSAlert : NSObject
    {
        readonly List<NSButton> _buttons = new List<NSButton>();

        /// <summary>Raised as an alert runs (nobody answers it here; this is where its texts can be seen).</summary>
        public static event EventHandler Running;

        public string MessageText { get; set; } = string.Empty;

        public string InformativeText { get; set; } = string.Empty;

        public NSAlertStyle AlertStyle { get; set; }

        public NSImage Icon { get; set; }

        public NSView AccessoryView { get; set; }

        public bool ShowsSuppressionButton { get; set; }

        public NSButton SuppressionButton { get; } = new NSButton();

        public NSPanel Window { get; } = new NSPanel();

        public NSButton[] Buttons => _buttons.ToArray();

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            _buttons.Add(button);
            return button;
        }

        /// <summary>The button the alerts run from now on are answered with.</summary>
        public static NSAlertButtonReturn Answer { get; set; } = NSAlertButtonReturn.First;

        public nint RunModal()
        {
            Running?.Invoke(this, EventArgs.Empty);
            Console.Error.WriteLine($"macOS stand-in: alert \"{MessageText}\" \"{InformativeText}\" answered with its {Answer} button");
            return (nint)Answer;
        }

        public nint RunSheetModal(NSWindow window) => RunModal();
    }

    public class NSPasteboard : NSObject
    {
        readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

        public static string NSPasteboardTypeString => "public.utf8-plain-text";

        public nint ChangeCount { get; private set; }

        public string[] Types => _strings.Keys.ToArray();

        public nint ClearContents()
        {
            _strings.Clear();
            return ++ChangeCount;
        }

        public bool SetStringForType(string str, string dataType)
        {
            _strings[dataType] = str;
            return true;
        }

        public string GetStringForType(string dataType) => _strings.TryGetValue(dataType, out var value) ? value : null;
    }
}
