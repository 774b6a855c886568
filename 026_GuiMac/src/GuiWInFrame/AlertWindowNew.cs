/*
 * Shows a modal message dialog that is its own binding source. The static ShowModal methods pick a
 * default button, build the window, attach an owner, block in ShowDialog and then return the
 * stored result. Property setters raise change notices, so the XAML bindings show or collapse the
 * icon, the checkbox and each button. A button click records its choice and hides the window.
 * Closing it by the title-bar X or by Escape instead maps the button set to a fallback result. A
 * shared static field carries the default button from ShowModal into the constructor, so that
 * field must be set before the window is built.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfColor = System.Windows.Media.Color;

namespace GuiWInFrame {
    /// <summary>
    /// Interaction logic for AlertWindow.xaml
    /// </summary>
    public partial class AlertWindow : Window, INotifyPropertyChanged, IDisposable {

        private AlertWindowResult _result;
        /// <summary>
        /// Static, so its value passes from SetDefaultButton to the constructor and stays for every
        /// later window; a window built directly with the constructor gets whatever the last
        /// ShowModal call stored.
        /// </summary>
        private static AlertWindowDefaultButton _defaultButton;
        private ImageSource _messageIcon;
        private string _message;
        /// <summary>
        /// Nullable; while it is null, none of the four Show* comparisons match, so every button is
        /// collapsed.
        /// </summary>
        private AlertWindowButton? _buttons;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given; the
        /// setters here pass nameof explicitly.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
            => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #region PublicFunctions

        #region PublicProperties

        /// <summary>
        /// The four Show* values are computed from this field, so a change must also announce each
        /// of them, or the bound buttons would keep their old visibility.
        /// </summary>
        public AlertWindowButton? Buttons {
            get => _buttons;
            set {
                if (value != _buttons) {
                    _buttons = value;
                    this.NotifyPropertyChanged(nameof(Buttons));
                    this.NotifyPropertyChanged(nameof(ShowOk));
                    this.NotifyPropertyChanged(nameof(ShowCancel));
                    this.NotifyPropertyChanged(nameof(ShowYes));
                    this.NotifyPropertyChanged(nameof(ShowNo));
                }
            }
        }

        public AlertWindowResult Result => _result;

        public String Message {
            get => _message;
            set {
                if (value != _message) {
                    _message = value;
                    this.NotifyPropertyChanged(nameof(Message));
                }
            }
        }

        public ImageSource MessageIcon {
            get => _messageIcon;
            set {
                if (value != _messageIcon) {
                    _messageIcon = value;
                    this.NotifyPropertyChanged(nameof(MessageIcon));
                }
            }
        }

        /// <returns>
        /// Visibility.Visible if _messageIcon != null, otherwise Visibility.Collapsed.
        /// </returns>
        public Visibility ShowImage => MessageIcon == null ? Visibility.Collapsed : Visibility.Visible;
        public Visibility ShowCheckBox => CheckBoxData == null ? Visibility.Collapsed : Visibility.Visible;
        /// <summary>
        /// Set only in the constructor and raises no change notice; the checkbox binds two-way to
        /// its CheckBoxIsChecked, so the caller reads the user's tick from this same object after
        /// the dialog returns.
        /// </summary>
        public AlertWindowCheckBoxData CheckBoxData { get; set; }
        /// <summary>
        /// Each button is visible only for the sets that contain it; for example, YesNoCancel makes
        /// Yes, No and Cancel visible and collapses OK.
        /// </summary>
        public Visibility ShowOk => Buttons == AlertWindowButton.OK || Buttons == AlertWindowButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ShowYes => Buttons == AlertWindowButton.YesNo || Buttons == AlertWindowButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ShowNo => Buttons == AlertWindowButton.YesNo || Buttons == AlertWindowButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ShowCancel => Buttons == AlertWindowButton.OKCancel || Buttons == AlertWindowButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;

        #endregion PublicProperties

        #region PublicMethods

        /// <summary>
        /// Constructor
        /// </summary>
        public AlertWindow(String msg, String title, AlertWindowButton buttons = AlertWindowButton.OK, MessageBoxImage image = MessageBoxImage.None, AlertWindowCheckBoxData checkBoxData = null) {

            this.InitializeComponent();
            // Every binding in the XAML resolves against the properties of this window.
            this.DataContext = this;

            this.Buttons = buttons;
            this.Message = msg;
            this.Title = title;
            this.CheckBoxData = checkBoxData;
            this.MessageIcon = null; //Initialize to NULL. Default is no icon.

            // Escape is routed to Close, so it ends the dialog through Window_Closing rather than
            // through a button handler.
            this.KeyDown += new System.Windows.Input.KeyEventHandler(this.AlertWindow_KeyDown);

            //Test for different MessageBoxImage to set the MessageIcon if needed
            switch (image) {
                case MessageBoxImage.None: break; //No icon
                case MessageBoxImage.Error: this.MessageIcon = this.GetIcon(SystemIcons.Error); break;
                case MessageBoxImage.Information: this.MessageIcon = this.GetIcon(SystemIcons.Information); break;
                case MessageBoxImage.Question: this.MessageIcon = this.GetIcon(SystemIcons.Question); break;
                case MessageBoxImage.Warning: this.MessageIcon = this.GetIcon(SystemIcons.Warning); break;
                // Aliases such as Stop, Hand, Asterisk or Exclamation share numeric values with
                // the members above and land in those cases instead.
                default: this.MessageIcon = null; break;
            }

            //Set default button if required
            switch (_defaultButton) {
                case AlertWindowDefaultButton.OK: this.buttonOk.IsDefault = true; break;
                case AlertWindowDefaultButton.Yes: this.buttonYes.IsDefault = true; break;
            }
        }

        /// <summary>
        /// Surrogate for MessageBox.Show().
        /// The function doesn't show the standard MessageBox but the handmade one instead.
        /// </summary>
        public static AlertWindowResult ShowModal(Window owner, string title, string informativeText, AlertWindowButton buttons, MessageBoxImage image = MessageBoxImage.None) {
            // Must run before OpenMessageBox, because the constructor reads the default button
            // while the window is being built.
            SetDefaultButton(buttons);
            // The text and title swap places here, because OpenMessageBox takes the message before
            // the title.
            return OpenMessageBox(owner, informativeText, title, buttons, image);
        }

        public static AlertWindowResult ShowModal(Window owner, string title, string informativeText, AlertWindowButton buttons, AlertWindowCheckBoxData checkBoxData, MessageBoxImage image = MessageBoxImage.None) {
            SetDefaultButton(buttons);
            return OpenMessageBox(owner, informativeText, title, buttons, image, checkBoxData);
        }

        /// <summary>
        /// Maps a button set to the button Enter should press: OK and OKCancel give OK, YesNo and
        /// YesNoCancel give Yes.
        /// </summary>
        private static void SetDefaultButton(AlertWindowButton buttons) {
            switch (buttons) {
                case AlertWindowButton.OK:
                case AlertWindowButton.OKCancel: _defaultButton = AlertWindowDefaultButton.OK; break;
                case AlertWindowButton.YesNo:
                case AlertWindowButton.YesNoCancel: _defaultButton = AlertWindowDefaultButton.Yes; break;
            }
        }

        private static AlertWindowResult OpenMessageBox(Window owner, String msg, String title, AlertWindowButton buttons, MessageBoxImage image, AlertWindowCheckBoxData checkBoxData = null) {

            // With no owner given, the main window becomes the owner only if it is visible;
            // otherwise the dialog has no owner at all.
            if (owner == null) { //to ensure centering on screen even if MainWindow is not visible, or when ShowModal is called from ModalDialogWindow
                owner = System.Windows.Application.Current.MainWindow.Visibility == Visibility.Visible ? Application.Current.MainWindow : null;
            }

            var ms = new AlertWindow(msg, title, buttons, image, checkBoxData);
            ms.Owner = owner;
            // Blocks until a button handler hides the window or it is closed, then the result
            // stored by that handler or by Window_Closing is returned.
            ms.ShowDialog();
            var result = ms.Result;
            ms.Close();
            return result;
        }

        /// <summary>
        /// Returns an ImageSource.
        /// The function is needed to get the icon for the MessageBoxImage parameters.
        /// </summary>
        /// <param name="icon">SystemIcons.Information or SystemIcons.Warning or SystemIcons.Error or SystemIcons.Question</param>
        private ImageSource GetIcon(Icon icon) //Return an ImageSource from an Icon object.
            => Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

        #endregion PublicMethods

        #endregion PublicFunctions

        #region Events

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            this._result = AlertWindowResult.OK;
            // Hides instead of closing, so Window_Closing cannot replace the choice before
            // OpenMessageBox has read it; hiding still ends the modal ShowDialog.
            this.Hide();
        }
        private void YesButton_Click(object sender, RoutedEventArgs e) {
            this._result = AlertWindowResult.Yes;
            this.Hide();
        }
        private void NoButton_Click(object sender, RoutedEventArgs e) {
            this._result = AlertWindowResult.No;
            this.Hide();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            this._result = AlertWindowResult.Cancel;
            this.Hide();
        }
        /// <summary>
        /// Runs for the X button, for Escape's Close and at OpenMessageBox's Close, and stores
        /// the declining answer for the current set; for example, YesNo gives No and OK gives OK. A
        /// null Buttons matches no case and leaves _result unchanged.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) { //Click on "X" (close button)
            switch (this.Buttons) {
                case AlertWindowButton.OK: this._result = AlertWindowResult.OK; break;
                case AlertWindowButton.OKCancel: this._result = AlertWindowResult.Cancel; break;
                case AlertWindowButton.YesNo: this._result = AlertWindowResult.No; break;
                case AlertWindowButton.YesNoCancel: this._result = AlertWindowResult.Cancel; break;
            }
        }

        #endregion Events

        #region Implementation of IDisposable

        public void Dispose() {

        }
        #endregion Implementation of IDisposable

        private void AlertWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Other keys are ignored here; Enter is handled through the IsDefault button set in
            // the constructor.
            if (e.Key == System.Windows.Input.Key.Escape)
                this.Close();
        }

    }

    /// <summary>
    /// Holds the label and ticked state for the optional checkbox; the caller creates it, passes it
    /// to ShowModal and reads CheckBoxIsChecked afterwards, because the two-way binding writes the
    /// user's tick back here.
    /// </summary>
    public class AlertWindowCheckBoxData : INotifyPropertyChanged {

        private string _checkBoxText;
        private bool _checkBoxIsChecked;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "") {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string CheckBoxText {
            get => _checkBoxText;

            set {
                // A notice is raised only on a real change, so assigning the same text again
                // leaves the bound checkbox untouched.
                if (value != _checkBoxText) {
                    _checkBoxText = value;
                    NotifyPropertyChanged(nameof(CheckBoxText));
                }
            }
        }

        public bool CheckBoxIsChecked {
            get => _checkBoxIsChecked;

            set {
                // Also set by the two-way binding when the user ticks the box, so listeners hear
                // about user changes as well as code changes.
                if (value != _checkBoxIsChecked) {
                    _checkBoxIsChecked = value;
                    NotifyPropertyChanged(nameof(CheckBoxIsChecked));
                }
            }
        }

    }

}
