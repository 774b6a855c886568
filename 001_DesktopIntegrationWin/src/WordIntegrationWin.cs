/*
 * Adapts Word through Office COM interop. AcceptFocus recognizes Word windows by class "_WwG",
 * gets the Word Window object through the accessibility API and keeps its Application; later
 * queries read that application's current Selection. Offsets count characters of the document
 * story with '\a' removed. Caret is the cleaned length of the text before the selection, and
 * Highlight and Replace move the selection by offset differences from that caret.
 */
using System;
using Microsoft.Office.Interop.Word;
using Shared;
using Point = Shared.Point;
using System.Runtime.CompilerServices;
using DesktopIntegrationWin.Native;

namespace DesktopIntegrationWin
{
    public class WordIntegrationWin : IInternalTextWin
    {
        private readonly ILog _log;
        /// <summary>
        /// Window accepted by AcceptFocus; KeepFocus compares against it and SetFocus switches to
        /// it.
        /// </summary>
        private IntPtr _intPtrWordHwnd;
        /// <summary>
        /// Set only when AcceptFocus succeeds; every query goes through it.
        /// </summary>
        private Application _wordApplication;

        public WordIntegrationWin(ILog log)
        {
            _log = log;
        }

        #region IInternalText

        /// <summary>
        /// Readable when something is selected, or when the document is non-empty and the caret is
        /// not at its end.
        /// </summary>
        public bool CanReadText
        {
            get
            {
                _log.LogDebug( GetType(), "Called");
                var canReadText = false;
                canReadText = HasSelection;
                if (!canReadText)
                {
                    var length = Document.Length;
                    if (length > 0)
                    {
                        canReadText = Caret != length;
                    }
                }
                _log.LogDebug( GetType(), "Completed " + canReadText );
                return canReadText;
            }
        }

        /// <summary>
        /// Expands a copy of the selection range to the whole story, then trims it to end at the
        /// selection start; the cleaned length of that text is the caret. For example, "Hi" plus
        /// two '\a' plus "there" before the selection gives 7. No selection gives 0.
        /// </summary>
        public int Caret
        {
            get
            {
                _log.LogDebug( GetType(), "Called");
                var selection = GetSelection();
                if (selection == null) return 0;
                var caretRange = selection.Range;
                caretRange.WholeStory();
                caretRange.SetRange(caretRange.Start, selection.Range.Start);
                return CleanText(caretRange.Text).Length;
            }
        }

        /// <summary>
        /// Uses the whole story around the selection, or the active document's content when no
        /// selection can be read. The range stops one short of the cleaned length, leaving out the
        /// story's final paragraph mark; cleaned length 6 gives (0,5).
        /// </summary>
        public TextRange Document
        {
            get
            {
                _log.LogDebug( GetType(), "Called");
                Range docRange;
                var selection = GetSelection();
                if (selection != null)
                {
                    docRange = selection.Range;
                    docRange.WholeStory();
                }
                else
                {
                    docRange = _wordApplication.ActiveDocument.Content;
                }

                var cleanText = CleanText(docRange.Text);
                return new TextRange(0, cleanText.Length - 1);
            }
        }

        /// <summary>
        /// Editable only when the active document has no protection of any kind.
        /// </summary>
        public bool Editable => _wordApplication.ActiveDocument.ProtectionType ==
                                WdProtectionType.wdNoProtection;

        /// <summary>
        /// A caret counts only as a collapsed selection; any selected text makes this false.
        /// </summary>
        public bool HasCaret
        {
            get
            {
                _log.LogDebug( GetType(), "Called");
                var selection = GetSelection();
                if (selection == null) return false;
                var range = selection.Range;
                return range.Start == range.End;
            }
        }

        public bool HasSelection
        {
            get
            {
                _log.LogDebug( GetType(), "Called");
                var selection = GetSelection();
                if (selection == null) return false;
                return selection.Start != selection.End;
            }
        }

        public string Language => "";

        public string Name => Programs.Word_Win.ToString();

        /// <summary>
        /// Starts at the caret offset and spans the cleaned length of the selected text, so caret 4
        /// with "abc" selected gives (4,7).
        /// </summary>
        public TextRange Selection
        {
            get
            {
                _log.LogDebug( GetType(), "Called");
                var selection = GetSelection();
                if (selection == null) return new TextRange(0, 0);
                var text = CleanText(selection.Text);
                var caret = Caret;
                return new TextRange(caret, caret + text.Length);
            }
        }

        public Point SelectionCoordinates => null;

        #endregion

        #region IInternalTextWin

        /// <summary>
        /// Probes only _WwG windows. OBJID_NATIVEOM asks the window for its native object model. If
        /// that yields a Word Window, its Application and the handle are kept; otherwise, or on
        /// exception, the window is refused and earlier state stays.
        /// </summary>
        public bool AcceptFocus(IntPtr hwnd, string windowClass, string appName)
        {
            _log.LogDebug(GetType(), "Called");
            var result = false;
            if (windowClass == "_WwG")
            {
                try
                {
                    object obj = null;
                    Win32.AccessibleObjectFromWindow(hwnd, Win32.OBJID_NATIVEOM, ref Win32.IID_IDispatch, ref obj);
                    var wordWindow = obj as Microsoft.Office.Interop.Word.Window;
                    if (wordWindow != null)
                    {
                        _wordApplication = wordWindow.Application;
                        _intPtrWordHwnd = IntPtr.Zero;

                        _intPtrWordHwnd = hwnd;
                        result = true;
                    }
                }
                catch (Exception e)
                {
                    _log.LogDebug(GetType(), "Exception: " + e.Message);
                }
            }

            _log.LogDebug(GetType(), $"Completed {result}");
            return result;
        }

        public void Activate()
        {
        }

        public bool Connected()
        {
            return true;
        }

        public void Deactivate()
        {

        }

        /// <summary>
        /// Shifts the selection start by the difference from the current caret: caret 10 and start
        /// 4 give MoveStart by -6. It then collapses to that start, extends by end-start
        /// characters, selects and scrolls into view, ignoring scroll failures. Returns false only
        /// when no selection is available.
        /// </summary>
        public bool Highlight(int start, int end)
        {
            _log.LogDebug(GetType(), $"Called - {start} - {end}");
            var selection = GetSelection();
            if (selection == null) return false;

            var currentCaret = Caret;
            if (currentCaret != start)
            {
                selection.MoveStart(WdUnits.wdCharacter, start - currentCaret);
            }

            object collapseDirection = WdCollapseDirection.wdCollapseStart;
            selection.Collapse(ref collapseDirection);
            selection.MoveEnd(WdUnits.wdCharacter, end - start);
            selection.Select();
            try
            {
                var window = _wordApplication.ActiveDocument.ActiveWindow;
                var range = selection.Range;
                object flag = true;
                window.ScrollIntoView(range, ref flag);
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Keeps focus for _WwG windows that are the stored Word window or one of its children.
        /// </summary>
        public bool KeepFocus(IntPtr hwnd, string windowClass, string appName)
        {
            _log.LogDebug(GetType(), "Called");
            var result = false;
            if (windowClass == "_WwG")
            {
                if ((_intPtrWordHwnd == hwnd) || Win32.IsChild(_intPtrWordHwnd, hwnd))
                {
                    result = true;
                }
            }

            _log.LogDebug(GetType(), $"Completed {result}");
            return result;
        }

        /// <summary>
        /// Positions the selection as Highlight does, overwrites it, then collapses after the
        /// inserted text so the caret sits behind the replacement.
        /// </summary>
        public bool Replace(int start, int end, string replace)
        {
            _log.LogDebug(GetType(), "Called");
            var selection = GetSelection();
            if (selection == null) return false;
            var currentCaret = Caret;
            if (currentCaret != start)
            {
                selection.MoveStart(WdUnits.wdCharacter, start - currentCaret);
            }

            object collapseDirection = WdCollapseDirection.wdCollapseStart;
            selection.Collapse(ref collapseDirection);
            selection.MoveEnd(WdUnits.wdCharacter, end - start);
            selection.Text = replace;
            collapseDirection = WdCollapseDirection.wdCollapseEnd;
            selection.Collapse(ref collapseDirection);
            return true;
        }

        /// <summary>
        /// Switches to the stored Word window and blocks the caller for 500 ms; the event is never
        /// set, so WaitOne only times out.
        /// </summary>
        public void SetFocus()
        {
            _log.LogDebug(GetType(), "Called");
            Win32.SwitchToThisWindow(_intPtrWordHwnd, true);
            using (var waitEvent = new System.Threading.ManualResetEvent(false)) waitEvent.WaitOne(500);
        }

        public Programs SourceProgram()
        {
            return Programs.Word_Win;
        }

        /// <summary>
        /// Reads the whole cleaned story and clamps end to its length, so with "Hello world",
        /// Text(6,20) gives "world". Out-of-range offsets, such as a start past the clamped end,
        /// are logged and yield an empty string.
        /// </summary>
        public string Text(int start, int end)
        {
            if (start == end)
            {
                return "";
            }

            Range docRange;
            var selection = GetSelection();
            if (selection != null)
            {
                docRange = selection.Range;
                docRange.WholeStory();
            }
            else
            {
                docRange = _wordApplication.ActiveDocument.Content;
            }

            var cleanText = CleanText(docRange.Text);
            end = Math.Min(end, cleanText.Length);
            var length = end - start;
            try
            {
                if (end > cleanText.Length)
                {
                    return cleanText.Substring(start);
                }
                return cleanText.Substring(start, length);
            }
            catch (ArgumentOutOfRangeException argumentOutOfRangeException)
            {
                _log.LogException(GetType(), "Could not get text", argumentOutOfRangeException);
                return "";
            }
        }

        #endregion

        #region

        /// <summary>
        /// Null or empty input gives an empty string; otherwise every '\a' character is removed,
        /// and all offsets in this class are counted on the result.
        /// </summary>
        private string CleanText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            return text.Replace('\a'.ToString(), "");
        }

        /// <summary>
        /// Any exception while reading the selection is logged and returned as null, which callers
        /// treat as no selection.
        /// </summary>
        private Selection GetSelection()
        {
            try
            {
                _log.LogDebug(GetType(), "Called");
                return _wordApplication.Selection;
            }
            catch (Exception ex)
            {
                _log.LogDebug(GetType(), "Exception: " + ex.Message);
            }

            return null;
        }

        #endregion

    }
}
