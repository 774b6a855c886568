/*
 * Login window that hands work to its owner through events: the login button drops Topmost and
 * raises login, and SetMessage shows text and puts the window back on top. Closing it while it is
 * the application's main window starts app termination once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Security.Policy;
using System.Windows.Markup;
using System.Collections.Concurrent;
using DesktopIntegrationWin;

namespace GuiWInFrame
{
    public partial class LoginWindow : System.Windows.Window
    {
        /// <summary>
        /// Set before the await so that a repeated Closing event during shutdown does not call
        /// TerminateApplication a second time.
        /// </summary>
        private bool isClosing = false;
        public event EventHandler login;
        public event EventHandler licenseActivated;

        public LoginWindow()
        {
            InitializeComponent();
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            (App.Current as App).ShowAboutInfo(this);
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            Topmost = false;
            login?.Invoke(this, EventArgs.Empty);
        }

        public void SetMessage(string message)
        {
            MessageTextLabel.Text = message; 
            Topmost = true;
        }

        /// <summary>
        /// The close is never cancelled, so the window closes without waiting for the awaited
        /// termination to finish.
        /// </summary>
        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow == this && !isClosing)
            {
                isClosing = true;
                await ((App)App.Current).TerminateApplication();
            }
        }
    }
}
