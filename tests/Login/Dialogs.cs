using System;
using RENMEMEX;

namespace Tests.Login
{
    /// <summary>
    /// The login dialog and the session-expired dialog of the GUI: counts what the controller asks of them.
    /// </summary>
    class Dialog : IMVIDDialog, ISessionExpiredDialog
    {
        public event EventHandler LoginClicked;
        public event EventHandler QuitClicked;

        public int Shown { get; private set; }
        public bool Open { get; private set; }

        public void ClickLogin()
        {
            LoginClicked?.Invoke(this, EventArgs.Empty);
        }

        public void ShowDialog()
        {
            Shown++;
            Open = true;
        }

        public void ShowMessage(string message)
        {
        }

        public void CloseDialog()
        {
            Open = false;
        }

        public bool IsOpen()
        {
            return Open;
        }
    }

    /// <summary>
    /// A machine without network.
    /// </summary>
    class Offline : IConnectivityChecker
    {
        public System.Threading.Tasks.Task<bool> IsOnline()
        {
            return System.Threading.Tasks.Task.FromResult(false);
        }

        public System.Threading.Tasks.Task<bool> IsOnline(string urlToCheck)
        {
            return System.Threading.Tasks.Task.FromResult(false);
        }
    }
}
