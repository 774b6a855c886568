using System;
using Shared;

namespace DesktopIntegration
{
	/// <summary>
	/// The text interface for programs that offer no other: it knows only what is typed from the keyboard since the
	/// last click or caret move, and replaces text before the caret by sending keys.
	/// </summary>
	public abstract class GenerelIntegration : IInternalText
	{
		private readonly ILog _log;
		private readonly IKeyboard _keyboard;
		private readonly IMouseLogger _mouseLogger;
		private string _text = "";

		// Before the desktop controller, which tells of the caret change.
		private const int Order = 1;

		protected GenerelIntegration(ILog log, IKeyboard keyboard, IMouseLogger mouseLogger)
		{
			_log = log;
			_keyboard = keyboard;
			_mouseLogger = mouseLogger;
		}

		public void Activate()
		{
			_log.LogDebug(GetType(), "Called");
			_text = "";
			_keyboard.Attach(KeyPressed, Order);
			_mouseLogger.Attach(MousePressed, Order);
		}

		public void Deactivate()
		{
			_log.LogDebug(GetType(), "Called");
			_keyboard.Detach(KeyPressed, Order);
			_mouseLogger.Detach(MousePressed, Order);
		}

		private void KeyPressed(KeyEvent keyEvent)
		{
			if (keyEvent.Type != KeyEventType.KeyPressed || keyEvent.IsLocalKeyEvent)
				return;

			switch (keyEvent.Code)
			{
				case KeyCode.BackSpace:
					if (_text.Length > 0)
						_text = _text.Substring(0, _text.Length - 1);
					return;
				case KeyCode.LeftArrow:
				case KeyCode.RightArrow:
				case KeyCode.UpArrow:
				case KeyCode.DownArrow:
				case KeyCode.Begin:
				case KeyCode.End:
				case KeyCode.PageUp:
				case KeyCode.PageDown:
				case KeyCode.Delete:
				case KeyCode.Esc:
					// The caret moved where this cannot follow.
					_text = "";
					return;
			}

			if (keyEvent.ModifierSet(KeyModifier.Ctrl) || keyEvent.ModifierSet(KeyModifier.Platform))
				_text = "";
			else if (!string.IsNullOrEmpty(keyEvent.Text))
				_text += keyEvent.Text;
		}

		private void MousePressed(MouseEvent mouseEvent)
		{
			_text = "";
		}

		public string Name => "GenerelIntegration";

		public string Language => "";

		public bool Editable => true;

		public bool HasCaret => true;

		public bool CanReadText => _text.Length > 0;

		public int Caret => _text.Length;

		public bool HasSelection => false;

		public TextRange Selection => new TextRange(Caret, Caret);

		public Point SelectionCoordinates => null;

		public TextRange Document => new TextRange(0, _text.Length);

		public bool PortAvailable => false;

		public string Text(int start, int end)
		{
			if (end > _text.Length)
				return _text.Substring(start);

			return _text.Substring(start, end - start);
		}

		public bool Highlight(int start, int end)
		{
			return false;
		}

		/// <summary>
		/// Only text that ends at the caret can be replaced: it is deleted with backspaces and the new text typed.
		/// An end past the text's end replaces up to the end.
		/// </summary>
		public bool Replace(int start, int end, string text)
		{
			end = Math.Min(end, _text.Length);
			if (start < 0 || start > end || end != _text.Length)
				return false;

			_keyboard.SendKeyCode(end - start, KeyCode.BackSpace);
			_keyboard.SendText(text);
			_text = _text.Substring(0, start) + text;
			return true;
		}

		public bool Connected()
		{
			return true;
		}

		public Programs SourceProgram()
		{
			return Programs.Other;
		}

		public virtual void SetFocus()
		{
		}
	}
}
