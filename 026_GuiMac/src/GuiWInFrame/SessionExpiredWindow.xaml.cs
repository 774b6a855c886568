/*
 * Shows the session-expired notice and hands sign-in to Login subscribers after dropping Topmost;
 * closing the window starts application termination, and _isClosing makes only the first Closing
 * event start it.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace GuiWInFrame
{
    public partial class SessionExpiredWindow
    {
        private bool _isClosing;

        public SessionExpiredWindow() => InitializeComponent();

        public event EventHandler Login;

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            Topmost = false;
            Login?.Invoke(this, EventArgs.Empty);
        }

        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_isClosing == false)
            {
                _isClosing = true;
                await ((App)Application.Current).TerminateApplication();
            }
        }
    }
}
