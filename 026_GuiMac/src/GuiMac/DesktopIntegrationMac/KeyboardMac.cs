/*
 * Bridges macOS key events to KeyboardBase and sends synthetic keys back out. The constructor
 * installs two NSEvent monitors: the global one only observes key presses aimed at other programs,
 * while the local one sees this program's own key events and can swallow them. Both feed Handle,
 * which builds a KeyEvent from TranslateCode and TranslateModifier and passes it to SendKeyEvents.
 * Outgoing text and keys are CoreGraphics keyboard events, posted at the HID tap and then released
 * with CFRelease. SendKeyCode finds the macOS key by searching _keyCodes by value, and RemoveHook
 * ends both monitors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using AppKit;
using DesktopIntegration;
using Foundation;
using Shared;

namespace DesktopIntegrationMac
{
	/// <summary>
	/// The keyboard on macOS: an event monitor hands each key of any program to KeyboardBase, and keys are sent to
	/// the focused program as Quartz keyboard events.
	/// </summary>
	public class KeyboardMac : KeyboardBase
	{
		const string CoreGraphics = "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics";
		const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
		/// <summary>
		/// Event tap location passed to CGEventPost; events posted here enter at the hardware
		/// level, so they reach whichever program has the focus.
		/// </summary>
		const uint HidEventTap = 0;
		/// <summary>
		/// CGEventFlags masks that SendKeyCode ORs together from a KeyModifier; CapsLock has no
		/// mask here, so it is never sent even though getKeyState reports it.
		/// </summary>
		const ulong FlagShift = 0x20000, FlagControl = 0x40000, FlagAlternate = 0x80000, FlagCommand = 0x100000;

		[DllImport(CoreGraphics)]
		static extern IntPtr CGEventCreateKeyboardEvent(IntPtr source, ushort virtualKey, [MarshalAs(UnmanagedType.I1)] bool keyDown);

		[DllImport(CoreGraphics)]
		static extern void CGEventKeyboardSetUnicodeString(IntPtr keyboardEvent, nuint length, [MarshalAs(UnmanagedType.LPArray)] char[] unicodeString);

		[DllImport(CoreGraphics)]
		static extern void CGEventSetFlags(IntPtr keyboardEvent, ulong flags);

		[DllImport(CoreGraphics)]
		static extern void CGEventPost(uint tap, IntPtr keyboardEvent);

		/// <summary>
		/// Each event made by CGEventCreateKeyboardEvent belongs to the caller and is released with
		/// this after posting.
		/// </summary>
		[DllImport(CoreFoundation)]
		static extern void CFRelease(IntPtr cf);

		// macOS virtual key codes (kVK_*) of the keys the program knows
		static readonly Dictionary<ushort, KeyCode> _keyCodes = new Dictionary<ushort, KeyCode> {
			{ 0x00, KeyCode.A }, { 0x0B, KeyCode.B }, { 0x08, KeyCode.C }, { 0x02, KeyCode.D }, { 0x0E, KeyCode.E },
			{ 0x03, KeyCode.F }, { 0x05, KeyCode.G }, { 0x04, KeyCode.H }, { 0x22, KeyCode.I }, { 0x26, KeyCode.J },
			{ 0x28, KeyCode.K }, { 0x25, KeyCode.L }, { 0x2E, KeyCode.M }, { 0x2D, KeyCode.N }, { 0x1F, KeyCode.O },
			{ 0x23, KeyCode.P }, { 0x0C, KeyCode.Q }, { 0x0F, KeyCode.R }, { 0x01, KeyCode.S }, { 0x11, KeyCode.T },
			{ 0x20, KeyCode.U }, { 0x09, KeyCode.V }, { 0x0D, KeyCode.W }, { 0x07, KeyCode.X }, { 0x10, KeyCode.Y },
			{ 0x06, KeyCode.Z },
			{ 0x1D, KeyCode.N0 }, { 0x12, KeyCode.N1 }, { 0x13, KeyCode.N2 }, { 0x14, KeyCode.N3 }, { 0x15, KeyCode.N4 },
			{ 0x17, KeyCode.N5 }, { 0x16, KeyCode.N6 }, { 0x1A, KeyCode.N7 }, { 0x1C, KeyCode.N8 }, { 0x19, KeyCode.N9 },
			{ 0x52, KeyCode.NumPad0 }, { 0x53, KeyCode.NumPad1 }, { 0x54, KeyCode.NumPad2 }, { 0x55, KeyCode.NumPad3 },
			{ 0x56, KeyCode.NumPad4 }, { 0x57, KeyCode.NumPad5 }, { 0x58, KeyCode.NumPad6 }, { 0x59, KeyCode.NumPad7 },
			{ 0x5B, KeyCode.NumPad8 }, { 0x5C, KeyCode.NumPad9 },
			{ 0x4C, KeyCode.KeypadEnter }, { 0x45, KeyCode.KeypadPlus }, { 0x4E, KeyCode.KeypadMinus },
			{ 0x43, KeyCode.KeypadMultiply }, { 0x4B, KeyCode.KeypadDivide }, { 0x41, KeyCode.KeyPadDecimal },
			{ 0x7A, KeyCode.F1 }, { 0x78, KeyCode.F2 }, { 0x63, KeyCode.F3 }, { 0x76, KeyCode.F4 }, { 0x60, KeyCode.F5 },
			{ 0x61, KeyCode.F6 }, { 0x62, KeyCode.F7 }, { 0x64, KeyCode.F8 }, { 0x65, KeyCode.F9 }, { 0x6D, KeyCode.F10 },
			{ 0x67, KeyCode.F11 }, { 0x6F, KeyCode.F12 },
			{ 0x24, KeyCode.Enter }, { 0x31, KeyCode.Space }, { 0x2B, KeyCode.Comma }, { 0x2F, KeyCode.Period },
			{ 0x1B, KeyCode.Minus }, { 0x2C, KeyCode.Slash }, { 0x2A, KeyCode.BackSlash }, { 0x29, KeyCode.Semicolon },
			{ 0x18, KeyCode.Equal }, { 0x27, KeyCode.Apostrophe }, { 0x35, KeyCode.Esc },
			{ 0x7B, KeyCode.LeftArrow }, { 0x7C, KeyCode.RightArrow }, { 0x7E, KeyCode.UpArrow }, { 0x7D, KeyCode.DownArrow },
			{ 0x73, KeyCode.Begin }, { 0x77, KeyCode.End }, { 0x30, KeyCode.Tab }, { 0x72, KeyCode.Insert },
			{ 0x75, KeyCode.Delete }, { 0x33, KeyCode.BackSpace }, { 0x79, KeyCode.PageDown }, { 0x74, KeyCode.PageUp },
			{ 0x38, KeyCode.LeftShift }, { 0x3C, KeyCode.RightShift }, { 0x3B, KeyCode.LeftControl },
			{ 0x3E, KeyCode.RightControl }, { 0x3A, KeyCode.LeftAlt }, { 0x3D, KeyCode.RightAlt }
		};

		readonly ILog _log;
		/// <summary>
		/// Tokens returned by NSEvent, kept so RemoveHook can pass them back; nulled afterwards so
		/// a later call skips them.
		/// </summary>
		NSObject _globalMonitor;
		NSObject _localMonitor;

		public KeyboardMac(ILog log) : base(log)
		{
			_log = log;
			_globalMonitor = NSEvent.AddGlobalMonitorForEventsMatchingMask(NSEventMask.KeyDown | NSEventMask.KeyUp, KeyEventReceived);
			// A local monitor that returns null drops the event, and one that returns the event
			// lets it go on; Handle's result decides which.
			_localMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown | NSEventMask.KeyUp, theEvent =>
			{
				// A hotkey pressed in one of the program's own windows is not given to that window
				return Handle(theEvent, true) ? null : theEvent;
			});
		}

		/// <summary>
		/// Any macOS key code missing from _keyCodes yields KeyCode.None rather than failing.
		/// </summary>
		public static KeyCode TranslateCode(NSEvent theEvent)
		{
			return _keyCodes.TryGetValue(theEvent.KeyCode, out var keyCode) ? keyCode : KeyCode.None;
		}

		/// <summary>
		/// Returns the KeyModifier bits as an int, the form KeyEvent takes; Command maps to
		/// Platform and Caps Lock counts as a modifier, so Shift+Command gives Shift | Platform.
		/// </summary>
		public static int TranslateModifier(NSEvent theEvent)
		{
			return (int)TranslateModifierFlags(theEvent.ModifierFlags);
		}

		static KeyModifier TranslateModifierFlags(NSEventModifierMask flags)
		{
			var modifier = KeyModifier.None;
			if (flags.HasFlag(NSEventModifierMask.ControlKeyMask))
				modifier |= KeyModifier.Ctrl;
			if (flags.HasFlag(NSEventModifierMask.ShiftKeyMask))
				modifier |= KeyModifier.Shift;
			if (flags.HasFlag(NSEventModifierMask.AlternateKeyMask))
				modifier |= KeyModifier.Alt;
			if (flags.HasFlag(NSEventModifierMask.CommandKeyMask))
				modifier |= KeyModifier.Platform;
			if (flags.HasFlag(NSEventModifierMask.AlphaShiftKeyMask))
				modifier |= KeyModifier.CapsLock;
			return modifier;
		}

		void KeyEventReceived(NSEvent theEvent)
		{
			Handle(theEvent, false);
		}

		/// <summary>
		/// Any type other than KeyDown, which given the monitor masks means KeyUp, becomes
		/// KeyReleased. isLocalKeyEvent tells KeyboardBase whether the key was typed in this
		/// program's own windows; the returned bool is only used by the local monitor.
		/// </summary>
		bool Handle(NSEvent theEvent, bool isLocalKeyEvent)
		{
			var type = theEvent.Type == NSEventType.KeyDown ? KeyEventType.KeyPressed : KeyEventType.KeyReleased;
			return SendKeyEvents(new KeyEvent(type, TranslateModifier(theEvent), TranslateCode(theEvent), theEvent.Characters, isLocalKeyEvent));
		}

		/// <summary>
		/// Posts one key-down and one key-up on virtual key 0 whose Unicode payload is the whole
		/// string, so the target gets the text without each character being mapped to a key. If
		/// CoreGraphics cannot create an event, the method stops at once.
		/// </summary>
		public override void SendText(string text)
		{
			_log.LogDebug(GetType(), $"Called {text}");
			foreach (var down in new[] { true, false })
			{
				var keyEvent = CGEventCreateKeyboardEvent(IntPtr.Zero, 0, down);
				if (keyEvent == IntPtr.Zero)
					return;
				CGEventKeyboardSetUnicodeString(keyEvent, (nuint)text.Length, text.ToCharArray());
				CGEventPost(HidEventTap, keyEvent);
				CFRelease(keyEvent);
			}
		}

		/// <summary>
		/// Sends the key count times without modifiers; a count of 0 or less sends nothing, and
		/// each press includes the 5 ms pause, so a count of 4 takes at least 20 ms.
		/// </summary>
		public override void SendKeyCode(int count, KeyCode keyCode)
		{
			for (var i = 0; i < count; i++)
				SendKeyCode(KeyModifier.None, keyCode);
		}

		/// <summary>
		/// Uses the first _keyCodes entry whose value equals keyCode; a KeyCode absent from the
		/// table sends nothing and skips the pause. The same flags go on both the down and the up
		/// event, so Ctrl+C is posted as key 0x08 carrying the Control mask.
		/// </summary>
		public override void SendKeyCode(KeyModifier keyModifier, KeyCode keyCode)
		{
			_log.LogDebug(GetType(), $"Called {keyModifier} {keyCode}");
			foreach (var key in _keyCodes)
			{
				if (key.Value != keyCode)
					continue;
				ulong flags = 0;
				if (keyModifier.HasFlag(KeyModifier.Shift))
					flags |= FlagShift;
				if (keyModifier.HasFlag(KeyModifier.Ctrl))
					flags |= FlagControl;
				if (keyModifier.HasFlag(KeyModifier.Alt))
					flags |= FlagAlternate;
				if (keyModifier.HasFlag(KeyModifier.Platform))
					flags |= FlagCommand;
				foreach (var down in new[] { true, false })
				{
					var keyEvent = CGEventCreateKeyboardEvent(IntPtr.Zero, key.Key, down);
					if (keyEvent == IntPtr.Zero)
						return;
					CGEventSetFlags(keyEvent, flags);
					CGEventPost(HidEventTap, keyEvent);
					CFRelease(keyEvent);
				}
				// Give the focused program time to take the key before the next one
				Thread.Sleep(5);
				return;
			}
		}

		/// <summary>
		/// Reads the modifier keys held right now, through the same translation used for incoming
		/// events.
		/// </summary>
		public override KeyModifier getKeyState()
		{
			return TranslateModifierFlags(NSEvent.CurrentModifierFlags);
		}

		/// <summary>
		/// Can be called more than once: the null checks skip monitors already removed.
		/// </summary>
		public void RemoveHook()
		{
			if (_globalMonitor != null)
				NSEvent.RemoveMonitor(_globalMonitor);
			if (_localMonitor != null)
				NSEvent.RemoveMonitor(_localMonitor);
			_globalMonitor = null;
			_localMonitor = null;
		}
	}
}
