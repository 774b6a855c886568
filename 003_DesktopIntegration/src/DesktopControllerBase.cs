using Shared;
using System;
using System.Threading.Tasks;

namespace DesktopIntegration
{
	/// <summary>
	/// What the desktop integrations of every platform share: the keyboard, mouse logger and clipboard the platform
	/// creates, the text interface that has the focus, and the events that tell the rest of the program of them.
	/// </summary>
	public abstract class DesktopControllerBase : IDesktopIntegration
	{
		protected readonly ILog _log;
		protected IKeyboard keyboard;
		protected IMouseLogger mouseLogger;
		protected IClipBoard clipBoard;
		protected IInternalText currentTextInterface;
		protected bool _savingAudio;
		protected Task _waitForClipboardTask;

		// After the text interfaces (GenerelIntegration takes order 1), so that they know of a click first.
		private const int MouseOrder = 2;

		public event EventHandler<IText> ContextChanged;
		public event EventHandler<CaretChange_DTO> CaretChanged;
		public event EventHandler<HotKeys> HotKeysPressed;
		public event EventHandler<MouseEvent> GlobalMouseEvent;
		public event EventHandler<GuiMessage> PushGuiMessageToGui;
		public event EventHandler<bool> MinimizeToolbar;
		public event EventHandler<string> ClipboardTextReceived;
		public event EventHandler<string> ClipboardTextReceivedSaveAudio;

		protected DesktopControllerBase(ILog log)
		{
			_log = log;
			keyboard = CreateKeyboard(log);
			mouseLogger = CreateMouseLogger(log);
			clipBoard = CreateClipBoard(log, keyboard);
			keyboard.HotKeyPressed += KeyboardHotKeyPressed;
			mouseLogger.GlobalMouseEvent += MouseLoggerGlobalMouseEvent;
			Init();
			mouseLogger.Attach(CaretChangedMouseTrigger, MouseOrder);
		}

		public abstract IKeyboard CreateKeyboard(ILog log);

		public abstract IMouseLogger CreateMouseLogger(ILog log);

		public abstract IClipBoard CreateClipBoard(ILog log, IKeyboard keyboard);

		public virtual void Init()
		{
		}

		public virtual void Start(IResourceManager resourceManager, IState settings)
		{
		}

		public virtual void Close()
		{
			_log.LogDebug(GetType(), "Called");
			keyboard.HotKeyPressed -= KeyboardHotKeyPressed;
			mouseLogger.GlobalMouseEvent -= MouseLoggerGlobalMouseEvent;
			mouseLogger.Detach(CaretChangedMouseTrigger, MouseOrder);
			currentTextInterface?.Deactivate();
			currentTextInterface = null;
		}

		public IKeyboard GetKeyboard()
		{
			return keyboard;
		}

		public void DisableHotkeys(object sender, bool state)
		{
			keyboard.DisableHotKeys(state);
		}

		public void HotKeyConfigChanged(object sender, HotKeyConfig hotKeyConfig)
		{
			keyboard.SetHotKeyConfig(hotKeyConfig);
		}

		/// <summary>
		/// The program changed the text of the focused program (an inserted word): its caret moved.
		/// </summary>
		public virtual void TextChanged(object sender, EventArgs e)
		{
			CaretChangedTrigger();
		}

		private void KeyboardHotKeyPressed(object sender, HotkeyModel hotkey)
		{
			HotKeysPressed?.Invoke(this, hotkey.HotKey);
		}

		private void MouseLoggerGlobalMouseEvent(object sender, MouseEvent mouseEvent)
		{
			GlobalMouseEvent?.Invoke(this, mouseEvent);
		}

		public virtual void CaretChangedMouseTrigger(MouseEvent mouseEvent)
		{
			if (currentTextInterface != null)
				CaretChanged?.Invoke(this, new CaretChange_DTO(currentTextInterface, mouseEvent));
		}

		/// <summary>
		/// Each key the keyboard gets (KeyboardBase hands it on to its Parent); the caret moves when a key is pressed.
		/// </summary>
		public virtual void CaretChangedKeyboardTrigger(KeyEvent keyEvent)
		{
			if (currentTextInterface != null && keyEvent.Type == KeyEventType.KeyPressed && !keyEvent.IsLocalKeyEvent)
				CaretChanged?.Invoke(this, new CaretChange_DTO(currentTextInterface, keyEvent));
		}

		public virtual void ReaderCommand(object sender, ReaderCommands command)
		{
			_log.LogDebug(GetType(), $"Called {command}");
		}

		public virtual void SaveAudioFilePressed(object sender, EventArgs e)
		{
			_log.LogDebug(GetType(), "Called");
		}

		/// <summary>
		/// Waits for the text a CopyToClipBoard gives and hands it on, to be read or, when saving audio, saved.
		/// </summary>
		protected async Task WaitForClipboardResponse()
		{
			var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
			EventHandler<string> handler = (sender, text) => received.TrySetResult(text);
			clipBoard.TextReceived += handler;
			try
			{
				var text = await received.Task;
				_log.LogDebug(GetType(), $"Clipboard text received, saving audio: {_savingAudio}");
				if (_savingAudio)
					ClipboardTextReceivedSaveAudio?.Invoke(this, text);
				else
					ClipboardTextReceived?.Invoke(this, text);
			}
			finally
			{
				clipBoard.TextReceived -= handler;
			}
		}

		protected void ContextChangedTrigger()
		{
			ContextChanged?.Invoke(this, currentTextInterface);
		}

		protected void CaretChangedTrigger()
		{
			if (currentTextInterface != null)
				CaretChanged?.Invoke(this, new CaretChange_DTO(currentTextInterface));
		}

		protected void MinimizeToolbarTrigger(bool state)
		{
			MinimizeToolbar?.Invoke(this, state);
		}

		protected void TriggerPushMessageToGui(object sender, GuiMessage message)
		{
			PushGuiMessageToGui?.Invoke(sender, message);
		}
	}
}
