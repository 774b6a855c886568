/*
 * Presents a LoginWindow through IMVIDDialog. The constructor creates one window and relays its
 * login and licenseActivated events as LoginClicked and LicenseActivated. Before raising either
 * event it clears the window's Topmost, so the login window no longer stays above other windows.
 * ShowDialog shows the window without blocking, and CloseDialog only hides it, so the same
 * instance can be shown again.
 */
using RENMEMEX;
using Shared;
using Shared.Configuration;
using Shared.Dictionary;
using Shared.Helpers;
using Shared.Interfaces;
using Shared.Network;
using System;
using System.Windows.Controls;

namespace GuiWInFrame
{
    public class RENMEMEXDialog : IMVIDDialog
    {
        private readonly ILicenseChecker _licenseChecker;
        private readonly ILog _log;
        private LoginWindow _loginWindow;
        

        //trigger events where no additional data is available
        public event EventHandler LoginClicked;
        public event EventHandler QuitClicked;
        public event EventHandler LicenseActivated;

        protected virtual void OnLoginClicked()
        {
            _loginWindow.Topmost = false;
            LoginClicked?.Invoke(this, EventArgs.Empty);
        }
        
        protected virtual void OnLicenseActivated()
        {
            _loginWindow.Topmost = false;
            LicenseActivated?.Invoke(this, EventArgs.Empty);
        }

        public RENMEMEXDialog(ILog log, ILicenseChecker licenseChecker)
        {
            _licenseChecker = licenseChecker;
            _log = log;
            _loginWindow = new LoginWindow();
            _loginWindow.login += (o, e) => OnLoginClicked();
            _loginWindow.licenseActivated += (o, e) => OnLicenseActivated();
        }

        /// <summary>
        /// Show is non-modal, so this returns immediately despite the method's name.
        /// </summary>
        public void ShowDialog()
        {
            _loginWindow.Show();
        }
        public void CloseDialog()
        {
            if (_loginWindow != null)
            {
                // Hiding keeps the window alive for reuse, and IsOpen reports false afterwards
                // because it checks IsVisible.
                _loginWindow.Hide();
            }
        }

        public void ShowMessage(string message)
        {
            if (_loginWindow != null)
            {
                // The message is passed to the login window to display.
                _loginWindow.SetMessage(message);
            }
        }

        public bool IsOpen()
        {
            return _loginWindow != null && _loginWindow.IsVisible;
        }
    }
}
