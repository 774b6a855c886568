/*
 * Shows a window with a message, a progress bar and a cancel button, and reports cancel attempts
 * to a handler the caller supplies. Clicking Cancel or pressing Escape first raises TestRun and
 * then asks for confirmation. Yes raises Cancel and disables the button. No re-enables the button,
 * shows the window again if it is hidden, and raises Aborted. Start resets the progress and shows
 * the window modally over the given owner.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Shared;

namespace GuiWInFrame
{
    /// <summary>
    /// Interaction logic for ProgressBarWindow.xaml
    /// </summary>
    public partial  class ProgressBarWindow : Window
    {
        /// <summary>
        /// This is a public delegate field rather than an event, so outside code can invoke or
        /// replace it directly. Every cancel notification in this class goes through it.
        /// </summary>
        public EventHandler<CancelMode> cancelOperation;

        public string CancelText { get; set; }

        public ProgressBarWindow(string messageText, EventHandler<CancelMode> cancelOperation, string cancelText, bool isIndeterminate = false)
        {
            KeyDown += ProgressBarWindow_KeyDown;
            InitializeComponent();
            Init(messageText, cancelOperation, cancelText, isIndeterminate);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // TestRun is raised before the prompt appears, so handlers learn of the cancel attempt
            // even when the user then answers No.
            cancelOperation?.Invoke(this, CancelMode.TestRun);
            if (AlertWindow.ShowModal(this, CancelText, Properties.Resource.AreYouSurePrompt, AlertWindowButton.YesNo, MessageBoxImage.None) == AlertWindowResult.Yes)
            {
                cancelOperation?.Invoke(this, CancelMode.Cancel);
                // Disabling the button blocks a second confirmed cancel from the button, but
                // Escape still reaches the key handler.
                CancelButton.IsEnabled = false;
            }
            else
            {
                CancelButton.IsEnabled = true;
                // If the window is no longer visible when the prompt closes, Show brings it back
                // non-modally before Aborted is raised.
                if (IsVisible == false)
                    Show();
                cancelOperation?.Invoke(this, CancelMode.Aborted);
            }
        }

        public void UpdateProgress(int progress)
        {
            progressBar.Value = progress;
        }


        public void SetMessageText(string messageText)
        {
            MessageLabel.Content = messageText;
        }

        /// <summary>
        /// Removes each handler found in the invocation list one at a time, so the field ends up
        /// null.
        /// </summary>
        private void ResetEvents()
        {
            if (cancelOperation != null)
            {
                foreach (var d in cancelOperation.GetInvocationList())
                {
                    cancelOperation -= (d as EventHandler<CancelMode>);
                }
            }
        }

        private void Init(string messageText, EventHandler<CancelMode> cancelOperation, string cancelText, bool isIndeterminate = false)
        {
            SetMessageText(messageText);
            progressBar.Value = 0;
            progressBar.IsIndeterminate = isIndeterminate;
            // The += adds the supplied handler to any already on the public field rather than
            // replacing them, and a null argument adds nothing.
            this.cancelOperation += cancelOperation;
            CancelText = cancelText;
            CancelButton.IsEnabled = true;
        }

        /// <summary>
        /// Resets progress to zero and re-enables Cancel so a reused window starts fresh.
        /// ShowDialog then blocks the caller until the window closes.
        /// </summary>
        public void Start(Window owner)
        {
            progressBar.Value = 0;
            CancelButton.IsEnabled = true;

            this.Owner = owner;
            ShowDialog();
        }

        /// <summary>
        /// Escape runs the same TestRun, confirm, then Cancel or Aborted sequence as the Cancel
        /// button.
        /// </summary>
        private void ProgressBarWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                cancelOperation?.Invoke(this, CancelMode.TestRun);
                if (AlertWindow.ShowModal(this, CancelText, Properties.Resource.AreYouSurePrompt, AlertWindowButton.YesNo, MessageBoxImage.None) == AlertWindowResult.Yes)
                {
                    cancelOperation?.Invoke(this, CancelMode.Cancel);
                    CancelButton.IsEnabled = false;
                }
                else
                {
                    CancelButton.IsEnabled = true;
                    if (IsVisible == false)
                        Show();
                    cancelOperation?.Invoke(this, CancelMode.Aborted);
                }
            }
        }
    }

}
