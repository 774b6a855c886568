/*
 * Contract between the program and the operating system desktop. The desktop side raises events
 * for changes in context, caret, hot keys, mouse and clipboard text. It takes reader commands, hot
 * key settings and text changes through methods, and it hands out the keyboard.
 */
using System;

namespace Shared
{
    /// <summary>
    /// The integration with the desktop of the operating system.
    /// </summary>
    public interface IDesktopIntegration
    {
        event EventHandler<IText> ContextChanged;
        event EventHandler<CaretChange_DTO> CaretChanged;
        event EventHandler<HotKeys> HotKeysPressed;
        event EventHandler<MouseEvent> GlobalMouseEvent;
        event EventHandler<string> ClipboardTextReceived;
        event EventHandler<string> ClipboardTextReceivedSaveAudio;

        void Start(IResourceManager resourceManager, IState settings);
        /// <summary>
        /// These methods take a sender first, so they can be subscribed directly to events of the
        /// matching argument type.
        /// </summary>
        void ReaderCommand(object sender, ReaderCommands command);
        void SaveAudioFilePressed(object sender, EventArgs e);
        void DisableHotkeys(object sender, bool state);
        void HotKeyConfigChanged(object sender, HotKeyConfig hotKeyConfig);
        void TextChanged(object sender, EventArgs e);
        IKeyboard GetKeyboard();
        void Close();
    }
}
