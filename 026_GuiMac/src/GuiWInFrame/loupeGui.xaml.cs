using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DesktopIntegrationWin.Native;
using System.Windows;
using System.Windows.Input;
using Shared;

namespace GuiWInFrame{
    /// <inheritdoc cref="ILoupeGui" />
    /// <summary>
    /// Interaction logic for LoupeGUI.xaml
    /// </summary>
    public partial class LoupeGui : ILoupeGui
    {
        private readonly ILog _log;
        private readonly DictionaryWindow _dictionaryWindow;
        private readonly IDictionaryController _dictionaryController;
        private string _profileLanguage = "";

        public LoupeGui(ILog log, DictionaryWindow dictionaryWindow, IDictionaryController controller) 
        {
            InitializeComponent();
            this._log = log;
            _dictionaryWindow = dictionaryWindow;
            _dictionaryController = controller;
        }

        public void CaretChanged(object sender, CaretChange_DTO caret)
        {
            _ = PositionWindow(caret.text);
        }

        public void ContextChanged(object sender, IText text)
        {
            _ = PositionWindow(text);
        }

        public void ProfileLanguageChanged(object sender, string profileLanguage)
        {
            _profileLanguage = profileLanguage;
            Hide();
        }

        /// <summary>
        /// Positions this window at the caret
        /// </summary>
        private async Task PositionWindow(IText text) {
            await Dispatcher.Invoke(async () => {
                //Hide if profile language is not supported
                if (!await _dictionaryController.IsSupportedLanguageSource(_profileLanguage)){
                    _log.LogDebug( GetType(), "Profilelanguage not supported by dictionary. Hiding");
                    Hide();
                    return;
                }

                //Hide if no selection
                if (!text.HasSelection) {
                    _log.LogDebug( GetType(), "Text did not have selection. Hiding.");
                    Hide();
                    return;
                }

                //Hide if anything other than word characters are marked
                if (text.Text(text.Selection.Start, text.Selection.End).Trim().Any(x => char.IsSeparator(x) || char.IsWhiteSpace(x) || char.IsControl(x))) {
                    _log.LogDebug( GetType(), "Selection had whitespace. Hiding.");
                    Hide();
                    return;
                }
                if (_dictionaryWindow.IsVisible) {
                    _log.LogDebug( GetType(), "Dictionary is visible. Hiding.");
                    Hide();
                    return;
                }

                //Position
                var caretPosition = GetCaretPosition();

                Show();
                Left = caretPosition.X;
                Top = caretPosition.Y;

                return;
            });
        }

        /// <summary>
        /// Calculates position to place the loupe GUI at the caret.
        /// </summary>
        private System.Windows.Point GetCaretPosition()
        {
            var guiInfo = new Win32.GUITHREADINFO();
            guiInfo.cbSize = (uint)Marshal.SizeOf(guiInfo);

            //Fill GUITHREADINFO, especially the caret rect
            //hWnd = Window handle for which thread to get info (0 for active window) 
            Win32.GetGUIThreadInfo(0, ref guiInfo);

            //Fill Point struct X and Y will be the left and top of the caret rect
            var point = new DesktopIntegrationWin.Native.Point { X = guiInfo.rcCaret.Left, Y = guiInfo.rcCaret.Top };

            //Calculate where on OUR SCREEN the caret is
            Win32.ClientToScreen(guiInfo.hwndCaret, ref point);
            var scale = getScalingFactor();
            return new System.Windows.Point((int)(point.X / scale - Width / 2), (int)(point.Y / scale - Height)); 
        }

        private float getScalingFactor()
        {
            var source = PresentationSource.FromVisual(this);
            return source == null ? 1.0f : (float)source.CompositionTarget.TransformToDevice.M11;
        }


        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _dictionaryWindow.Show();
            _dictionaryWindow.Activate();
            Visibility = Visibility.Hidden;
        }
    }
}
