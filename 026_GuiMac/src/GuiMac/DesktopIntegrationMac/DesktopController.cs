using System;
using AppKit;
using DesktopIntegration;
using Foundation;
using Shared;

namespace DesktopIntegrationMac
{
    /// <summary>
    /// The desktop integration on macOS: follows the program that has the focus and offers its text through Word's
    /// bridge, the Accessibility API or, for any other program, what is typed there (GenerelIntegrationMac).
    /// </summary>
    public class DesktopController : DesktopControllerBase
    {
        private KeyboardMac _macKeyboard;
        private MouseLoggerBase _macMouse;
        private ClipboardMac _macClipBoard;

        private GenerelIntegrationMac _generelIntegration;
        private NativeIntegrationMac _nativeIntegration;
        private WordIntegrationMac _wordIntegration;

        private NSObject _mouseMonitor;
        private NSObject _applicationObserver;

        public DesktopController(ILog log) : base(log)
        {
        }

        public override void Start(IResourceManager resourceManager, IState settings)
        {
            _applicationObserver = NSWorkspace.Notifications.ObserveDidActivateApplication(NewApplication);
            _log.LogDebug(GetType(), "Observer started, desktopControllerMac active");
        }

        public override void Close()
        {
            base.Close();
            _applicationObserver?.Dispose();
            _applicationObserver = null;
            if (_mouseMonitor != null)
            {
                NSEvent.RemoveMonitor(_mouseMonitor);
                _mouseMonitor = null;
            }
            _macKeyboard.RemoveHook();
            _macClipBoard.Dispose();
            _generelIntegration?.Deactivate();
        }

        public override IKeyboard CreateKeyboard(ILog log)
        {
            if (keyboard == null)
            {
                _macKeyboard = new KeyboardMac(log);
                keyboard = _macKeyboard;
                KeyboardBase.Parent = this;
            }

            return keyboard;
        }

        public override IMouseLogger CreateMouseLogger(ILog log)
        {
            if (mouseLogger == null)
            {
                _macMouse = new MouseLoggerBase(log);
                mouseLogger = _macMouse;
            }

            return mouseLogger;
        }

        public override IClipBoard CreateClipBoard(ILog log, IKeyboard keyboard)
        {
            if (clipBoard == null)
            {
                _macClipBoard = new ClipboardMac(log, keyboard);
                clipBoard = _macClipBoard;
            }

            return clipBoard;
        }

        public override void Init()
        {
            _log.LogDebug(GetType(), "Called");

            _mouseMonitor = NSEvent.AddGlobalMonitorForEventsMatchingMask(
                NSEventMask.LeftMouseDown | NSEventMask.LeftMouseUp | NSEventMask.RightMouseDown | NSEventMask.RightMouseUp,
                MouseEventReceived);

            _generelIntegration = new GenerelIntegrationMac(_log, keyboard, mouseLogger);
            _nativeIntegration = new NativeIntegrationMac(_log);
            _wordIntegration = new WordIntegrationMac(_log);

            _log.LogDebug(GetType(), "Completed");
        }

        #region Pressed

        public override void ReaderCommand(object sender, ReaderCommands command)
        {
            if (command == ReaderCommands.Play && currentTextInterface == _generelIntegration)
            {
                _savingAudio = false;
                clipBoard.CopyToClipBoard(true);
                _waitForClipboardTask = WaitForClipboardResponse();
            }

            base.ReaderCommand(sender, command);
        }

        public override void SaveAudioFilePressed(object sender, EventArgs e)
        {
            if (currentTextInterface == _generelIntegration)
            {
                _savingAudio = true;
                clipBoard.CopyToClipBoard(true);
                _waitForClipboardTask = WaitForClipboardResponse();
            }

            base.SaveAudioFilePressed(sender, e);
        }

        #endregion

        #region Events

        private void NewApplication(object sender, NSWorkspaceApplicationEventArgs args)
        {
            var application = args.Application;
            _log.LogDebug(GetType(), $"New program {application.BundleIdentifier} ProcessID={application.ProcessIdentifier}");

            // The program's own windows (toolbar, prediction) leave the text of the program that had the focus
            if (application.BundleIdentifier == NSBundle.MainBundle.BundleIdentifier)
            {
                return;
            }

            IInternalText textInterface = _generelIntegration;
            if (_wordIntegration.AcceptFocus(application.BundleIdentifier))
            {
                textInterface = _wordIntegration;
            }
            else if (_nativeIntegration.AcceptFocus(application.ProcessIdentifier, application.BundleIdentifier))
            {
                textInterface = _nativeIntegration;
            }

            currentTextInterface?.Deactivate();
            currentTextInterface = textInterface;
            currentTextInterface.Activate();
            _log.LogDebug(GetType(), "Currentinterface " + currentTextInterface.Name);

            ContextChangedTrigger();
        }

        private void MouseEventReceived(NSEvent theEvent)
        {
            MouseEventType type;
            switch (theEvent.Type)
            {
                case NSEventType.LeftMouseDown:
                    type = theEvent.ClickCount == 2 ? MouseEventType.LeftDouble : MouseEventType.LeftDown;
                    break;
                case NSEventType.LeftMouseUp:
                    type = MouseEventType.LeftUp;
                    break;
                case NSEventType.RightMouseDown:
                    type = MouseEventType.RightDown;
                    break;
                case NSEventType.RightMouseUp:
                    type = MouseEventType.RightUp;
                    break;
                default:
                    type = MouseEventType.Unknown;
                    break;
            }

            var location = NSEvent.CurrentMouseLocation;
            _macMouse.SendMouseEvents(new MouseEvent(type, (int)location.X, (int)location.Y));
        }

        #endregion
    }
}
