/*
 * Wraps one SessionExpiredWindow, created in the constructor, and forwards its Login event as
 * LoginClicked. Showing makes the window topmost and rewires the login handler each time. Closing
 * only hides the window, so the same instance can be shown again.
 */
using System;
using RENMEMEX;

namespace GuiWInFrame
{
    public class SessionExpiredDialog: ISessionExpiredDialog
    {
        private SessionExpiredWindow _sessionExpiredWindow;

        public event EventHandler LoginClicked;

        protected virtual void OnLoginClicked(object sender, EventArgs e)
        {
            // Topmost is dropped before listeners are notified, so anything they open is not held
            // beneath this window.
            _sessionExpiredWindow.Topmost = false;
            LoginClicked?.Invoke(this, EventArgs.Empty);
        }

        public SessionExpiredDialog()
        {
            _sessionExpiredWindow = new SessionExpiredWindow();
        }

        public void CloseDialog()
        {
            if (_sessionExpiredWindow != null)
            {
                _sessionExpiredWindow.Hide();
            }
        }

        public bool IsOpen()
        {
            return _sessionExpiredWindow != null && _sessionExpiredWindow.IsVisible;
        }

        public void ShowDialog()
        {
            // Unsubscribing first keeps repeated ShowDialog calls from attaching the handler more
            // than once.
            _sessionExpiredWindow.Login -= OnLoginClicked;
            _sessionExpiredWindow.Login += OnLoginClicked;
            _sessionExpiredWindow.Topmost = true;
            _sessionExpiredWindow.Show();
        }
    }
}
