/*
 * Desktop subclasses DesktopControllerBase and overrides its factories. TestKeyboard records what
 * would be sent instead of sending it, the mouse logger is the plain base class fed directly, and
 * there is no clipboard. Init puts a TypedText over that keyboard and mouse logger and makes it
 * the current text interface. The tests push key and mouse events in, read TypedText, the
 * CaretChanged and HotKeysPressed events and TestKeyboard.Sent, and close the desktop at the end.
 */
using System;
using System.Collections.Generic;
using DesktopIntegration;
using Shared;
using Xunit;

namespace Tests.Desktop
{
    /// <summary>
    /// The desktop integration that the platforms share (003), with a platform whose keyboard hook, mouse hook and
    /// clipboard the test drives: keys and clicks reach the typed-text interface and the caret listeners in order,
    /// hotkeys are taken out of the typing, and text before the caret is replaced by sending keys.
    /// </summary>
    public class DesktopIntegrationTests
    {
        /// <summary>
        /// One log under the temp folder, at Warning level, serves every Desktop.
        /// </summary>
        static readonly ILog Log = new Log(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "desktop-tests"), LogLevel.Warning);

        [Fact]
        public void TypedText_FollowsTheKeysAndIsReplacedByKeys()
        {
            var desktop = new Desktop();
            var carets = new List<CaretChange_DTO>();
            desktop.CaretChanged += (s, e) => carets.Add(e);
            var text = desktop.Text;

            foreach (var key in new[] { "H", "e", "j" })
            {
                desktop.Keyboard.SendKeyEvents(new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.None, key));
                desktop.Keyboard.SendKeyEvents(new KeyEvent(KeyEventType.KeyReleased, 0, KeyCode.None, key));
            }
            // BackSpace removes the j, so the y that follows makes Hey with the caret at 3.
            desktop.Keyboard.SendKeyEvents(new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.BackSpace, ""));
            desktop.Keyboard.SendKeyEvents(new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.Y, "y"));

            Assert.Equal("Hey", text.Text(text.Document.Start, text.Document.End));
            Assert.Equal(3, text.Caret);
            // Releases raise no caret change, so the three letters, BackSpace and y make five
            // changes.
            Assert.Equal(5, carets.Count);
            Assert.All(carets, c => Assert.Same(text, c.Text));
            Assert.Equal("y", carets[4].KeyEvent.Text);

            // Replace erases the three characters before the caret with three BackSpace keys, then
            // sends Hello as text.
            Assert.True(text.Replace(0, 3, "Hello"));
            Assert.Equal(new[] { "3 BackSpace", "Hello" }, desktop.Keyboard.Sent);
            Assert.Equal("Hello", text.Text(0, text.Caret));
            // The first two characters are already He here.
            Assert.False(text.Replace(0, 2, "He"));

            // A left-button release loses track of the typed text, so the document is emptied and
            // a sixth caret change comes from the mouse.
            desktop.Mouse.SendMouseEvents(new MouseEvent(MouseEventType.LeftUp, 10, 10));

            Assert.Equal(0, text.Document.End);
            Assert.Equal(CaretChangeSource.Mouse, carets[5].Source);
            desktop.Close();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Hotkey_IsRaisedInsteadOfTypedUnlessDisabled(bool disabled)
        {
            var desktop = new Desktop();
            var config = new HotKeyConfig();
            config.UpdateHotkey(HotKeys.PredictionOpt01, new HotkeyModel(true, false, "", KeyCode.N1, (int)KeyModifier.Platform, HotKeys.PredictionOpt01));
            desktop.HotKeyConfigChanged(this, config);
            desktop.DisableHotkeys(this, disabled);
            var pressed = new List<HotKeys>();
            desktop.HotKeysPressed += (s, e) => pressed.Add(e);
            desktop.Keyboard.SendKeyEvents(new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.A, "a"));

            // CapsLock is held together with the Platform modifier, and the hotkey is still
            // expected to match.
            bool hotkey = desktop.Keyboard.SendKeyEvents(new KeyEvent(KeyEventType.KeyPressed, (int)(KeyModifier.Platform | KeyModifier.CapsLock), KeyCode.N1, "1"));

            // SendKeyEvents returns true when the key was taken as a hotkey, and false when
            // hotkeys are disabled.
            Assert.Equal(!disabled, hotkey);
            Assert.Equal(disabled ? new HotKeys[0] : new[] { HotKeys.PredictionOpt01 }, pressed);
            // A hotkey leaves the typed text as it was; any other command key loses track of it.
            Assert.Equal(disabled ? "" : "a", desktop.Text.Text(0, desktop.Text.Caret));
            desktop.Close();
        }

        class Desktop : DesktopControllerBase
        {
            public Desktop() : base(Log)
            {
            }

            public TestKeyboard Keyboard => (TestKeyboard)keyboard;
            public MouseLoggerBase Mouse => (MouseLoggerBase)mouseLogger;
            public TypedText Text { get; private set; }

            public override IKeyboard CreateKeyboard(ILog log)
            {
                // KeyboardBase.Parent is static, so each new Desktop sets itself there before its
                // keyboard is made.
                KeyboardBase.Parent = this;
                return new TestKeyboard(log);
            }

            public override IMouseLogger CreateMouseLogger(ILog log) => new MouseLoggerBase(log);

            public override IClipBoard CreateClipBoard(ILog log, IKeyboard keyboard) => null;

            public override void Init()
            {
                Text = new TypedText(_log, keyboard, mouseLogger);
                currentTextInterface = Text;
                Text.Activate();
            }
        }

        /// <summary>
        /// TypedText adds nothing to GenerelIntegration and gives the tests a concrete type to
        /// create and compare.
        /// </summary>
        class TypedText : GenerelIntegration
        {
            public TypedText(ILog log, IKeyboard keyboard, IMouseLogger mouseLogger) : base(log, keyboard, mouseLogger)
            {
            }
        }

        class TestKeyboard : KeyboardBase
        {
            public TestKeyboard(ILog log) : base(log)
            {
            }

            public List<string> Sent { get; } = new List<string>();

            public override void SendText(string text) => Sent.Add(text);

            /// <summary>
            /// Three BackSpace presses are recorded as "3 BackSpace".
            /// </summary>
            public override void SendKeyCode(int count, KeyCode keyCode) => Sent.Add(count + " " + keyCode);

            public override void SendKeyCode(KeyModifier keyModifier, KeyCode keyCode) => Sent.Add(keyModifier + " " + keyCode);

            /// <summary>
            /// No modifier is ever reported as held, whatever the machine's keyboard state.
            /// </summary>
            public override KeyModifier getKeyState() => KeyModifier.None;
        }
    }
}
