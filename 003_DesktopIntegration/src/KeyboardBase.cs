using Shared;
using System;
using System.Collections.Generic;

namespace DesktopIntegration
{
	/// <summary>
	/// What the keyboards of every platform share: the platform's keyboard hook hands each key to SendKeyEvents,
	/// which raises HotKeyPressed for a hotkey of the configuration and gives any other key, or a hotkey without a
	/// modifier, to the attached handlers in their order and then to the desktop controller (Parent).
	/// </summary>
	public abstract class KeyboardBase : IKeyboard
	{
		private readonly ILog _log;
		protected static SortedList<int, KeyHandler> keyEventOrder = new SortedList<int, KeyHandler>();
		private HotKeyConfig _hotKeyConfig = new HotKeyConfig();
		private bool _hotKeysDisabled;

		public static DesktopControllerBase Parent { get; set; }

		protected KeyboardBase(ILog log)
		{
			_log = log;
		}

		public event EventHandler<HotkeyModel> HotKeyPressed;

		public abstract void SendText(string text);

		public abstract void SendKeyCode(int count, KeyCode keyCode);

		public abstract void SendKeyCode(KeyModifier keyModifier, KeyCode keyCode);

		public abstract KeyModifier getKeyState();

		public void Attach(KeyHandler handler, int order)
		{
			_log.LogDebug(GetType(), $"Called {order}");
			keyEventOrder[order] = handler;
		}

		public void Detach(KeyHandler handler, int order)
		{
			_log.LogDebug(GetType(), $"Called {order}");
			if (keyEventOrder.TryGetValue(order, out KeyHandler attached) && attached == handler)
				keyEventOrder.Remove(order);
		}

		public void SetHotKeyConfig(HotKeyConfig hotKeyConfig)
		{
			_hotKeyConfig = hotKeyConfig;
		}

		public void DisableHotKeys(bool state)
		{
			_hotKeysDisabled = state;
		}

		/// <summary>
		/// Hands a key on; returns true when it was a hotkey with a modifier, which the platform's hook then keeps from the focused program.
		/// </summary>
		public bool SendKeyEvents(KeyEvent keyEvent)
		{
			if (keyEvent.Type == KeyEventType.KeyPressed && !_hotKeysDisabled)
			{
				int modifiers = keyEvent.Modifier & ~(int)KeyModifier.CapsLock;
				foreach (var hotkey in _hotKeyConfig.GetHotkeys().Values)
				{
					if (hotkey.Active && !hotkey.Ignore && hotkey.HotkeyCode == keyEvent.Code && hotkey.Modifiers == modifiers)
					{
						_log.LogDebug(GetType(), $"Hotkey {hotkey.HotKey}");
						HotKeyPressed?.Invoke(this, hotkey);
						// a hotkey on a plain key (a digit) is typed as well
						if (modifiers != 0)
							return true;
						break;
					}
				}
			}

			foreach (var handler in new List<KeyHandler>(keyEventOrder.Values))
			{
				handler(keyEvent);
			}
			Parent?.CaretChangedKeyboardTrigger(keyEvent);
			return false;
		}
	}
}
