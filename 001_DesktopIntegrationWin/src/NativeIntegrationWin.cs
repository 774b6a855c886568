/*
 * Serves programs without a dedicated adapter, in two modes. In general mode every text query and
 * edit is delegated to the shared GenerelIntegrationWin. Once the shared clipboard reports
 * non-empty copied text, it switches to clipboard mode and serves that text as a read-only
 * document whose selection covers all of it. Mouse caret moves, keystrokes other than Ctrl+C,
 * activation and construction switch back to general mode. AcceptFocus records the candidate
 * window so SetFocus can bring it back before a copy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using DesktopIntegrationWin.Native;
using Shared;
using Point = Shared.Point;

namespace DesktopIntegrationWin
{
    public class NativeIntegrationWin : IInternalTextWin
    {
        /// <summary>
        /// Chooses the text source: Generel delegates to the general integration, Clipboard reads
        /// _clipboardText.
        /// </summary>
        private enum IntegrationMode
        {
            Generel = 0,
            Clipboard = 1
        }

        /// <summary>
        /// Window handle from the most recent AcceptFocus call, whether it accepted or not;
        /// SetFocus switches to it.
        /// </summary>
        IntPtr ProgramHwnd = IntPtr.Zero;

        private readonly List<string> whitelistClipboardIntegration = new List<string>()
        {
        };

        /// <summary>
        /// Process names AcceptFocus refuses, compared exactly and case-sensitively.
        /// </summary>
        readonly List<string> blacklistNative = new List<string>()
        {
            "explorer"
        };

        private readonly ILog log;
        
        private readonly GenerelIntegrationWin generelIntegration;
        
        private IntegrationMode _currentIntegration;

        private bool Activated;
        private IClipBoard _clipBoard;
        private string _clipboardText;
        private string appName;

        public event EventHandler NewDocument;

        /// <summary>
        /// Subscribes to the clipboard immediately, so clipBoard must not be null; starts in
        /// general mode with empty text.
        /// </summary>
        public NativeIntegrationWin(ILog log, GenerelIntegrationWin generelIntegration, IClipBoard clipBoard)
        {
            this.log = log;
            this.generelIntegration = generelIntegration;
            _currentIntegration = IntegrationMode.Generel;
            _clipBoard = clipBoard;
            _clipBoard.TextReceived += ClipBoardOnTextReceived;
            clearClipboard();
        }

        /// <summary>
        /// Stores the copied text and switches to clipboard mode only if it is non-empty; an empty
        /// result keeps the current mode.
        /// </summary>
        void ClipBoardOnTextReceived(object sender, string e)
        {
            _clipboardText = e;
            log.LogDebug(GetType(), $"Getting text from clipboard finished {_clipboardText}");
            if (_clipboardText.Length > 0)
            {
                _currentIntegration = IntegrationMode.Clipboard;
            }
        }

        public void CleanUp()
        {
            Deactivate();
        }

        /// <summary>
        /// Mouse moves always leave clipboard mode. Keystrokes leave it unless they are Ctrl+C, so
        /// the copy shortcut itself does not reset the mode.
        /// </summary>
        public void CaretChange(CaretChange_DTO change_DTO)
        {
            log.LogDebug(GetType(), $"Called {change_DTO.source.ToString()}");
            if (change_DTO.source == CaretChangeSource.Mouse)
            {
                clearClipboard();
            }

            if (change_DTO.source == CaretChangeSource.Keyboard)
            {
                if (!(change_DTO.keyEvent.Code == KeyCode.C && change_DTO.keyEvent.ModifierSet(KeyModifier.Control)))
                {
                    clearClipboard();
                }
            }
        }

        /// <summary>
        /// Resets to general mode with empty text; runs on construction, activation and caret
        /// changes.
        /// </summary>
        void clearClipboard()
        {
            log.LogDebug(GetType(), "Called");
            _clipboardText = "";
            _currentIntegration = IntegrationMode.Generel;
        }



        // IText ##################################
        public string Name => "Native";

        public string Language => "";

        /// <summary>
        /// Clipboard text is never editable; in general mode the general integration decides.
        /// </summary>
        public bool Editable
        {
            get
            {
                bool editable = false;
                log.LogStandard( GetType(), "Called");
                switch (_currentIntegration)
                {
                    case IntegrationMode.Generel:
                        editable = generelIntegration.Editable;
                        break;
                    case IntegrationMode.Clipboard:
                        editable = false;
                        break;
                }

                log.LogDebug(GetType(), "Editable (" + editable + ")");
                log.LogDebug(GetType(), "Completed");

                return editable;

            }
        }

        /// <summary>
        /// Clipboard mode reports no caret, since the copied text has no cursor position.
        /// </summary>
        public bool HasCaret
        {
            get
            {
                log.LogDebug(GetType(), "Called");
                bool hasCaret = false;

                switch (_currentIntegration)
                {
                    case IntegrationMode.Generel:
                        hasCaret = generelIntegration.HasCaret;
                        break;
                    case IntegrationMode.Clipboard:
                        hasCaret = false;
                        break;
                }

                log.LogDebug(GetType(), "HasCaret (" + hasCaret + ")");
                log.LogDebug(GetType(), "Completed");
                return hasCaret;
            }
        }

        /// <summary>
        /// True when there is a selection; otherwise true when the document is non-empty and the
        /// caret is not at its end. For example, document length 10 with caret 10 gives false, and
        /// caret 3 gives true.
        /// </summary>
        public bool CanReadText
        {
            get
            {
                log.LogDebug(GetType(), "Called");
                var canReadText = HasSelection;
                if (!canReadText)
                {
                    var length = Document.Length;
                    if (length > 0)
                    {
                        canReadText = Caret != length;
                    }
                }

                log.LogDebug( GetType(), "Completed");

                return canReadText;
            }
        }

        /// <summary>
        /// Clipboard mode puts the caret at 0, the start of the copied text.
        /// </summary>
        public int Caret
        {
            get
            {
                log.LogDebug(GetType(), "Called");
                int caret = 0;
                switch (_currentIntegration)
                {
                    case IntegrationMode.Generel:
                        caret = generelIntegration.Caret;
                        break;
                    case IntegrationMode.Clipboard:
                        caret = 0;
                        break;
                }


                log.LogDebug(GetType(), "Caret (" + caret + ")");
                log.LogDebug(GetType(), "Completed");
                return caret;
            }
        }

        /// <summary>
        /// In clipboard mode this asks the system clipboard whether it currently holds text; it
        /// does not check _clipboardText.
        /// </summary>
        public bool HasSelection
        {
            get
            {
                log.LogDebug( GetType(), "Called");
                bool hasSelection = false;
                switch (_currentIntegration)
                {
                    case IntegrationMode.Generel:
                        hasSelection = generelIntegration.HasSelection;
                        break;
                    case IntegrationMode.Clipboard:
                        hasSelection = System.Windows.Forms.Clipboard.ContainsText();
                        break;
                }

                log.LogDebug( GetType(), "Completed");

                return hasSelection;
            }
        }

        /// <summary>
        /// Clipboard mode selects the whole copied text, so 12 characters give (0,12).
        /// </summary>
        public TextRange Selection
        {
            get
            {
                log.LogDebug(GetType(), "Called");
                TextRange textRange = new TextRange(0, 0);
                switch (_currentIntegration)
                {
                    case IntegrationMode.Generel:
                        textRange = generelIntegration.Selection;
                        break;
                    case IntegrationMode.Clipboard:
                        textRange = new TextRange(0, _clipboardText.Length);
                        break;
                }


                log.LogDebug(GetType(), $"Range ({textRange.Start},{textRange.End})");
                log.LogDebug(GetType(), "Completed");
                return textRange;
            }
        }

        /// <summary>
        /// In clipboard mode the document is the copied text, the same range as Selection.
        /// </summary>
        public TextRange Document
        {
            get
            {
                log.LogDebug(GetType(), "Called");
                TextRange textRange = new TextRange(0, 0);
                switch (_currentIntegration)
                {
                    case IntegrationMode.Generel:
                        textRange = generelIntegration.Document;
                        break;
                    case IntegrationMode.Clipboard:
                        textRange = new TextRange(0, _clipboardText.Length);
                        break;
                }
                log.LogDebug(GetType(), $"Range {_currentIntegration.ToString()} ({textRange.Start},{textRange.End})");
                log.LogDebug(GetType(), "Completed");
                return textRange;
            }

        }

        public Point SelectionCoordinates => null;


        // IInternalText ##################################
        #region IInternalText

        public void Activate()
        {
            // Enables the general integration and always restarts in general mode with cleared
            // clipboard text.
            log.LogDebug( GetType(), "Called");
            Activated = true;
            generelIntegration.Activate();
            clearClipboard();
            log.LogDebug(GetType(), "Completed");
        }

        public bool Connected()
        {
            return true;

        }


        /// <summary>
        /// Leaves the mode and clipboard text unchanged; the next Activate resets them.
        /// </summary>
        public void Deactivate()
        {
            log.LogDebug( GetType(), "Called");
            Activated = false;
            generelIntegration.Deactivate();
            log.LogDebug( GetType(), "Completed");
        }

        /// <summary>
        /// In clipboard mode nothing is marked in the program and success is reported; general mode
        /// delegates.
        /// </summary>
        public bool Highlight(int start, int end)
        {
            log.LogDebug(GetType(), $"Called {start} - {end}");
            bool result = false;
            switch (_currentIntegration)
            {
                case IntegrationMode.Generel:
                    result = (generelIntegration.Highlight(start, end));
                    break;
                case IntegrationMode.Clipboard:
                    result = true;
                    break;
            }
            log.LogDebug( GetType(), "Completed");
            return result;
        }

        /// <summary>
        /// Clipboard mode reports success without changing anything, since that text is read-only
        /// here.
        /// </summary>
        public bool Replace(int start, int end, string text)
        {
            log.LogDebug( GetType(), "Called");
            bool result = false;
            switch (_currentIntegration)
            {
                case IntegrationMode.Generel:
                    result = ( generelIntegration.Replace(start, end, text));
                    break;
                case IntegrationMode.Clipboard:
                    result = true;
                    break;
            }

            log.LogDebug( GetType(), "Completed");
            return result;
        }

        /// <summary>
        /// Brings the last window seen by AcceptFocus to the front, then blocks the caller for 500
        /// ms; the event is never set, so WaitOne just times out.
        /// </summary>
        public void SetFocus()
        {
                Console.WriteLine("Set focus");
                Win32.SwitchToThisWindow(ProgramHwnd, true);
                using (var waitHandle = new System.Threading.ManualResetEvent(false)) waitHandle.WaitOne(500);
        }

        public Programs SourceProgram()
        {
            return Programs.Native_Win;
        }

        /// <summary>
        /// Clipboard mode cuts from _clipboardText. With "Hello", Text(1,3) gives "el", and
        /// Text(2,9) gives "llo" because an end past the length takes the rest. start must lie
        /// within the text.
        /// </summary>
        public string Text(int start, int end)
        {
            log.LogDebug( GetType(), "Called");
            string text = "";

            switch( _currentIntegration)
            {
                case IntegrationMode.Generel:
                    text = generelIntegration.Text(start, end);
                    break;
                case IntegrationMode.Clipboard:
                    if (end > _clipboardText.Length)
                    {
                        text = _clipboardText.Substring(start);
                    }
                    else
                    {
                        text = _clipboardText.Substring(start, end - start);
                    }

                    break;
            }

            log.LogDebug( GetType(), "Completed");

            return text;
        }


        #endregion

        // IInternalTextWin ##################################
        #region IInternalTextWin

        public bool AcceptFocus(IntPtr hwnd, string windowClass, string appName)
        {
            // Records the app name and handle before deciding, so even a refused window becomes
            // the SetFocus target. Accepts every process not on the blacklist.
            this.appName = appName;
            log.LogDebug( GetType(), "Called " + appName);
            ProgramHwnd = hwnd;
            bool result = !blacklistNative.Contains(appName);
            log.LogDebug( GetType(), $"Completed {result}");
            return result;
        }

        /// <summary>
        /// Never keeps focus, so every app change re-runs integration selection while this is
        /// active.
        /// </summary>
        public bool KeepFocus(IntPtr hwnd, string windowClass, string appName)
        {
            log.LogDebug(GetType(), "Called " + appName);

            bool result = false;

            log.LogDebug(GetType(), $"Completed {result}");
            return result;
        }


        #endregion

    }
}
