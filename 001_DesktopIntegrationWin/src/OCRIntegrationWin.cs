/*
 * Highlights OCR-recognized text on screen. It maps a text offset to the word box in the OCR
 * coordinates and shows a borderless, translucent blue window over that word, offset by the
 * captured screen rectangle. Window work runs on the WPF application dispatcher, since a window
 * belongs to the thread that created it. A highlight with start equal to end removes the window,
 * and the finalizer closes any that remains.
 */
using System;
using DesktopIntegration;
using Shared;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace DesktopIntegrationWin
{
    public class OCRIntegrationWin : OCRIntegration
    {
        /// <summary>
        /// Screen position of the captured area; word positions are added to it.
        /// </summary>
        private RectangleF _screenRect;
        private readonly ILog _log;
        private Window _highlightWindow;

        public OCRIntegrationWin(ILog log, RectangleF screenRect, OCRCoordinates coordinates) : base(coordinates)
        {
            _log = log;
            _screenRect = screenRect;
        }

        /// <summary>
        /// Finalizers run on their own thread, so the close is queued on the window's dispatcher
        /// and skipped once that dispatcher is shutting down.
        /// </summary>
        ~OCRIntegrationWin()
        {
            if( _highlightWindow != null)
            {
                var window = _highlightWindow;
                var dispatcher = window.Dispatcher;
                if (!dispatcher.HasShutdownStarted && !dispatcher.HasShutdownFinished)
                {
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        window.Close();
                    }));
                }
                _highlightWindow = null;
            }
        }
        
        /// <summary>
        /// Builds an unshown window at the capture origin; Highlight positions and sizes it per
        /// word.
        /// </summary>
        private Window GetHightLightWindow()
        {
            return new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 191, 255)) { Opacity = 0.3 },
                SizeToContent = SizeToContent.Manual,
                ShowInTaskbar = false,
                Left = _screenRect.X,
                Top = _screenRect.Y
            };
        }

        public override bool Highlight(Int32 start, Int32 end)
        {
            _log.LogDebug(GetType(), $"{start},{end}");
            // An empty range clears lastHighlight and closes the overlay.
            if (start == end)
            {
                lastHighlight = null;
                if (_highlightWindow != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        _highlightWindow.Close();
                    });
                    _highlightWindow = null;
                }

                return true;
            }
            if (_highlightWindow == null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    _highlightWindow = GetHightLightWindow();
                });
            }

            lastHighlight = new TextRange(start, end);
            OCRWordEntry word = null;
            // Tries an exact offset match first, then the last entry whose key is at or below
            // start, assuming ascending enumeration order. With keys 0, 6, 12 and start 8, it
            // picks the word at 6 and stops at 12. A start below the first key leaves no word and
            // returns false.
            if (coordinates.textToScreen.ContainsKey(start))
            {
                word = coordinates.textToScreen[start];
            }
            else
            {
                foreach (var kvWord in coordinates.textToScreen)
                {
                    if (start < kvWord.Key)
                    {
                        break;
                    }
                    else
                    {
                        word = kvWord.Value;
                    }
                }
            }
            if (word == null)
            {
                return false;
            }

            // Only the word containing start is covered; end affects only lastHighlight. The
            // window is hidden before it is moved and resized, then shown topmost; exceptions are
            // logged and the call still returns true.
            try
            {
                float left = _screenRect.X + word.left;
                float top = _screenRect.Y + word.top;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (_highlightWindow != null)
                    {
                        if (_highlightWindow.IsVisible)
                        {
                            _highlightWindow.Hide();
                        }
                        _highlightWindow.Left = left;
                        _highlightWindow.Top = top;
                        _highlightWindow.Topmost = true;
                        _highlightWindow.Height = word.height;
                        _highlightWindow.Width = word.width;
                        _highlightWindow.Show();
                    }
                });
            }
            catch (Exception e)
            {
                _log.LogDebug(GetType(), e.Message);
            }
            return true;
        }

    }
}
