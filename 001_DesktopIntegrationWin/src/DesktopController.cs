/*
 * Watches foreground-window changes on Windows and decides which text integration serves the
 * focused program: Word, edit control, Adobe, native clipboard, or a simple fallback. The Create*
 * methods build the keyboard, mouse logger and clipboard once. Init then wires the window-event
 * listener, the integrations and the ignore list, and Start begins a 100 ms timer. NewApplication
 * runs on each app-change event, filters it, picks an integration and stores it in
 * _nextTextInterface. The timer tick then deactivates the old interface, activates the new one and
 * raises the context change. Speak and save-audio requests on native programs first fetch their
 * text through a clipboard copy.
 */
using System;
using DesktopIntegration;
using Shared;
using DesktopIntegrationWin.Native;
using Point = Shared.Point;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Timers;
using System.Runtime.CompilerServices;

namespace DesktopIntegrationWin
{
    public class DesktopController : DesktopControllerBase
    {
        /// <summary>
        /// Windows-specific references to the objects the Create* methods build, kept so Close can
        /// remove their hooks and dispose the clipboard.
        /// </summary>
        private KeyboardWin _winKeyboard;
        private MouseLoggerWin _winMouse;
        private ClipboardWin _winClipBoard;

        /// <summary>
        /// NewApplication asks these in insertion order and the first whose AcceptFocus returns
        /// true wins; Init adds Word, edit control, Adobe, and native last.
        /// </summary>
        readonly List<IInternalTextWin> _availableIntegrations = new List<IInternalTextWin>();
        /// <summary>
        /// When the class name matches any of these, NewApplication skips the event without
        /// changing the integration.
        /// </summary>
        readonly List<Regex> _ignoreWindows = new List<Regex>();

        private WinEventHookListener winEventListener;
        /// <summary>
        /// Windows-typed view of the active integration; OnContextTimerEvent sets it together with
        /// the base class's currentTextInterface.
        /// </summary>
        private IInternalTextWin currentTextInterfaceWin;
        private GenerelIntegrationWin _generelIntegration;
        private NativeIntegrationWin _nativeIntegration;
        private AdobeIntegrationWin _adobeIntegration;
        private WordIntegrationWin _wordIntegration;

        /// <summary>
        /// Sequence number for NewApplication calls, used only to tie together the log lines of one
        /// call.
        /// </summary>
        private int _counter = 0;

        /// <summary>
        /// _timeLatest is the EventTime of the newest app change seen, and _priority counts further
        /// events sharing that exact time. Together they let only the newest of several
        /// simultaneous events publish its choice.
        /// </summary>
        private uint _timeLatest;
        private int _priority;
        /// <summary>
        /// True while the foreground program is chrome or msedge with a Chrome_WidgetWin_1 window,
        /// so the extension notice is pushed once per entry and the toolbar trigger fires once on
        /// leaving.
        /// </summary>
        private bool _isInChrome = false;

        /// <summary>
        /// Ticks every 100 ms and applies _nextTextInterface. NewApplication writes that field and
        /// the tick, on a timer thread, consumes it.
        /// </summary>
        private System.Timers.Timer _contextTimer;
        private IInternalTextWin _nextTextInterface;

        public DesktopController(ILog log) : base(log)
        {
            currentTextInterfaceWin = null;
        }

        /// <summary>
        /// Init must have run first because it creates the timer; the resource manager and settings
        /// are not used here.
        /// </summary>
        public override void Start( IResourceManager resourceManager, IState settings )
        {
            _contextTimer.Start();
            _log.LogDebug(GetType(), "Timer started, desktopControllerWin active");
        }

        /// <summary>
        /// Dereferences _winMouse, _winKeyboard, _winClipBoard and winEventListener directly, so
        /// the Create* methods and Init must have run before Close.
        /// </summary>
        public override void Close()
        {
            base.Close();
            _winMouse.RemoveHook();
            _winKeyboard.RemoveHook();
            _winClipBoard.Dispose();

            winEventListener.End();
            winEventListener.AppChanged -= NewApplication;
            if (_adobeIntegration != null)
            {
                _adobeIntegration.DisConnect();
            }
            _nativeIntegration?.CleanUp();
            _generelIntegration?.Deactivate();
            _contextTimer?.Stop();
        }

        /// <summary>
        /// Builds the Windows keyboard only on the first call and returns the same instance
        /// afterwards; it also registers this controller as the static KeyboardBase.Parent.
        /// </summary>
        public override IKeyboard CreateKeyboard(ILog log)
        {
            if (keyboard == null)
            {
                _winKeyboard = new KeyboardWin(log);
                keyboard = _winKeyboard;
                KeyboardBase.Parent = this;
            }

            return keyboard;
        }

        /// <summary>
        /// Created only on the first call; later calls return the same logger.
        /// </summary>
        public override IMouseLogger CreateMouseLogger(ILog log)
        {
            if (mouseLogger == null)
            {
                _winMouse = new MouseLoggerWin(log);
                mouseLogger = _winMouse;
            }

            return mouseLogger;
        }

        /// <summary>
        /// Created only on the first call, bound to the keyboard passed in then; later calls ignore
        /// their arguments.
        /// </summary>
        public override IClipBoard CreateClipBoard(ILog log, IKeyboard keyboard)
        {
            if (clipBoard == null)
            {
                _winClipBoard = new ClipboardWin(log, keyboard);
                clipBoard = _winClipBoard;
            }

            return clipBoard;
        }

        /// <summary>
        /// Uses the keyboard, mouseLogger and clipBoard fields, so the three Create* methods must
        /// be called first. The native integration subscribes to the clipboard inside its
        /// constructor.
        /// </summary>
        public override void Init()
        {
            _contextTimer = new System.Timers.Timer(100);
            _contextTimer.Elapsed += OnContextTimerEvent;
            _contextTimer.AutoReset = true;

            winEventListener = new WinEventHookListener(_log);

            _log.LogDebug(GetType(), "Called");
            winEventListener.Start();
            winEventListener.AppChanged += NewApplication;

            // The general integration is shared: the native integration delegates to it, and Adobe
            // also receives it.
            _generelIntegration = new GenerelIntegrationWin(_log, keyboard, mouseLogger);
            _generelIntegration.Activate();

            _nativeIntegration = new NativeIntegrationWin(_log, _generelIntegration, clipBoard);
            // A new document reported by the native integration is handled like a caret move.
            _nativeIntegration.NewDocument += (sender, args) =>
            {
                _log.LogDebug(GetType(), "New document");
                CaretChangedTrigger();
            };

            _wordIntegration = new WordIntegrationWin(_log);
            _availableIntegrations.Add(_wordIntegration);
            _availableIntegrations.Add(new EditCtrlIntegrationWin(_log));

            _adobeIntegration = new AdobeIntegrationWin(_log, _generelIntegration);
            _availableIntegrations.Add(_adobeIntegration);
            _availableIntegrations.Add(_nativeIntegration);

            // These are matched against the GetClassName result in NewApplication. The middle
            // pattern matches names like HwndWrapper[DefaultDomain;;<hex digits and dashes>].
            _ignoreWindows.Add(new Regex(@"^ConsoleWindowClass$"));
            _ignoreWindows.Add(new Regex(@"^HwndWrapper\[DefaultDomain;;[\da-f\-]+]$"));
            _ignoreWindows.Add(new Regex(@"^MultitaskingViewFrame$"));

            _log.LogDebug(GetType(), "Completed");
        }


        /// <summary>
        /// Mouse caret moves go to the native integration only while it is active, where they drop
        /// clipboard-based text back to general mode.
        /// </summary>
        public override void CaretChangedMouseTrigger(MouseEvent mouseEvent)
        {
            if( currentTextInterfaceWin == _nativeIntegration)
            {
                _nativeIntegration.CaretChange(new CaretChange_DTO(currentTextInterfaceWin, mouseEvent));
            }
            base.CaretChangedMouseTrigger(mouseEvent);
        }

        public override void CaretChangedKeyboardTrigger(KeyEvent keyEvent)
        {
            base.CaretChangedKeyboardTrigger(keyEvent);

        }


        #region Pressed

        /// <summary>
        /// For Speak on a native program, focus returns to that program first so the copy reaches
        /// it, and the wait task then collects the clipboard result. _savingAudio false marks this
        /// as a speak request, and the base handler runs in every case afterwards.
        /// </summary>
        public override void ReaderCommand(object sender, ReaderCommands command)
        {
            if ((command == ReaderCommands.Speak) && (currentTextInterfaceWin == _nativeIntegration))
            {
                _savingAudio = false;
                _nativeIntegration.SetFocus();
                clipBoard.CopyToClipBoard(false);
                _waitForClipboardTask = WaitForClipboardResponse();
            }

            base.ReaderCommand(sender, command);

        }

        /// <summary>
        /// Same copy sequence as Speak, but _savingAudio true marks the request as an audio save.
        /// </summary>
        public override void SaveAudioFilePressed(object sender, EventArgs e)
        {
            if (currentTextInterfaceWin == _nativeIntegration)
            {
                _savingAudio = true;
                _nativeIntegration.SetFocus();
                clipBoard.CopyToClipBoard(false);
                _waitForClipboardTask = WaitForClipboardResponse();
            }

            base.SaveAudioFilePressed(sender, e);
        }

        #endregion

        #region Events

        private void NewApplication(object sender, HookEventArgs args)
        {
            // The timer stays stopped while this runs so a tick cannot apply a choice mid-update;
            // every early return restarts it.
            _contextTimer.Stop();

            // Events sharing one EventTime get rising priorities, and a new EventTime resets the
            // count to 0.
            if (_timeLatest == args.EventTime)
            {
                _priority++;
            }
            else
            {
                _timeLatest = args.EventTime;
                _priority = 0;
            }

            // Snapshot of this call's priority, checked again at the end after the slow work
            // below.
            var priority = _priority;
            var counter = _counter++;
            _log.LogDebug(GetType(), $"Called {counter} {args.EventTime}");

            // Ignores events for windows that are neither the foreground window nor one of its
            // children.
            if ((args.WindowHandle != Win32.GetForegroundWindow()) &&
                (!Win32.IsChild(Win32.GetForegroundWindow(), args.WindowHandle)))
            {
                _contextTimer.Start();
                return;
            }

            // The process name, not the window title, is what the integrations and browser checks
            // match against.
            int hprocessid = 0;
            Win32.GetWindowThreadProcessId(args.WindowHandle, ref hprocessid);
            var appName = Process.GetProcessById(hprocessid).ProcessName;

            _log.LogDebug(GetType(), $"App name {counter} {appName}");
            var realClassName = new System.Text.StringBuilder(256);
            Win32.RealGetWindowClass(args.WindowHandle, realClassName, 256);
            var windowClass = realClassName.ToString();

            // Two class names are read: RealGetWindowClass only for logging, and GetClassName for
            // all matching below.
            var className = new System.Text.StringBuilder(256);
            Win32.GetClassName(args.WindowHandle, className, className.Capacity);
            var windowClassName = className.ToString();

            _log.LogDebug(GetType(), $"New program {counter} '{windowClass}' '{windowClassName}' ProcessID={hprocessid}");

            // The current integration can claim the new window and stay active without
            // re-selection; Word, for example, keeps its own window and its children.
            if (currentTextInterfaceWin != null)
            {
                if (currentTextInterfaceWin.KeepFocus(args.WindowHandle, windowClassName, appName))
                {
                    _log.LogDebug(GetType(), $"Keepfocus {counter} {currentTextInterfaceWin.Name}");
                    _contextTimer.Start();
                    return;
                }
            }

            foreach (var win in _ignoreWindows)
            {
                if (win.IsMatch(windowClassName))
                {
                    _log.LogDebug(GetType(), $"Ignore window {counter}");
                    _contextTimer.Start();
                    return;
                }
            }


            // Entering the browser means window class Chrome_WidgetWin_1 from chrome or msedge,
            // compared case-insensitively. The notice parameter is true for chrome and false for
            // msedge.
            if (!_isInChrome && windowClassName == "Chrome_WidgetWin_1")
            {
                if((String.Compare(appName, "chrome", true) == 0 ) || (String.Compare(appName, "msedge", true) == 0 ) )
                {
                    _log.LogDebug(GetType(), "#################### ENTERING CHROME DETECTED ################# " + appName);
                    _isInChrome = true;

                    ShowMissingIntoWordsCloudExtensionInstallation((String.Compare(appName, "chrome", true) == 0) ? true : false);
                }
            }

            // Leaving: any later event that gets this far from another process clears the flag and
            // calls MinimizeToolbarTrigger(false).
            if (_isInChrome && (String.Compare(appName, "chrome", true) != 0) && (String.Compare(appName, "msedge", true) != 0))
            {
                _log.LogDebug(GetType(), "#################### LEAVING CHROME DETECTED #################");
                _isInChrome = false;
                MinimizeToolbarTrigger(false);
            }

            // ab hier Code: wichtig um zu erkennen in, welchem Programm der Cursor sich gerade befindet
            var textInterface = (IInternalTextWin)new InternalTextSimpleWin();
            // When no integration accepts the window, the result stays InternalTextSimpleWin,
            // which accepts nothing. The native integration accepts everything except explorer, so
            // it catches most other programs.
            foreach (var win in _availableIntegrations)
            {
                if (win.AcceptFocus(args.WindowHandle, windowClassName, appName))
                {
                    textInterface = win;
                    break;
                }
            }

            // Publishes only if no newer event replaced _timeLatest or raised _priority meanwhile;
            // otherwise the choice is dropped and the newer call restarts the timer. For example,
            // with two events at time 500 the first holds priority 0 and the second raises
            // _priority to 1, so the first no longer matches.
            if (_timeLatest == args.EventTime)
            {
                if (priority == _priority)
                {
                    _nextTextInterface = textInterface;
                    _contextTimer.Start();
                }
            }

            _log.LogDebug(GetType(), $"Completed {counter}");
            return;
        }

        /// <summary>
        /// Asks the GUI to show the missing-extension notice; the single parameter is "True" for
        /// Chrome and "False" for Edge.
        /// </summary>
        private void ShowMissingIntoWordsCloudExtensionInstallation(bool chromeSelected)
        {
            GuiMessage message = new GuiMessage();
            message.MessageID = GuiMessageName.NoExtensionInstalledInBrowser;
            message.AddParameter(chromeSelected.ToString());
            TriggerPushMessageToGui(this, message);
        }

        /// <summary>
        /// Reads _nextTextInterface once, deactivates the old interface before activating the new
        /// one, then clears the field only if it still holds that object. A choice NewApplication
        /// publishes during the swap therefore survives to the next tick.
        /// </summary>
        private void OnContextTimerEvent(Object source, ElapsedEventArgs e)
        {
            var nextTextInterface = _nextTextInterface;
            if (nextTextInterface != null)
            {
                // Stopped during the swap so a second tick cannot switch at the same time.
                _contextTimer.Stop();
                if (currentTextInterfaceWin != null)
                {
                    currentTextInterfaceWin.Deactivate();
                }
                currentTextInterface = nextTextInterface;
                currentTextInterfaceWin = nextTextInterface;

                currentTextInterface.Activate();
                _log.LogDebug(GetType(), "Currentinterface " + currentTextInterface.Name);
                System.Threading.Interlocked.CompareExchange(ref _nextTextInterface, null, nextTextInterface);

                ContextChangedTrigger();
                _log.LogDebug(GetType(), "After context changed");

                _contextTimer.Start();
            }
        }


        #endregion
    }
}
